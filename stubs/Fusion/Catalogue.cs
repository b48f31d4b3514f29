// Stand-in for the Fusion design program's catalogue types as a script sees them: catalogue
// references, catalogues, catalogue units, general data blocks, link lists, DLT blocks and price
// tables. Each holds the data the host hands to it.
using System.Collections.Generic;
using System.Linq;

namespace Fusion.Scripting
{
    public class CatRef
    {
        public Catalogue Catalogue { get; set; }
        public int CatUniqueId { get; set; }
        public string CatName { get; set; }

        public Catalogue GetCat() => Catalogue;
    }

    public class Catalogue
    {
        public string CatLongName { get; set; }
        public string CatalogueVersion { get; set; }
        public int CatalogueUniqueID { get; set; }
        public Dictionary<string, Unit> Units { get; } = new Dictionary<string, Unit>();
        public Dictionary<int, LLUnitName> UnitNameLinkLists { get; } = new Dictionary<int, LLUnitName>();

        public Unit GetUnit( string name ) => name != null && Units.TryGetValue( name, out Unit unit ) ? unit : null;

        public LLUnitName GetUnitNameLinkList( int linkListRef ) => UnitNameLinkLists.TryGetValue( linkListRef, out LLUnitName list ) ? list : new LLUnitName();
    }

    /// <summary>A link list of unit names, each with its link status.</summary>
    public class LLUnitName
    {
        public enum ELinkStatus { ENormal }

        public List<KeyValuePair<string, ELinkStatus>> Items { get; } = new List<KeyValuePair<string, ELinkStatus>>();

        public int CountItems() => Items.Count;
        public string GetItemName( int n ) => Items[ n - 1 ].Key;
        public ELinkStatus GetItemStatus( int n ) => Items[ n - 1 ].Value;
    }

    /// <summary>Numbered general values and texts; a value never set reads as 0 or empty.</summary>
    public class GenDataBlock
    {
        public Dictionary<int, int> NumValues { get; } = new Dictionary<int, int>();
        public Dictionary<int, string> TextValues { get; } = new Dictionary<int, string>();

        public int GetGeneralNumValue( int key ) => NumValues.TryGetValue( key, out int value ) ? value : 0;
        public string GetGeneralTextValue( int key ) => TextValues.TryGetValue( key, out string value ) ? value : string.Empty;
        public void SetGeneralNumValue( int key, int value ) => NumValues[ key ] = value;
    }

    /// <summary>A catalogue unit. The stand-in holds one set of dimensions for every series.</summary>
    public class Unit
    {
        public GenDataBlock GeneralData { get; } = new GenDataBlock();
        public int DLTPriceType { get; set; }
        public bool OrderDimActive { get; set; }
        public Distance[] OrderDims { get; set; } = new Distance[ 3 ];
        public Distance[] SuggestedDims { get; set; } = new Distance[ 3 ];
        public List<KeyValuePair<ELinkListType, int>> Links { get; } = new List<KeyValuePair<ELinkListType, int>>();
        /// <summary>Price tables by table type, stage and date range id.</summary>
        public Dictionary<(EPriceTableType, EPriceStageType, int), PriceTableList> PriceTables { get; } = new Dictionary<(EPriceTableType, EPriceStageType, int), PriceTableList>();

        public GenDataBlock GetGeneralDataBlock() => GeneralData;

        public bool GetOrderDimActive( int seriesId ) => OrderDimActive;

        public void GetOrderDims( int seriesId, ref Distance w, ref Distance d, ref Distance h )
        {
            w = OrderDims[ 0 ];
            d = OrderDims[ 1 ];
            h = OrderDims[ 2 ];
        }

        public void GetSuggestedDims( int seriesId, ref Distance w, ref Distance d, ref Distance h )
        {
            w = SuggestedDims[ 0 ];
            d = SuggestedDims[ 1 ];
            h = SuggestedDims[ 2 ];
        }

        public int CountLinks() => Links.Count;

        public void GetNthLinkInfo( int n, ref ELinkListType type, ref int linkListRef )
        {
            type = Links[ n - 1 ].Key;
            linkListRef = Links[ n - 1 ].Value;
        }

        /// <summary>The number of dated ranges, that is the range ids other than the undated one.</summary>
        public int CountDateRanges( int seriesId ) => PriceTables.Keys.Select( k => k.Item3 ).Where( id => id != Constants.kcgNonDatedTableID ).Distinct().Count();

        public PriceTableList GetPriceTables( int seriesId, EPriceTableType type, EPriceStageType stage, int dateRangeId )
        {
            return PriceTables.TryGetValue( ( type, stage, dateRangeId ), out PriceTableList list ) ? list : new PriceTableList();
        }
    }

    public class PriceTable
    {
        public int DLTType { get; set; }
    }

    public class PriceTableList
    {
        public List<PriceTable> Tables { get; } = new List<PriceTable>();

        public int Count() => Tables.Count;

        /// <summary>Tables are numbered from 1; any other number gives null.</summary>
        public PriceTable GetNthPriceTable( int n ) => n >= 1 && n <= Tables.Count ? Tables[ n - 1 ] : null;
    }

    public class DLTEntry
    {
        public int EntryID { get; set; }
        public string EntryName { get; set; }
    }

    /// <summary>A colour link of a DLT type: the material it points to and both descriptions.</summary>
    public class DLTColourLink
    {
        public int MaterialID { get; set; }
        public string Description { get; set; }
        public string MaterialDescription { get; set; }
    }

    /// <summary>The DLT types of a room or object, in order, with their entries and colour links.</summary>
    public class DLTBlock
    {
        public List<int> TypeIds { get; } = new List<int>();
        public Dictionary<int, string> TypeDescriptions { get; } = new Dictionary<int, string>();
        public Dictionary<int, DLTEntry> Entries { get; } = new Dictionary<int, DLTEntry>();
        /// <summary>The colour link ids of each type.</summary>
        public Dictionary<int, List<int>> TypeColourLinks { get; } = new Dictionary<int, List<int>>();
        public Dictionary<int, DLTColourLink> ColourLinks { get; } = new Dictionary<int, DLTColourLink>();

        public int CountDLTEntries() => TypeIds.Count;
        public int GetNthDLTTypeID( int n ) => TypeIds[ n - 1 ];
        public string GetDLTTypeDescription( int typeId ) => TypeDescriptions.TryGetValue( typeId, out string text ) ? text : string.Empty;
        public DLTEntry GetDLTEntry( int typeId ) => Entries.TryGetValue( typeId, out DLTEntry entry ) ? entry : null;
        public int CountDLTColourLinks( int typeId ) => TypeColourLinks.TryGetValue( typeId, out List<int> links ) ? links.Count : 0;
        public int GetNthDLTColourLink( int typeId, int n ) => TypeColourLinks[ typeId ][ n - 1 ];
        public int GetDLTMaterialID( int link ) => ColourLinks[ link ].MaterialID;
        public string GetDLTColourLinkDescription( int link ) => ColourLinks[ link ].Description;
        public string GetDLTMaterialDescription( int link ) => ColourLinks[ link ].MaterialDescription;
    }
}
