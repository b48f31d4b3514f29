/*
 * Exports the example room with the script into a fresh folder, then reads the single resulting
 * file back through the decoder and deserializes it the way the importer does. The checks cover
 * the round-tripped fields, a deposit written under Finnish culture, the number parser, and the
 * refusal of a file that was cut short.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Fusion.Scripting;
using FusionHostExample;
using NormeRa.FusionDecoder;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// The script's order file read back by NormeRa's FusionDecoder, deserialized as
	/// TransactionImporter does.
	/// </summary>
	public partial class FusionScriptingTests
	{
		/// <summary>
		/// Expects exactly one file, with the customer-room-reference name, and returns its path
		/// for decoding.
		/// </summary>
		private static string ExportExampleRoom()
		{
			string orders = NewFusionFolder();
			Assert.True(NormeRaOrderExport.Main(ExampleRoom.Build()));
			string file = Directory.GetFiles(orders).Single();
			Assert.Equal(ExampleFileName, Path.GetFileName(file));
			return file;
		}

		[Fact]
		public void ExportedRoomReadsBackWithTheSameCustomerUnitsAndSubUnits()
		{
			string file = ExportExampleRoom();

			FusionOrder order;
			// ReadFusionFile returns the decoded XML as text, which the serializer reads through a
			// string reader.
			using (XmlTextReader reader = new XmlTextReader(new StringReader(FusionDecoder.FusionDecoder.ReadFusionFile(file))))
				order = (FusionOrder) new XmlSerializer(typeof(FusionOrder)).Deserialize(reader);

			Assert.Equal("Keittiö (Matti Meikäläinen)", FusionDecoder.FusionDecoder.GetRoomAndCustomerName(file));
			Assert.Equal("Keittiö", order.Name);
			Assert.Equal(250.5m, order.Deposit);
			Assert.Equal(1001, order.CatalogueId.Value);
			Assert.Equal(new[] { "Matti Meikäläinen", "Maija Meikäläinen" }, order.Customer.Names.Select(o => o.Value));
			Assert.Equal("K-1001", order.Customer.Reference);
			Assert.Equal(new[] { "Kotikatu 5 B 12", "00100 Helsinki" }, order.Customer.Addresses.Select(o => o.Value));
			Assert.Equal(new[] { "Runko", "Ovi" }, order.DLTTypeDefaults.Select(o => o.Description));
			Assert.Equal(new[] { "A60", "Y40" }, order.Units.Select(o => o.Name));
			UnitsTypeUnit baseUnit = order.Units[0];
			Assert.Equal("O", baseUnit.Handedness);
			// Prices are held as strings and parsed with the order's own parser.
			Assert.Equal(100, FusionOrder.StringToDouble(baseUnit.Prices.Retail), 5);
			Assert.Equal(new[] { "HY60", "VL60" }, baseUnit.Units.Select(o => o.Name));
			Assert.Equal(350, FusionOrder.StringToDouble(baseUnit.Units[0].ParameterReplacements.Single().Value));
			// A unit without sub-units deserializes to null, not to an empty list.
			Assert.Null(order.Units[1].Units);
		}

		[Fact]
		public void DepositExportedOnAFinnishMachineReadsBack()
		{
			string file;
			var culture = Thread.CurrentThread.CurrentCulture;
			// fi-FI writes a decimal comma. The culture is restored in finally, so later tests on
			// this thread run under the original culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
			try { file = ExportExampleRoom(); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }

			using (XmlTextReader reader = new XmlTextReader(new StringReader(FusionDecoder.FusionDecoder.ReadFusionFile(file))))
				Assert.Equal(250.5m, ((FusionOrder) new XmlSerializer(typeof(FusionOrder)).Deserialize(reader)).Deposit);
		}

		[Fact]
		public void NumbersReadWithEitherDecimalSeparatorAndEmptyAsZero()
		{
			Assert.Equal(49.6, FusionOrder.StringToDouble("49,6"));
			Assert.Equal(49.6, FusionOrder.StringToDouble("49.6"));
			// Empty text reads as zero instead of throwing.
			Assert.Equal(0, FusionOrder.StringToDouble(""));
		}

		[Fact]
		public void DamagedOrderFileIsRefused()
		{
			string file = ExportExampleRoom();
			byte[] content = File.ReadAllBytes(file);
			// Keeping only the first half of the bytes cuts the file off in the middle of its
			// content.
			File.WriteAllBytes(file, content.Take(content.Length / 2).ToArray());

			Assert.Throws<InvalidDataException>(() => FusionDecoder.FusionDecoder.ReadFusionFile(file));
		}
	}
}
