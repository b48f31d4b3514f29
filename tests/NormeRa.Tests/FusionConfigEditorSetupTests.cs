/*
 * Drives the Fusion toolbar installer against fake installations built in a temporary folder. The
 * constructor stages version-suffixed source files there, makes the folder the current directory
 * and points programdata into it; Dispose restores both and deletes the folder. Tests work the
 * dialog through its named controls, call InstallButton directly on a detected version, or start
 * the built program as a separate process. In that case they look for its window title, read from
 * the X display under Mono or from MainWindowTitle on Windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using FusionConfigEditor.Setup;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// The current directory and environment variables are process-wide, so this collection runs
	/// apart from other test classes, which could otherwise see the swapped values.
	/// </summary>
	[CollectionDefinition("FusionSetup", DisableParallelization = true)]
	public class FusionSetupCollection { }

	// Shows WinForms windows: needs a display (run the tests under xvfb-run -a). The installer reads its
	// files from the current directory and expands %programdata%, so both are pointed at a temp folder.
	[Collection("FusionSetup")]
	public class FusionConfigEditorSetupTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder and Dispose
		/// deletes only that one.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "fusionsetup-" + Guid.NewGuid().ToString("N"));
		readonly string oldDir = Directory.GetCurrentDirectory();
		/// <summary>
		/// This may be null; setting it back to null in Dispose removes the variable.
		/// </summary>
		readonly string oldProgramData = Environment.GetEnvironmentVariable("programdata");

		public FusionConfigEditorSetupTests()
		{
			Directory.CreateDirectory(Path.Combine(root, "NormeRaIntegration"));
			Directory.CreateDirectory(Path.Combine(root, "FusionDataExportIntegration"));
			// The source files carry a version suffix and installs copy them without it; the
			// contents rpt19 and dll7 show which file was copied.
			File.WriteAllText(Path.Combine(root, "NormeRaIntegration", "NormeRaOrderExport19.rpt"), "rpt19");
			File.WriteAllText(Path.Combine(root, "FusionDataExportIntegration", "FusionExtensions.FusionDataExport7.dll"), "dll7");
			Directory.SetCurrentDirectory(root);
			Environment.SetEnvironmentVariable("programdata", Path.Combine(root, "ProgramData"));
		}

		public void Dispose()
		{
			// The folder stays the current directory until this line, so the old directory is
			// restored before the delete.
			Directory.SetCurrentDirectory(oldDir);
			Environment.SetEnvironmentVariable("programdata", oldProgramData);
			Directory.Delete(root, true);
		}

		// A folder laid out like a Fusion installation: the program, its prefs ini with an old button
		// line, and a template folder with the same prefs.
		string MakeInstallation(string name, string exe)
		{
			var dir = Path.Combine(root, name);
			Directory.CreateDirectory(Path.Combine(dir, "Template"));
			File.WriteAllText(Path.Combine(dir, exe), "");
			// The Toolbar section holds an old button line and ends in a blank line before the
			// next section. The NormeRa install replaces that line, while the data-export install
			// keeps it.
			var prefs = "[General]\nUnits=mm\n[Toolbar]\nOld=\"Url\",\"ShowNormeRaUrl.rpt\"\n\n[Other]\nA=1\n";
			File.WriteAllText(Path.Combine(dir, "Prefs.ini"), prefs);
			File.WriteAllText(Path.Combine(dir, "Template", "Prefs.ini"), prefs);
			return dir;
		}

		static T Find<T>(Form form, string name) where T : Control
		{
			// Searches child controls at any depth; Single throws unless exactly one control has
			// the name.
			return (T)form.Controls.Find(name, true).Single();
		}

		static FusionDlg ShowDialogFor(string folder)
		{
			// The dialog is shown modelessly so the test keeps running. Typing the folder into the
			// text box triggers detection, as the label checks show.
			var dlg = new FusionDlg(FusionToolbarButtonConfig.NormeRaButton, "en");
			dlg.Show();
			Find<TextBox>(dlg, "textBoxCustomFolder").Text = folder;
			return dlg;
		}

		[Fact]
		public void InstallingNormeRaTwiceWritesIniOnceAndEachButtonOnce()
		{
			var dir = MakeInstallation("Fusion 19", "FusionFX.exe");
			var dlg = ShowDialogFor(dir);
			Assert.Equal("Detected Fusion Version: Fusion 19", Find<Label>(dlg, "labelDetectedVersion").Text);
			Find<Button>(dlg, "buttonInstall").PerformClick();
			Assert.Equal(DialogResult.OK, dlg.DialogResult);

			// The expected path joins the expanded programdata folder and the rest with forward
			// slashes, and the ini must hold exactly that string.
			var orders = Path.Combine(root, "ProgramData") + "/DB-Manager/NormeRa/Orders";
			Assert.True(Directory.Exists(orders));
			Assert.Equal(new[] { "[ExportFilePath]", "Path=\"" + orders + "\"" }, File.ReadAllLines(Path.Combine(dir, "NormeRa.ini")));
			// The report with suffix 19 was picked for version 19 and copied under the plain name.
			Assert.Equal("rpt19", File.ReadAllText(Path.Combine(dir, "NormeRaOrderExport.rpt")));

			// A second run keeps the user's NormeRa.ini and replaces the button lines instead of adding more.
			File.WriteAllText(Path.Combine(dir, "NormeRa.ini"), "[ExportFilePath]\nPath=\"D:\\Own\"\n");
			Find<Button>(ShowDialogFor(dir), "buttonInstall").PerformClick();
			Assert.Equal("[ExportFilePath]\nPath=\"D:\\Own\"\n", File.ReadAllText(Path.Combine(dir, "NormeRa.ini")));

			var line = "NormeRa=\"Sales siirto tarjouslaskentaan ja hinnoitteluun\",\"NormeRaOrderExport.rpt\",\"NormeRa.ico\",\"NormeRa-highlighted.ico\",\"NormeRa-pressed.ico\"";
			// The old button line is replaced in place and the blank line and later sections stay.
			// Because the program is FusionFX.exe, a ToolbarFX section is appended at the end.
			// After two installs each section still holds the line only once.
			var expected = new[] { "[General]", "Units=mm", "[Toolbar]", line, "", "[Other]", "A=1", "[ToolbarFX]", line };
			Assert.Equal(expected, File.ReadAllLines(Path.Combine(dir, "Prefs.ini")));
			Assert.Equal(expected, File.ReadAllLines(Path.Combine(dir, "Template", "Prefs.ini")));
		}

		[Fact]
		public void CancelInstallsNothingAndAFolderWithoutFusionCannotBeChosen()
		{
			var dir = MakeInstallation("Fusion V5", "FusionFX.exe");
			// The temp root has no program file, so nothing is detected and Install stays
			// disabled.
			var dlg = ShowDialogFor(root);
			Assert.Equal("Detected Fusion Version: -", Find<Label>(dlg, "labelDetectedVersion").Text);
			Assert.False(Find<Button>(dlg, "buttonInstall").Enabled);

			Find<TextBox>(dlg, "textBoxCustomFolder").Text = dir;
			Assert.True(Find<Button>(dlg, "buttonInstall").Enabled);
			Find<Button>(dlg, "buttonCancel").PerformClick();
			Assert.Equal(DialogResult.Cancel, dlg.DialogResult);
			Assert.False(File.Exists(Path.Combine(dir, "NormeRa.ini")));
			Assert.False(Directory.Exists(Path.Combine(root, "ProgramData")));
			// Both prefs files started identical, so equality here means the main file was left as
			// it was.
			Assert.Equal(File.ReadAllText(Path.Combine(dir, "Template", "Prefs.ini")), File.ReadAllText(Path.Combine(dir, "Prefs.ini")));
		}

		[Fact]
		public void FxV7GetsTheDllOnTheFxToolbarOnly()
		{
			var dir = MakeInstallation("Fusion V7", "FusionFX.exe");
			// This skips the dialog: the version is detected from the folder and one preset is
			// installed directly.
			FusionUtils.GetFusionVersion(dir).Value.InstallButton(FusionToolbarButtonConfig.FusionDataExportButton);

			Assert.Equal("dll7", File.ReadAllText(Path.Combine(dir, "FusionExtensions.FusionDataExport.dll")));
			var prefs = File.ReadAllLines(Path.Combine(dir, "Prefs.ini"));
			// The FX section is appended at the end with the button as its only line, while the
			// plain toolbar keeps its old line.
			Assert.Equal("[ToolbarFX]", prefs[prefs.Length - 2]);
			Assert.StartsWith("Fusion Data Export=\"Tietojen siirto\",\"FusionExtensions.FusionDataExport.dll\"", prefs.Last());
			Assert.Single(prefs, o => o.StartsWith("Fusion Data Export="));
			Assert.Contains("Old=\"Url\",\"ShowNormeRaUrl.rpt\"", prefs);
		}

		[Fact]
		public void DesignerPresetAddsAldavexAndLedcutButtonsWithoutNormeRaIni()
		{
			// With PP.exe instead of FusionFX.exe, no FX toolbar section is written, as the last
			// check shows.
			var dir = MakeInstallation("Fusion 18", "PP.exe");
			FusionUtils.GetFusionVersion(dir).Value.InstallButton(FusionToolbarButtonConfig.FusionAldavexAndLedcutDesignerButtons);

			Assert.False(File.Exists(Path.Combine(dir, "NormeRa.ini")));
			var prefs = File.ReadAllLines(Path.Combine(dir, "Template", "Prefs.ini")).ToList();
			var toolbar = prefs.IndexOf("[Toolbar]");
			Assert.StartsWith("Fusion Aldavex Designer Buttons=\"", prefs[toolbar + 2]);
			Assert.StartsWith("Fusion Ledcut Designer Button=\"Nappi Ledcut Designerin\",\"FusionExtensions.FusionWebIntegration.dll\",\"Ledcut.ico\"", prefs[toolbar + 3]);
			Assert.DoesNotContain("[ToolbarFX]", prefs);
		}

		// The program as a user starts it: preset and culture show in the dialog's title, server exits at once.
		[Fact]
		public void ArgumentsChoosePresetCultureAndInstallerType()
		{
			// With the server argument the program prints the preset's heading and exits without a
			// window; the test fails if that takes over 30 seconds.
			using (var server = StartProgram("preset=fde server"))
			{
				Assert.True(server.WaitForExit(30000));
				Assert.Equal(0, server.ExitCode);
				Assert.Equal("Installing preset button - Fusion Data Export", server.StandardOutput.ReadToEnd().Trim());
			}
			using (var single = StartProgram("preset=fsd culture=fi"))
			{
				try
				{
					var title = "Fusion integroinnin asennus - Fusion Aldavex Designer Buttons";
					// Polls up to 60 times every 500 ms, about 30 seconds. The title is in Finnish
					// because of culture=fi.
					for (var i = 0; i < 60 && !WindowTitles(single).Contains(title); i++)
					{
						Thread.Sleep(500);
					}
					Assert.Contains(title, WindowTitles(single));
				}
				finally
				{
					// The dialog stays open, so the process is killed even when the assertion
					// fails.
					single.Kill();
				}
			}
		}

		static Process StartProgram(string args)
		{
			var exe = typeof(FusionDlg).Assembly.Location;
			// Under Mono the mono command runs the assembly, with its quoted path ahead of the
			// arguments; elsewhere the assembly starts as the executable itself.
			var mono = Type.GetType("Mono.Runtime") != null;
			// Output can only be redirected without the shell, hence UseShellExecute is false.
			return Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + args)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = Path.GetTempPath()
			});
		}

		// Window titles on the X display (Mono), or the main window title (Windows).
		static List<string> WindowTitles(Process process)
		{
			var titles = new List<string>();
			if (Type.GetType("Mono.Runtime") == null)
			{
				// Refresh drops cached process data, so a title that appeared since the last poll
				// is seen.
				process.Refresh();
				titles.Add(process.MainWindowTitle);
				return titles;
			}
			// A null name opens the display named by DISPLAY; titles are then collected from the
			// root window down.
			var display = XOpenDisplay(IntPtr.Zero);
			AddTitles(display, XDefaultRootWindow(display), titles);
			XCloseDisplay(display);
			return titles;
		}

		static void AddTitles(IntPtr display, IntPtr window, List<string> titles)
		{
			// XFetchName returns nonzero when it gets a name, and an unnamed window gives a null
			// pointer, so both are checked.
			if (XFetchName(display, window, out var name) != 0 && name != IntPtr.Zero)
			{
				titles.Add(Marshal.PtrToStringAnsi(name));
			}
			// XQueryTree fills an array of count child window ids. Each id is read as a
			// pointer-sized value at offset i times IntPtr.Size, and the walk recurses into it.
			if (XQueryTree(display, window, out _, out _, out var children, out var count) != 0)
			{
				for (var i = 0; i < count; i++)
				{
					AddTitles(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), titles);
				}
			}
		}

		/// <summary>
		/// Xlib entry points, used only on the Mono path.
		/// </summary>
		[DllImport("libX11")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11")] static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11")] static extern IntPtr XDefaultRootWindow(IntPtr display);
		[DllImport("libX11")] static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
		[DllImport("libX11")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
	}
}
