/*
 * Represents one Fusion installation by version number, FX flag and folder, and installs a toolbar
 * button preset into it. InstallButton is the entry point. For ordinary presets it creates
 * NormeRa.ini if missing, adds the button to the prefs ini and the template prefs ini through
 * version-specific FusionUtils calls, and then copies icons plus one version-matched script or DLL
 * from a support folder under the working directory. For the Aldavex designer preset it only adds
 * button lines to those ini files. Failures while copying files or writing the ini file are shown
 * in message boxes and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace FusionConfigEditor.Setup
{
    public struct FusionVersion
    {
        public int Version { get; set; }
        public bool IsFx { get; set; }
        public string Directory { get; set; }
        public string NameAndVersion
        {
            get
            {
                // Example: Version 4 with IsFx true gives "Fusion V4", and Version 18 with IsFx
                // false gives "Fusion 18".
                return "Fusion " + (IsFx ? "V" : string.Empty) + Version;
            }
        }

        public override string ToString()
        {
            // The same text appears wherever an instance is shown as a string and in the "Cannot
            // find files" message.
            return NameAndVersion;
        }

        public void InstallButton(FusionToolbarButtonConfig fusionToolbarButtonConfig)
        {
            // Designer buttons skip NormeRa.ini and the file copy; only the preference files
            // are edited for them.
            if (fusionToolbarButtonConfig.Title != "Fusion Aldavex Designer Buttons")
            {
                // Runs for every preset except the Aldavex designer one, including Fusion Data
                // Export. That preset therefore also creates a file named NormeRa.ini, holding its
                // own export folder.
                UpdateSalesIni(fusionToolbarButtonConfig.ExportFilesFolder);
            }
            var prefsIniPath = FusionUtils.GetPrefsIniPath(Directory);
            var templPrefsIniPath = FusionUtils.GetTemplatePrefsIniPath(Directory);

            if (fusionToolbarButtonConfig.Title != "Fusion Aldavex Designer Buttons")
            {
                if (File.Exists(prefsIniPath))
                {
                    AddButtonRepectingVersion(fusionToolbarButtonConfig, prefsIniPath);
                }

                // The template path may be null, so it is checked before File.Exists.
                if (templPrefsIniPath != null && File.Exists(templPrefsIniPath))
                {
                    AddButtonRepectingVersion(fusionToolbarButtonConfig, templPrefsIniPath);
                }

                // Every shown preset sets ExportFilesFolder, so this copy step runs for both
                // ordinary presets.
                if (!string.IsNullOrEmpty(fusionToolbarButtonConfig.ExportFilesFolder))
                {
                    CopyFusionFiles(fusionToolbarButtonConfig);
                }
            }
            else
            {
                if (File.Exists(prefsIniPath))
                {
                    FusionUtils.AddAldavexAndLedcutButtonLines(fusionToolbarButtonConfig, prefsIniPath, Version);
                }
                if (templPrefsIniPath != null && File.Exists(templPrefsIniPath))
                {
                    FusionUtils.AddAldavexAndLedcutButtonLines(fusionToolbarButtonConfig, templPrefsIniPath, Version);
                }
            }  
        }

        /// <summary>
        /// Example: Version 19 writes both the classic entry and an FX entry with the last flag
        /// false. FX 4 writes only the FX entry with true, and non-FX 18 writes only the classic
        /// entry.
        /// </summary>
        private void AddButtonRepectingVersion(FusionToolbarButtonConfig fusionToolbarButtonConfig, string prefsIniPath)
        {
            // viritykset v19 nappien tekemiseen
            if (Version == 19)
            {
                FusionUtils.AddButton(prefsIniPath, fusionToolbarButtonConfig);
                FusionUtils.AddButtonFx(prefsIniPath, fusionToolbarButtonConfig, Version, false);
            }
            else if (IsFx)
            {
                FusionUtils.AddButtonFx(prefsIniPath, fusionToolbarButtonConfig, Version, true);
            }
            else
            {
                FusionUtils.AddButton(prefsIniPath, fusionToolbarButtonConfig);
            }
        }

        private void CopyFusionFiles(FusionToolbarButtonConfig fusionToolbarButtonConfig)
        {
            try
            {
                // The support folder is resolved against the current working directory, not the
                // executable's folder, so the installer must be started from the folder that
                // contains these subfolders.
                var curPath = Path.Combine(System.IO.Directory.GetCurrentDirectory(), fusionToolbarButtonConfig.FusionSupportFileDir);
                var pngIconFiles = new List<string>
                {
                    fusionToolbarButtonConfig.IconFilename,
                    fusionToolbarButtonConfig.IconHoverFilename,
                    fusionToolbarButtonConfig.IconPressedFilename
                };

                // A missing icon is skipped without a message, and an existing icon in the Fusion
                // folder is overwritten.
                foreach (var file in pngIconFiles)
                {
                    var filePath = curPath + "\\" + file;
                    if (File.Exists(filePath))
                    {
                        File.Copy(filePath, Directory + "\\" + file, true);
                    }
                }

                if (!string.IsNullOrEmpty(fusionToolbarButtonConfig.ScriptName))
                {
                    // Example: ScriptName "NormeRaOrderExport.rpt" at Version 18 copies
                    // "NormeRaOrderExport18.rpt" from the support folder to
                    // "NormeRaOrderExport.rpt" in the Fusion folder.
                    var rptFileName = Path.GetFileNameWithoutExtension(fusionToolbarButtonConfig.ScriptName);
                    var dllFileName = Path.GetFileNameWithoutExtension(fusionToolbarButtonConfig.ScriptDllName);
                    var rpt16FilePath = Path.Combine(curPath, rptFileName + "16.rpt");
                    var rpt18FilePath = Path.Combine(curPath, rptFileName + "18.rpt");
                    var rpt19FilePath = Path.Combine(curPath, rptFileName + "19.rpt");
                    var rptFx3FilePath = Path.Combine(curPath, rptFileName + "FX3.rpt");
                    var rptFx4FilePath = Path.Combine(curPath, rptFileName + "V4.rpt");
                    var rptFx5FilePath = Path.Combine(curPath, rptFileName + "V5.rpt");
                    // Example: ScriptDllName "FusionExtensions.FusionOrderExport.dll" becomes
                    // "FusionExtensions.FusionOrderExport6.dll" for FX 6. That file is copied
                    // under the full ScriptDllName.
                    var dll16FilePath = Path.Combine(curPath, dllFileName + "6.dll");
                    var dll17FilePath = Path.Combine(curPath, dllFileName + "7.dll");
                    var dll18FilePath = Path.Combine(curPath, dllFileName + "8.dll");

                    var rptFusionFilePath = Path.Combine(Directory, rptFileName + ".rpt");
                    var dllFusionFilePath = Path.Combine(Directory, fusionToolbarButtonConfig.ScriptDllName);

                    // Versions 16 and 17 share the same "16" file. The 16 to 19 branches do not
                    // test IsFx, while versions 3 to 8 match only when IsFx is true. A non-FX
                    // version 5, for example, falls through to the message.
                    if ((Version == 16 || Version == 17) && File.Exists(rpt16FilePath))
                    {
                        File.Copy(rpt16FilePath, rptFusionFilePath, true);
                    }
                    else if (Version == 18 && File.Exists(rpt18FilePath))
                    {
                        File.Copy(rpt18FilePath, rptFusionFilePath, true);
                    }
                    else if (Version == 19 && File.Exists(rpt19FilePath))
                    {
                        File.Copy(rpt19FilePath, rptFusionFilePath, true);
                    }
                    else if (Version == 3 && IsFx && File.Exists(rptFx3FilePath))
                    {
                        File.Copy(rptFx3FilePath, rptFusionFilePath, true);
                    }
                    else if (Version == 4 && IsFx && File.Exists(rptFx4FilePath))
                    {
                        File.Copy(rptFx4FilePath, rptFusionFilePath, true);
                    }
                    else if (Version == 5 && IsFx && File.Exists(rptFx5FilePath))
                    {
                        File.Copy(rptFx5FilePath, rptFusionFilePath, true);
                    }
                    else if (Version == 6 && IsFx && File.Exists(dll16FilePath))
                    {
                        File.Copy(dll16FilePath, dllFusionFilePath, true);
                    }
                    else if (Version == 7 && IsFx && File.Exists(dll17FilePath))
                    {
                        File.Copy(dll17FilePath, dllFusionFilePath, true);
                    }
                    else if (Version == 8 && IsFx && File.Exists(dll18FilePath))
                    {
                        File.Copy(dll18FilePath, dllFusionFilePath, true);
                    }
                    else
                    {
                        // Reached when no branch matches the version or when the matching source
                        // file does not exist.
                        MessageBox.Show(string.Format("Cannot find files for {0}", NameAndVersion));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the orders folder only when NormeRa.ini is missing; an existing file is never
        /// overwritten, even if its path differs.
        /// </summary>
        private void UpdateSalesIni(string ordersPath)
        {
            try
            {
                var salesIniPath = Path.Combine(Directory, "NormeRa.ini");
                // Expands variables such as %programdata%, so the ini file and the created folder
                // get a real path.
                var path = Environment.ExpandEnvironmentVariables(ordersPath);

                // The orders folder is created only together with a new ini file, so an existing
                // NormeRa.ini also skips creating that folder.
                if (!File.Exists(salesIniPath))
                {
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    var sw = new StreamWriter(salesIniPath);
                    sw.WriteLine("[ExportFilePath]");
                    // The expanded path is written in double quotes under the [ExportFilePath]
                    // section.
                    sw.WriteLine("Path=\"{0}\"", path);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
