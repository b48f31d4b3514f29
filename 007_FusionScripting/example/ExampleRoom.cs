using System.Collections.Generic;
using Fusion.Scripting;

namespace FusionHostExample
{
    /// <summary>
    /// A saved kitchen: a customer, a dealer, one catalogue with two DLT types, a base unit with a
    /// shelf and a drawer as sub items, and a wall unit.
    /// </summary>
    public static class ExampleRoom
    {
        public static Room Build()
        {
            Catalogue catalogue = new Catalogue { CatLongName = "Keittiö 2024", CatalogueVersion = "24.1", CatalogueUniqueID = 1001 };
            CatRef catRef = new CatRef { Catalogue = catalogue, CatUniqueId = 1001, CatName = "Keittiö" };

            DLTBlock dlt = new DLTBlock();
            AddDltType( dlt, 1, "Runko", new DLTEntry { EntryID = 11, EntryName = "Valkoinen" }, 101, 501, "Runkoväri", "Valkoinen kiiltävä" );
            AddDltType( dlt, 2, "Ovi", new DLTEntry { EntryID = 21, EntryName = "Tammi" }, 102, 502, "Oviväri", "Tammiviilu" );

            Room room = new Room
            {
                Saved = true,
                RoomTitle = "Keittiö",
                CustomerName = "Matti Meikäläinen",
                CustomerName2 = "Maija Meikäläinen",
                CustomerRef = "K-1001",
                CustomerSalesperson = "myyja",
                Deposit = 250.5,
                DepositDate = "5/3/24",
                CustomerEmail = "matti@example.com",
                DealerName = "Keittiömaailma Oy",
                DealerEmail = "myynti@example.com",
                DealerVatNum = "FI12345678",
                DealerAddress = new[] { "Tehtaankatu 1", "00140 Helsinki", "", "", "", "" },
                DealerPhones = new[] { "09 123 456", "", "040 123 4567" },
                MainCatRef = catRef,
                DefaultDLTBlock = dlt,
            };
            room.CatRefs.Add( catRef );
            room.CustomerPhoneNumbers[ Room.EPhoneType.EMobilePhone ] = "050 765 4321";
            room.CustomerAddress.AddItem( "Kotikatu 5 B 12" );
            room.CustomerAddress.AddItem( "00100 Helsinki" );
            room.DeliveryAddress.AddItem( "Mökkitie 3" );
            room.DeliveryAddress.AddItem( "21100 Naantali" );
            room.GeneralTexts.Add( new KeyValuePair<string, string>( "16 Määrä", "2" ) );
            room.GeneralTexts.Add( new KeyValuePair<string, string>( "21 Tarjous voimassa", "" ) );

            RoomObj baseUnit = NewUnit( catalogue, catRef, dlt, 1, "A60", "A60-1", "Alakaappi 600", 1, 600, 560, 720, 124 );
            baseUnit.Handing = "R";
            baseUnit.CatUnit.PriceTables[ ( EPriceTableType.EPriceTable, EPriceStageType.EPriceStage1, Constants.kcgNonDatedTableID ) ] = PriceTables( 1 );
            RoomObj shelf = NewUnit( catalogue, catRef, dlt, 2, "HY60", "HY60", "Hylly 600", 2, 564, 500, 18, 12.4 );
            shelf.ParameterReplacements.Add( new KeyValuePair<int, Distance>( 7, new Distance( 350 ) ) );
            RoomObj drawer = NewUnit( catalogue, catRef, dlt, 3, "VL60", "VL60", "Vetolaatikko 600", 3, 564, 500, 140, 62 );
            baseUnit.AddSubItem( shelf );
            baseUnit.AddSubItem( drawer );
            RoomObj wallUnit = NewUnit( catalogue, catRef, dlt, 4, "Y40", "Y40-1", "Yläkaappi 400 & hylly", 2, 400, 320, 700, 99.2 );
            room.AddObject( baseUnit );
            room.AddObject( wallUnit );
            return room;
        }

        private static void AddDltType( DLTBlock dlt, int typeId, string description, DLTEntry entry, int colourLink, int materialId, string linkDescription, string material )
        {
            dlt.TypeIds.Add( typeId );
            dlt.TypeDescriptions[ typeId ] = description;
            dlt.Entries[ typeId ] = entry;
            dlt.TypeColourLinks[ typeId ] = new List<int> { colourLink };
            dlt.ColourLinks[ colourLink ] = new DLTColourLink { MaterialID = materialId, Description = linkDescription, MaterialDescription = material };
        }

        private static PriceTableList PriceTables( int dltType )
        {
            PriceTableList list = new PriceTableList();
            list.Tables.Add( new PriceTable { DLTType = dltType } );
            return list;
        }

        /// <summary>A listed unit of the catalogue at its suggested size, priced including 24 % VAT.</summary>
        private static RoomObj NewUnit( Catalogue catalogue, CatRef catRef, DLTBlock dlt, int objectRef, string name, string orderCode, string description, int structureNumber, double w, double d, double h, double retailIncVat )
        {
            Unit catUnit = new Unit { DLTPriceType = 1 };
            catUnit.SuggestedDims = new[] { new Distance( w ), new Distance( d ), new Distance( h ) };
            catUnit.GeneralData.SetGeneralNumValue( 1, structureNumber );
            catUnit.GeneralData.SetGeneralNumValue( 11, 100 );
            catUnit.GeneralData.SetGeneralNumValue( 197, 10 );
            catUnit.GeneralData.SetGeneralNumValue( 1971, 5 );
            catalogue.Units[ name ] = catUnit;
            return new RoomObj
            {
                CatUnit = catUnit,
                CatRef = catRef,
                DLTBlock = dlt,
                UnitName = name,
                OrderCode = orderCode,
                Description = description,
                Annotation = objectRef.ToString(),
                ObjectRef = objectRef,
                ObjectLinkIndex = objectRef.ToString(),
                Sizes = new[] { new Distance( w ), new Distance( d ), new Distance( h ) },
                Position = new[] { new Distance( objectRef * 600 ), new Distance( 0 ), new Distance( 0 ) },
                VAT = 24,
                RetailIncVatPrice = retailIncVat,
                BasicPrice = retailIncVat / 2,
                TradePrice = retailIncVat / 1.5,
            };
        }
    }
}
