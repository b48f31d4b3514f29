// Stand-in for the Fusion design program's script host: the basic types a script is given
// (Distance, LegacyArray, string helpers, files and preferences, the Main attribute and enums).
using System;
using System.Collections.Generic;
using System.IO;

namespace Fusion.Scripting
{
    /// <summary>Marks the method the host runs on the current room.</summary>
    [AttributeUsage( AttributeTargets.Method )]
    public sealed class MainAttribute : Attribute
    {
    }

    public class FusionSystem
    {
        /// <summary>The folder Fusion runs in, against which relative file specs resolve; the
        /// current directory unless the host sets another.</summary>
        public static string WorkingFolder { get; set; }

        public string ApplicationFolder => AppDomain.CurrentDomain.BaseDirectory;
    }

    public static class Constants
    {
        /// <summary>Date range id of the price tables that have no date range.</summary>
        public const int kcgNonDatedTableID = 0;
    }

    public enum EObjectClass { EUnitObj, EGraphicObj }

    public enum ELinkListType { ENoLinkList, EUnitNameLinkList }

    public enum EPriceTableType { EPriceTable, EAlternativePriceTable, EMaterialTable }

    public enum EPriceStageType { EPriceStage1, EPriceStage2, EPriceStage3 }

    public enum EWorktopEdgeType { EStraightLine, EConvexHermitePolyline, EConcaveHermitePolyline, ECutWithProfileLine }

    public enum EGetWorktopEdgesStatus { EGetWorktopEdgesSuccess, EWorktopsNotFound, EInvalidSurfaceInWorktop }

    /// <summary>A length in the room, compared by value.</summary>
    public struct Distance
    {
        public Distance( double value )
        {
            DistanceValue = value;
        }

        public double DistanceValue { get; }

        public static bool operator ==( Distance a, Distance b ) => a.DistanceValue == b.DistanceValue;
        public static bool operator !=( Distance a, Distance b ) => a.DistanceValue != b.DistanceValue;
        public override bool Equals( object obj ) => obj is Distance other && other == this;
        public override int GetHashCode() => DistanceValue.GetHashCode();
    }

    /// <summary>The host's list type, indexed from 1.</summary>
    public class LegacyArray<T>
    {
        private readonly List<T> _items = new List<T>();

        public void AddItem( T item ) => _items.Add( item );

        public int Count() => _items.Count;

        public T this[ int index ] => _items[ index - 1 ];
    }

    /// <summary>The host's string functions; positions and field numbers start at 1.</summary>
    public static class StringExtensions
    {
        public static int StringLength( this string s ) => s?.Length ?? 0;

        /// <summary>Like Mid: start and length are clipped to the string, so "abc".MidString(2, 9) is "bc".</summary>
        public static string MidString( this string s, int start, int length )
        {
            int from = Math.Max( start, 1 ) - 1;
            if ( s == null || from >= s.Length || length <= 0 )
            {
                return string.Empty;
            }
            return s.Substring( from, Math.Min( length, s.Length - from ) );
        }

        /// <summary>Removes the leading and trailing white space.</summary>
        public static string DeWhiteSpace( this string s ) => s?.Trim() ?? string.Empty;

        /// <summary>Removes every occurrence of the given text.</summary>
        public static string StripChar( this string s, string strip ) => string.IsNullOrEmpty( strip ) || s == null ? s : s.Replace( strip, string.Empty );

        /// <summary>Character code of the first character, 0 for an empty string.</summary>
        public static int Ascii( this string s ) => string.IsNullOrEmpty( s ) ? 0 : s[ 0 ];

        /// <summary>Number of fields separated by the separator; an empty string has none.</summary>
        public static int CountDelimitedFields( string s, string separator )
        {
            return string.IsNullOrEmpty( s ) ? 0 : s.Split( new[] { separator }, StringSplitOptions.None ).Length;
        }

        /// <summary>The nth field (from 1), or empty when there is no such field.</summary>
        public static string NthDelimitedField( string s, string separator, int n )
        {
            if ( string.IsNullOrEmpty( s ) )
            {
                return string.Empty;
            }
            string[] fields = s.Split( new[] { separator }, StringSplitOptions.None );
            return n >= 1 && n <= fields.Length ? fields[ n - 1 ] : string.Empty;
        }
    }

    public class FileSpec
    {
        private readonly string _path;

        public FileSpec( string path )
        {
            _path = path;
        }

        public override string ToString() => Path.Combine( FusionSystem.WorkingFolder ?? Environment.CurrentDirectory, _path );
    }

    public class FileSystem
    {
        public bool DirectoryExist( string path ) => Directory.Exists( path );
    }

    /// <summary>Reads an ini file of [section] and key=value lines; quoted values lose their quotes.</summary>
    public class PrefList
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );

        public bool LoadPreferences( string path )
        {
            if ( !File.Exists( path ) )
            {
                return false;
            }
            string section = string.Empty;
            foreach ( string rawLine in File.ReadAllLines( path ) )
            {
                string line = rawLine.Trim();
                if ( line.StartsWith( "[" ) && line.EndsWith( "]" ) )
                {
                    section = line.Substring( 1, line.Length - 2 );
                }
                else if ( line.Contains( "=" ) )
                {
                    int eq = line.IndexOf( '=' );
                    _values[ section + "\n" + line.Substring( 0, eq ).Trim() ] = line.Substring( eq + 1 ).Trim().Trim( '"' );
                }
            }
            return true;
        }

        /// <summary>The value of the key in the section, or empty when it is not there. The stand-in
        /// keeps one value per key, so only the first field of the first occurrence exists.</summary>
        public string GetPrefString( string section, string key, int field, int occurrence )
        {
            return _values.TryGetValue( section + "\n" + key, out string value ) ? value : string.Empty;
        }
    }

    public class WorktopEdge
    {
        public string UnitID { get; set; }
        public EWorktopEdgeType EdgeIdentifier { get; set; }
        public double StartPosX { get; set; }
        public double StartPosY { get; set; }
        public double EndPosX { get; set; }
        public double EndPosY { get; set; }
        public double CurveStartTangentPointX { get; set; }
        public double CurveStartTangentPointY { get; set; }
        public double CurveEndTangentPointX { get; set; }
        public double CurveEndTangentPointY { get; set; }
    }
}
