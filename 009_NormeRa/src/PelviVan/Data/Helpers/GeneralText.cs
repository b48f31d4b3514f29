/*
 * Builds a list of view models that pairs each GeneralText with its current string value, for
 * binding through AllValues. The constructor copies both inputs into lists. Init then walks the
 * texts by Order and looks up each value through the indexer. The indexer prefers a stored value
 * whose GeneralText has the same Number, then falls back to that text's default value, and then to
 * null. GeneralTextValueViewModel holds one such pair and raises a change notification on every
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.UI.MVVM;
using System.Collections.ObjectModel;

namespace NormeRa.PelviVan.Data.Helpers
{
	public class GeneralTextValueCollection : ViewModelBase
	{
		private readonly List<GeneralText> _generalTexts;
		private readonly List<IGeneralTextValue> _values;
		private ObservableCollection<IGeneralTextValue> _allValues;

		public GeneralTextValueCollection(IEnumerable<GeneralText> generalTexts, IEnumerable<IGeneralTextValue> values)
		{
			if(generalTexts == null) throw new ArgumentNullException("generalTexts");
			if(values == null) throw new ArgumentNullException("values");
			_generalTexts = generalTexts.ToList();
			_values = values.ToList();

			Init();
		}

		private void Init()
		{
			var list = new List<IGeneralTextValue>();
			foreach(var item in _generalTexts.OrderBy(o => o.Order))
			{
				// Example: text number 3 with no stored value but a default of "n/a" is shown with
				// "n/a".
				var value = this[item.Number];
				list.Add(new GeneralTextValueViewModel(item, value));
			}
			// The whole collection is replaced through the setter, so bound views get a single
			// AllValues notification.
			AllValues = new ObservableCollection<IGeneralTextValue>(list);
		}

		public String this[Int32 generalTextNumber]
		{
			get
			{
				// If several stored values share a Number, only the first in input order is used.
				var foundValue = _values.FirstOrDefault(o => o.GeneralText.Number == generalTextNumber);
				if(foundValue == null)
				{
					if(_generalTexts == null) return null;
					var defaultValue = _generalTexts.FirstOrDefault(o => o.Number == generalTextNumber);
					if(defaultValue != null && defaultValue.GeneralTextDefaultValue != null)
					{
						return defaultValue.GeneralTextDefaultValue.Value;
					}
					return null;
				}
				return foundValue.Value;
			}
		}

		public ObservableCollection<IGeneralTextValue> AllValues
		{
			get
			{
				return _allValues;
			}
			set
			{
				_allValues = value;
				OnPropertyChanged("AllValues");
			}
		}
	}

	public class GeneralTextValueViewModel : ViewModelBase, IGeneralTextValue
	{
		private GeneralText _generalText;
		private String _value;

		public GeneralTextValueViewModel(GeneralText generalText, String value)
		{
			GeneralText = generalText;
			Value = value;
		}

		public GeneralText GeneralText
		{
			get
			{
				return _generalText;
			}
			set
			{
				_generalText = value;
				OnPropertyChanged("GeneralText");
			}
		}

		public String Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
				OnPropertyChanged("Value");
			}
		}
	}
}
