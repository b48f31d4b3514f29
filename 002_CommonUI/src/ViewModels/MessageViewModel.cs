/*
 * Backs a message dialog. The constructor turns a set of Options flags into an ordered list of
 * buttons and decides which act as default and cancel, and each button's command records a
 * MessageWindowResult and closes the dialog. Header, content, details and icon are bindable text
 * for the window. Two clipboard commands copy the message: one is reachable through Ctrl+C as a
 * global command, and the other is offered as an optional button.
 */
using Common.UI.MVVM;
using Common.UI.Windows;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Common.UI.ViewModels
{
	internal class MessageViewModel : ViewModelBase, IGlobalCommandProvider
	{
		/// <summary>
		/// Built once, when the class is first used. It serves when no translations are passed, and
		/// as a per-entry fallback for any null text in translations that are passed.
		/// </summary>
		private static readonly ButtonTranslations DefaultTranslations = new ButtonTranslations()
		{
			Yes = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonYes", "Content", "Yes"),
			No = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonNo", "Content", "No"),
			YesToAll = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonYesToAll", "Content", "Yes"),
			NoToAll = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonNoToAll", "Content", "No to all"),
			Close = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonClose", "Content", "Close"),
			Cancel = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonCancel", "Content", "Cancel"),
			CopyDetails = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonCopyDetailsToClipboard", "Content", "Copy details")
		};

		/// <summary>
		/// Buttons are added in a fixed order, YesToAll, NoToAll, Yes, Close, No, Cancel, whatever
		/// order the flags come in, and the optional copy-details button is placed first.
		/// </summary>
		public MessageViewModel(Options buttons, ButtonTranslations translations = null, bool showCopyDetailsButton = false, Options? defaultButton = null)
		{
			if (translations == null)
			{
				translations = DefaultTranslations;
			}

			Buttons = new ObservableCollection<ButtonProperties>();
			ButtonProperties dbtn = null;
			if (buttons.HasFlag(Options.YesToAll))
			{
				ButtonProperties btn = new ButtonProperties()
				{
					Command = YesToAllCommand,
					IsCancel = false,
					IsDefault = false,
					IsVisible = true,
					Content = translations.YesToAll ?? DefaultTranslations.YesToAll
				};
				Buttons.Add(btn);
				if (defaultButton == Options.YesToAll)
				{
					dbtn = btn;
				}
			}
			if (buttons.HasFlag(Options.NoToAll))
			{
				ButtonProperties btn = new ButtonProperties()
				{
					Command = NoToAllCommand,
					IsCancel = false,
					IsDefault = false,
					IsVisible = true,
					Content = translations.NoToAll ?? DefaultTranslations.NoToAll
				};
				Buttons.Add(btn);
				if (defaultButton == Options.NoToAll)
				{
					dbtn = btn;
				}
			}
			if (buttons.HasFlag(Options.Yes))
			{
				ButtonProperties btn = new ButtonProperties()
				{
					Command = YesCommand,
					IsCancel = false,
					IsDefault = true,
					IsVisible = true,
					Content = translations.Yes ?? DefaultTranslations.Yes
				};
				Buttons.Add(btn);
				if (defaultButton == Options.Yes)
				{
					dbtn = btn;
				}
			}
			// Close is the cancel button only when neither Cancel nor No is present, and the
			// default only when Yes is absent. With Close and No, for example, No becomes the
			// cancel button and Close the default.
			if (buttons.HasFlag(Options.Close))
			{
				bool iscancel = true;
				if (buttons.HasFlag(Options.Cancel) || buttons.HasFlag(Options.No))
				{
					iscancel = false;
				}
				bool isdefault = !buttons.HasFlag(Options.Yes);

				ButtonProperties btn = new ButtonProperties()
				{
					Command = CloseCommand,
					IsCancel = iscancel,
					IsDefault = isdefault,
					IsVisible = true,
					Content = translations.Close ?? DefaultTranslations.Close
				};
				Buttons.Add(btn);
				if (defaultButton == Options.Close)
				{
					dbtn = btn;
				}
			}
			if (buttons.HasFlag(Options.No))
			{
				// No cancels unless a Cancel button also exists, which then takes that role.
				bool iscancel = !buttons.HasFlag(Options.Cancel);

				ButtonProperties btn = new ButtonProperties()
				{
					Command = NoCommand,
					IsCancel = iscancel,
					IsDefault = false,
					IsVisible = true,
					Content = translations.No ?? DefaultTranslations.No
				};
				Buttons.Add(btn);
				if (defaultButton == Options.No)
				{
					dbtn = btn;
				}
			}
			if (buttons.HasFlag(Options.Cancel))
			{
				ButtonProperties btn = new ButtonProperties()
				{
					Command = CancelCommand,
					IsCancel = true,
					IsDefault = false,
					IsVisible = true,
					Content = translations.Cancel ?? DefaultTranslations.Cancel
				};
				Buttons.Add(btn);
				if (defaultButton == Options.Cancel)
				{
					dbtn = btn;
				}
			}
			if (showCopyDetailsButton)
			{
				ButtonProperties btn = new ButtonProperties()
				{
					Command = CopyDetailsToClipboardCommand,
					IsCancel = false,
					IsDefault = false,
					IsVisible = true,
					Content = translations.CopyDetails ?? DefaultTranslations.CopyDetails
				};
				Buttons.Insert(0, btn);
			}

			// An explicit default is matched only when defaultButton equals one flag that is also
			// in buttons. It clears IsDefault on every button, copy-details included, before
			// marking its own.
			if (dbtn != null)
			{
				foreach (var btn in Buttons)
				{
					btn.IsDefault = false;
				}
				dbtn.IsDefault = true;
			}

			// A lone button is made the default. The copy-details button counts toward this total,
			// so a single option shown with copy-details makes two buttons and skips this rule.
			if (Buttons.Count == 1)
			{
				Buttons[0].IsDefault = true;
			}
		}

		public override string Display
		{
			get
			{
				return Header;
			}
		}

		/// <summary>
		/// Null until set; each button command sets it before calling Close.
		/// </summary>
		public MessageWindowResult? Result
		{
			get { return _result; }
			set
			{
				_result = value;
				OnPropertyChanged(nameof(Result));
			}
		}
		public string Header
		{
			get { return _header; }
			set
			{
				_header = value;
				OnPropertyChanged(nameof(Header));
				// Display returns Header, so both are announced.
				OnPropertyChanged(nameof(Display));
			}
		}
		public string Content
		{
			get { return _content; }
			set
			{
				_content = value;
				OnPropertyChanged(nameof(Content));
			}
		}
		public string Details
		{
			get { return _details; }
			set
			{
				_details = value;
				OnPropertyChanged(nameof(Details));
			}
		}
		public string IconUri
		{
			get { return _iconUri; }
			set
			{
				_iconUri = value;
				OnPropertyChanged(nameof(IconUri));
			}
		}
		public ObservableCollection<ButtonProperties> Buttons
		{
			get { return _buttons; }
			set
			{
				_buttons = value;
				OnPropertyChanged(nameof(Buttons));
			}
		}
		public bool IsDetailsVisible
		{
			get
			{
				return _isDetailsVisible;
			}
			set
			{
				_isDetailsVisible = value;
				OnPropertyChanged(nameof(IsDetailsVisible));
			}
		}

		private bool _isDetailsVisible;
		private MessageWindowResult? _result;

		/// <summary>
		/// Created on first read with a Ctrl+C gesture; this is the command that GlobalCommands
		/// yields.
		/// </summary>
		public ICommand CopyToClipboardCommand { get { return _copyToClipboardCommand ?? (_copyToClipboardCommand = new RelayCommand(CopyToClipboardCommand_Executed, CopyToClipboardCommand_CanExecute, string.Empty, null, new KeyGesture(Key.C, ModifierKeys.Control))); } }

		private void CopyToClipboardCommand_Executed(object param)
		{
			// The header line is always written, while blank or whitespace-only content and
			// details are skipped.
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Header);
			if (!string.IsNullOrWhiteSpace(Content))
			{
				sb.AppendLine(Content);
			}
			if (!string.IsNullOrWhiteSpace(Details))
			{
				sb.AppendLine(Details);
			}
			Clipboard.SetText(sb.ToString());
		}
		private bool CopyToClipboardCommand_CanExecute(object param)
		{
			return true;
		}
		/// <summary>
		/// Each button command is created on first read and cached in its field, and each can
		/// always execute.
		/// </summary>
		public ICommand CloseCommand { get { return _closeCommand ?? (_closeCommand = new RelayCommand(CloseCommand_Executed, CloseCommand_CanExecute)); } }

		private void CloseCommand_Executed(object param)
		{
			Result = MessageWindowResult.Close;
			Close();
		}
		private bool CloseCommand_CanExecute(object param)
		{
			return true;
		}
		public ICommand CancelCommand { get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommand_Executed, CancelCommand_CanExecute)); } }

		private void CancelCommand_Executed(object param)
		{
			Result = MessageWindowResult.Cancel;
			Close();
		}
		private bool CancelCommand_CanExecute(object param)
		{
			return true;
		}
		public ICommand NoToAllCommand { get { return _noToAllCommand ?? (_noToAllCommand = new RelayCommand(NoToAllCommand_Executed, NoToAllCommand_CanExecute)); } }

		private void NoToAllCommand_Executed(object param)
		{
			Result = MessageWindowResult.NoToAll;
			Close();
		}
		private bool NoToAllCommand_CanExecute(object param)
		{
			return true;
		}
		public ICommand YesToAllCommand { get { return _yesToAllCommand ?? (_yesToAllCommand = new RelayCommand(YesToAllCommand_Executed, YesToAllCommand_CanExecute)); } }

		private void YesToAllCommand_Executed(object param)
		{
			Result = MessageWindowResult.YesToAll;
			Close();
		}
		private bool YesToAllCommand_CanExecute(object param)
		{
			return true;
		}
		public ICommand NoCommand { get { return _noCommand ?? (_noCommand = new RelayCommand(NoCommand_Executed, NoCommand_CanExecute)); } }

		private void NoCommand_Executed(object param)
		{
			Result = MessageWindowResult.No;
			Close();
		}
		private bool NoCommand_CanExecute(object param)
		{
			return true;
		}
		public ICommand YesCommand { get { return _yesCommand ?? (_yesCommand = new RelayCommand(YesCommand_Executed, YesCommand_CanExecute)); } }

		private void YesCommand_Executed(object param)
		{
			Result = MessageWindowResult.Yes;
			Close();
		}
		private bool YesCommand_CanExecute(object param)
		{
			return true;
		}
		public ICommand CopyDetailsToClipboardCommand { get { return _copyDetailsToClipboardCommand ?? (_copyDetailsToClipboardCommand = new RelayCommand(CopyDetailsToClipboardCommandExecuted, CopyDetailsToClipboardCommandCanExecute)); } }

		private void CopyDetailsToClipboardCommandExecuted(object param)
		{
			// Unlike the Ctrl+C copy, this leaves out the header and puts a separator line before
			// the details.
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(Content))
			{
				sb.AppendLine(Content);
			}
			if (!string.IsNullOrWhiteSpace(Details))
			{
				sb.AppendLine("--- DETAILS: ---");
				sb.AppendLine(Details);
			}
			Clipboard.SetText(sb.ToString());
		}
		private bool CopyDetailsToClipboardCommandCanExecute(object param)
		{
			return true;
		}

		private ICommand _yesCommand;
		private ICommand _noCommand;
		private ICommand _yesToAllCommand;
		private ICommand _noToAllCommand, _cancelCommand, _closeCommand, _copyToClipboardCommand, _copyDetailsToClipboardCommand;
		private ObservableCollection<ButtonProperties> _buttons;

		/// <summary>
		/// Defaults to the information image in the Common.UI resources.
		/// </summary>
		private string _iconUri = "/Common.UI;component/Images/information_256.png";
		private string _details = string.Empty;
		private string _content = string.Empty;
		private string _header = string.Empty;

		/// <summary>
		/// Yields only the Ctrl+C copy command. The cast succeeds because that property always
		/// creates a RelayCommand.
		/// </summary>
		public System.Collections.Generic.IEnumerable<RelayCommand> GlobalCommands
		{
			get
			{
				yield return CopyToClipboardCommand as RelayCommand;
			}
		}
	}
}
