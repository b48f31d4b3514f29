/*
 * Loads the ManageConfigFile assembly by name and invokes its Main by reflection on a fresh
 * app.config. When app.config.bak sits beside it, the old connection string and setting values are
 * carried into the new file, while the new provider name and element order stay. Without the
 * backup, the file is left exactly as it was.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace NormeRa.Tests
{
	public class ManageConfigFileTests
	{
		/// <summary>
		/// Main must be public and static and take the config path as its only argument.
		/// </summary>
		private static void RunMain(string path)
		{
			var program = System.Reflection.Assembly.Load("ManageConfigFile").GetType("ManageConfigFile.Program");
			program.GetMethod("Main").Invoke(null, new object[] { new[] { path } });
		}

		private static string NewConfig(string folder)
		{
			var path = Path.Combine(folder, "app.config");
			// The new file puts configSections first and names the newer provider.
			File.WriteAllText(path, "<configuration><configSections/><connectionStrings><add name=\"Default\" connectionString=\"Data Source=new.sdf\" providerName=\"System.Data.SqlServerCe.4.0\"/></connectionStrings>" +
				"<applicationSettings><NormeRa.Properties.Settings><setting name=\"Server\"><value>new</value></setting></NormeRa.Properties.Settings></applicationSettings></configuration>");
			return path;
		}

		[Fact]
		public void OldConnectionStringsAndApplicationSettingsMoveToTheNewFile()
		{
			var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			var path = NewConfig(folder);
			File.WriteAllText(path + ".bak", "<configuration><connectionStrings><add name=\"Default\" connectionString=\"Data Source=old.sdf\" providerName=\"System.Data.SqlServerCe.3.5\"/></connectionStrings>" +
				"<applicationSettings><NormeRa.Properties.Settings><setting name=\"Server\"><value>old</value></setting></NormeRa.Properties.Settings></applicationSettings></configuration>");

			RunMain(path);

			var doc = new XmlDocument();
			doc.Load(path);
			var add = (XmlElement)doc.SelectSingleNode("/configuration/connectionStrings/add");
			Assert.Equal("Data Source=old.sdf", add.GetAttribute("connectionString"));
			// The provider name stays the new file's; only the connection string comes from the
			// backup.
			Assert.Equal("System.Data.SqlServerCe.4.0", add.GetAttribute("providerName"));
			// connectionStrings stays the second element, after configSections, which the backup
			// does not have.
			Assert.Equal("connectionStrings", doc.DocumentElement.ChildNodes[1].Name);
			Assert.Equal("old", doc.SelectSingleNode("//setting[@name='Server']/value").InnerText);
		}

		[Fact]
		public void WithoutABackupTheNewFileStaysAsItWas()
		{
			var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			var path = NewConfig(folder);
			var before = File.ReadAllText(path);

			RunMain(path);

			Assert.Equal(before, File.ReadAllText(path));
		}
	}
}
