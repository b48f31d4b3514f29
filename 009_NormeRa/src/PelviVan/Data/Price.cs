/*
 * Stores one price row of a price list as a framework-tracked entity and turns it into an amount
 * for a given item size. Every property setter wraps the field write in ReportPropertyChanging and
 * ReportPropertyChanged so the change tracker sees it. The stored byte PriceUnitCode is exposed as
 * the PriceUnitType struct through implicit conversions. GetPrice branches on that code to decide
 * which of the X, Y and Z dimensions scale PriceNoVat. PriceUnitType also maps spreadsheet unit
 * texts to codes and produces localized display names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZALRIRO.Common.Utils.Extensions;

namespace NormeRa.PelviVan.Data
{
	[EdmEntityType(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Price")]
	[Serializable()]
	[DataContract(IsReference=true)]
	public class Price : EntityObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new Price object.
		/// </summary>
		/// <param name="id">Initial value of the Id property.</param>
		/// <param name="priceNoVat">Initial value of the PriceNoVat property.</param>
		/// <param name="priceListId">Initial value of the PriceListId property.</param>
		/// <param name="priceUnitCode">Initial value of the PriceUnitCode property.</param>
		public static Price CreatePrice(global::System.Guid id, double priceNoVat, global::System.Guid priceListId, byte priceUnitCode)
		{
			// OrderCode is not among the parameters, so a price made here keeps the field's
			// initial non-null value until OrderCode is set.
			return new Price
			{
				Id = id, 
				PriceNoVat = priceNoVat, 
				PriceListId = priceListId, 
				PriceUnitCode = priceUnitCode
			};
		}

		#endregion
		#region Primitive Properties
		
		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember()]
		public global::System.Guid Id
		{
			get
			{
				return _Id;
			}
			set
			{
				// Only a differing key is written, so assigning the current Id again raises no
				// change notifications; the other setters report even an unchanged value.
				if (_Id != value)
				{
					ReportPropertyChanging("Id");
					_Id = StructuralObject.SetValidValue(value, "Id");
					ReportPropertyChanged("Id");
				}
			}
		}
		private global::System.Guid _Id;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public double PriceNoVat
		{
			get
			{
				return _PriceNoVat;
			}
			set
			{
				ReportPropertyChanging("PriceNoVat");
				_PriceNoVat = StructuralObject.SetValidValue(value, "PriceNoVat");
				ReportPropertyChanged("PriceNoVat");
			}
		}
		private double _PriceNoVat;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public global::System.Guid PriceListId
		{
			get
			{
				return _PriceListId;
			}
			set
			{
				ReportPropertyChanging("PriceListId");
				_PriceListId = StructuralObject.SetValidValue(value, "PriceListId");
				ReportPropertyChanged("PriceListId");
			}
		}
		private global::System.Guid _PriceListId;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public string OrderCode
		{
			get
			{
				return _OrderCode;
			}
			set
			{
				ReportPropertyChanging("OrderCode");
				// The false argument marks the value as not nullable, so the framework rejects a
				// null order code instead of storing it.
				_OrderCode = StructuralObject.SetValidValue(value, false, "OrderCode");
				ReportPropertyChanged("OrderCode");
			}
		}
		/// <summary>
		/// Starts non-null so that a new instance satisfies the non-nullable rule before OrderCode
		/// is ever assigned.
		/// </summary>
		private string _OrderCode = "";
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public byte PriceUnitCode
		{
			get
			{
				return _PriceUnitCode;
			}
			set
			{
				ReportPropertyChanging("PriceUnitCode");
				_PriceUnitCode = StructuralObject.SetValidValue(value, "PriceUnitCode");
				ReportPropertyChanged("PriceUnitCode");
			}
		}
		private byte _PriceUnitCode;

		/// <summary>
		/// Wraps PriceUnitCode through the implicit byte conversions. Any byte is accepted,
		/// including ones outside the seven defined codes. Setting this property goes through
		/// PriceUnitCode, so it gets the same change reporting.
		/// </summary>
		public PriceUnitType PriceUnitType
		{
			get
			{
				return PriceUnitCode;
			}
			set
			{
				PriceUnitCode = value;
			}
		}

		public double GetPrice(Dimensions dimensions)
		{
			// The switch runs on the byte obtained through the implicit conversion, which is why
			// the byte constants work as case labels. A piece price ignores the dimensions
			// entirely.
			switch(PriceUnitType)
			{
			case PriceUnitType.PieceCode:
				return PriceNoVat;
			// Running-metre units multiply by one dimension divided by 1000; for example,
			// PriceNoVat 12 with X = 2500 gives 12 × 2500 / 1000 = 30.
			case PriceUnitType.RunningMetreXCode:
				return PriceNoVat * dimensions.X / 1000d;
			case PriceUnitType.RunningMetreYCode:
				return PriceNoVat * dimensions.Y / 1000d;
			case PriceUnitType.RunningMetreZCode:
				return PriceNoVat * dimensions.Z / 1000d;
			// Square-metre units divide each of the two dimensions by 1000 before multiplying; for
			// example, PriceNoVat 20 with X = 1500 and Y = 500 gives 20 × 1.5 × 0.5 = 15.
			case PriceUnitType.SquareMetreXYCode:
				return PriceNoVat * (dimensions.X / 1000d) * (dimensions.Y / 1000d);
			case PriceUnitType.SquareMetreXZCode:
				return PriceNoVat * (dimensions.X / 1000d) * (dimensions.Z / 1000d);
			case PriceUnitType.SquareMetreYZCode:
				return PriceNoVat * (dimensions.Y / 1000d) * (dimensions.Z / 1000d);
			// PriceUnitType can wrap any byte, so a code outside the seven known values is
			// possible, and it fails here instead of returning a price.
			default:
				throw new InvalidOperationException("Unknown price unit type {0}".FormatEx(PriceUnitType));
			}
		}
		
		#endregion
		#region Navigation Properties
		
		[XmlIgnore]
		[SoapIgnore]
		[DataMember()]
		[EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "PriceList_Price", "PriceList")]
		public PriceList PriceList
		{
			get
			{
				// Reads through the relationship manager using the PriceList_Price association.
				// The value is null while the related PriceList is neither loaded nor attached.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PriceList>("NormeRa.PelviVan.Data.Model.PriceList_Price", "PriceList").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PriceList>("NormeRa.PelviVan.Data.Model.PriceList_Price", "PriceList").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember()]
		public EntityReference<PriceList> PriceListReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PriceList>("NormeRa.PelviVan.Data.Model.PriceList_Price", "PriceList");
			}
			set
			{
				// A null reference object is ignored, which leaves the existing relationship
				// reference in place.
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PriceList>("NormeRa.PelviVan.Data.Model.PriceList_Price", "PriceList", value);
				}
			}
		}
		#endregion
	
	}
	
	/// <summary>
	/// A value type that wraps a single byte code. The static instances and the Values list give
	/// the seven known units in code order 0 through 6. The implicit operators let it stand in for
	/// the byte stored on Price.
	/// </summary>
	public struct PriceUnitType
	{
		#region Definitions

		public const byte PieceCode = 0;
		public const byte RunningMetreXCode = 1;
		public const byte RunningMetreYCode = 2;
		public const byte RunningMetreZCode = 3;
		public const byte SquareMetreXYCode = 4;
		public const byte SquareMetreXZCode = 5;
		public const byte SquareMetreYZCode = 6;
		public static readonly PriceUnitType Piece = PieceCode;
		public static readonly PriceUnitType RunningMetreX = RunningMetreXCode;
		public static readonly PriceUnitType RunningMetreY = RunningMetreYCode;
		public static readonly PriceUnitType RunningMetreZ = RunningMetreZCode;
		public static readonly PriceUnitType SquareMetreXY = SquareMetreXYCode;
		public static readonly PriceUnitType SquareMetreXZ = SquareMetreXZCode;
		public static readonly PriceUnitType SquareMetreYZ = SquareMetreYZCode;
		public static readonly IList<PriceUnitType> Values = new List<PriceUnitType>
		{
			Piece,
			RunningMetreX,
			RunningMetreY,
			RunningMetreZ,
			SquareMetreXY,
			SquareMetreXZ,
			SquareMetreYZ
		};

		#endregion
		#region Fields

		private readonly byte _typeCode;

		#endregion

		/// <summary>
		/// The constructor is private, so instances come only from the byte conversion or the
		/// static fields. No range check is done, so any byte becomes a value.
		/// </summary>
		private PriceUnitType(byte typeCode)
		{
			_typeCode = typeCode;
		}

		public static implicit operator byte(PriceUnitType type)
		{
			return type._typeCode;
		}

		public static implicit operator PriceUnitType(byte typeCode)
		{
			return new PriceUnitType(typeCode);
		}

		/// <summary>
		/// Returns the localized Display text, so the result depends on the current language
		/// dictionary and does not serve as a stable key.
		/// </summary>
		public override string ToString()
		{
			return Display;
		}

		/// <summary>
		/// Trims and lower-cases the text before matching, so " XY " and "Y*X" both give
		/// SquareMetreXY. Unmatched text returns null instead of throwing. A null argument is not
		/// handled, because Trim is called on it directly.
		/// </summary>
		public static PriceUnitType? FromExcelString(string excelString)
		{
			switch(excelString.Trim().ToLower())
			{
			case "kpl":
			case "kappale":
			case "pc":
			case "piece":
			case "sarja":
			case "pari":
			case "setti":
			case "pussi":
			case "ltk":
			case "rll":
			case "kg":
				return Piece;
			case "x":
			case "jm":
			case "m":
				return RunningMetreX;
			case "y":
				return RunningMetreY;
			case "z":
				return RunningMetreZ;
			case "xy":
			case "x*y":
			case "yx":
			case "y*x":
				return SquareMetreXY;
			case "xz":
			case "x*z":
			case "zx":
			case "z*x":
				return SquareMetreXZ;
			case "yz":
			case "y*z":
			case "zy":
			case "z*y":
				return SquareMetreYZ;
			}
			return null;
		}

		public string Display
		{
			get
			{
				// Both templates are translated up front on every call. Each falls back to English
				// text with a {0} placeholder, which receives the axis label passed to FormatEx
				// below.
				var runningMetreText = Tomers.WPF.Localization.LanguageDictionary.Current
					.Translate("Loc.NormeRa.Common.PriceUnitType" + ".RunningMetre", "Text", "Running metre ({0})");
				var squareMetreText = Tomers.WPF.Localization.LanguageDictionary.Current
					.Translate("Loc.NormeRa.Common.PriceUnitType" + ".SquareMetre", "Text", "Square metre ({0})");
				switch(_typeCode)
				{
				case PriceUnitType.PieceCode:
					return Tomers.WPF.Localization.LanguageDictionary.Current
						.Translate("Loc.NormeRa.Common.PriceUnitType" + ".Piece", "Text", "Piece");
				case PriceUnitType.RunningMetreXCode:
					return runningMetreText.FormatEx("X");
				case PriceUnitType.RunningMetreYCode:
					return runningMetreText.FormatEx("Y");
				case PriceUnitType.RunningMetreZCode:
					return runningMetreText.FormatEx("Z");
				case PriceUnitType.SquareMetreXYCode:
					return squareMetreText.FormatEx("X × Y");
				case PriceUnitType.SquareMetreXZCode:
					return squareMetreText.FormatEx("X × Z");
				case PriceUnitType.SquareMetreYZCode:
					return squareMetreText.FormatEx("Y × Z");
				}
				// Codes outside the defined seven fall through to a translated "Unknown" label
				// instead of throwing as GetPrice does.
				return Tomers.WPF.Localization.LanguageDictionary.Current
					.Translate("Loc.NormeRa.Common.PriceUnitType" + ".Unknown", "Text", "Unknown");
			}
		}
	}
}
