/*
 * Exports a saved room as an XML order file. Main first checks the optimisation units and clears
 * per-object counters. MainEx then builds the character tables, writes the document to a temp file
 * and moves it to the folder named in an ini file. The output comes from a tree of static Write
 * helpers that all take the room and the open StreamWriter; WriteUnits and WriteUnit recurse
 * through sub-items, values pass through ReplaceIllegalChars, and everything written passes
 * through Encode. The CHAR strings and the EncodeChars table are shared state that MainEx must set
 * before any writer runs, and general numeric value 2000 on parent objects counts handing lookups
 * during one export, so ResetTempFlags clears it around each run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace Fusion.Scripting
{
    /// <summary>
    /// All members are static, so every field keeps its value between exports run in the same
    /// process.
    /// </summary>
    public static class NormeRaOrderExport
    {

        /// <summary>
        /// Supplies ApplicationFolder when MainEx builds the source path for the final move.
        /// </summary>
        private static FusionSystem kSystem = new FusionSystem();
        #region VARIABLES
        public static int INDENTATION = 4;
        /// <summary>
        /// These CHAR strings stay empty until MainEx fills them with the characters of codes 34,
        /// 37, 9, 39, 92 and 1. ReplaceIllegalChars passes CHAR39 and CHAR34 to String.Replace,
        /// which throws on an empty search string, so no writer may run before MainEx sets them.
        /// </summary>
        public static String CHAR34 = String.Empty; /// QUOTATION
        public static String CHAR37 = String.Empty; /// PERCENTAGE
        public static String CHAR39 = String.Empty; /// APOSTROPHE
        public static String CHAR92 = String.Empty; /// BACKSLASH
        public static String CHAR9 = String.Empty; /// TAB
        public static String CHAR1 = String.Empty; /// HIDDEN CHAR1
        /// <summary>
        /// Text that AsString writes for boolean attribute values.
        /// </summary>
        public static string TRUE_STR = "true";
        public static string FALSE_STR = "false";

        /// <summary>
        /// Maps a folded character code to its replacement text and is filled by
        /// GenerateEncodeChars; an empty entry means the character is written unchanged. Encode
        /// indexes this list directly, so the list must be built before anything is written, or the
        /// lookup goes out of range.
        /// </summary>
        public static List<string> EncodeChars = new List<string>(500);

        /// <summary>
        /// Maps one character to another; GenerateEncodeChars2 fills it and Encode2 reads it.
        /// Dictionary.Add throws on a repeated key, so the map can be filled only once per process.
        /// </summary>
        public static Dictionary<char, char> chars = new Dictionary<char, char>();

        #endregion

        /// <summary>
        /// Turns a bool into the TRUE_STR or FALSE_STR text used in attribute values.
        /// </summary>
        public static string AsString( bool _object )
        {
            string _result = FALSE_STR;
            if ( _object )
            {
                _result = TRUE_STR;
            }
            return _result;
        }

        /// <summary>
        /// Returns the position of dltTypeId among the block's DLT entries, or -1 when the type is
        /// absent. WriteDLTType uses -1 to leave out the description and the colours.
        /// </summary>
        public static int GetDLTTypeIndex( DLTBlock _object, int dltTypeId )
        {
            // DLT entries are numbered from 1 up to CountDLTEntries.
            for ( int i = 1; i <= _object.CountDLTEntries(); ++i )
            {
                if ( _object.GetNthDLTTypeID( i ) == dltTypeId )
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Works out the handing code for one object from its catalogue unit. Sub-items use general
        /// numeric value 1001 of their catalogue unit to choose a rule. Other objects use their own
        /// handing and fall back to the combined handing of their sub-items. An empty result means
        /// no handing was found, which is also what a sub-item gets when it has no catalogue unit
        /// or a rule value other than 1 or 3.
        /// </summary>
        public static string GetObjectHanding( RoomObj _object )
        {
            string _result = string.Empty;
            bool parentNonHanded = false;
            if ( _object.IsSubItem() )
            {
                Unit catUnit = _object.GetCatUnit();
                if ( catUnit != null )
                {
                    GenDataBlock genData = catUnit.GetGeneralDataBlock();
                    // Value 3 takes the parent-based branch and value 1 reads the sub-item's own
                    // handing; any other value leaves the result empty.
                    int structure = genData.GetGeneralNumValue( 1001 );
                    if ( structure == 3 )
                    {/// CATEGORY
                     /// WE WANT SUBITEM HANDING INSTEAD OF CATEGORY HANDING
                        RoomObj parent = _object.GetParentObject();
                        Unit parentCatUnit = parent.GetCatUnit();
                        String parentHandingRaw = GetUnitHanding( parent );
                        // GetUnitHanding returns an empty string, not null, for an object that is
                        // neither right- nor left-handed, so this flag marks an unhanded parent.
                        if ( parentHandingRaw?.Length == 0 )
                        {
                            parentNonHanded = true;
                        }
                        if ( parentCatUnit != null )
                        {
                            GenDataBlock parentData = parentCatUnit.GetGeneralDataBlock();
                            String stupidlyLongHandingData = parentData.GetGeneralTextValue( 1001 );
                            // A null text gives a null length, which is not equal to 0, so null
                            // takes the else branch rather than the plain handing lookups.
                            if ( stupidlyLongHandingData?.Length == 0 )
                            {
                                if ( parentNonHanded )
                                {
                                    // With an unhanded parent and no text rule, the sub-item's own
                                    // handing is used; otherwise the parent's handing is used.
                                    _result = GetUnitHanding( _object );
                                }
                                else
                                {
                                    _result = GetUnitHanding( parent );
                                }
                            }
                            else
                            {
                                // A non-empty text holds a list of handings for each key. The
                                // parent object is passed in so that its call counter picks the
                                // next entry for each sub-item that reaches this line.
                                _result = ProcessUnnecessarilyLongHandStr( parent, stupidlyLongHandingData );
                            }
                        }
                    }
                    else if ( structure == 1 )
                    {
                        _result = GetUnitHanding( _object );
                    }
                }
            }
            else
            {
                _result = GetUnitHanding( _object );
                // Only an empty own handing falls back to the sub-items, and GetSubUnitHanding may
                // return L, R, L/R or an empty string.
                if ( _result?.Length == 0 )
                {
                    _result = GetSubUnitHanding( _object );
                }
            }
            return _result;
        }

        /// <summary>
        /// Picks one handing from a text of the form key=a,b,c:key2=d,e, split first on ':', then
        /// on '=', then on ','. The key matched is the given object's own handing, or N when it has
        /// none. A counter kept in the object's general numeric value 2000 rises on every call and
        /// selects the entry, so repeated calls for the same object return successive entries.
        /// </summary>
        public static string ProcessUnnecessarilyLongHandStr( RoomObj _object, string stupidlyLongHandingData )
        {
            const string defaultHanding = "N";
            string result = string.Empty;
            String outterFieldSeparator = ":";
            String innerFieldSeparator = "=";
            String handStrSeparator = ",";
            // Key of the general numeric value that holds the per-object call counter;
            // ResetTempFlags clears the same key.
            int uniqueRef = 2000;
            String myHanding;
            myHanding = GetUnitHanding( _object );
            if ( myHanding?.Length == 0 )
            {
                myHanding = defaultHanding;
            }
            GenDataBlock _objectData = _object.GetGeneralDataBlock();
            if ( _objectData != null )
            {
                // Example: with the text R=L,R:L=R,L and an R-handed object, the first call raises
                // the counter to 1 and returns L. The second raises it to 2 and returns R. A third
                // gets 3, which is more than the two entries, so the result stays empty.
                int parentAlreadyCalled = _objectData.GetGeneralNumValue( uniqueRef );
                parentAlreadyCalled++;
                // The counter is stored back before any parsing, so it advances even when no key
                // matches.
                _objectData.SetGeneralNumValue( uniqueRef, parentAlreadyCalled );
                int majorFieldCount = StringExtensions.CountDelimitedFields( stupidlyLongHandingData, outterFieldSeparator );
                for ( int i = 1; i <= majorFieldCount; ++i )
                {
                    String fieldDataContainer = StringExtensions.NthDelimitedField( stupidlyLongHandingData, outterFieldSeparator, i );
                    // Empty outer fields, such as those between two colons in a row, are passed
                    // over.
                    if ( fieldDataContainer.StringLength() > 0 )
                    {
                        int internalFieldCount = StringExtensions.CountDelimitedFields( fieldDataContainer, innerFieldSeparator );
                        // Only fields that split into exactly two parts on '=' are used; a bare
                        // key or a field with extra '=' signs is skipped.
                        if ( internalFieldCount == 2 )
                        {/// UNIT REF AND DATA
                            String potentialUnitRef = StringExtensions.NthDelimitedField( fieldDataContainer, innerFieldSeparator, 1 );
                            // If several fields share the key, each match overwrites the result,
                            // so the last matching field with enough entries wins.
                            if ( potentialUnitRef == myHanding )
                            {
                                String handStringContainer = StringExtensions.NthDelimitedField( fieldDataContainer, innerFieldSeparator, 2 );
                                int counterHandStrCount = StringExtensions.CountDelimitedFields( handStringContainer, handStrSeparator );
                                // After the increment the counter starts at 1, so the first call
                                // reads the first comma-separated entry.
                                if ( counterHandStrCount > 0 && parentAlreadyCalled <= counterHandStrCount )
                                {
                                    result = StringExtensions.NthDelimitedField( handStringContainer, handStrSeparator, parentAlreadyCalled );
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Translates handing codes into the letters written to the export: R becomes O, L becomes
        /// V and L/R becomes V/O. Any other text, including the empty string, passes through
        /// unchanged.
        /// </summary>
        public static string GetFinnishUnitHanding( Room _object, string originalHanding )
        {
            string _result;
            if ( originalHanding == "R" )
            {
                _result = "O";
            }
            else if ( originalHanding == "L" )
            {
                _result = "V";
            }
            else if ( originalHanding == "L/R" )
            {
                _result = "V/O";

            }
            else
            {
                _result = originalHanding;
            }
            return _result;
        }

        /// <summary>
        /// Returns R or L from the object's handedness flags, checking right first, or an empty
        /// string for an unhanded object.
        /// </summary>
        public static string GetUnitHanding( RoomObj _object )
        {
            string _result = string.Empty;
            if ( _object.IsRightHanded() )
            {
                _result = "R";
            }
            else if ( _object.IsLeftHanded() )
            {
                _result = "L";
            }
            return _result;
        }

        /// <summary>
        /// Combines the handing of the sub-items whose structure number is 5 or 67. Both sides
        /// present gives L/R, one side gives L or R, and none gives an empty string. Sub-items with
        /// other structure numbers, null entries and unhanded sub-items are ignored.
        /// </summary>
        public static string GetSubUnitHanding( RoomObj _object )
        {
            string _result = string.Empty;
            int subItemCount = _object.CountSubItems();
            bool hasLeftSubItem = false;
            bool hasRightSubItem = false;
            // Sub-items are indexed from 1 up to CountSubItems.
            for ( int j = 1; j <= subItemCount; ++j )
            {
                RoomObj subObj = _object.GetNthSubItem( j );
                if ( subObj != null )
                {
                    if ( ( GetStructureNumber( subObj ) == 5 ) || ( GetStructureNumber( subObj ) == 67 ) )
                    {
                        if ( subObj.IsRightHanded() )
                        {
                            hasRightSubItem = true;
                        }
                        else if ( subObj.IsLeftHanded() )
                        {
                            hasLeftSubItem = true;
                        }
                    }
                }
            }
            if ( hasRightSubItem & hasLeftSubItem )
            {
                _result = "L/R";
                return _result;
            }
            else
            {
                if ( hasLeftSubItem )
                {
                    _result = "L";
                }
                else if ( hasRightSubItem )
                {
                    _result = "R";
                }
            }
            return _result;
        }

        /// <summary>
        /// Reads general numeric value 1 of the object's catalogue unit, or returns 0 when there is
        /// no catalogue unit or no data block. WriteUnit treats 0 together with existing price
        /// tables as a report item.
        /// </summary>
        public static int GetStructureNumber( RoomObj _object )
        {
            int _result = 0;
            Unit subObjCatUnit = _object.GetCatUnit();
            if ( subObjCatUnit != null )
            {
                GenDataBlock genData = subObjCatUnit.GetGeneralDataBlock();
                if ( genData != null )
                {
                    _result = genData.GetGeneralNumValue( 1 );
                }
            }
            return _result;
        }

        /// <summary>
        /// Maps report categories 1 through 26 to 2000 plus the category, so 7 gives 2007. Any
        /// other value, including 0, gives 0.
        /// </summary>
        public static int GetReportCategoryValue( RoomObj _object )
        {
            int _result = 0;
            // ReportCategory is converted to its integer value before it is matched.
            int reportCategory = Convert.ToInt32( _object.ReportCategory );
            if ( reportCategory == 1 )
            {
                return 2001;
            }
            else if ( reportCategory == 2 )
            {
                return 2002;
            }
            else if ( reportCategory == 3 )
            {
                return 2003;
            }
            else if ( reportCategory == 4 )
            {
                return 2004;
            }
            else if ( reportCategory == 5 )
            {
                return 2005;
            }
            else if ( reportCategory == 6 )
            {
                return 2006;
            }
            else if ( reportCategory == 7 )
            {
                return 2007;
            }
            else if ( reportCategory == 8 )
            {
                return 2008;
            }
            else if ( reportCategory == 9 )
            {
                return 2009;
            }
            else if ( reportCategory == 10 )
            {
                return 2010;
            }
            else if ( reportCategory == 11 )
            {
                return 2011;
            }
            else if ( reportCategory == 12 )
            {
                return 2012;
            }
            else if ( reportCategory == 13 )
            {
                return 2013;
            }
            else if ( reportCategory == 14 )
            {
                return 2014;
            }
            else if ( reportCategory == 15 )
            {
                return 2015;
            }
            else if ( reportCategory == 16 )
            {
                return 2016;
            }
            else if ( reportCategory == 17 )
            {
                return 2017;
            }
            else if ( reportCategory == 18 )
            {
                return 2018;
            }
            else if ( reportCategory == 19 )
            {
                return 2019;
            }
            else if ( reportCategory == 20 )
            {
                return 2020;
            }
            else if ( reportCategory == 21 )
            {
                return 2021;
            }
            else if ( reportCategory == 22 )
            {
                return 2022;
            }
            else if ( reportCategory == 23 )
            {
                return 2023;
            }
            else if ( reportCategory == 24 )
            {
                return 2024;
            }
            else if ( reportCategory == 25 )
            {
                return 2025;
            }
            else if ( reportCategory == 26 )
            {
                return 2026;
            }
            else
            {
                return _result;
            }
        }

        /// <summary>
        /// Returns general numeric value 11 of the catalogue unit. The default of 1 applies only
        /// when the unit or its data block is missing; otherwise whatever value is stored is
        /// returned, even 0.
        /// </summary>
        public static int GetCargoUnits( RoomObj _object )
        {
            int _result = 1;
            Unit catUnit = _object.GetCatUnit();
            if ( catUnit != null )
            {
                GenDataBlock genData = catUnit.GetGeneralDataBlock();
                if ( genData != null )
                {
                    _result = genData.GetGeneralNumValue( 11 );
                }
            }
            return _result;
        }

        /// <summary>
        /// Same pattern as GetCargoUnits, but reads general numeric value 197.
        /// </summary>
        public static int GetManufacturingUnits( RoomObj _object )
        {
            int _result = 1;
            Unit catUnit = _object.GetCatUnit();
            if ( catUnit != null )
            {
                GenDataBlock genData = catUnit.GetGeneralDataBlock();
                if ( genData != null )
                {
                    _result = genData.GetGeneralNumValue( 197 );
                }
            }
            return _result;
        }

        /// <summary>
        /// Same pattern as GetCargoUnits, but reads general numeric value 1971.
        /// </summary>
        public static int GetInstallUnits( RoomObj _object )
        {
            int _result = 1;
            Unit catUnit = _object.GetCatUnit();
            if ( catUnit != null )
            {
                GenDataBlock genData = catUnit.GetGeneralDataBlock();
                if ( genData != null )
                {
                    _result = genData.GetGeneralNumValue( 1971 );
                }
            }
            return _result;
        }

        /// <summary>
        /// Returns 1 when the object's unit name appears with a status other than normal in any
        /// unit-name link list of the parent's catalogue unit. Otherwise it returns 0, which
        /// includes objects without a parent. The parent's unit is looked up by name in the
        /// parent's own catalogue.
        /// </summary>
        public static int GetLinkType( RoomObj _object )
        {
            int _result = 0;
            RoomObj parentObject = _object.GetParentObject();
            if ( parentObject != null )
            {
                String parentUnitName = parentObject.UnitName;
                CatRef parentCatRef = parentObject.GetObjectsCatRef();
                if ( parentCatRef != null )
                {
                    Catalogue cat = parentCatRef.GetCat();
                    if ( cat != null )
                    {
                        Unit parentCatUnit = cat.GetUnit( parentUnitName );
                        if ( parentCatUnit != null )
                        {
                            ELinkListType linkListItemType = ELinkListType.ENoLinkList;
                            int linkListItemRef = 0;
                            // Each link's type and reference come back through the two ref
                            // variables. Only unit-name link lists are searched; other link types
                            // are passed over.
                            for ( int i = 1; i <= parentCatUnit.CountLinks(); ++i )
                            {
                                parentCatUnit.GetNthLinkInfo( i, ref linkListItemType, ref linkListItemRef );
                                if ( linkListItemType == ELinkListType.EUnitNameLinkList )
                                {
                                    LLUnitName unitNameLL = cat.GetUnitNameLinkList( linkListItemRef );
                                    for ( int j = 1, i_ub = unitNameLL.CountItems(); j <= i_ub; j++ )
                                    {
                                        String myUnitName = _object.UnitName;
                                        String vsItemName = unitNameLL.GetItemName( j );
                                        if ( myUnitName == vsItemName )
                                        {
                                            int itemStatus = Convert.ToInt32( unitNameLL.GetItemStatus( j ) );
                                            if ( itemStatus != Convert.ToInt32( LLUnitName.ELinkStatus.ENormal ) )
                                            {
                                                // Once set, the result stays 1; later entries with a
                                                // normal status do not reset it.
                                                _result = 1;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            return _result;
        }

        /// <summary>
        /// Returns the catalogue unit's DLT price type, or -1 when the object has no catalogue
        /// unit. With -1, WriteDLTType writes a DLTEntry with Id -1.
        /// </summary>
        public static int GetDLTTypeId( RoomObj _object )
        {
            int _result;
            Unit catUnit = _object.GetCatUnit();
            if ( catUnit != null )
            {
                _result = catUnit.DLTPriceType;
            }
            else
            {
                _result = -1;
            }
            return _result;
        }

        /// <summary>
        /// Reports whether the object's current width, depth and height all equal the catalogue's
        /// dimensions for its series. The order dimensions are compared when they are active, and
        /// the suggested dimensions otherwise. Without a catalogue unit the answer is false.
        /// </summary>
        public static bool IsFixedDims( RoomObj _object )
        {
            Distance currentW;
            Distance currentD;
            Distance currentH;
            currentW = new Distance( 0.0 );
            currentD = new Distance( 0.0 );
            currentH = new Distance( 0.0 );
            _object.GetSizes( ref currentW, ref currentD, ref currentH );
            Unit catUnit = _object.GetCatUnit();
            if ( catUnit != null )
            {
                Distance suggestedW;
                Distance suggestedD;
                Distance suggestedH;
                suggestedW = new Distance( 0.0 );
                suggestedD = new Distance( 0.0 );
                suggestedH = new Distance( 0.0 );
                int seriesId = _object.SeriesID;
                // The object's series ID selects which of the catalogue unit's dimension sets is
                // compared.
                if ( catUnit.GetOrderDimActive( seriesId ) )
                {
                    catUnit.GetOrderDims( seriesId, ref suggestedW, ref suggestedD, ref suggestedH );
                }
                else
                {
                    catUnit.GetSuggestedDims( seriesId, ref suggestedW, ref suggestedD, ref suggestedH );
                }
                if ( currentW == suggestedW && currentD == suggestedD && currentH == suggestedH )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the given ini file and returns the value of the given key in the ExportFilePath
        /// section, adding a trailing backslash when it is missing, so C:\Exports becomes
        /// C:\Exports\. It returns null when the file cannot be loaded, which MainEx reports as a
        /// missing ini file, and an empty value stays empty.
        /// </summary>
        public static String ReadExportPathFromIni( Room _object, String fullFilename, String property )
        {
            string _result = null;
            FileSpec exportFile = new FileSpec( fullFilename );
            PrefList preferences = new PrefList();
            if ( preferences.LoadPreferences( exportFile.ToString() ) )
            {
                _result = preferences.GetPrefString( "ExportFilePath", property, 1, 1 );
                // MidString is called with positions from 1 throughout this class, so position
                // StringLength picks the last character.
                if ( _result.StringLength() > 0 && _result.MidString( _result.StringLength(), 1 ) != @"\" )
                {
                    _result = new StringBuilder().Append( _result ).Append( @"\" ).ToString();
                }
                return _result; ;
            }
            return _result;
        }

        /// <summary>
        /// Turns free text into a file name. DeWhiteSpace runs first, then the characters &lt; &gt;
        /// : ? *, the quote and the code-1 character are removed. After that, /, \, | and any
        /// remaining space each become an underscore, so Kitchen/1 becomes Kitchen_1. CHAR34 and
        /// CHAR1 must already be set for the quote and code-1 character to be the ones removed.
        /// </summary>
        public static String ValidateFilename( Room _object, String input )
        {
            string _result = "";
            input = input.DeWhiteSpace();
            input = input.StripChar( "<" );
            input = input.StripChar( ">" );
            input = input.StripChar( ":" );
            input = input.StripChar( CHAR34 );
            input = input.StripChar( "?" );
            input = input.StripChar( "*" );
            input = input.StripChar( CHAR1 );
            int len = input.StringLength();
            // Characters are read one at a time from position 1.
            for ( int i = 1; i <= len; i++ )
            {
                String curChr = input.MidString( i, 1 );
                if ( curChr == "/" )
                {
                    _result += "_";
                }
                else if ( curChr == @"\" )
                {
                    _result += "_";
                }
                else if ( curChr == "|" )
                {
                    _result += "_";
                }
                else if ( curChr == " " )
                {
                    _result += "_";
                }
                else
                {
                    _result += curChr;
                }

            }
            return _result;
        }
        /// <summary>
        /// Escapes text for XML attribute values and element content. The &amp; is replaced first
        /// so that the ampersands of the later entities are not escaped again; a&lt;b&amp;c becomes
        /// a&amp;lt;b&amp;amp;c, and the euro sign becomes a numeric character reference.
        /// </summary>
        public static String ReplaceIllegalChars( Room _object, String str )
        {
            return str.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" ).Replace( CHAR39, "&apos;" ).Replace( CHAR34, "&quot;" ).Replace( "€", "&#8364;" );
        }

        public static bool WriteIndentation( Room _object, StreamWriter file, int indentation )
        {

            return true;
        }

        /// <summary>
        /// Opens an element with no attributes by passing a null attribute list.
        /// </summary>
        public static bool WriteStartElement( Room _object, StreamWriter file, int indentation, String name, bool addReturn )
        {
            LegacyArray<String> empty = null;
            return WriteStartElementAttr( _object, file, indentation, name, empty, addReturn );
        }

        /// <summary>
        /// Writes '&lt;name' and its attributes but not the closing '&gt;', so callers can finish
        /// the tag with '&gt;' or '/&gt;'. Attributes come as a flat list of name and value pairs,
        /// so the list needs an even count. Only the values are escaped, and each written piece
        /// then passes through Encode.
        /// </summary>
        public static bool WriteStartElementHelperAttr( Room _object, StreamWriter file, int indentation, String name, LegacyArray<String> attributes )
        {
            WriteIndentation( _object, file, indentation );
            file.Write( Encode( _object, "<" + name ) );
            if ( attributes != null )
            {
                // Names sit at odd positions from 1 and each value sits at the position after its
                // name.
                for ( int i = 1; i <= attributes.Count(); i = i + 2 )
                {
                    file.Write( Encode( _object, " " + attributes[ i ] + "=" + CHAR34 + ReplaceIllegalChars( _object, attributes[ i + 1 ] ) + CHAR34 ) );
                }
            }
            return true;
        }

        /// <summary>
        /// Passes each character of str through EncodeChar and joins the results. Every piece of
        /// markup and text written to the file goes through here, so EncodeChars must be built
        /// first.
        /// </summary>
        public static String Encode( Room _object, String str )
        {
            string _result = string.Empty;
            for ( int i = 0; i < str.StringLength(); i++ )
            {
                _result += EncodeChar( _object, str.Substring( i, 1 ) );
            }
            return _result;
        }
        /// <summary>
        /// Dictionary-based form of Encode: characters found in chars are replaced by their mapped
        /// character and all others are copied. It depends on GenerateEncodeChars2 having filled
        /// chars.
        /// </summary>
        public static String Encode2( Room _object, String str )
        {
            StringBuilder builder = new StringBuilder();
            String input = str;
            for ( Int32 j = 0; j < input.Length; j++ )
            {
                // Look for the char in the dictionary
                char letter = input[ j ];
                if ( chars.ContainsKey( letter ) == true )
                {
                    builder.Append( chars[ letter ] );
                }
                else
                {
                    builder.Append( letter );
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Maps one character through EncodeChars. Codes above 127 are folded with 256 - (code -
        /// 128), so 200 becomes 184 and 255 becomes 129. A code of 385 or more folds below zero and
        /// is returned unchanged, and an empty table entry also leaves the character unchanged.
        /// </summary>
        public static String EncodeChar( Room _object, String str )
        {
            int ascii = str.Ascii();
            if ( ascii > 127 )
            {
                ascii = 256 - ( ascii - 128 );
            }
            if ( ascii < 0 )
            {
                return str;
            }
            else
            {
                string outChar = EncodeChars[ ascii ];
                if ( outChar?.Length == 0 )
                {
                    outChar = str;
                }
                return outChar;
            }
        }

        /// <summary>
        /// Fills chars by pairing each character of inChars with the character at the same position
        /// in outChars.
        /// </summary>
        private static bool GenerateEncodeChars2( Room _object )
        {
            string inChars = "\"ABCDEFGHIJKLMNOPQRSTUVWXYZÖÄÅabcdefghijklmnopqrstuvwxyzöäå0123456789<>/\\=@#.,";
            string outChars = "väWz>q3ub,=O\\yÖCrwe@hiYcF0DXot6mV7.BRIöKÅ84ZGnQNs2#jMTLdHÄ5påJlfA1Pa<ES/9kUgx\"";

            for ( int i = 0; i < inChars.Length; i++ )
            {
                chars.Add( inChars[ i ], outChars[ i ] );
            }
            return true;
        }

        /// <summary>
        /// Builds EncodeChars in two steps. It first appends 500 empty entries, then stores
        /// outChars[i] at the folded code of inChars[i]. The folding matches EncodeChar's, so
        /// lookups land on the same slots, and the two strings are read in parallel, so their
        /// lengths must match. Later calls append more empty entries but rewrite the same low slots
        /// with the same values.
        /// </summary>
        public static bool GenerateEncodeChars( Room _object )
        {
            string inChars = CHAR34 + "ABCDEFGHIJKLMNOPQRSTUVWXYZÖÄÅabcdefghijklmnopqrstuvwxyzöäå0123456789<>/\\=@#.,";
            string outChars = "väWz>q3ub,=O\\yÖCrwe@hiYcF0DXot6mV7.BRIöKÅ84ZGnQNs2#jMTLdHÄ5påJlfA1Pa<ES/9kUgx" + CHAR34;
            int i = 1;
            // Folded codes for characters up to 384 never exceed 256, so 500 slots cover every
            // index the folding produces.
            while ( i <= 500 )
            {
                EncodeChars.Add( string.Empty );
                ++i;
            }
            i = 0;
            while ( i < inChars.StringLength() )
            {
                String temp1 = inChars.Substring( i, 1 );
                int ascii = temp1.Ascii();
                if ( ascii > 127 )
                {
                    ascii = 256 - ( ascii - 128 );
                }
                EncodeChars[ ascii ] = outChars.Substring( i, 1 );
                ++i;
            }
            return true;
        }

        /// <summary>
        /// Writes the opening tag with its attributes and closes it with '&gt;'.
        /// </summary>
        public static bool WriteStartElementAttr( Room _object, StreamWriter file, int indentation, String name, LegacyArray<String> attributes, bool addReturn )
        {
            _ = WriteStartElementHelperAttr( _object, file, indentation, name, attributes );
            file.Write( Encode( _object, ">" ) );
            return true;
        }

        /// <summary>
        /// Writes the closing tag &lt;/name&gt; through Encode.
        /// </summary>
        public static bool WriteEndElement( Room _object, StreamWriter file, int indentation, String name )
        {
            _ = WriteIndentation( _object, file, indentation );
            file.Write( Encode( _object, "</" + name + ">" ) );
            return true;
        }

        /// <summary>
        /// Writes a complete element without attributes.
        /// </summary>
        public static bool WriteElement( Room _object, StreamWriter file, int indentation, String name, String content )
        {
            LegacyArray<String> empty = null;
            return WriteElementAttr( _object, file, indentation, name, empty, content );
        }

        /// <summary>
        /// Writes a complete element. Non-empty content is escaped, encoded and wrapped in start
        /// and end tags. Empty content gives a self-closing element such as &lt;X/&gt;, so an empty
        /// value never produces an empty start and end pair.
        /// </summary>
        public static bool WriteElementAttr( Room _object, StreamWriter file, int indentation, String name, LegacyArray<String> attributes, String content )
        {
            if ( content.StringLength() > 0 )
            {
                _ = WriteStartElementAttr( _object, file, indentation, name, attributes, false );
                file.Write( Encode( _object, ReplaceIllegalChars( _object, content ) ) );
                _ = WriteEndElement( _object, file, 0, name );
            }
            else
            {
                _ = WriteStartElementHelperAttr( _object, file, indentation, name, attributes );
                file.Write( Encode( _object, "/>" ) );
            }
            return true;

        }

        /// <summary>
        /// Returns false when the name contains /, \, a double quote or *; any other text passes,
        /// including an empty name.
        /// </summary>
        public static bool IsFilenameOk( Room _object, String filename )
        {
            int len = filename.StringLength();
            for ( int i = 1; i <= len; ++i )
            {
                if ( ( filename.MidString( i, 1 ) == "/" ) || ( filename.MidString( i, 1 ) == @"\" ) || ( filename.MidString( i, 1 ) == CHAR34 ) || filename.MidString( i, 1 ) == "*" )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects the objects to export at top level: unit and graphic objects with a positive
        /// list position on a visible layer. A sub-item qualifies only when its parent exists and
        /// is itself unlisted or hidden, because the sub-items of exported parents are written
        /// through WriteUnit's recursion. A sub-item whose parent object is null is left out.
        /// </summary>
        public static bool GetTopLevelUnits( Room _object, LegacyArray<RoomObj> units )
        {
            int roomObjCount = _object.CountObjects();
            for ( int i = 1; i <= roomObjCount; ++i )
            {
                RoomObj roomObj = _object.GetNthObject( i );
                if ( roomObj != null )
                {
                    if ( ( roomObj.ObjectClass == EObjectClass.EUnitObj ) || ( roomObj.ObjectClass == EObjectClass.EGraphicObj ) )
                    {
                        if ( roomObj.ObjectListPos > 0 && roomObj.ObjectsLayerVisibility )
                        {
                            RoomObj topLevelRoomObj = roomObj.GetParentObject();
                            if ( !roomObj.IsSubItem() || ( topLevelRoomObj != null && ( topLevelRoomObj.ObjectListPos <= 0 || !topLevelRoomObj.ObjectsLayerVisibility ) ) )
                            {
                                units.AddItem( roomObj );
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a list element with one child per entry, each carrying its Index from 1. Empty
        /// entries become self-closing children, and an array with no entries writes nothing at
        /// all.
        /// </summary>
        public static bool WriteStringArray( Room _object, StreamWriter file, int indentation, String listName, String entryName, LegacyArray<String> entries )
        {
            if ( entries.Count() > 0 )
            {
                _ = WriteStartElement( _object, file, indentation, listName, true );

                for ( int i = 1; i <= entries.Count(); ++i )
                {
                    LegacyArray<String> attributes = new LegacyArray<String>();
                    attributes.AddItem( "Index" );
                    attributes.AddItem( Convert.ToString( i ) );
                    // Each entry carries its position as an Index attribute pair.
                    _ = WriteElementAttr( _object, file, indentation + 1, entryName, attributes, entries[ i ] );
                }
                _ = WriteEndElement( _object, file, indentation, listName );
            }
            return true;
        }

        /// <summary>
        /// Each series gets the undated tables first, then the tables of each date range.
        /// </summary>
        public static LegacyArray<PriceTableList> GetPriceTables( Room _object, RoomObj roomObj )
        {
            // An empty array comes back when roomObj or its catalogue unit is missing.
            LegacyArray<PriceTableList> priceTableLists = new LegacyArray<PriceTableList>();
            if ( roomObj != null )
            {
                Unit catUnit = roomObj.GetCatUnit();
                if ( catUnit != null )
                {
                    int seriesId = roomObj.SeriesID;
                    int dateRangeCount = catUnit.CountDateRanges( seriesId );
                    LegacyArray<PriceTableList> priceTableLists2 = new LegacyArray<PriceTableList>();
                    // The non-dated table ID fetches the tables without a date range; the dated
                    // ranges are then queried by ID from 1 up to the range count.
                    priceTableLists2 = GetPriceTablesInDateRange( _object, catUnit, seriesId, Convert.ToInt32( Constants.kcgNonDatedTableID ) );
                    for ( int i = 1; i <= priceTableLists2.Count(); ++i )
                    {
                        priceTableLists.AddItem( priceTableLists2[ i ] );
                    }
                    int rangeId = 1;
                    LegacyArray<PriceTableList> priceTableListInDateRange = new LegacyArray<PriceTableList>();
                    while ( rangeId <= dateRangeCount )
                    {
                        priceTableListInDateRange = GetPriceTablesInDateRange( _object, catUnit, seriesId, rangeId );
                        for ( int i = 1; i <= priceTableListInDateRange.Count(); ++i )
                        {
                            priceTableLists.AddItem( priceTableListInDateRange[ i ] );
                        }
                        ++rangeId;
                    }
                }
            }
            return priceTableLists;
        }

        /// <summary>
        /// Queries price tables for the series and date range in a fixed order: normal, alternative
        /// and material tables for stage 1, then the same three for stage 2 and stage 3. Empty
        /// lists are dropped, so a list's position does not tell its type. WriteDLTTypeForUnit
        /// looks only at the first list kept.
        /// </summary>
        public static LegacyArray<PriceTableList> GetPriceTablesInDateRange( Room _object, Unit catUnit, int seriesID, int dateRangeID )
        {
            LegacyArray<PriceTableList> priceTableRet = new LegacyArray<PriceTableList>();

            PriceTableList priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EPriceTable, EPriceStageType.EPriceStage1, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EAlternativePriceTable, EPriceStageType.EPriceStage1, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EMaterialTable, EPriceStageType.EPriceStage1, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EPriceTable, EPriceStageType.EPriceStage2, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EAlternativePriceTable, EPriceStageType.EPriceStage2, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EMaterialTable, EPriceStageType.EPriceStage2, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EPriceTable, EPriceStageType.EPriceStage3, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EAlternativePriceTable, EPriceStageType.EPriceStage3, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            priceTables = catUnit.GetPriceTables( seriesID, EPriceTableType.EMaterialTable, EPriceStageType.EPriceStage3, dateRangeID );
            if ( priceTables.Count() > 0 )
            {
                priceTableRet.AddItem( priceTables );
            }
            return priceTableRet;
        }
        /// <summary>
        /// Writes one Unit element and, through recursion, its sub-items. Non-priced items and
        /// objects with ObjectRef 0 are skipped together with everything below them. The children
        /// follow a fixed order: DLT defaults (top level only), the unit's own DLT type,
        /// description, dimensions, coordinates, annotation, orientation, prices, catalogue,
        /// parameter replacements and sub-units.
        /// </summary>
        public static bool WriteUnit( Room _object, StreamWriter file, int indentation, RoomObj roomObj, int level )
        {
            bool addUnit = !roomObj.IsNonPricedItem;
            if ( addUnit )
            {
                int objectRef = roomObj.ObjectRef;
                bool addUnitRef = objectRef != 0;
                if ( addUnitRef )
                {
                    int structureNumber = GetStructureNumber( roomObj );
                    LegacyArray<PriceTableList> priceTables = new LegacyArray<PriceTableList>();
                    priceTables = GetPriceTables( _object, roomObj );
                    // A structure number of 0 together with price tables marks a report item. Its
                    // structure number is replaced by the report category value, so category 3
                    // gives 2003.
                    bool isReport = structureNumber == 0 && priceTables.Count() > 0;
                    if ( isReport )
                    {
                        structureNumber = GetReportCategoryValue( roomObj );
                    }
                    LegacyArray<String> unitAttrs = new LegacyArray<String>();
                    unitAttrs.AddItem( "Id" );
                    unitAttrs.AddItem( Convert.ToString( objectRef ) );
                    unitAttrs.AddItem( "OrderCode" );
                    unitAttrs.AddItem( roomObj.OrderCode );
                    unitAttrs.AddItem( "Name" );
                    unitAttrs.AddItem( roomObj.UnitName );
                    unitAttrs.AddItem( "StructureNumber" );
                    unitAttrs.AddItem( Convert.ToString( structureNumber ) );
                    unitAttrs.AddItem( "Index" );
                    unitAttrs.AddItem( roomObj.ObjectLinkIndex );
                    unitAttrs.AddItem( "InstallUnits" );
                    unitAttrs.AddItem( Convert.ToString( GetInstallUnits( roomObj ) ) );
                    unitAttrs.AddItem( "ManufacturingUnits" );
                    unitAttrs.AddItem( Convert.ToString( GetManufacturingUnits( roomObj ) ) );
                    unitAttrs.AddItem( "CargoUnits" );
                    unitAttrs.AddItem( Convert.ToString( GetCargoUnits( roomObj ) ) );
                    unitAttrs.AddItem( "Qty" );
                    unitAttrs.AddItem( Convert.ToString( roomObj.ObjectQuantity ) );
                    unitAttrs.AddItem( "Handedness" );
                    // Handing is resolved through the sub-item and parent rules, then translated
                    // to the export letters. When a text rule applies, this call advances the
                    // parent's handing counter.
                    unitAttrs.AddItem( GetFinnishUnitHanding( _object, GetObjectHanding( roomObj ) ) );
                    unitAttrs.AddItem( "SortCategory" );
                    unitAttrs.AddItem( Convert.ToString( roomObj.SortCategory ) );
                    unitAttrs.AddItem( "LinkType" );
                    unitAttrs.AddItem( Convert.ToString( GetLinkType( roomObj ) ) );
                    unitAttrs.AddItem( "IsGraphicItem" );
                    unitAttrs.AddItem( AsString( roomObj.IsGraphicItem() ) );
                    unitAttrs.AddItem( "HasPriceTables" );
                    unitAttrs.AddItem( AsString( priceTables.Count() > 0 ) );
                    // The Unit element stays open until the sub-units are written, so all later
                    // children nest inside it.
                    _ = WriteStartElementAttr( _object, file, indentation, "Unit", unitAttrs, true );

                    DLTBlock dltBlock = roomObj.GetObjectDLTBlockObj();
                    // Only level 0 writes the full list of DLT defaults, checked against the
                    // unit's price tables; sub-units get only their own DLT type.
                    bool isTopLevel = level == 0;
                    if ( isTopLevel )
                    {
                        WriteDLTTypeDefaultsForUnit( _object, file, indentation + 1, dltBlock, priceTables );
                    }
                    int dltType = GetDLTTypeId( roomObj );
                    // The unit's own DLT type comes from its catalogue price type; a missing
                    // catalogue unit gives id -1 and index -1.
                    WriteDLTType( _object, file, indentation + 1, dltBlock, dltType, GetDLTTypeIndex( dltBlock, dltType ) );

                    // An empty description gives a self-closing Description element.
                    WriteElement( _object, file, indentation + 1, "Description", roomObj.Description );
                    Distance unitWidth = new Distance( 0.0 );
                    Distance unitDepth = new Distance( 0.0 );
                    Distance unitHeight = new Distance( 0.0 );
                    roomObj.GetSizes( ref unitWidth, ref unitDepth, ref unitHeight );
                    LegacyArray<String> dimsAttrs = new LegacyArray<String>();
                    dimsAttrs.AddItem( "IsFixed" );
                    dimsAttrs.AddItem( AsString( IsFixedDims( roomObj ) ) );
                    _ = WriteStartElementAttr( _object, file, indentation + 1, "Dimensions", dimsAttrs, true );
                    // Distances are written with two decimals followed by three zeros, so 600
                    // becomes 600.00000 and 12.5 becomes 12.50000.
                    _ = WriteElement( _object, file, indentation + 2, "X", unitWidth.DistanceValue.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "Y", unitDepth.DistanceValue.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "Z", unitHeight.DistanceValue.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteEndElement( _object, file, indentation + 1, "Dimensions" );

                    Distance x;
                    Distance y;
                    Distance z;
                    x = new Distance( 0.0 );
                    y = new Distance( 0.0 );
                    z = new Distance( 0.0 );
                    roomObj.GetObjectPos( ref x, ref y, ref z );
                    LegacyArray<String> posAttrs = new LegacyArray<String>();
                    _ = WriteStartElementAttr( _object, file, indentation + 1, "Coordinates", posAttrs, true );
                    _ = WriteElement( _object, file, indentation + 2, "X", x.DistanceValue.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "Y", y.DistanceValue.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "Z", z.DistanceValue.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteEndElement( _object, file, indentation + 1, "Coordinates" );

                    _ = WriteElement( _object, file, indentation + 1, "AnnotationNumber", roomObj.Annotation );
                    double x2 = Convert.ToInt32( 0 );
                    double y2 = Convert.ToInt32( 0 );
                    double z2 = Convert.ToInt32( 0 );
                    roomObj.GetObjectOrientation( ref x2, ref y2, ref z2 );
                    LegacyArray<String> orientationAttrs = new LegacyArray<String>();
                    _ = WriteStartElementAttr( _object, file, indentation + 1, "Orientation", orientationAttrs, true );
                    // Orientation values keep five real decimals, unlike the padded distances.
                    _ = WriteElement( _object, file, indentation + 2, "X", x2.ToString( "F5", CultureInfo.InvariantCulture ) );
                    _ = WriteElement( _object, file, indentation + 2, "Y", y2.ToString( "F5", CultureInfo.InvariantCulture ) );
                    _ = WriteElement( _object, file, indentation + 2, "Z", z2.ToString( "F5", CultureInfo.InvariantCulture ) );
                    _ = WriteEndElement( _object, file, indentation + 1, "Orientation" );

                    LegacyArray<String> pricesAttrs = new LegacyArray<String>();
                    pricesAttrs.AddItem( "VAT" );
                    // VAT uses the same form of two decimals followed by three zeros.
                    pricesAttrs.AddItem( roomObj.VAT.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteStartElementAttr( _object, file, indentation + 1, "Prices", pricesAttrs, true );

                    double surcharge = Convert.ToDouble( roomObj.SurchargePrice );
                    // Retail is the VAT-inclusive retail price with the VAT percentage divided
                    // out, plus the surcharge price.
                    double retail = Convert.ToDouble( roomObj.RetailIncVatPrice ) / ( 1 + ( roomObj.VAT / 100 ) ) + surcharge;
                    _ = WriteElement( _object, file, indentation + 2, "Retail", retail.ToString( "F5", CultureInfo.InvariantCulture ) );
                    // Basic and Trade go through Convert.ToString with the invariant culture, like
                    // the other formatted values.
                    _ = WriteElement( _object, file, indentation + 2, "Basic", Convert.ToString( roomObj.BasicPrice, CultureInfo.InvariantCulture ) );
                    _ = WriteElement( _object, file, indentation + 2, "Trade", Convert.ToString( roomObj.TradePrice, CultureInfo.InvariantCulture ) );
                    _ = WriteEndElement( _object, file, indentation + 1, "Prices" );

                    // Writes nothing when the object has no catalogue reference or no catalogue.
                    _ = WriteCatalogue( _object, file, indentation + 1, roomObj.GetObjectsCatRef() );
                    int numReplacements = roomObj.CountParameterReplacements();
                    // The ParameterReplacements wrapper appears only when there is at least one
                    // replacement. Each value uses the distance format and carries its parameter
                    // reference as ParameterId.
                    bool addRep = numReplacements > 0;
                    if ( addRep )
                    {
                        _ = WriteStartElement( _object, file, indentation + 1, "ParameterReplacements", true );
                        for ( int j = 1; j <= numReplacements; ++j )
                        {
                            int parameterRef = 0;
                            Distance value = new Distance( 0.0 );
                            roomObj.GetNthParameterReplacement( j, ref parameterRef, ref value );
                            LegacyArray<String> parRepAttrs = new LegacyArray<String>();
                            parRepAttrs.AddItem( "ParameterId" );
                            parRepAttrs.AddItem( Convert.ToString( parameterRef ) );
                            _ = WriteElementAttr( _object, file, indentation + 2, "ParameterReplacement", parRepAttrs, value.DistanceValue.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                        }
                        _ = WriteEndElement( _object, file, indentation + 1, "ParameterReplacements" );
                    }

                    LegacyArray<RoomObj> subUnits = roomObj.GetSubItems();
                    bool addSubUnits = subUnits.Count() > 0;
                    if ( addSubUnits )
                    {
                        // Sub-units recurse with level + 1, so they never write DLT defaults.
                        _ = WriteUnits( _object, file, indentation + 1, subUnits, level + 1 );
                    }
                    _ = WriteEndElement( _object, file, indentation, "Unit" );
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps the given objects in a Units element and skips null entries; an empty array still
        /// writes the wrapper as an opening and closing pair.
        /// </summary>
        public static bool WriteUnits( Room _object, StreamWriter file, int indentation, LegacyArray<RoomObj> roomObjs, int level )
        {
            _ = WriteStartElement( _object, file, indentation, "Units", true );
            for ( int i = 1; i <= roomObjs.Count(); ++i )
            {
                if ( roomObjs[ i ] != null )
                {
                    _ = WriteUnit( _object, file, indentation + 1, roomObjs[ i ], level );
                }
            }
            _ = WriteEndElement( _object, file, indentation, "Units" );
            return true;
        }

        /// <summary>
        /// Writes a DLTType element with its id, index and description, one DLTEntry child and a
        /// Colours list. A dltTypeIndex of -1 means the type is not in the block, which leaves the
        /// description empty and drops Colours. A dltTypeId of -1 skips the entry lookup and writes
        /// a DLTEntry with Id -1 and no content.
        /// </summary>
        public static bool WriteDLTType( Room _object, StreamWriter file, int indentation, DLTBlock dltBlock, int dltTypeId, int dltTypeIndex )
        {
            LegacyArray<String> unitAttrs = new LegacyArray<String>();
            unitAttrs.AddItem( "Id" );
            unitAttrs.AddItem( Convert.ToString( dltTypeId ) );
            unitAttrs.AddItem( "Index" );
            unitAttrs.AddItem( Convert.ToString( dltTypeIndex ) );
            unitAttrs.AddItem( "Description" );
            // The description is requested only when the type exists in the block.
            if ( dltTypeIndex > -1 )
            {
                unitAttrs.AddItem( dltBlock.GetDLTTypeDescription( dltTypeId ) );
            }
            else
            {
                unitAttrs.AddItem( string.Empty );
            }
            _ = WriteStartElementAttr( _object, file, indentation, "DLTType", unitAttrs, true );

            LegacyArray<String> dltTypeAttrs = new LegacyArray<String>();
            DLTEntry dltType = null;
            if ( dltTypeId != -1 )
            {
                dltType = dltBlock.GetDLTEntry( dltTypeId );
            }
            dltTypeAttrs.AddItem( "Id" );
            if ( dltType != null )
            {
                dltTypeAttrs.AddItem( Convert.ToString( dltType.EntryID ) );
                _ = WriteElementAttr( _object, file, indentation + 1, "DLTEntry", dltTypeAttrs, dltType.EntryName );
            }
            else
            {
                dltTypeAttrs.AddItem( "-1" );
                _ = WriteElementAttr( _object, file, indentation + 1, "DLTEntry", dltTypeAttrs, string.Empty );
            }
            if ( dltTypeIndex > -1 )
            {
                _ = WriteStartElement( _object, file, indentation + 1, "Colours", true );
                int nthColourLink = 1;
                int numColourLinks = dltBlock.CountDLTColourLinks( dltTypeId );
                if ( numColourLinks != 0 )
                {
                    while ( nthColourLink <= numColourLinks )
                    {
                        LegacyArray<String> colourAttrs = new LegacyArray<String>();
                        // Each colour link is fetched by its position from 1, and its ID is then
                        // the key for the material ID, the colour-link description and the
                        // material description.
                        int colourLinkId = dltBlock.GetNthDLTColourLink( dltTypeId, nthColourLink );
                        colourAttrs.AddItem( "Index" );
                        colourAttrs.AddItem( Convert.ToString( nthColourLink ) );
                        colourAttrs.AddItem( "Id" );
                        colourAttrs.AddItem( Convert.ToString( dltBlock.GetDLTMaterialID( colourLinkId ) ) );
                        colourAttrs.AddItem( "Type" );
                        colourAttrs.AddItem( dltBlock.GetDLTColourLinkDescription( colourLinkId ) );
                        _ = WriteElementAttr( _object, file, indentation + 2, "Colour", colourAttrs, dltBlock.GetDLTMaterialDescription( colourLinkId ) );
                        ++nthColourLink;
                    }
                }
                _ = WriteEndElement( _object, file, indentation + 1, "Colours" );
            }
            _ = WriteEndElement( _object, file, indentation, "DLTType" );
            return true;
        }
        /// <summary>
        /// Writes the same output as WriteDLTType and adds PartOfPriceTable="true" when a table in
        /// the first kept price list has this DLT type. Here the entry is looked up for every id,
        /// including -1.
        /// </summary>
        public static bool WriteDLTTypeForUnit( Room _object, StreamWriter file, int indentation, DLTBlock dltBlock, int dltTypeId, int dltTypeIndex, LegacyArray<PriceTableList> priceTableLists )
        {
            LegacyArray<String> unitAttrs = new LegacyArray<String>();
            unitAttrs.AddItem( "Id" );
            unitAttrs.AddItem( Convert.ToString( dltTypeId ) );
            unitAttrs.AddItem( "Index" );
            unitAttrs.AddItem( Convert.ToString( dltTypeIndex ) );
            unitAttrs.AddItem( "Description" );
            if ( dltTypeIndex > -1 )
            {
                unitAttrs.AddItem( dltBlock.GetDLTTypeDescription( dltTypeId ) );
            }
            else
            {
                unitAttrs.AddItem( string.Empty );
            }
            // With no price tables, the PartOfPriceTable attribute is never added.
            if ( priceTableLists.Count() > 0 )
            {
                PriceTableList priceTables = priceTableLists[ 1 ];
                int nthPriceTable = 0;
                bool found = Convert.ToBoolean( false );
                // Every table returned for positions 0 through Count is checked, null results are
                // skipped, and a match sets found.
                while ( nthPriceTable <= priceTables.Count() )
                {
                    PriceTable priceTable = priceTables.GetNthPriceTable( nthPriceTable );
                    if ( priceTable != null )
                    {
                        int priceTableDltType = priceTable.DLTType;
                        if ( dltTypeId == priceTableDltType )
                        {
                            found = true;
                        }
                    }
                    ++nthPriceTable;
                }
                if ( found )
                {
                    unitAttrs.AddItem( "PartOfPriceTable" );
                    unitAttrs.AddItem( "true" );
                }
            }
            _ = WriteStartElementAttr( _object, file, indentation, "DLTType", unitAttrs, true );

            LegacyArray<String> dltTypeAttrs = new LegacyArray<String>();
            DLTEntry dltType = dltBlock.GetDLTEntry( dltTypeId );
            dltTypeAttrs.AddItem( "Id" );
            if ( dltType != null )
            {
                dltTypeAttrs.AddItem( Convert.ToString( dltType.EntryID ) );
                _ = WriteElementAttr( _object, file, indentation + 1, "DLTEntry", dltTypeAttrs, dltType.EntryName );
            }
            else
            {
                dltTypeAttrs.AddItem( "-1" );
                _ = WriteElementAttr( _object, file, indentation + 1, "DLTEntry", dltTypeAttrs, string.Empty );
            }
            if ( dltTypeIndex > -1 )
            {
                _ = WriteStartElement( _object, file, indentation + 1, "Colours", true );
                int nthColourLink = 1;
                int numColourLinks = dltBlock.CountDLTColourLinks( dltTypeId );
                if ( numColourLinks != 0 )
                {
                    while ( nthColourLink <= numColourLinks )
                    {
                        LegacyArray<String> colourAttrs = new LegacyArray<String>();
                        int colourLinkId = dltBlock.GetNthDLTColourLink( dltTypeId, nthColourLink );
                        colourAttrs.AddItem( "Index" );
                        colourAttrs.AddItem( Convert.ToString( nthColourLink ) );
                        colourAttrs.AddItem( "Id" );
                        colourAttrs.AddItem( Convert.ToString( dltBlock.GetDLTMaterialID( colourLinkId ) ) );
                        colourAttrs.AddItem( "Type" );
                        colourAttrs.AddItem( dltBlock.GetDLTColourLinkDescription( colourLinkId ) );
                        _ = WriteElementAttr( _object, file, indentation + 2, "Colour", colourAttrs, dltBlock.GetDLTMaterialDescription( colourLinkId ) );
                        ++nthColourLink;
                    }
                }
                _ = WriteEndElement( _object, file, indentation + 1, "Colours" );
            }
            _ = WriteEndElement( _object, file, indentation, "DLTType" );
            return true;
        }

        /// <summary>
        /// Writes a DLTTypeDefaults list with one DLTType per entry in the block, passing each
        /// entry's position from 1 as its index; a null block writes nothing. MainEx uses it for
        /// the room's default block.
        /// </summary>
        public static bool WriteDLTTypeDefaults( Room _object, StreamWriter file, int indentation, DLTBlock dltBlock )
        {
            if ( dltBlock != null )
            {
                _ = WriteStartElement( _object, file, indentation, "DLTTypeDefaults", true );
                for ( int i = 1; i <= dltBlock.CountDLTEntries(); ++i )
                {
                    _ = WriteDLTType( _object, file, indentation + 1, dltBlock, dltBlock.GetNthDLTTypeID( i ), i );
                }
                _ = WriteEndElement( _object, file, indentation, "DLTTypeDefaults" );
            }
            return true;
        }
        /// <summary>
        /// Unit-level form, used by WriteUnit for top-level units, which also marks each type found
        /// in the unit's price tables.
        /// </summary>
        public static bool WriteDLTTypeDefaultsForUnit( Room _object, StreamWriter file, int indentation, DLTBlock dltBlock, LegacyArray<PriceTableList> priceTableLists )
        {
            if ( dltBlock != null )
            {
                _ = WriteStartElement( _object, file, indentation, "DLTTypeDefaults", true );
                for ( int i = 1; i <= dltBlock.CountDLTEntries(); ++i )
                {
                    _ = WriteDLTTypeForUnit( _object, file, indentation + 1, dltBlock, dltBlock.GetNthDLTTypeID( i ), i, priceTableLists );
                }
                _ = WriteEndElement( _object, file, indentation, "DLTTypeDefaults" );
            }
            return true;
        }
        /// <summary>
        /// Writes the room's general texts and leaves out empty values, but keeps each text's
        /// original position as Index. Texts at positions 1 and 3 give Index 1 and 3 with no 2. The
        /// wrapper is always written.
        /// </summary>
        public static bool WriteGeneralTexts( Room _object, StreamWriter file, int indentation )
        {
            _ = WriteStartElement( _object, file, indentation, "GeneralTexts", true );
            for ( int i = 1, i_ub = _object.CountGeneralText(); i <= i_ub; i++ )
            {
                string text_title = _object.GetNthGeneralTextTitle( i );
                string text_value = _object.GetNthGeneralTextValue( i );
                if ( text_value.StringLength() > 0 )
                {
                    LegacyArray<String> unitAttrs = new LegacyArray<String>();
                    unitAttrs.AddItem( "Index" );
                    unitAttrs.AddItem( Convert.ToString( i ) );
                    unitAttrs.AddItem( "Title" );
                    unitAttrs.AddItem( text_title );
                    _ = WriteElementAttr( _object, file, indentation + 1, "GeneralText", unitAttrs, text_value );
                }
            }
            _ = WriteEndElement( _object, file, indentation, "GeneralTexts" );
            return true;
        }

        /// <summary>
        /// Writes a CatalogueId element with the catalogue's long name and version as attributes; a
        /// null reference or null catalogue writes nothing.
        /// </summary>
        public static bool WriteCatalogue( Room _object, StreamWriter file, int indentation, CatRef catRef )
        {
            if ( catRef != null )
            {
                Catalogue cat = catRef.GetCat();
                if ( cat != null )
                {
                    LegacyArray<String> unitAttrs = new LegacyArray<String>();
                    unitAttrs.AddItem( "Name" );
                    unitAttrs.AddItem( cat.CatLongName );
                    unitAttrs.AddItem( "Version" );
                    unitAttrs.AddItem( cat.CatalogueVersion );
                    // The catalogue's unique ID is the element content, not an attribute.
                    _ = WriteElementAttr( _object, file, indentation + 1, "CatalogueId", unitAttrs, Convert.ToString( cat.CatalogueUniqueID ) );
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the dealer's name, email and VAT number as attributes, then the six address lines
        /// and the three phone numbers as indexed lists. Blank lines keep their slot as
        /// self-closing children, because WriteStringArray skips only an array with no entries.
        /// </summary>
        public static bool WriteDealer( Room _object, StreamWriter file, int indentation )
        {
            string address;
            string address2;
            string address3;
            string address4;
            string address5;
            string address6;
            string businessPhone;
            string faxPhone;
            string mobilePhone;
            address = string.Empty;
            address2 = string.Empty;
            address3 = string.Empty;
            address4 = string.Empty;
            address5 = string.Empty;
            address6 = string.Empty;
            businessPhone = string.Empty;
            faxPhone = string.Empty;
            mobilePhone = string.Empty;
            // Both calls fill the locals through ref. The locals start empty, so values that stay
            // unset are written as empty elements.
            _object.GetDealerMainAddress( ref address, ref address2, ref address3, ref address4, ref address5, ref address6 );
            _object.GetDealerPhoneNums( ref businessPhone, ref faxPhone, ref mobilePhone );
            LegacyArray<String> unitAttrs = new LegacyArray<String>();
            unitAttrs.AddItem( "Name" );
            unitAttrs.AddItem( _object.DealerName );
            unitAttrs.AddItem( "Email" );
            unitAttrs.AddItem( _object.DealerEmail );
            unitAttrs.AddItem( "VatNum" );
            unitAttrs.AddItem( _object.DealerVatNum );
            _ = WriteStartElementAttr( _object, file, indentation, "Dealer", unitAttrs, true );

            LegacyArray<String> addrs = new LegacyArray<String>();
            addrs.AddItem( address );
            addrs.AddItem( address2 );
            addrs.AddItem( address3 );
            addrs.AddItem( address4 );
            addrs.AddItem( address5 );
            addrs.AddItem( address6 );
            _ = WriteStringArray( _object, file, indentation + 1, "Addresses", "Address", addrs );
            LegacyArray<String> phones = new LegacyArray<String>();
            phones.AddItem( businessPhone );
            phones.AddItem( faxPhone );
            phones.AddItem( mobilePhone );
            _ = WriteStringArray( _object, file, indentation + 1, "PhoneNumbers", "Number", phones );
            _ = WriteEndElement( _object, file, indentation, "Dealer" );
            return true;
        }

        /// <summary>
        /// Writes the customer's reference, four phone numbers and email as attributes, then the
        /// two name lines, the address and the delivery address as indexed lists. An address array
        /// with no entries produces no list element.
        /// </summary>
        public static bool WriteCustomer( Room _object, StreamWriter file, int indentation )
        {
            LegacyArray<String> unitAttrs = new LegacyArray<String>();
            unitAttrs.AddItem( "Reference" );
            unitAttrs.AddItem( _object.CustomerRef );
            unitAttrs.AddItem( "BusinessPhone" );
            unitAttrs.AddItem( _object.GetCustomerPhoneNumber( Room.EPhoneType.EBusinessPhone ) );
            unitAttrs.AddItem( "HomePhone" );
            unitAttrs.AddItem( _object.GetCustomerPhoneNumber( Room.EPhoneType.EHomePhone ) );
            unitAttrs.AddItem( "Fax" );
            unitAttrs.AddItem( _object.GetCustomerPhoneNumber( Room.EPhoneType.EFax ) );
            unitAttrs.AddItem( "Mobile" );
            unitAttrs.AddItem( _object.GetCustomerPhoneNumber( Room.EPhoneType.EMobilePhone ) );
            unitAttrs.AddItem( "Email" );
            unitAttrs.AddItem( _object.GetCustomerEmailAddress( Room.EEmailType.EUnknownEmailType ) );
            _ = WriteStartElementAttr( _object, file, indentation, "Customer", unitAttrs, true );

            LegacyArray<String> names = new LegacyArray<String>();
            names.AddItem( _object.CustomerName );
            names.AddItem( _object.CustomerName2 );
            _ = WriteStringArray( _object, file, indentation + 1, "Names", "Name", names );
            _ = WriteStringArray( _object, file, indentation + 1, "Addresses", "Address", _object.GetCustomerAddress() );
            _ = WriteStringArray( _object, file, indentation + 1, "DeliveryAddresses", "Address", _object.GetDeliveryAddress() );
            _ = WriteEndElement( _object, file, indentation, "Customer" );
            return true;
        }
        /// <summary>
        /// Writes worktop edges when the room returns them successfully: a WorktopEdges element
        /// with Status Success and one WorktopEdge per edge. Each edge carries its unit ID, a type
        /// name and eight coordinates in the distance format. For any other status, a self-closing
        /// WorktopEdges element carries NotFound, InvalidSurfaceInWorktop or a general error status
        /// instead.
        /// </summary>
        public static bool WriteWorktops( Room _object, StreamWriter file, int indentation )
        {
            LegacyArray<WorktopEdge> worktopEdges = new LegacyArray<WorktopEdge>();
            // The status is compared to the enum values as integers.
            int result = Convert.ToInt32( _object.GetWorktopEdges( ref worktopEdges ) );
            LegacyArray<String> resultAttrs = new LegacyArray<String>();
            resultAttrs.AddItem( "Status" );
            if ( result == Convert.ToInt32( EGetWorktopEdgesStatus.EGetWorktopEdgesSuccess ) )
            {
                resultAttrs.AddItem( "Success" );
                _ = WriteStartElementAttr( _object, file, indentation, "WorktopEdges", resultAttrs, true );
                for ( int i = 1; i <= worktopEdges.Count(); ++i )
                {
                    LegacyArray<String> worktopEdgeAttrs = new LegacyArray<String>();
                    worktopEdgeAttrs.AddItem( "UnitId" );
                    worktopEdgeAttrs.AddItem( worktopEdges[ i ].UnitID );
                    worktopEdgeAttrs.AddItem( "Type" );
                    int edgeType = Convert.ToInt32( worktopEdges[ i ].EdgeIdentifier );
                    // Edge kinds map to Straight, HermiteSpline, ConcaveHermiteSpline and Cutout;
                    // any other kind is written as Unknown.
                    if ( edgeType == Convert.ToInt32( EWorktopEdgeType.EStraightLine ) )
                    {
                        worktopEdgeAttrs.AddItem( "Straight" );
                    }
                    else if ( edgeType == Convert.ToInt32( EWorktopEdgeType.EConvexHermitePolyline ) )
                    {
                        worktopEdgeAttrs.AddItem( "HermiteSpline" );
                    }
                    else if ( edgeType == Convert.ToInt32( EWorktopEdgeType.EConcaveHermitePolyline ) )
                    {
                        worktopEdgeAttrs.AddItem( "ConcaveHermiteSpline" );
                    }
                    else if ( edgeType == Convert.ToInt32( EWorktopEdgeType.ECutWithProfileLine ) )
                    {
                        worktopEdgeAttrs.AddItem( "Cutout" );
                    }
                    else
                    {
                        worktopEdgeAttrs.AddItem( "Unknown" );
                    }
                    _ = WriteStartElementAttr( _object, file, indentation + 1, "WorktopEdge", worktopEdgeAttrs, true );
                    _ = WriteElement( _object, file, indentation + 2, "StartPosX", worktopEdges[ i ].StartPosX.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "StartPosY", worktopEdges[ i ].StartPosY.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "EndPosX", worktopEdges[ i ].EndPosX.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "EndPosY", worktopEdges[ i ].EndPosY.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "CurveStartTangentPointX", worktopEdges[ i ].CurveStartTangentPointX.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "CurveStartTangentPointY", worktopEdges[ i ].CurveStartTangentPointY.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "CurveEndTangentPointX", worktopEdges[ i ].CurveEndTangentPointX.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteElement( _object, file, indentation + 2, "CurveEndTangentPointY", worktopEdges[ i ].CurveEndTangentPointY.ToString( "F2", CultureInfo.InvariantCulture ) + "000" );
                    _ = WriteEndElement( _object, file, indentation + 1, "WorktopEdge" );
                }
                _ = WriteEndElement( _object, file, indentation, "WorktopEdges" );
                return true;
            }
            else
            {
                if ( result == Convert.ToInt32( EGetWorktopEdgesStatus.EWorktopsNotFound ) )
                {
                    resultAttrs.AddItem( "NotFound" );
                }
                else if ( result == Convert.ToInt32( EGetWorktopEdgesStatus.EInvalidSurfaceInWorktop ) )
                {
                    resultAttrs.AddItem( "InvalidSurfaceInWorktop" );
                }
                else
                {
                    resultAttrs.AddItem( "UnkownError" );
                }
                // The failure output has no children, so empty content makes it self-closing.
                _ = WriteElementAttr( _object, file, indentation, "WorktopEdges", resultAttrs, string.Empty );
                return true;
            }
        }

        /// <summary>
        /// Entry point that runs the export directly, without Main's optimisation check and without
        /// clearing the handing counters.
        /// </summary>
        public static bool ExternalMain( Room _object, String str )
        {
            return MainEx( _object );
        }

        /// <summary>
        /// Marked entry point. It shows a message and stops when IsDreamledOptimizationOK fails;
        /// otherwise it clears the handing counters before and after MainEx.
        /// </summary>
        [Main]
        public static bool Main( Room _object )
        {
            bool _result = false;
            if ( !IsDreamledOptimizationOK( _object ) )
            {
                _object.OK( "Optimoi Dreamled tuotteet ennen siirtoa!" );
                return false;
            }
            // Clearing first matters because ProcessUnnecessarilyLongHandStr picks entries by a
            // stored count, which would otherwise carry over from an earlier export.
            _ = ResetTempFlags( _object );
            _result = MainEx( _object );
            _ = ResetTempFlags( _object );
            return _result;
        }

        /// <summary>
        /// Performs the export. It requires a saved room and a path read from the ini file, writes
        /// the XML to a temp file, then moves the file to that path. A message is shown and false
        /// is returned when the room is unsaved, the ini file cannot be loaded, the folder does not
        /// exist, or the move fails.
        /// </summary>
        public static bool MainEx( Room _object )
        {
            // These assignments must come before every writer call, because ReplaceIllegalChars,
            // ValidateFilename and the attribute quoting all use these strings.
            CHAR34 = ( (char)34 ).ToString();
            CHAR37 = ( (char)37 ).ToString();
            CHAR9 = ( (char)9 ).ToString();
            CHAR39 = ( (char)39 ).ToString();
            CHAR92 = ( (char)92 ).ToString();
            CHAR1 = ( (char)1 ).ToString();
            // Encode reads this table for every piece of output, so it is built before anything is
            // written.
            _ = GenerateEncodeChars( _object );
            if ( _object.IsRoomSaved() )
            {
                string tempPath;
                string exportFilename;
                string outputPath;
                // The file name joins the customer name, room title and customer reference with
                // hyphens, then ValidateFilename removes or replaces the characters not allowed in
                // file names.
                exportFilename = _object.CustomerName + "-" + _object.RoomTitle + "-" + _object.CustomerRef + ".xml";
                exportFilename = ValidateFilename( _object, exportFilename );
                // A null path means the ini file could not be loaded; an empty path fails the
                // folder check below.
                outputPath = ReadExportPathFromIni( _object, "NormeRa.ini", "Path" );
                if ( outputPath != null )
                {
                    FileSystem fileSys = new FileSystem();
                    FileSpec folderSpec = new FileSpec( outputPath );
                    // A path that starts with userprofile skips the folder check and is expanded
                    // later; any other path must name an existing folder.
                    if ( outputPath.MidString( 1, 11 ) != "userprofile" )
                    {
                        if ( !fileSys.DirectoryExist( folderSpec.ToString() ) || outputPath.StringLength() == 0 )
                        {
                            _object.OK( "Tallennuspolkua ei ole määritetty NormeRa.ini tiedostossa (" + outputPath + "). Määritä tallennuspolku jatkaaksesi." );
                            return false;
                        }
                    }
                    // The document is first written to the system temp folder under the final file
                    // name; Path.Combine with a single argument returns that argument unchanged.
                    tempPath = Path.Combine( Path.GetTempPath() + exportFilename );
                    // The writer uses code page 1252 and, with append set to false, overwrites any
                    // earlier temp file of the same name.
                    StreamWriter file = new StreamWriter( tempPath, false, Encoding.GetEncoding( 1252 ) );
                    if ( file != null )
                    {
                        // The XML declaration also passes through Encode, so the whole file,
                        // markup included, goes through the character table.
                        file.Write( Encode( _object, "<?xml version=" + CHAR34 + "1.0" + CHAR34 + " encoding=" + CHAR34 + "ISO-8859-1" + CHAR34 + "?>" ) );
                        LegacyArray<String> roomAttrs = new LegacyArray<String>();
                        roomAttrs.AddItem( "Room" );
                        roomAttrs.AddItem( _object.RoomTitle );
                        roomAttrs.AddItem( "Deposit" );
                        roomAttrs.AddItem( Convert.ToString( _object.Deposit, CultureInfo.InvariantCulture ) );
                        roomAttrs.AddItem( "DepositDate" );
                        roomAttrs.AddItem( _object.DepositDate );
                        roomAttrs.AddItem( "SellerLogin" );
                        roomAttrs.AddItem( _object.CustomerSalesperson );
                        // The root element FusionOrder carries the room attributes. It is followed
                        // by the main catalogue, dealer, customer, general texts, the room's
                        // default DLT types and the top-level units at level 0.
                        _ = WriteStartElementAttr( _object, file, 0, "FusionOrder", roomAttrs, true );
                        _ = WriteCatalogue( _object, file, 1, _object.GetMainCatRef() );
                        _ = WriteDealer( _object, file, 1 );
                        _ = WriteCustomer( _object, file, 1 );
                        _ = WriteGeneralTexts( _object, file, 1 );
                        DLTBlock dltBlock = _object.GetDefaultDLTBlock();
                        _ = WriteDLTTypeDefaults( _object, file, 1, dltBlock );
                        LegacyArray<RoomObj> roomObjs = new LegacyArray<RoomObj>();
                        _ = GetTopLevelUnits( _object, roomObjs );
                        _ = WriteUnits( _object, file, 1, roomObjs, 0 );
                        _ = WriteEndElement( _object, file, 0, "FusionOrder" );
                    }
                    // The writer is closed before the move so the file is complete and released.
                    file.Close();
                    // Example: userprofile\Documents\Orders\ becomes
                    // %userprofile%\Documents\Orders\, keeping everything from the twelfth
                    // character on. Environment.ExpandEnvironmentVariables then turns this into
                    // the user's profile folder.
                    if ( outputPath.MidString( 1, 11 ) == "userprofile" )
                    {
                        outputPath = "%userprofile%" + outputPath.MidString( 12, 256 );
                    }
                    if ( outputPath.StringLength() > 0 )
                    {
                        try
                        {
                            // tempPath is already rooted, so Path.Combine returns it and drops the
                            // application folder.
                            string sourceFilename = Path.Combine( kSystem.ApplicationFolder, tempPath );
                            string destFilename = Path.Combine( Environment.ExpandEnvironmentVariables( outputPath ), exportFilename );
                            // An existing export with the same name is deleted first, because
                            // File.Move does not overwrite. Any failure in the delete or the move
                            // shows a message and returns false, and the temp file stays where it
                            // is.
                            if ( File.Exists( destFilename ) )
                            {
                                File.Delete( destFilename );
                            }
                            File.Move( sourceFilename, destFilename );
                        }
                        catch
                        {
                            _object.OK( "Cannot move files" );
                            return false;
                        }
                    }
                }
                else
                {
                    _object.OK( "File 'NormeRa.ini' not found." );
                    return false;
                }
                return true;
            }
            _object.OK( "Room must be saved before exporting." );
            return false;
        }

        /// <summary>
        /// Clears general numeric value 2000, the handing call counter, on every room object that
        /// has sub-items; objects without sub-items are not touched.
        /// </summary>
        public static bool ResetTempFlags( Room _object )
        {
            const int uniqueRef = 2000;
            int roomObjCount = _object.CountObjects();
            for ( int i = 1; i <= roomObjCount; ++i )
            {
                RoomObj roomObj = _object.GetNthObject( i );
                if ( roomObj != null )
                {
                    if ( roomObj.CountSubItems() > 0 )
                    {
                        GenDataBlock roomObjGenData = roomObj.GetGeneralDataBlock();
                        if ( roomObjGenData != null )
                        {
                            int parentAlreadyHasHandings = roomObjGenData.GetGeneralNumValue( uniqueRef );
                            if ( parentAlreadyHasHandings > 0 )
                            {
                                roomObjGenData.SetGeneralNumValue( uniqueRef, 0 );
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when the room contains optimisation sub-units that are not placed under
        /// their matching optimisation parent. A catalogue is looked up first by a fixed unique ID,
        /// then by a case-insensitive name match, and if neither is present the check passes.
        /// </summary>
        public static bool IsDreamledOptimizationOK( Room room )
        {
            // KAIKKIEN DREAMLED TUOTTEIDEN JA TUOTEVARIANTTIEN OPTIMOINTI ON VALMIS JA OIKEIN TEHTY.
            // Metodin tarkoitus on varmistaa käyttäjää varoittaa, ettei suunnitelmaa yritetä
            // siirtää tuotannolle puutteellisena.
            // False, jos optimoinnissa on haastetta.
            try
            {
                int fusionCalculationsCatUniqueId = 1411383416;
                // The unique-ID match is tried across all catalogues before any name match.
                ReadOnlyCollection<CatRef> catRefs = room.GetCatRefs();
                CatRef catRef = null;
                foreach ( CatRef enumCatRef in catRefs )
                {
                    if ( enumCatRef.CatUniqueId == fusionCalculationsCatUniqueId )
                    {
                        catRef = enumCatRef;
                        break;
                    }
                }
                if ( catRef == null )
                {
                    foreach ( CatRef enumCatRef in catRefs )
                    {
                        if ( enumCatRef.CatName.ToLower().Contains( "dreamled" ) )
                        {
                            catRef = enumCatRef;
                            break;
                        }
                    }
                }
                if ( catRef == null )
                {
                    return true;
                }
                // Every room object is checked, not only those from the matched catalogue.
                foreach ( RoomObj roomObj in room.RoomObjs )
                {
                    if ( roomObj.UnitName.EndsWith( "OP" ) )
                    {
                        int typeIndex;
                        // The character three from the end is read as the type index, so ABC2OP
                        // gives 2. A non-digit there is ignored, and 0 marks the parent unit
                        // itself.
                        if ( int.TryParse( roomObj.UnitName.Substring( roomObj.UnitName.Length - 3, 1 ), out typeIndex ) )
                        {
                            if ( typeIndex > 0 )
                            {
                                // Check that there is a parent object and it is the optimization unit without
                                // the type index.
                                RoomObj parentObject = roomObj.GetParentObject();
                                // The parent's unit name must equal the child's name with the
                                // index replaced by 0, so ABC2OP needs a parent named ABC0OP; a
                                // missing parent also fails.
                                if ( parentObject == null || parentObject.UnitName != roomObj.UnitName.Replace( typeIndex.ToString() + "OP", "0OP" ) )
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch ( Exception )
            {

            }
            // Any exception ends up here and fails the check, for example from a unit name ending
            // in OP but shorter than three characters, where Substring throws.
            return false;
        }
    }
}
