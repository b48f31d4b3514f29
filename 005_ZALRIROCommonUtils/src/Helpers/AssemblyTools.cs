/*
 * Resolves an application name from an assembly and caches it in a static field, and offers
 * helpers that open or read embedded manifest resources, build a type key for an object and read
 * this library's file version. AppName is computed on first read and then reused, so changing
 * EntryAssembly afterwards has no effect unless AppName is first set to null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using ZALRIRO.Common.Utils.Extensions;

namespace ZALRIRO.Common.Utils.Helpers
{
    public static class AssemblyTools
    {
        private static string _appName;
        /// <summary>
        /// Chooses the assembly that AppName derives from; when null, the process entry assembly is
        /// used.
        /// </summary>
        public static Assembly EntryAssembly { get; set; }

        public static string AppName
        {
            get
            {
                if (_appName == null)
                {
                    var appAssembly = EntryAssembly ?? Assembly.GetEntryAssembly();

                    if (appAssembly != null)
                    {
                        var namedType = appAssembly.EntryPoint?.DeclaringType;
                        if (namedType?.Namespace != null)
                        {
                            // Keeps only the first namespace segment of the entry point type, e.g.
                            // "ZALRIRO.App.Program" gives "ZALRIRO".
                            _appName = namedType.Namespace.Split('.')[0];
                        }
                        else
                        {
                            // Without a namespace on the entry point type, the name comes from the
                            // assembly full name: its first comma-separated part, then that part's
                            // first dot segment.
                            _appName = appAssembly.FullName.SplitAsTrimmed(',')[0].Split('.')[0];
                        }
                    }
                    else
                    {
                        // GetEntryAssembly can be null, for example under unmanaged hosts, so the
                        // fallback is the assembly whose code read this property.
                        appAssembly = Assembly.GetCallingAssembly();
                        _appName = appAssembly.FullName.SplitAsTrimmed(',')[0].Split('.')[0];
                    }
                }

                return _appName;
            }
            set => _appName = value;
        }

        public static System.IO.Stream GetEmbeddedFileStream(string assemblyName, string fileName)
        {
            try
            {
                var assembly = Assembly.Load(assemblyName);
                var stream = assembly.GetManifestResourceStream($"{assemblyName}.{fileName}");
                if (stream == null) throw new Exception($"Could not locate embedded resource '{fileName}' in assembly '{assemblyName}'");

                return stream;
            }
            catch (Exception ex)
            {
                // Failures, including a missing resource or an assembly that cannot be loaded,
                // surface as a new Exception whose message is the assembly name and the original
                // message.
                throw new Exception($"{assemblyName}: {ex.Message}");
            }
        }

        public static System.IO.Stream GetEmbeddedFileStream(Assembly assembly, Func<string, bool> search)
        {
            // Single throws when no resource name, or more than one, matches the predicate.
            var fileName = assembly.GetManifestResourceNames().Single(search);
            return assembly.GetManifestResourceStream(fileName);
        }

        public static string GetEmbeddedFileString(string assemblyName, string fileName)
        {
            var stream = GetEmbeddedFileStream(assemblyName, fileName);
            var sb = new StringBuilder();
            // Disposing the reader also closes the resource stream.
            using (var reader = new System.IO.StreamReader(stream))
            {
                sb.Append(reader.ReadToEnd());
            }
            return sb.ToString();
        }

        public static string GetObjectKey(object obj)
        {
            // there is a name collision with a System.Type that notification uses that makes using GetType 
            // as an extension method a pain in the butt, so we will just call existing methods
            var t = obj.GetType();
            return $"{t.FullName}, {t.Assembly.GetName().Name}";
        }

        public static string GetVersion()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            var version = versionInfo.FileVersion;

            return version;
        }
    }
}
