using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace FusionConfigEditor.Setup
{
    /// <summary>
    /// Finds Fusion installations and edits their preference files. A toolbar button is one line in
    /// the toolbar section of the preferences ini, keyed by the button title, in the same quoted
    /// style as NormeRa.ini:
    /// NormeRa="Description","NormeRaOrderExport.rpt","NormeRa.ico","NormeRa-highlighted.ico","NormeRa-pressed.ico"
    /// </summary>
    public static class FusionUtils
    {
        public const string PrefsIniName = "Prefs.ini";
        public const string TemplateFolderName = "Template";
        /// <summary>
        /// Classic toolbar (Fusion 16-19).
        /// </summary>
        public const string ToolbarSection = "Toolbar";
        /// <summary>
        /// FX toolbar (Fusion 19 and FX V3 onwards).
        /// </summary>
        public const string ToolbarFxSection = "ToolbarFX";

        // Program names, the same as the process names that Program waits to close.
        static readonly string[] FusionExeNames = { "PP.exe", "FusionFX.exe" };

        public static string GetPrefsIniPath(string installDir)
        {
            return Path.Combine(installDir, PrefsIniName);
        }

        /// <summary>
        /// The preferences that new users start from; null when the installation has no template
        /// folder.
        /// </summary>
        public static string GetTemplatePrefsIniPath(string installDir)
        {
            var templateDir = Path.Combine(installDir, TemplateFolderName);
            return System.IO.Directory.Exists(templateDir) ? Path.Combine(templateDir, PrefsIniName) : null;
        }

        /// <summary>
        /// Adds (or updates) the button on the classic toolbar and removes the lines it replaces.
        /// </summary>
        public static void AddButton(string prefsIniPath, FusionToolbarButtonConfig config)
        {
            SetIniLine(prefsIniPath, ToolbarSection, config.Title, GetButtonValue(config, config.ScriptName), config.RemoveLinesWith);
        }

        /// <summary>
        /// Adds (or updates) the button on the FX toolbar. FX V6 and later run the script as a dll,
        /// earlier versions as an rpt. Version 19 passes removeOldLines false, because its classic
        /// button has already removed them.
        /// </summary>
        public static void AddButtonFx(string prefsIniPath, FusionToolbarButtonConfig config, int version, bool removeOldLines)
        {
            var script = version >= 6 && version < 16 && config.ScriptDllName != null ? config.ScriptDllName : config.ScriptName;
            SetIniLine(prefsIniPath, ToolbarFxSection, config.Title, GetButtonValue(config, script), removeOldLines ? config.RemoveLinesWith : null);
        }

        /// <summary>
        /// Adds the Aldavex and Ledcut designer buttons: on the classic toolbar for Fusion 16-18,
        /// on the FX toolbar for 19 and the FX versions.
        /// </summary>
        public static void AddAldavexAndLedcutButtonLines(FusionToolbarButtonConfig config, string prefsIniPath, int version)
        {
            var section = version >= 16 && version < 19 ? ToolbarSection : ToolbarFxSection;
            foreach (var button in new[] { config, FusionToolbarButtonConfig.FusionLedcutDesignerButton })
            {
                SetIniLine(prefsIniPath, section, button.Title, GetButtonValue(button, button.ScriptDllName ?? button.ScriptName), button.RemoveLinesWith);
            }
        }

        /// <summary>
        /// Installations registered for uninstall whose name or folder mentions Fusion and whose
        /// folder holds a Fusion program with a known version.
        /// </summary>
        public static List<FusionVersion> FindFusionInstallations()
        {
            var result = new List<FusionVersion>();
            const string uninstallPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            using (var uninstallKey = Registry.LocalMachine.OpenSubKey(uninstallPath))
            {
                if (uninstallKey == null)
                {
                    return result;
                }
                foreach (var keyName in uninstallKey.GetSubKeyNames())
                {
                    using (var key = uninstallKey.OpenSubKey(keyName))
                    {
                        var displayName = key?.GetValue("DisplayName") as string;
                        var installLocation = key?.GetValue("InstallLocation") as string;
                        if (string.IsNullOrEmpty(installLocation)
                            || !((displayName ?? string.Empty).Contains("Fusion") || installLocation.Contains("Fusion")))
                        {
                            continue;
                        }
                        var version = GetFusionVersion(installLocation);
                        if (version.HasValue && !result.Any(o => string.Equals(o.Directory, version.Value.Directory, StringComparison.OrdinalIgnoreCase)))
                        {
                            result.Add(version.Value);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The version of a Fusion folder, or null when the folder holds no Fusion program or its
        /// name carries no version. The version is the last number in the folder name, as the
        /// installer names it ("Fusion 19", "Fusion V4"); the FX line restarted its numbering, so
        /// numbers below 16 are FX versions.
        /// </summary>
        public static FusionVersion? GetFusionVersion(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder) || !System.IO.Directory.Exists(folder)
                || !FusionExeNames.Any(o => File.Exists(Path.Combine(folder, o))))
            {
                return null;
            }
            var name = Path.GetFileName(folder.TrimEnd('\\', '/'));
            var match = Regex.Match(name, @"(\d+)\D*$");
            if (!match.Success)
            {
                return null;
            }
            var number = int.Parse(match.Groups[1].Value);
            return new FusionVersion { Version = number, IsFx = number < 16, Directory = folder };
        }

        static string GetButtonValue(FusionToolbarButtonConfig config, string script)
        {
            return string.Join(",", new[] { config.Description, script, config.IconFilename, config.IconHoverFilename, config.IconPressedFilename }
                .Select(o => "\"" + o + "\""));
        }

        /// <summary>
        /// Sets key=value in the section: an existing line with the key is replaced, otherwise the
        /// line goes after the section's last entry (the section is added at the end if missing).
        /// Lines containing removeLinesWith are dropped first.
        /// </summary>
        static void SetIniLine(string iniPath, string section, string key, string value, string removeLinesWith)
        {
            var lines = File.ReadAllLines(iniPath, Encoding.Default).ToList();
            if (!string.IsNullOrEmpty(removeLinesWith))
            {
                lines.RemoveAll(o => o.Contains(removeLinesWith));
            }
            var newLine = key + "=" + value;
            var start = lines.FindIndex(o => string.Equals(o.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(newLine);
            }
            else
            {
                var insertAt = start + 1;
                var replaced = false;
                for (var i = start + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
                {
                    var eq = lines[i].IndexOf('=');
                    if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = newLine;
                        replaced = true;
                        break;
                    }
                    if (lines[i].Trim().Length > 0)
                    {
                        insertAt = i + 1;
                    }
                }
                if (!replaced)
                {
                    lines.Insert(insertAt, newLine);
                }
            }
            File.WriteAllLines(iniPath, lines, Encoding.Default);
        }
    }
}
