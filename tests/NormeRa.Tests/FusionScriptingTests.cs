using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Fusion.Scripting;
using FusionHostExample;
using NormeRa.FusionDecoder;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// The Fusion export script (007) run on the example room in the Fusion stand-in. The tests
	/// share FusionSystem.WorkingFolder, so they stay in this one class.
	/// </summary>
	public partial class FusionScriptingTests
	{
		private const string ExampleFileName = "Matti_Meikäläinen-Keittiö-K-1001.xml";

		/// <summary>
		/// Makes a Fusion working folder, with a NormeRa.ini naming an export folder unless told
		/// otherwise, and returns the export folder as the script spells it: the ini path with the
		/// backslash it appends.
		/// </summary>
		private static string NewFusionFolder(bool withIni = true)
		{
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			string orders = Path.Combine(folder, "Orders");
			if (withIni)
				File.WriteAllLines(Path.Combine(folder, "NormeRa.ini"), new[] { "[ExportFilePath]", "Path=\"" + orders + "\"" });
			FusionSystem.WorkingFolder = folder;
			Directory.CreateDirectory(orders + "\\");
			return orders + "\\";
		}

		[Fact]
		public void RoomThatIsNotSavedIsRefused()
		{
			string orders = NewFusionFolder();
			Room room = ExampleRoom.Build();
			room.Saved = false;

			Assert.False(NormeRaOrderExport.Main(room));

			Assert.Equal(new[] { "Room must be saved before exporting." }, room.Messages);
			Assert.Empty(Directory.GetFiles(orders));
		}

		[Fact]
		public void WithoutNormeRaIniNothingIsExported()
		{
			string orders = NewFusionFolder(withIni: false);
			Room room = ExampleRoom.Build();

			Assert.False(NormeRaOrderExport.Main(room));

			Assert.Equal(new[] { "File 'NormeRa.ini' not found." }, room.Messages);
			Assert.Empty(Directory.GetFiles(orders));
		}

		[Fact]
		public void UnitPricedOnlyInADateRangeIsExportedWithItsPriceTables()
		{
			string orders = NewFusionFolder();
			Room room = ExampleRoom.Build();
			PriceTableList dated = new PriceTableList();
			dated.Tables.Add(new PriceTable { DLTType = 2 });
			room.GetNthObject(room.CountObjects()).CatUnit.PriceTables[(EPriceTableType.EPriceTable, EPriceStageType.EPriceStage1, 1)] = dated;

			Assert.True(NormeRaOrderExport.Main(room));

			string xml = FusionDecoder.FusionDecoder.ReadFusionFile(Directory.GetFiles(orders).Single());
			FusionOrder order = (FusionOrder) new XmlSerializer(typeof(FusionOrder)).Deserialize(new StringReader(xml));
			Assert.True(order.Units.Single(o => o.Name == "Y40").HasPriceTables);
		}
	}
}
