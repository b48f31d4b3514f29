// Stand-in for the Fusion design program's room and room objects as a script sees them. The room
// holds the data the host hands to it; OK, the host's message box, writes the message to the
// console and keeps it in Messages.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Fusion.Scripting
{
    public class Room
    {
        public enum EPhoneType { EBusinessPhone, EHomePhone, EFax, EMobilePhone }

        public enum EEmailType { EUnknownEmailType }

        /// <summary>Every object of the room, sub items included.</summary>
        public List<RoomObj> RoomObjs { get; } = new List<RoomObj>();
        public bool Saved { get; set; }
        public List<string> Messages { get; } = new List<string>();

        public string RoomTitle { get; set; }
        public string CustomerName { get; set; }
        public string CustomerName2 { get; set; }
        public string CustomerRef { get; set; }
        public string CustomerSalesperson { get; set; }
        public double Deposit { get; set; }
        /// <summary>Day, month and two-digit year, "d/M/yy".</summary>
        public string DepositDate { get; set; }
        public Dictionary<EPhoneType, string> CustomerPhoneNumbers { get; } = new Dictionary<EPhoneType, string>();
        public string CustomerEmail { get; set; }
        public LegacyArray<string> CustomerAddress { get; set; } = new LegacyArray<string>();
        public LegacyArray<string> DeliveryAddress { get; set; } = new LegacyArray<string>();

        public string DealerName { get; set; }
        public string DealerEmail { get; set; }
        public string DealerVatNum { get; set; }
        /// <summary>Six address lines.</summary>
        public string[] DealerAddress { get; set; } = new string[ 6 ];
        /// <summary>Business, fax and mobile number.</summary>
        public string[] DealerPhones { get; set; } = new string[ 3 ];

        public CatRef MainCatRef { get; set; }
        public List<CatRef> CatRefs { get; } = new List<CatRef>();
        public DLTBlock DefaultDLTBlock { get; set; }
        /// <summary>General texts as title and value.</summary>
        public List<KeyValuePair<string, string>> GeneralTexts { get; } = new List<KeyValuePair<string, string>>();
        public List<WorktopEdge> WorktopEdges { get; } = new List<WorktopEdge>();

        /// <summary>Adds the object and, after it, all its sub items.</summary>
        public void AddObject( RoomObj roomObj )
        {
            RoomObjs.Add( roomObj );
            foreach ( RoomObj subItem in roomObj.SubItems )
            {
                AddObject( subItem );
            }
        }

        public int CountObjects() => RoomObjs.Count;
        public RoomObj GetNthObject( int n ) => RoomObjs[ n - 1 ];
        public bool IsRoomSaved() => Saved;

        public void OK( string message )
        {
            Messages.Add( message );
            Console.WriteLine( message );
        }

        public CatRef GetMainCatRef() => MainCatRef;
        public ReadOnlyCollection<CatRef> GetCatRefs() => CatRefs.AsReadOnly();
        public DLTBlock GetDefaultDLTBlock() => DefaultDLTBlock;

        public void GetDealerMainAddress( ref string a1, ref string a2, ref string a3, ref string a4, ref string a5, ref string a6 )
        {
            a1 = DealerAddress[ 0 ];
            a2 = DealerAddress[ 1 ];
            a3 = DealerAddress[ 2 ];
            a4 = DealerAddress[ 3 ];
            a5 = DealerAddress[ 4 ];
            a6 = DealerAddress[ 5 ];
        }

        public void GetDealerPhoneNums( ref string business, ref string fax, ref string mobile )
        {
            business = DealerPhones[ 0 ];
            fax = DealerPhones[ 1 ];
            mobile = DealerPhones[ 2 ];
        }

        public string GetCustomerPhoneNumber( EPhoneType type ) => CustomerPhoneNumbers.TryGetValue( type, out string number ) ? number : string.Empty;
        public string GetCustomerEmailAddress( EEmailType type ) => CustomerEmail;
        public LegacyArray<string> GetCustomerAddress() => CustomerAddress;
        public LegacyArray<string> GetDeliveryAddress() => DeliveryAddress;

        public int CountGeneralText() => GeneralTexts.Count;
        public string GetNthGeneralTextTitle( int n ) => GeneralTexts[ n - 1 ].Key;
        public string GetNthGeneralTextValue( int n ) => GeneralTexts[ n - 1 ].Value;

        public EGetWorktopEdgesStatus GetWorktopEdges( ref LegacyArray<WorktopEdge> edges )
        {
            if ( WorktopEdges.Count == 0 )
            {
                return EGetWorktopEdgesStatus.EWorktopsNotFound;
            }
            foreach ( WorktopEdge edge in WorktopEdges )
            {
                edges.AddItem( edge );
            }
            return EGetWorktopEdgesStatus.EGetWorktopEdgesSuccess;
        }
    }

    /// <summary>An object placed in the room: a unit or a graphic, possibly with sub items.</summary>
    public class RoomObj
    {
        public RoomObj Parent { get; private set; }
        public List<RoomObj> SubItems { get; } = new List<RoomObj>();
        public Unit CatUnit { get; set; }
        public GenDataBlock GeneralData { get; } = new GenDataBlock();
        public CatRef CatRef { get; set; }
        public DLTBlock DLTBlock { get; set; }
        /// <summary>"R" or "L" for a handed object, empty for none.</summary>
        public string Handing { get; set; } = string.Empty;
        public bool GraphicItem { get; set; }

        public string UnitName { get; set; }
        public string OrderCode { get; set; }
        public string Description { get; set; }
        public string Annotation { get; set; }
        public int ObjectRef { get; set; }
        public string ObjectLinkIndex { get; set; }
        public int ObjectQuantity { get; set; } = 1;
        public int SortCategory { get; set; }
        public int ReportCategory { get; set; }
        public int SeriesID { get; set; }
        public EObjectClass ObjectClass { get; set; } = EObjectClass.EUnitObj;
        public int ObjectListPos { get; set; } = 1;
        public bool ObjectsLayerVisibility { get; set; } = true;
        public bool IsNonPricedItem { get; set; }

        /// <summary>Width, depth and height.</summary>
        public Distance[] Sizes { get; set; } = new Distance[ 3 ];
        public Distance[] Position { get; set; } = new Distance[ 3 ];
        public double[] Orientation { get; set; } = new double[ 3 ];

        public double VAT { get; set; }
        public double SurchargePrice { get; set; }
        public double RetailIncVatPrice { get; set; }
        public double BasicPrice { get; set; }
        public double TradePrice { get; set; }
        public List<KeyValuePair<int, Distance>> ParameterReplacements { get; } = new List<KeyValuePair<int, Distance>>();

        public void AddSubItem( RoomObj subItem )
        {
            subItem.Parent = this;
            SubItems.Add( subItem );
        }

        public bool IsSubItem() => Parent != null;
        public RoomObj GetParentObject() => Parent;
        public int CountSubItems() => SubItems.Count;
        public RoomObj GetNthSubItem( int n ) => SubItems[ n - 1 ];

        public LegacyArray<RoomObj> GetSubItems()
        {
            LegacyArray<RoomObj> result = new LegacyArray<RoomObj>();
            foreach ( RoomObj subItem in SubItems )
            {
                result.AddItem( subItem );
            }
            return result;
        }

        public Unit GetCatUnit() => CatUnit;
        public GenDataBlock GetGeneralDataBlock() => GeneralData;
        public CatRef GetObjectsCatRef() => CatRef;
        public DLTBlock GetObjectDLTBlockObj() => DLTBlock;
        public bool IsRightHanded() => Handing == "R";
        public bool IsLeftHanded() => Handing == "L";
        public bool IsGraphicItem() => GraphicItem;

        public void GetSizes( ref Distance w, ref Distance d, ref Distance h )
        {
            w = Sizes[ 0 ];
            d = Sizes[ 1 ];
            h = Sizes[ 2 ];
        }

        public void GetObjectPos( ref Distance x, ref Distance y, ref Distance z )
        {
            x = Position[ 0 ];
            y = Position[ 1 ];
            z = Position[ 2 ];
        }

        public void GetObjectOrientation( ref double x, ref double y, ref double z )
        {
            x = Orientation[ 0 ];
            y = Orientation[ 1 ];
            z = Orientation[ 2 ];
        }

        public int CountParameterReplacements() => ParameterReplacements.Count;

        public void GetNthParameterReplacement( int n, ref int parameterRef, ref Distance value )
        {
            parameterRef = ParameterReplacements[ n - 1 ].Key;
            value = ParameterReplacements[ n - 1 ].Value;
        }
    }
}
