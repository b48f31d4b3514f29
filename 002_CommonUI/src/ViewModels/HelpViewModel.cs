/*
 * Provides one shared help view model whose title and content are bindable. Instance creates it on
 * first access. When its presenter closes, the field is cleared so the next access builds a fresh
 * one, and InstanceExists checks for a live instance without creating one.
 */
using Common.UI.MVVM;
using System;

namespace Common.UI.ViewModels
{
	public class HelpViewModel : ViewModelBase
	{
		public static HelpViewModel Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new HelpViewModel();
				}
				return _instance;
			}
		}
		public static bool InstanceExists
		{
			get
			{
				return _instance != null;
			}
		}
		private string _title = string.Empty, _content = string.Empty;
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}
		public string Content
		{
			get
			{
				return _content;
			}
			set
			{
				_content = value;
				OnPropertyChanged(nameof(Content));
			}
		}
		public override void OnSetPresenter()
		{
			if (Presenter != null)
			{
				Presenter.Closed += Presenter_Closed;
			}
		}

		private void Presenter_Closed(object sender, EventArgs e)
		{
			_instance = null;
		}

		private HelpViewModel() { }
		private static HelpViewModel _instance = null;

		public override string Display
		{
			get
			{
				return Title;
			}
		}
	}
}
