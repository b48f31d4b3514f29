// Stand-in for Tomers.WPF.Localization (WPF localization library): a dictionary read from the program's
// Languages/*.xml files. Format read here:
//   <Dictionary><Value Id="Loc.Some.Key" Text="..." Header="..." /></Dictionary>
// Each attribute other than Id is one property of the element Id. Later files override earlier ones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Tomers.WPF.Localization
{
	public class XmlLanguageDictionary : LanguageDictionary
	{
		private readonly string[] _paths;
		private Dictionary<string, string> _values;

		public XmlLanguageDictionary(params string[] paths)
		{
			_paths = paths ?? throw new ArgumentNullException(nameof(paths));
		}

		protected override string Lookup(string uid, string vid)
		{
			if (_values == null)
				_values = Load();
			return _values.TryGetValue(uid + "|" + vid, out var text) ? text : null;
		}

		private Dictionary<string, string> Load()
		{
			var values = new Dictionary<string, string>(StringComparer.Ordinal);
			foreach (var path in _paths)
			{
				var fullPath = Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
				if (!File.Exists(fullPath))
					continue;
				foreach (var element in XDocument.Load(fullPath).Root.Elements("Value"))
				{
					var id = (string)element.Attribute("Id");
					if (id == null)
						continue;
					foreach (var attribute in element.Attributes())
					{
						if (attribute.Name.LocalName != "Id")
							values[id + "|" + attribute.Name.LocalName] = attribute.Value;
					}
				}
			}
			return values;
		}
	}
}
