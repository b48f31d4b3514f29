// Stand-in for Excel's automation interface (Excel is a host program that can't run here): plain
// classes that hold the workbooks, sheets, styles and cell values the program hands them.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlHAlign { xlHAlignGeneral = 1, xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152 }
	public enum XlBordersIndex { xlDiagonalDown = 5, xlDiagonalUp = 6 }
	public enum XlLineStyle { xlLineStyleNone = -4142 }
	public enum XlWBATemplate { xlWBATWorksheet = -4167 }

	public class Application
	{
		public bool Visible { get; set; }
		public Workbooks Workbooks { get; } = new Workbooks();
		public dynamic ActiveSheet => Workbooks.Count == 0 ? null : Workbooks[Workbooks.Count - 1].Worksheets[1];
	}

	public class Workbooks : List<Workbook>
	{
		public Workbook Add(XlWBATemplate template)
		{
			var workbook = new Workbook();
			Add(workbook);
			return workbook;
		}
	}

	public class Workbook
	{
		private readonly List<Worksheet> _sheets = new List<Worksheet> { new Worksheet() };
		public Styles Styles { get; } = new Styles();
		/// <summary>Sheets are numbered from 1, as in Excel.</summary>
		public dynamic Worksheets => new SheetIndexer(_sheets);

		public class SheetIndexer
		{
			private readonly List<Worksheet> _sheets;
			internal SheetIndexer(List<Worksheet> sheets) { _sheets = sheets; }
			public Worksheet this[int index] => _sheets[index - 1];
		}
	}

	public class Styles : Dictionary<string, Style>
	{
		public Style Add(string name)
		{
			var style = new Style { Name = name };
			this[name] = style;
			return style;
		}
	}

	public class Style
	{
		public string Name { get; set; }
		public Interior Interior { get; } = new Interior();
		public Font Font { get; } = new Font();
		public Borders Borders { get; } = new Borders();
	}

	public class Interior { public object Color { get; set; } }
	public class Font { public object Bold { get; set; } }
	public class Border { public object LineStyle { get; set; } }

	public class Borders
	{
		private readonly Dictionary<XlBordersIndex, Border> _borders = new Dictionary<XlBordersIndex, Border>();
		public object Color { get; set; }
		public Border this[XlBordersIndex index] => _borders.TryGetValue(index, out var b) ? b : _borders[index] = new Border();
	}

	public class Worksheet
	{
		private readonly Dictionary<string, Range> _ranges = new Dictionary<string, Range>();

		public Worksheet()
		{
			Range = new RangeIndexer(this);
		}

		public RangeIndexer Range { get; }
		/// <summary>The range most recently given values.</summary>
		public Range UsedRange { get; internal set; }

		public class RangeIndexer
		{
			private readonly Worksheet _sheet;
			internal RangeIndexer(Worksheet sheet) { _sheet = sheet; }

			public Range this[object cell1, object cell2 = null]
			{
				get
				{
					string address = cell2 == null ? cell1.ToString() : cell1 + ":" + cell2;
					if (!_sheet._ranges.TryGetValue(address, out var range))
						_sheet._ranges[address] = range = new Range(_sheet, address);
					return range;
				}
			}
		}
	}

	public class Range
	{
		private readonly Worksheet _sheet;
		private object _value2;

		internal Range(Worksheet sheet, string address)
		{
			_sheet = sheet;
			Address = address;
		}

		public string Address { get; }
		public Style Style { get; set; }
		public object NumberFormat { get; set; }
		public object HorizontalAlignment { get; set; }
		public Range Columns => this;

		public object Value2
		{
			get => _value2;
			set
			{
				_value2 = value;
				_sheet.UsedRange = this;
			}
		}

		public object AutoFit() => true;
	}
}
