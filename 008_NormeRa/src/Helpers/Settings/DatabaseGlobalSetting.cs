using System;
using System.ComponentModel;
using System.Globalization;
using NormeRa.PelviVan.Data;

namespace NormeRa.Helpers.Settings
{
	/// <summary>
	/// A setting stored as one row of the GlobalSetting table (key and text value). Only a user
	/// with the given privilege may change it.
	/// </summary>
	public class DatabaseGlobalSetting : ISetting, INotifyPropertyChanged
	{
		private readonly string _key;
		private readonly string _privilegeKey;
		private readonly User _user;
		private readonly ISalesDataContext _context;
		private object _value;

		public DatabaseGlobalSetting(string key, string privilegeKey, User user, ISalesDataContext context)
		{
			if (key == null) throw new ArgumentNullException("key");
			if (user == null) throw new ArgumentNullException("user");
			if (context == null) throw new ArgumentNullException("context");

			_key = key;
			_privilegeKey = privilegeKey;
			_user = user;
			_context = context;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// After Load this is the stored text (null when the row is missing); callers may set any
		/// value, which Save stores as invariant-culture text.
		/// </summary>
		public object Value
		{
			get { return _value; }
			set
			{
				_value = value;
				var handler = PropertyChanged;
				if (handler != null)
					handler(this, new PropertyChangedEventArgs("Value"));
			}
		}

		public bool CanEdit
		{
			get { return string.IsNullOrEmpty(_privilegeKey) || _user.HasPrivilege(_privilegeKey); }
		}

		public void Load()
		{
			Value = _context.GlobalSettingRepository.GetValueByKey(_key);
		}

		/// <summary>
		/// Does nothing without the privilege. A missing row is added.
		/// </summary>
		public void Save()
		{
			if (!CanEdit)
				return;

			var setting = _context.GlobalSettingRepository.GetByKey(_key);
			if (setting == null)
			{
				setting = _context.CreateObject<GlobalSetting>();
				setting.Id = Guid.NewGuid();
				setting.Key = _key;
				_context.AddObject(setting);
			}

			// A number typed in the user's culture for a numeric setting (a VAT of "25,5" in
			// Finnish) is stored invariantly ("25.5"), as the program reads the values back.
			double number;
			var text = _value as string;
			if (text != null && double.TryParse(setting.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
				&& double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
				setting.Value = number.ToString(CultureInfo.InvariantCulture);
			else
				setting.Value = Convert.ToString(_value, CultureInfo.InvariantCulture) ?? string.Empty;
		}
	}
}
