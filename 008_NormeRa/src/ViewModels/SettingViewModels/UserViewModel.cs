/*
 * Edits a single user. Reload copies the stored user's name, number range, next transaction
 * number, deactivation state, reactivation count and group into its own properties, and EndEdit
 * writes the edited values back to the IUser. Account settings get a child view model only when
 * the edited user is not the logged-in user, and EndEdit follows the same rule. A password set
 * through the command is held as a hash until EndEdit applies it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using ZALRIRO.Common.Utils;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
  public class UserViewModel : ViewModelBase
  {
    private IUser _user;
    private string _username = string.Empty;
    private UserGroupViewModel _userGroup;
    private string _newPasswordHash = string.Empty;
    private bool _passwordChangePending;
    private long _nextOrderNumber;
    private long _numberRangeStart;
    private long _numberRangeEnd;
    private UserAccountSettingsViewModel _userGeneralSettings;
    private readonly ISalesDataContext _context;
    private bool _isDeactivated;
    private bool _reactivate;
    private bool _usernameIsEditable;
    private bool _isSelected;
    private bool _isLoggedInUser;
    private ObservableCollection<UserGroupViewModel> _userGroups;
    private ICommand _setPasswordCommand;

    /// <summary>
    /// The group list is shared with the caller. The initial group is its first entry, and if the
    /// list is empty the null is ignored by the UserGroup setter.
    /// </summary>
    public UserViewModel(IUser user, ObservableCollection<UserGroupViewModel> userGroups, ISalesDataContext context)
    {
      if (user == null) throw new ArgumentNullException("user");
      if (userGroups == null) throw new ArgumentNullException("userGroups");
      if (context == null) throw new ArgumentNullException("context");

      _context = context;

      UserGroups = userGroups;
      User = user;

      UserGroup = UserGroups.FirstOrDefault();
    }

    /// <summary>Set this to true when creating a new user</summary>
    public bool UsernameIsEditable
    {
      get { return _usernameIsEditable; }
      set
      {
        _usernameIsEditable = value;
        OnPropertyChanged("UsernameIsEditable");
      }
    }

    public string Username
    {
      get { return _username; }
      set
      {
        _username = value;
        OnPropertyChanged("Username");
      }
    }

    public IUser User
    {
      get { return _user; }
      private set
      {
        _user = value;
        OnPropertyChanged("User");
      }
    }

    public bool Reactivate
    {
      get { return _reactivate; }
      set
      {
        _reactivate = value;
        OnPropertyChanged("Reactivate");
      }
    }

    public int ReactivationCount { get; private set; }

    public bool IsDeactivated
    {
      get { return _isDeactivated; }
      set
      {
        _isDeactivated = value;
        OnPropertyChanged("IsDeactivated");
      }
    }

    public UserGroupViewModel UserGroup
    {
      get { return _userGroup; }
      set
      {
        // Null assignments are ignored, so a failed lookup in Reload keeps the previously chosen
        // group.
        if (value == null)
          return;

        _userGroup = value;
        OnPropertyChanged("UserGroup");
      }
    }

    public ObservableCollection<UserGroupViewModel> UserGroups
    {
      get { return _userGroups; }
      private set
      {
        _userGroups = value;
        OnPropertyChanged("UserGroups");
      }
    }

    public void Reload()
    {
      Username = User.Username;

      // The explicit cast requires the IUser to be the data-layer User class, because the number
      // range and reactivation fields are read from it.
      var modelUser = (User)User;
      // The range start and end are set before NextOrderNumber so that its clamping uses the
      // loaded range instead of the previous one.
      NumberRangeStart = modelUser.NumberRangeStart;
      NumberRangeEnd = modelUser.NumberRangeEnd;
      NextOrderNumber = modelUser.NextTransactionNumber;
      IsDeactivated = modelUser.IsDeactivated;
      ReactivationCount = modelUser.ReactivationCount;

      if (UserGroups == null)
        return;

      // Picks the group view model that wraps the user's stored group; SingleOrDefault throws if
      // more than one view model wraps it.
      UserGroup = UserGroups.SingleOrDefault(o => o.Group == User.Group);

      var loggedInUser = Services.Get<ILoginService>().LoggedInUser;
      if (loggedInUser == null)
        _isLoggedInUser = false;
      else
        _isLoggedInUser = User.Username == loggedInUser.Username;

      // The logged-in user gets no account settings view model, and EndEdit skips writing them for
      // the same reason.
      if (!_isLoggedInUser)
      {
        UserGeneralSettings = new UserAccountSettingsViewModel(_context, (User) User, (User) loggedInUser);
        UserGeneralSettings.Init();
      }
    }

    public void EndEdit()
    {
      // The username is written back only for users created in this session; existing usernames
      // are left unchanged.
      if (UsernameIsEditable)
        User.Username = Username;
      User.Group = UserGroup.Group;
      User.IsDeactivated = IsDeactivated;

      // Each save with Reactivate set adds one to the stored count that ReactivateUserCommand
      // compares with its maximum.
      if (Reactivate)
        User.ReactivationCount++;

      if (!string.IsNullOrEmpty(NewPasswordHash))
        User.SetPasswordHash(NewPasswordHash);

      if (!_isLoggedInUser)
        UserGeneralSettings.EndEdit();
    }

    public string NewPasswordHash
    {
      get { return _newPasswordHash; }
      private set
      {
        _newPasswordHash = value;
        // Any non-empty hash marks a password change as pending; NewPasswordHash itself raises no
        // change notification.
        PasswordChangePending = !string.IsNullOrEmpty(_newPasswordHash);
      }
    }

    public bool PasswordChangePending
    {
      get { return _passwordChangePending; }
      private set
      {
        _passwordChangePending = value;
        OnPropertyChanged("PasswordChangePending");
      }
    }

    public UserAccountSettingsViewModel UserGeneralSettings
    {
      get { return _userGeneralSettings; }
      set
      {
        _userGeneralSettings = value;
        OnPropertyChanged("UserGeneralSettings");
      }
    }

    public long NextOrderNumber
    {
      get { return _nextOrderNumber; }
      set
      {
        // The value is clamped into the range. For example, with range 1000–1999, setting 2500
        // stores 1999 and setting 500 stores 1000.
        if (value < NumberRangeStart)
          value = NumberRangeStart;
        if (value > NumberRangeEnd)
          value = NumberRangeEnd;
        _nextOrderNumber = value;
        OnPropertyChanged("NextOrderNumber");
      }
    }

    public long NumberRangeEnd
    {
      get { return _numberRangeEnd; }
      set
      {
        // An end below the start is raised to the start, so the range never runs backwards;
        // NextOrderNumber is not clamped again here.
        if (value < NumberRangeStart)
          value = NumberRangeStart;

        _numberRangeEnd = value;
        OnPropertyChanged("NumberRangeEnd");
      }
    }

    public void OnSelected()
    {
    }

    public long NumberRangeStart
    {
      get { return _numberRangeStart; }
      set
      {
        _numberRangeStart = value;
        OnPropertyChanged("NumberRangeStart");
      }
    }

    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        OnPropertyChanged("IsSelected");
      }
    }

    public ICommand SetPasswordCommand
    {
      get { return _setPasswordCommand ?? (_setPasswordCommand = new RelayCommand(SetPasswordCommandExecuted, SetPasswordCommandCanExecute)); }
    }

    private void SetPasswordCommandExecuted(object param)
    {
      // Two prompts are shown one after the other. If the first one yields no hash, nothing
      // changes; matching hashes are kept until EndEdit, and a mismatch only shows a warning.
      var model = new PasswordPromptViewModel();
      Services.Get<IDialog>().ShowDialog(model, 250);
      var repeatModel = new PasswordPromptViewModel(
        LanguageDictionary.Current.Translate<string>("Loc.Sales.UserViewModel.RepeatPassword", "Text", "Repeat password"));
      Services.Get<IDialog>().ShowDialog(repeatModel, 250);

      if (model.Sha1EncodedPassword != null)
        if (model.Sha1EncodedPassword == repeatModel.Sha1EncodedPassword)
          NewPasswordHash = model.Sha1EncodedPassword;
        else
        {
          var message = LanguageDictionary.Current.Translate<string>("Loc.Sales.UserViewModel.PasswordsDoNotMatch",
                                                                     "Text",
                                                                     "Passwords you entered do not match. Try again.");
          Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(message, MessageType.Warning);
        }
    }

    private bool SetPasswordCommandCanExecute(object param)
    {
      return true;
    }
  }
}
