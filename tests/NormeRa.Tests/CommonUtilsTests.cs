/*
 * Exercises the Common.Utils helpers through their public calls and checks each result directly.
 * String templates fill in dotted property paths, list indexes and registered functions, with
 * optional XML escaping. A week-aware date type formats week tokens. The other tests cover a
 * string encryption round trip, a workbook written through EPPlus and read back, a Python script
 * run over a variable dictionary, an INI file with repeated keys, and a Code 128 barcode image
 * whose size and pixels are checked.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Common.Utils;
using Common.Utils.Workbook;
using OfficeOpenXml;
using Xunit;

namespace NormeRa.Tests
{
	public class CommonUtilsTests
	{
		/// <summary>
		/// Gives templates a nested path (Parent.Name) and an indexed one (Orders[n]) to walk.
		/// </summary>
		public class Customer
		{
			public string Name { get; set; }
			public Customer Parent { get; set; }
			public List<string> Orders { get; set; }
		}

		[Fact]
		public void StringTemplateFillsVariablesPathsAndFunctions()
		{
			var template = new StringTemplate();
			template.AddVariable("customer", new Customer { Name = "Ann & Co", Parent = new Customer { Name = "Group" } });
			template.AddFunc("upper", args => args[0].ToUpperInvariant());

			// "{!upper,abc}" calls the registered function with "abc" as its first argument; the
			// unknown "missing" renders as nothing, which leaves "[]"; without escaping, '&' is
			// kept as it is.
			Assert.Equal("Ann & Co of Group: ABC, []", template.Render("{customer.Name} of {customer.Parent.Name}: {!upper,abc}, [{missing}]"));
			// With escaping switched on, the '&' in the value becomes "&amp;".
			Assert.Equal("Ann &amp; Co", template.Render("{customer.Name}", escapeXmlSpecialChars: true));
		}

		[Fact]
		public void StringTemplateLeavesAnIndexPastTheListEmpty()
		{
			// The log writer service is replaced by one that answers every call with null before
			// the out-of-range index is rendered.
			ZALRIRO.Common.Utils.Services.OverrideSingleton(Answering<ZALRIRO.Common.Utils.ILogWriter>.Create(call => null));
			var template = new StringTemplate();
			template.AddVariable("customer", new Customer { Name = "Ann", Orders = new List<string> { "K-1001" } });

			// Orders holds one entry, so index 0 gives "K-1001" and index 1, past the end, renders
			// as empty between the brackets.
			Assert.Equal("Ann: K-1001, []", template.Render("{customer.Name}: {customer.Orders[0]}, [{customer.Orders[1]}]"));
		}

		// The week tokens are filled in without touching the letters of the day and month names.
		[Fact]
		public void YearWeekDayFormatKeepsTheNamesItWrites()
		{
			// 16 December 2026 is a Wednesday. With Monday counted as day 1 that is day 3, and it
			// falls in week 51, which is what WW and D must produce while the quoted words are
			// copied literally.
			var day = new YearWeekDay(new System.DateTime(2026, 12, 16));

			Assert.Equal("Wednesday 16 December, week 51 day 3", day.ToString("dddd dd MMMM, 'week' WW 'day' D", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
		}

		[Fact]
		public void StringProtectorRoundTrips()
		{
			// The test asserts only that the encrypted text differs from the input and decrypts
			// back to it, not any particular encrypted form.
			var encrypted = StringProtector.Encrypt("Server=db;Password=secret");

			Assert.NotEqual("Server=db;Password=secret", encrypted);
			Assert.Equal("Server=db;Password=secret", StringProtector.Decrypt(encrypted));
		}

		[Fact]
		public void WorkbookIsWrittenAndReadBack()
		{
			var sheet = new WorkbookSheet { Name = "Orders" };
			sheet.SetValue(1, 1, "Order");
			// SetValue returns the cell, so its style can be set directly; rows and columns count
			// from 1, as in EPPlus's Cells[1, 1] below.
			var cell = sheet.SetValue(2, 2, 12.5);
			cell.Style.HorizontalAlignment = WorkbookHorizontalAlignment.Right;
			cell.Style.Border = new WorkbookBorder { Top = WorkbookBorderStyle.Thin, Bottom = WorkbookBorderStyle.Double };
			var workbook = new WorkbookEPPlus();
			workbook.Sheets.Add(sheet);

			using (var stream = workbook.Save())
			{
				// The saved stream is rewound so that EPPlus reads the package from its start.
				stream.Position = 0;
				using (var package = new ExcelPackage(stream))
				{
					var read = package.Workbook.Worksheets["Orders"];
					Assert.Equal("Order", read.Cells[1, 1].Value);
					Assert.Equal(12.5, read.Cells[2, 2].Value);
					Assert.Equal(OfficeOpenXml.Style.ExcelHorizontalAlignment.Right, read.Cells[2, 2].Style.HorizontalAlignment);
					// Only the bottom border is read back; the thin top border is written but not
					// checked.
					Assert.Equal(OfficeOpenXml.Style.ExcelBorderStyle.Double, read.Cells[2, 2].Style.Border.Bottom.Style);
				}
			}
		}

		[Fact]
		public void PythonRunnerRunsAScriptAndReturnsItsVariables()
		{
			var variables = new Dictionary<string, object> { { "price", 10 }, { "result", null } };

			// The dictionary supplies "price" to the script and receives "result" back; 10 * 3 / 4
			// must come out as 7.5, so the script's division is not integer division.
			PythonRunner.RunScript("result = price * 3 / 4", variables);

			Assert.Equal(7.5, variables["result"]);
		}

		[Fact]
		public void IniFileParsesRepeatedKeysPerSection()
		{
			var path = Path.GetTempFileName();
			// [Buttons] repeats the key "Button", and both values must stay under that one key in
			// file order.
			File.WriteAllText(path, "[Buttons]\nButton=one\nButton=two\n[Paths]\nExport=C:\\Orders\n");

			var sections = new IniFile(path).ParseSpecialIni();

			// Values are trimmed before comparing, so any whitespace the parser keeps around them
			// does not affect the test.
			Assert.Equal(new[] { "one", "two" }, sections["Buttons"]["Button"].ConvertAll(v => v.Trim()));
			Assert.Equal("C:\\Orders", sections["Paths"]["Export"][0].Trim());
		}

		[Fact]
		public void BarcodeGeneratorDrawsCode128Bars()
		{
			using (var image = (Bitmap)BarcodeGenerator.RenderToCode128Image("NR-1234", 2, true))
			{
				// Start B, "NR-", switch to C, "12", "34", check character: 11 modules each, then 13 for
				// the stop and 10 on each side for the quiet zone, all 2 pixels wide.
				Assert.Equal((8 * 11 + 13 + 20) * 2, image.Width);
				Assert.Equal(100, image.Height);
				// Column 0 lies in the left quiet zone and must be white; column 20 is the first
				// pixel after 10 quiet modules of 2 pixels each, where the start character's first
				// bar begins.
				Assert.Equal(Color.White.ToArgb(), image.GetPixel(0, 50).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), image.GetPixel(20, 50).ToArgb());
			}
		}
	}
}
