/*
 * Entry point of the setup program. It reads the button preset, culture and installer type from
 * the command line. With "server" it exits at once. Otherwise it waits until the Fusion processes
 * are closed and then opens FusionDlg with the chosen preset and the two-letter language name.
 * Main ends through Environment.Exit(0) on every path.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace FusionConfigEditor.Setup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var button = GetButtonToInstallFromArgs();
            // The culture is set before the dialog is built, and EnsureFusionIsClosed reads it to
            // pick its message language.
            Application.CurrentCulture = GetCultureFromArgs();
            var installerType = GetInstallerType();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (installerType == InstallerType.eServerInstaller)
            {
                // The server installer exits with code 0 without showing any window.
                Environment.Exit(0);
            }
            if (EnsureFusionIsClosed())
            {
                // TwoLetterISOLanguageName turns "fi-FI" into "fi", which is the form
                // Localization.GetLocalization matches.
                var f = new FusionDlg(button, Application.CurrentCulture.TwoLetterISOLanguageName);
                f.ShowDialog();
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns true only when no process named PP, Connect or FusionFX is running, either at
        /// the first check or after the user presses OK. Cancel, or any exception while listing
        /// processes, returns false, and Main then skips the dialog.
        /// </summary>
        private static bool EnsureFusionIsClosed()
        {
            var fusionIsClosed = false;
            var cancelPressed = false;

            try
            {
                // pp proggis, connect konfiguraatio tyyli, V19 proggis
                var ppProcesses = Process.GetProcessesByName("PP");
                var connectProcesses = Process.GetProcessesByName("Connect");
                var fusionProcesses = Process.GetProcessesByName("FusionFX");
                string text = "Please close the Fusion application before continuing FusionConfigEditor install.";
                string title = "FusionConfigEditor installer";
                // Only fi-FI gets translated text. sv-SE and every other culture use the English
                // message.
                switch (Application.CurrentCulture.IetfLanguageTag)
                {
                    case "fi-FI":
                        title = "FusionConfigEditor asennus";
                        text = "Sulje Fusion ennen kuin jatkat FusionConfigEditorin asennusta.";
                        break;
                    case "en-US":
                    default:
                        break;
                }
                // Each OK re-queries all three process names, so the prompt repeats until they are
                // gone or the user cancels.
                while (ppProcesses.Length > 0
                    || connectProcesses.Length > 0
                    || fusionProcesses.Length > 0)
                {
                    var response = MessageBox.Show(text, title, MessageBoxButtons.OKCancel);
                    if (response != DialogResult.OK)
                    {
                        cancelPressed = true;
                        break;
                    }
                    ppProcesses = Process.GetProcessesByName("PP");
                    connectProcesses = Process.GetProcessesByName("Connect");
                    fusionProcesses = Process.GetProcessesByName("FusionFX");
                }
                if (!cancelPressed)
                {
                    fusionIsClosed = true;
                }            
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return fusionIsClosed;
        }

        static FusionToolbarButtonConfig GetButtonToInstallFromArgs()
        {
            // Only the first argument starting with "preset=" counts, and it must match exactly.
            // For example, "preset=FDE" falls through to the NormeRa default.
            var arg = Environment.GetCommandLineArgs().FirstOrDefault(o => o.StartsWith("preset="));
            if (arg == "preset=fs")
            {
                Console.WriteLine("Installing preset button - NormeRa");
                return FusionToolbarButtonConfig.NormeRaButton;
            }
            else if (arg == "preset=fde")
            {
                Console.WriteLine("Installing preset button - Fusion Data Export");
                return FusionToolbarButtonConfig.FusionDataExportButton;
            }
            else if (arg == "preset=fsd")
            {
                Console.WriteLine("Installing preset buttons - Fusion Aldavex Designer, Backpanel, Ledcut buttons and SeldaBex Optimization");
                // "fsd" maps to the Aldavex designer preset, which InstallButton handles on its
                // separate designer path.
                return FusionToolbarButtonConfig.FusionAldavexAndLedcutDesignerButtons;
            }
            Console.WriteLine("Installing default preset button - NormeRa");
            return FusionToolbarButtonConfig.NormeRaButton;
        }

        static CultureInfo GetCultureFromArgs()
        {
            // "fi" and "fi-FI" both map to fi-FI, and "sv" and "sv-SE" both map to sv-SE. Any
            // other value, or no culture argument, gives en-US.
            var arg = Environment.GetCommandLineArgs().FirstOrDefault(o => o.StartsWith("culture="));
            if (arg == "culture=fi-FI")
            {
                return CultureInfo.GetCultureInfo("fi-FI");
            }
            else if (arg == "culture=fi")
            {
                return CultureInfo.GetCultureInfo("fi-FI");
            }
            else if (arg == "culture=sv-SE")
            {
                return CultureInfo.GetCultureInfo("sv-SE");
            }
            else if (arg == "culture=sv")
            {
                return CultureInfo.GetCultureInfo("sv-SE");
            }
            return CultureInfo.GetCultureInfo("en-US");
        }

        static InstallerType GetInstallerType()
        {
            var type = InstallerType.eSingleInstaller;
            // The first argument equal to "single" or "server" decides the type, and the default
            // is single. For example, "server single" gives the server installer.
            foreach (string line in Environment.GetCommandLineArgs())
            {
                if (line == "single")
                {
                    type = InstallerType.eSingleInstaller;
                    break;
                }
                if (line == "server")
                {
                    type = InstallerType.eServerInstaller;
                    break;
                }                
            }
            return type;
        }
    }

    public enum InstallerType
    {
        eSingleInstaller,
        eServerInstaller
    }
}
