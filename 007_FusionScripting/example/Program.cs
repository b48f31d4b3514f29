using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Fusion.Scripting;

namespace FusionHostExample
{
    /// <summary>
    /// Does the host's part and no more: writes NormeRa.ini into the working folder, as the
    /// installer does, builds a saved room and runs the export script's [Main] method on it.
    /// Usage: FusionHostExample [orders folder], by default ./Orders.
    /// </summary>
    public static class Program
    {
        public static int Main( string[] args )
        {
            string ordersFolder = Path.GetFullPath( args.Length > 0 ? args[ 0 ] : "Orders" );
            Directory.CreateDirectory( ordersFolder );
            File.WriteAllLines( "NormeRa.ini", new[] { "[ExportFilePath]", "Path=\"" + ordersFolder + "\"" } );

            Room room = ExampleRoom.Build();
            bool exported = RunScript( typeof( NormeRaOrderExport ).Assembly, room );
            Console.WriteLine( exported ? "Order file written to " + ordersFolder : "The script did not export the room." );
            return exported ? 0 : 1;
        }

        /// <summary>Runs the method of the script assembly that carries the Main attribute.</summary>
        public static bool RunScript( Assembly script, Room room )
        {
            MethodInfo main = script.GetTypes().SelectMany( t => t.GetMethods( BindingFlags.Public | BindingFlags.Static ) )
                .Single( m => m.IsDefined( typeof( MainAttribute ), false ) );
            return (bool)main.Invoke( null, new object[] { room } );
        }
    }
}
