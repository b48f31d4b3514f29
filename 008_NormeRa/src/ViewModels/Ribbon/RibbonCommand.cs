/*
 * Extends RelayCommand with two more properties a ribbon button binds to: a small icon URI and a
 * quick-access toolbar id. Both raise change notifications when set.
 */
using System;
using System.Runtime.CompilerServices;
using ZALRIRO.Common.Utils;
using Common.UI.MVVM;

namespace NormeRa.ViewModels.Ribbon
{
	public class RibbonCommand : RelayCommand
	{
		public RibbonCommand(Action<object> execute, Predicate<object> canExecute, string text, string iconUri, string smallIconUri, string innerText)
			: base(execute, canExecute, text, iconUri)
		{
			SmallIconUri = smallIconUri;
			// The innerText argument is stored as the quick-access toolbar id.
			QuickAccessToolbarId = innerText;
		}

		private string _quickAccessToolbarId;
		public string QuickAccessToolbarId
		{
			get { return _quickAccessToolbarId; }
			set
			{
				_quickAccessToolbarId = value;
				NotifyPropertyChanged("QuickAccessToolbarId");
			}
		}
		
		private string _smallIconUri;
		public string SmallIconUri
		{
			get
			{
				return _smallIconUri;
			}
			set
			{
				_smallIconUri = value;
				NotifyPropertyChanged("SmallIconUri");
			}
		}
	}
}
