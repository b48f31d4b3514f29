using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    /// <summary>
    /// This class is for detecting Fusion catalogue data from their config files.
    /// </summary>
    internal static class FusionCatalogueDetector
    {
        /// <summary>
        /// Finds all the installed Fusion software instance's ConnectCatLib.ini configuration file paths.
        /// </summary>
        /// <returns>An enumerable of FusionIniFile objects.</returns>
        internal static IEnumerable<FusionIniFile> FindConnectCatLibIniFiles()
        {
            // On a 64-bit OS a 32-bit process gets the redirected 32-bit view of this key, so only
            // installs registered in that view are found.
            RegistryKey installedSoftwaresKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            if(installedSoftwaresKey == null)
                yield break;

            string[] keyNames = installedSoftwaresKey.GetSubKeyNames();
            foreach (string keyName in keyNames)
            {
                string path = string.Format("{0}\\{1}", @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall", keyName);
                string subKeyName = (string)Registry.GetValue(path, "DisplayName", null);
                string installLocation = (string)Registry.GetValue(path, "InstallLocation", null);
                if (string.IsNullOrEmpty(installLocation))
                    continue;

                // && binds tighter than ||, so this reads (display name contains "Fusion") or
                // (install location contains "Fusion"); both checks are case-sensitive.
                if (!string.IsNullOrEmpty(subKeyName) && subKeyName.Contains("Fusion") || installLocation.Contains("Fusion"))
                {
                    string iniFile = Path.Combine(installLocation, "ConnectCatLib.ini");
                    if (!File.Exists(iniFile))
                        continue;

                    // Display may be null when the match came only from the install location.
                    yield return new FusionIniFile()
                    {
                        Display = subKeyName,
                        Path = iniFile
                    };
                }
            }
        }

        /// <summary>
        /// Get Fusion catalogue info from ConnectCatLib.ini configuration file.
        /// </summary>
        /// <param name="connectCatLibIniFilePath">ConnectCatLib.ini configuration file path.</param>
        /// <returns>An enumerable of CatalogueEntry objects.</returns>
        internal static IEnumerable<CatalogueEntry> GetFusionCatalogues(string connectCatLibIniFilePath)
        {
            // Reading to the end lets the reader's byte-order-mark detection settle
            // CurrentEncoding; without a BOM it stays the system ANSI code page.
            Encoding encoding;
            using(StreamReader streamReader = new StreamReader(connectCatLibIniFilePath, Encoding.Default))
            {
                streamReader.ReadToEnd();
                encoding = streamReader.CurrentEncoding;
            }
            List<string> lines = File.ReadAllLines(connectCatLibIniFilePath, encoding)
                .Select(o => o.Trim()).ToList();
            // SingleOrDefault throws if the file has more than one [Files] header; with none the
            // method returns null rather than an empty list, so callers must check for null.
            string filesHeader = lines.SingleOrDefault(o => o.Equals("[Files]", System.StringComparison.InvariantCultureIgnoreCase));
            if (filesHeader == null)
                return null;

            List<CatalogueEntry> catalogueEntries = new List<CatalogueEntry>();
            // Scans only from the line after [Files] up to the next section header or the end of
            // the file.
            for (int i = lines.IndexOf(filesHeader) + 1; i < lines.Count; ++i)
            {
                if (lines[i].StartsWith("["))
                    break;

                CatalogueEntry catalogueEntry = CatalogueEntry.Parse(lines[i]);
                if (catalogueEntry == null)
                    continue;
                catalogueEntries.Add(catalogueEntry);
            }

            // get activated groups defined
            List<string> groupLines = lines.Where(o => o.StartsWith("Group")).ToList();
            // A file with catalogues but no line starting with "Group" is treated as an error, not
            // as "nothing activated".
            if (!groupLines.Any())
                throw new System.InvalidOperationException("Cannot find groups setting");

            // The key (e.g. "Group1=") is split off each Group line as CatalogueEntry.Parse does,
            // then the ids are split on commas and trimmed of quotes and spaces.
            List<string> activatedCatalogueIds = groupLines.SelectMany(groupLine => 
                groupLine.Split(new[] { '=' }, 2).Last().Split(',')
                    .Select(o => o.Trim(new[] { '"', ' ' }))).Distinct().ToList();

            // Make an object list for our catalogues only
            List<CatalogueEntry> ourCatalogues = new List<CatalogueEntry>();
            foreach (CatalogueEntry catalogue in catalogueEntries)
            {
                // Only Furniture and Accessories catalogues are kept; Graphical, Base, Unknown and
                // any other value are dropped.
                if (catalogue.CatalogueType != CatalogueType.Furniture && catalogue.CatalogueType != CatalogueType.Accessories)
                    continue;

                // Ids are compared as plain decimal text, so "12" matches but "012" does not.
                catalogue.IsActivatedInConfig = activatedCatalogueIds.Contains(catalogue.Id.ToString("D"));

                ourCatalogues.Add(catalogue);
            }
            return ourCatalogues;
        }

        internal class FusionIniFile
        {
            /// <summary>
            /// Gets or sets the display name.
            /// </summary>
            public string Display { get; set; }

            /// <summary>
            /// Gets or sets the path of the ini file.
            /// </summary>
            public string Path { get; set; }
        }

        internal class CatalogueEntry
        {
            /// <summary>
            /// Gets or sets the file path info of this catalogue.
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// Gets or sets id of this catalogue.
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Gets or sets catalogue name.
            /// </summary>
            public string Name { get; set; }

            public CatalogueType CatalogueType { get; set; }

            public bool IsActivatedInConfig { get; set; }

            /// <summary>
            /// Expects "key=path,id,name,...,type,x,y" with at least six values; any line that
            /// fails to parse returns null and is skipped by the caller.
            /// </summary>
            public static CatalogueEntry Parse(string str)
            {
                string[] keyValuePair = str.Split(new[] { '=' }, 2);
                if (keyValuePair.Length != 2)
                    return null;

                // parse value
                string[] values = keyValuePair[1].Split(new[] { ',' });
                if (values.Length < 6)
                    return null;

                int id;
                if (!int.TryParse(values[1].Trim(new[] { '"', ' ' }), out id))
                    return null;

                string name = values[2];
                // Names containing commas are rejoined: with 8 values, name =
                // values[2]+","+values[3]+","+values[4], and the last three values are the
                // trailing fields.
                for (int j = 0; j < values.Length - 6; ++j)
                    name += "," + values[3 + j];

                CatalogueEntry catalog = new CatalogueEntry
                {
                    Path = values[0].Trim(new[] { '"', ' ' }),
                    Id = id,
                    Name = name.Trim(new[] { '"', ' ' })
                };

                int catalogueType;
                // The type is the third value from the end, so extra commas in the name do not
                // move it.
                if (!int.TryParse(values[values.Length - 3].Trim(new[] { '"', ' ' }), out catalogueType))
                    return null;

                // The cast keeps any integer, so a number with no matching member still yields an
                // enum value that is neither Furniture nor Accessories.
                catalog.CatalogueType = (CatalogueType)(catalogueType);
                return catalog;
            }

            public override string ToString()
            {
                return string.Format("{0} / {1} / {2}", Id, Name, CatalogueType, Path);
            }
        }

        internal enum CatalogueType
        {
            /// <summary>
            /// Furniture catalogue type.
            /// </summary>
            Furniture,

            /// <summary>
            /// Accessories catalogue type.
            /// </summary>
            Accessories,

            /// <summary>
            /// Graphical catalogue type.
            /// </summary>
            Graphical,

            /// <summary>
            /// Base catalogue type.
            /// </summary>
            Base,

            /// <summary>
            /// Unknown catalogue.
            /// </summary>
            Unknown = 100
        }
    }
}
