// Stand-in for Tomers.WPF.Localization (WPF localization library): the culture whose dictionary is current.
using System;
using System.Globalization;
using System.Threading;

namespace Tomers.WPF.Localization
{
	public sealed class LanguageContext
	{
		public static readonly LanguageContext Instance = new LanguageContext();

		private CultureInfo _culture;

		private LanguageContext()
		{
		}

		/// <summary>The culture used for lookups; the thread's UI culture until set.</summary>
		public CultureInfo Culture
		{
			get { return _culture ?? Thread.CurrentThread.CurrentUICulture; }
			set { _culture = value ?? throw new ArgumentNullException(nameof(value)); }
		}
	}
}
