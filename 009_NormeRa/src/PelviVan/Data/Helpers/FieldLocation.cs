/*
 * Wraps each LocationEnum value in a FieldLocation whose Name is a localized display text, and
 * converts implicitly to and from its integer code. GetAll builds one shared list of instances on
 * first use. Converting an int back returns one of those cached objects, not a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tomers.WPF.Localization;
using static NormeRa.PelviVan.Data.Helpers.FieldLocation;

namespace NormeRa.PelviVan.Data.Helpers
{
	public class FieldLocation
	{
		private static List<FieldLocation> _all;

		public enum LocationEnum
		{
			general = 0,
			customer = 1
		}

		public FieldLocation(LocationEnum loc)
		{
			Location = loc;
		}

		public LocationEnum Location { get; set; }

		public String Name
		{
			get
			{
				switch (Location)
				{
					case LocationEnum.general:
						return LanguageDictionary.Current.Translate<String>("Loc.Sales.SettingsView.FieldLocation.General", "Text", "General");
					case LocationEnum.customer:
						return LanguageDictionary.Current.Translate<String>("Loc.Sales.SettingsView.FieldLocation.Customer", "Text", "Customer");
					default:
						return "N/A";
				}
			}
		}

		public static implicit operator int(FieldLocation field)
		{
			// A null location maps to -1. No enum member has that value, so converting -1 back
			// gives null.
			if(field == null) return -1;
			return (int)field.Location;
		}

		public static implicit operator FieldLocation(int fieldInt)
		{
			// An integer with no matching member, such as 5, yields null rather than throwing.
			return GetAll().SingleOrDefault(o => (int)o.Location == fieldInt);
		}

		public static List<FieldLocation> GetAll()
		{
			// Built once and reused. Location has a public setter, so changing it on a returned
			// instance changes the shared list.
			if(_all == null)
			{
				_all = new List<FieldLocation>();
				foreach(var enumObj in Enum.GetValues(typeof(LocationEnum)))
				{
					var custField = new FieldLocation((LocationEnum)enumObj);
					_all.Add(custField);
				}
			}
			return _all;
		}
	}
}
