/*
 * Holds one of three codes (Ask, Include, Skip) with a localized label and implicit conversion to
 * and from int. Converting an int looks the value up in the Actions list.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Models
{
	public struct ZeroPriceUnitsAction
	{
		public static readonly ZeroPriceUnitsAction Ask = new ZeroPriceUnitsAction(CodeAsk);

		public static readonly ZeroPriceUnitsAction Include = new ZeroPriceUnitsAction(CodeInclude);

		public static readonly ZeroPriceUnitsAction Skip = new ZeroPriceUnitsAction(CodeSkip);

		public static readonly ReadOnlyCollection<ZeroPriceUnitsAction> Actions = new ReadOnlyCollection<ZeroPriceUnitsAction>(
			new[] {
				Ask,
				Include,
				Skip,
			});

		/// <summary>
		/// Ask is 0, so default(ZeroPriceUnitsAction) and any failed conversion both mean Ask.
		/// </summary>
		public const int CodeAsk = 0;
		public const int CodeInclude = 1;
		public const int CodeSkip = 2;

		private int _valueInt;

		private ZeroPriceUnitsAction(int valueInt)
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
			// Values outside 0..2 leave the field at 0, so a bad code becomes Ask instead of
			// failing.
			private set
			{
				if (value < 0 || value > CodeSkip)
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
					case CodeAsk:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.ZeroPriceUnitsAction.Ask", "Text", "Always ask");
					case CodeInclude:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.ZeroPriceUnitsAction.Import", "Text", "Always import");
					case CodeSkip:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.ZeroPriceUnitsAction.Skip", "Text", "Always skip");
					default:
						return "--unknown action--";
				}
			}
		}

		public static implicit operator int(ZeroPriceUnitsAction action)
		{
			return action.ValueInt;
		}

		/// <summary>
		/// The three codes are distinct, so SingleOrDefault finds at most one match. For -1 it
		/// returns the default struct, which is Ask.
		/// </summary>
		public static implicit operator ZeroPriceUnitsAction(int valueInt)
		{
			return Actions.SingleOrDefault(o => o.ValueInt == valueInt);
		}
	}
}
