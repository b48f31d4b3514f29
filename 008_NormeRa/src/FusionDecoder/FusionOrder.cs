using System.Globalization;
using System.Xml.Serialization;
using NormeRa.PelviVan.Interfaces;

namespace NormeRa.FusionDecoder
{
	/// <summary>
	/// A Fusion order file (the decoded text of FusionDecoder.ReadFusionFile) as read by
	/// XmlSerializer. Only the parts the importer uses are mapped; the others are skipped.
	/// </summary>
	[XmlRoot("FusionOrder")]
	public class FusionOrder
	{
		[XmlAttribute]
		public string Room { get; set; }

		/// <summary>
		/// The order file has no name of its own; the transaction is named after the room.
		/// </summary>
		public string Name => Room;

		/// <summary>The deposit as the script writes it, in the exporting machine's culture.</summary>
		[XmlAttribute("Deposit")]
		public string DepositText { get; set; }

		public decimal Deposit => (decimal) StringToDouble(DepositText);

		/// <summary>Day, month and two-digit year, "d/M/yy".</summary>
		[XmlAttribute]
		public string DepositDate { get; set; }

		public FusionOrderCatalogueId CatalogueId { get; set; }

		public FusionOrderCustomer Customer { get; set; }

		// The script leaves out an empty list, so the lists that the importer reads without a
		// null check start empty.
		[XmlArrayItem("GeneralText")]
		public FusionOrderGeneralText[] GeneralTexts { get; set; } = new FusionOrderGeneralText[0];

		[XmlArrayItem("DLTType")]
		public DLTTypeType[] DLTTypeDefaults { get; set; } = new DLTTypeType[0];

		[XmlArrayItem("Unit")]
		public UnitsTypeUnit[] Units { get; set; } = new UnitsTypeUnit[0];

		/// <summary>
		/// Reads a number from the file or from a price sheet. Either "." or "," is taken as the
		/// decimal separator, since some values follow the writer's culture; an empty text is 0.
		/// Any other text that is not a number throws a FormatException.
		/// </summary>
		public static double StringToDouble(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return 0;
			return double.Parse(value.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>The catalogue's unique id with its long name and version.</summary>
	public class FusionOrderCatalogueId
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Version { get; set; }

		[XmlText]
		public int Value { get; set; }
	}

	public class FusionOrderCustomer
	{
		[XmlAttribute]
		public string Reference { get; set; }

		[XmlAttribute]
		public string BusinessPhone { get; set; }

		[XmlAttribute]
		public string HomePhone { get; set; }

		[XmlAttribute]
		public string Fax { get; set; }

		[XmlAttribute]
		public string Mobile { get; set; }

		[XmlAttribute]
		public string Email { get; set; }

		[XmlArrayItem("Name")]
		public FusionOrderText[] Names { get; set; } = new FusionOrderText[0];

		[XmlArrayItem("Address")]
		public FusionOrderText[] Addresses { get; set; } = new FusionOrderText[0];

		[XmlArrayItem("Address")]
		public FusionOrderText[] DeliveryAddresses { get; set; } = new FusionOrderText[0];
	}

	/// <summary>One line of a list of names or address lines.</summary>
	public class FusionOrderText
	{
		[XmlText]
		public string Value { get; set; }
	}

	public class FusionOrderGeneralText
	{
		[XmlAttribute]
		public int Index { get; set; }

		[XmlAttribute]
		public string Title { get; set; }

		[XmlText]
		public string Value { get; set; }
	}

	public class UnitsTypeUnit
	{
		[XmlAttribute]
		public int Id { get; set; }

		[XmlAttribute]
		public string OrderCode { get; set; }

		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public int StructureNumber { get; set; }

		[XmlAttribute]
		public string Index { get; set; }

		/// <summary>Tenths of a unit.</summary>
		[XmlAttribute]
		public int InstallUnits { get; set; }

		/// <summary>Tenths of a unit.</summary>
		[XmlAttribute]
		public int ManufacturingUnits { get; set; }

		/// <summary>Hundredths of a unit.</summary>
		[XmlAttribute]
		public int CargoUnits { get; set; }

		[XmlAttribute]
		public int Qty { get; set; }

		[XmlAttribute]
		public string Handedness { get; set; }

		[XmlAttribute]
		public int LinkType { get; set; }

		[XmlAttribute]
		public bool IsGraphicItem { get; set; }

		[XmlAttribute]
		public bool HasPriceTables { get; set; }

		/// <summary>Written for top-level units only.</summary>
		[XmlArrayItem("DLTType")]
		public DLTTypeType[] DLTTypeDefaults { get; set; }

		public DLTTypeType DLTType { get; set; }

		public string Description { get; set; }

		public UnitsTypeUnitDimensions Dimensions { get; set; }

		public UnitsTypeUnitCoordinates Coordinates { get; set; }

		public string AnnotationNumber { get; set; }

		public UnitsTypeUnitPrices Prices { get; set; }

		public FusionOrderCatalogueId CatalogueId { get; set; }

		[XmlArrayItem("ParameterReplacement")]
		public UnitsTypeUnitParameterReplacement[] ParameterReplacements { get; set; }

		/// <summary>The sub units, or null when there are none.</summary>
		[XmlArrayItem("Unit")]
		public UnitsTypeUnit[] Units { get; set; }
	}

	/// <summary>Width, depth and height as written, for FusionOrder.StringToDouble.</summary>
	public class UnitsTypeUnitDimensions
	{
		[XmlAttribute]
		public bool IsFixed { get; set; }

		public string X { get; set; }

		public string Y { get; set; }

		public string Z { get; set; }
	}

	public class UnitsTypeUnitCoordinates
	{
		public string X { get; set; }

		public string Y { get; set; }

		public string Z { get; set; }
	}

	/// <summary>Prices without VAT as written, for FusionOrder.StringToDouble.</summary>
	public class UnitsTypeUnitPrices
	{
		public string Retail { get; set; }

		public string Basic { get; set; }

		public string Trade { get; set; }
	}

	public class UnitsTypeUnitParameterReplacement
	{
		[XmlAttribute]
		public int ParameterId { get; set; }

		[XmlText]
		public string Value { get; set; }
	}
}
