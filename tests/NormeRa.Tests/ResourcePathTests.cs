/*
 * Checks that each "/Assembly;component/path" reference in the solution's .xaml and .cs sources
 * names an entry in that assembly's compiled .g.resources. It finds the solution folder, collects
 * the references by regex, then reads each named assembly's resource keys from the test output
 * folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace NormeRa.Tests
{
	public class ResourcePathTests
	{
		// Every "/Assembly;component/path" that the parts' XAML and code name (App.xaml's merged pages, the
		// dialogs' templates, the images) must be a resource of that built assembly, or the page can't load.
		[Fact]
		public void ComponentPathsNamedInXamlAndCode_AreResourcesOfTheirAssemblies()
		{
			string root = AppContext.BaseDirectory;
			// Climbs one parent folder at a time until NormeRa.sln is found.
			while (!File.Exists(Path.Combine(root, "NormeRa.sln")))
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			// XAML entries are stored lowercased as .baml, so
			// "/Common.UITelerik;component/Themes/Generic.xaml" becomes ("Common.UITelerik",
			// "themes/generic.baml").
			var named = Directory.GetDirectories(root, "0*").SelectMany(o => Directory.GetFiles(Path.Combine(o, "src"), "*.*", SearchOption.AllDirectories))
				.Where(o => o.EndsWith(".xaml") || o.EndsWith(".cs"))
				.SelectMany(o => Regex.Matches(File.ReadAllText(o), @"/([\w.]+);component/([^""'<> ]+)").Cast<Match>())
				.Select(o => Tuple.Create(o.Groups[1].Value, o.Groups[2].Value.ToLowerInvariant().Replace(".xaml", ".baml")))
				.Distinct().ToList();

			// Makes sure the scan found references, so the loop can't pass with nothing checked.
			Assert.Contains(named, o => o.Item1 == "Common.UITelerik");
			foreach (var group in named.GroupBy(o => o.Item1))
			{
				// Takes the .dll if present, otherwise the .exe.
				var assembly = Assembly.LoadFrom(new[] { ".dll", ".exe" }.Select(o => Path.Combine(AppContext.BaseDirectory, group.Key + o)).First(File.Exists));
				using (var reader = new ResourceReader(assembly.GetManifestResourceStream(group.Key + ".g.resources")))
				{
					var held = reader.Cast<DictionaryEntry>().Select(o => (string)o.Key).ToList();
					Assert.All(group, o => Assert.Contains(o.Item2, held));
				}
			}
		}
	}
}
