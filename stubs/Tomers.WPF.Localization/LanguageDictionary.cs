// Stand-in for Tomers.WPF.Localization (WPF localization library): the dictionary registry and the
// translation lookup the program calls. A key or property that the current dictionary lacks gives the
// caller's default text.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Tomers.WPF.Localization
{
	public abstract class LanguageDictionary
	{
		private static readonly Dictionary<string, LanguageDictionary> _registered = new Dictionary<string, LanguageDictionary>();

		public static LanguageDictionary Current
		{
			get
			{
				var culture = LanguageContext.Instance.Culture;
				lock (_registered)
				{
					for (var c = culture; c != null && !Equals(c, CultureInfo.InvariantCulture); c = c.Parent)
					{
						if (_registered.TryGetValue(c.Name, out var dictionary))
							return dictionary;
					}
				}
				return Null;
			}
		}

		/// <summary>The dictionary used when none is registered for the current culture: every lookup gives the default.</summary>
		private static readonly LanguageDictionary Null = new EmptyLanguageDictionary();

		public static void RegisterDictionary(CultureInfo culture, LanguageDictionary dictionary)
		{
			if (culture == null)
				throw new ArgumentNullException(nameof(culture));
			if (dictionary == null)
				throw new ArgumentNullException(nameof(dictionary));
			lock (_registered)
				_registered[culture.Name] = dictionary;
		}

		/// <summary>Looks up the text of property <paramref name="vid"/> of the element <paramref name="uid"/>; null when absent.</summary>
		protected abstract string Lookup(string uid, string vid);

		public string Translate(string uid, string vid, string defaultValue)
		{
			return Lookup(uid, vid) ?? defaultValue;
		}

		public T Translate<T>(string uid, string vid = "Text", T defaultValue = default(T))
		{
			var text = Lookup(uid, vid);
			if (text == null)
			{
				if (defaultValue == null && typeof(T) == typeof(string))
					return (T)(object)uid;
				return defaultValue;
			}
			if (typeof(T) == typeof(string) || typeof(T) == typeof(object))
				return (T)(object)text;
			return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
		}

		private sealed class EmptyLanguageDictionary : LanguageDictionary
		{
			protected override string Lookup(string uid, string vid)
			{
				return null;
			}
		}
	}
}
