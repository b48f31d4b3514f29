/*
 * Defines a value type describing one toolbar button preset, and four ready-made presets built
 * with object initializers. Program picks one preset from the command line, and
 * FusionVersion.InstallButton reads its fields to edit Fusion preference files and to copy icons
 * and a script or DLL into the installation folder. ScriptDllName and RemoveLinesWith have private
 * setters, so only the initializers inside this struct can give them values.
 */
using System.Windows.Forms;

namespace FusionConfigEditor.Setup
{
    /// <summary>
    /// Because this is a struct, every assignment or argument pass hands over a copy, so changing a
    /// field on a copy leaves the static presets untouched.
    /// </summary>
    public struct FusionToolbarButtonConfig
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string ScriptName { get; set; }
        public string IconFilename { get; set; }
        public string IconHoverFilename { get; set; }
        public string IconPressedFilename { get; set; }
        public string ExportFilesFolder { get; set; }
        public string FusionSupportFileDir { get; set; }
        /// <summary>
        /// Set only by the first two presets and left null in both designer presets.
        /// CopyFusionFiles turns it into the source DLL name for FX 6 to 8 and the target DLL name
        /// in the Fusion folder.
        /// </summary>
        public string ScriptDllName { get; private set; }
        /// <summary>
        /// Only NormeRaButton sets this, with the name of another report script.
        /// </summary>
        public string RemoveLinesWith { get; private set; }

        /// <summary>
        /// Program uses this preset for "preset=fs" and also when the preset argument is missing or
        /// unknown. The %programdata% part of ExportFilesFolder is expanded in UpdateSalesIni.
        /// </summary>
        public static readonly FusionToolbarButtonConfig NormeRaButton = new FusionToolbarButtonConfig
        {
            Title = "NormeRa",
            Description = "Sales siirto tarjouslaskentaan ja hinnoitteluun",
            IconFilename = "NormeRa.ico",
            IconHoverFilename = "NormeRa-highlighted.ico",
            IconPressedFilename = "NormeRa-pressed.ico",
            ScriptName = "NormeRaOrderExport.rpt",
            ScriptDllName = "FusionExtensions.FusionOrderExport.dll",
            ExportFilesFolder = "%programdata%/DB-Manager/NormeRa/Orders",
            FusionSupportFileDir = "NormeRaIntegration",
            RemoveLinesWith = "ShowNormeRaUrl.rpt"
        };

        /// <summary>
        /// Selected by "preset=fde". It has no RemoveLinesWith, so that field stays null.
        /// </summary>
        public static readonly FusionToolbarButtonConfig FusionDataExportButton = new FusionToolbarButtonConfig
        {
            Title = "Fusion Data Export",
            Description = "Tietojen siirto",
            IconFilename = "FusionDataExport-grey.ico",
            IconHoverFilename = "FusionDataExport-highlighted.ico",
            IconPressedFilename = "FusionDataExport-pressed.ico",
            ScriptName = "FusionDataExport.rpt",
            ExportFilesFolder = "%programdata%/DB-Manager/FusionDataExport/Orders",
            FusionSupportFileDir = "FusionDataExportIntegration",
            ScriptDllName = "FusionExtensions.FusionDataExport.dll"
        };
        /// <summary>
        /// InstallButton compares against this exact Title to choose the designer path, so changing
        /// the text changes how the preset is installed. ScriptName holds a DLL name, and all three
        /// icon states use the same file.
        /// </summary>
        public static readonly FusionToolbarButtonConfig FusionAldavexAndLedcutDesignerButtons = new FusionToolbarButtonConfig
        {
            Title = "Fusion Aldavex Designer Buttons",
            Description = "Napit Aldavex Designerin ja taustalevyn lisäykseen sekä muokkaukseen",
            IconFilename = "Aldavex.ico",
            IconHoverFilename = "Aldavex.ico",
            IconPressedFilename = "Aldavex.ico",
            ScriptName = "FusionExtensions.FusionWebIntegration.dll",
            ExportFilesFolder = "%programdata%/DB-Manager/FusionDataExport/Orders",
            FusionSupportFileDir = "FusionDataExportIntegration"
        };
        /// <summary>
        /// Shares ScriptName and both folders with the Aldavex preset but has a different Title.
        /// Because of that, InstallButton's title check does not send it down the designer path.
        /// </summary>
        public static readonly FusionToolbarButtonConfig FusionLedcutDesignerButton = new FusionToolbarButtonConfig
        {
            Title = "Fusion Ledcut Designer Button",
            Description = "Nappi Ledcut Designerin",
            IconFilename = "Ledcut.ico",
            IconHoverFilename = "Ledcut.ico",
            IconPressedFilename = "Ledcut.ico",
            ScriptName = "FusionExtensions.FusionWebIntegration.dll",
            ExportFilesFolder = "%programdata%/DB-Manager/FusionDataExport/Orders",
            FusionSupportFileDir = "FusionDataExportIntegration"
        };
    }
}
