/*
 * Holds one of three codes (Import, Skip, ImportAsRemoved) with a localized label per code and
 * implicit conversion to and from int. Converting an int looks up the matching entry in the
 * Actions list.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Models
{
	public struct GraphicalUnitsAction
	{
		public static readonly GraphicalUnitsAction Import = new GraphicalUnitsAction(CodeImport);

		public static readonly GraphicalUnitsAction Skip = new GraphicalUnitsAction(CodeSkip);

		public static readonly GraphicalUnitsAction ImportAsRemoved = new GraphicalUnitsAction(CodeImportAsRemoved);

		/// <summary>
		/// Declared after the three instances because static fields initialize in textual order;
		/// placed earlier, it would hold default values. Consumers see this list order, not the
		/// numeric code order.
		/// </summary>
		public static readonly ReadOnlyCollection<GraphicalUnitsAction> Actions = new ReadOnlyCollection<GraphicalUnitsAction>(
			new[] {
				Import,
				ImportAsRemoved,
				Skip,
			});

		public const int CodeImport = 0;
		public const int CodeSkip = 1;
		public const int CodeImportAsRemoved = 2;

		private int _valueInt;

		private GraphicalUnitsAction(int valueInt)
		{
			_valueInt = 0;
			ValueInt = valueInt;
		}

		public int ValueInt
		{
			get
			{
				return _valueInt;
			}
			// Out-of-range values are ignored and the field stays at 0 (Import), so a constructor
			// given 5 yields Import.
			private set
			{
				if (value < 0 || value > CodeImportAsRemoved)
					return;

				_valueInt = value;
			}
		}

		public string Display
		{
			get
			{
				switch (ValueInt)
				{
					case CodeImport:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.GraphicalUnitsAction.Import", "Text", "Always import");
					case CodeSkip:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.GraphicalUnitsAction.Skip", "Text", "Always skip");
					case CodeImportAsRemoved:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.GraphicalUnitsAction.ImportAsRemoved", "Text", "Always import as removed");
					default:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.GraphicalUnitsAction.Unknown", "Text", "Unknown");
				}
			}
		}

		public static implicit operator int(GraphicalUnitsAction action)
		{
			return action.ValueInt;
		}

		/// <summary>
		/// An int with no match, such as 7, gives default(GraphicalUnitsAction), whose value 0 is
		/// Import.
		/// </summary>
		public static implicit operator GraphicalUnitsAction(int valueInt)
		{
			return Actions.SingleOrDefault(o => o.ValueInt == valueInt);
		}
	}
}
