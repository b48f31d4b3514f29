/*
 * Backs the user-management settings tab. It loads every user and group into view models the first
 * time the tab becomes active, and keeps edits in memory until EndEdit writes them back. Add and
 * delete commands change the observable collections straight away, but deletions are queued and
 * only reach the user manager on EndEdit. Activation changes are checked against the licensed
 * active-user limit and against recent login activity, which is read from a separate data context.
 * The users list view is sorted and filtered by deactivation state, and IDataErrorInfo reports
 * duplicate usernames while changes are unsaved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;
using Common.Licensing;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using IMessage = Common.UI.ServiceLocator.IMessage;
using MessageType = Common.UI.Windows.MessageType;

namespace NormeRa.ViewModels.SettingViewModels
{
  public class UserManagerViewModel : BaseSettingsViewModel, IDataErrorInfo
  {
    /// <summary>
    /// Upper bound on a user's stored ReactivationCount; once the count reaches this value,
    /// ReactivateUserCommand refuses to run.
    /// </summary>
    private const int MaxReactivations = 5;

    private bool _groupTabSelected;
    private ICommand _addGroupCommand;
    private ICommand _addUserCommand;
    private ICommand _deleteGroupCommand;
    private ICommand _deleteUserCommand;
    private ICommand _deactivateUserCommand;
    private ICommand _reactivateUserCommand;
    /// <summary>
    /// Groups and users removed in the UI are held here and only deleted through the user manager
    /// in EndEdit, so nothing is deleted before the settings are saved.
    /// </summary>
    private readonly List<UserGroupViewModel> _deletedGroups = new List<UserGroupViewModel>();
    private readonly List<UserViewModel> _deletedUsers = new List<UserViewModel>();
    private readonly IUserManager _userManager;
    private readonly ILoginService _loginService;
    private readonly ILicenseService _licenseService;
    private readonly IObjectSelector _objectSelector;
    private readonly IMessage _messageService;
    /// <summary>
    /// Stays null until the first activation, and OnIsActiveChanged uses that null as its "not
    /// loaded yet" test.
    /// </summary>
    private ObservableCollection<UserGroupViewModel> _groups;
    private ObservableCollection<UserViewModel> _users;
    private UserGroupViewModel _currentGroup;
    private UserViewModel _currentUser;
    private readonly ISalesDataContextFactory _contextFactory;
    private bool _showDeactivatedUsers;
    private bool _usersTabSelected = true;

    public UserManagerViewModel(ISalesDataContext context, IUser currentUser, IUserManager userManager,
      ILoginService loginService, ILicenseService licenseService, IObjectSelector objectSelector,
      IMessage messageService, ISalesDataContextFactory contextFactory) : base(context)
    {
      if (userManager == null)
        throw new ArgumentNullException("userManager");
      if (loginService == null)
        throw new ArgumentNullException("loginService");
      if (licenseService == null)
        throw new ArgumentNullException("licenseService");
      if (objectSelector == null)
        throw new ArgumentNullException("objectSelector");
      if (messageService == null)
        throw new ArgumentNullException("messageService");

      // The privilege check only applies once at least one User exists, so with an empty user
      // table the tab can be opened without any privilege.
      if (context.GetQuery<User>().Any() && !currentUser.HasPrivilege("Settings_UserManagement"))
        throw new InvalidOperationException("The current user does not have user management privilege");

      _userManager = userManager;
      _loginService = loginService;
      _licenseService = licenseService;
      _objectSelector = objectSelector;
      _messageService = messageService;
      _contextFactory = contextFactory;
    }

    public override string Display
    {
      // Localized tab header, falling back to "Users" when no translation is found.
      get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabUserManagement", "Header", "Users"); }
    }

    public bool UserTabSelected
    {
      get { return _usersTabSelected; }
      set
      {
        _usersTabSelected = value;
        OnPropertyChanged("UserTabSelected");

        // Re-notifies the selected user when the tab is switched back.
        if (CurrentUser != null)
          CurrentUser.OnSelected();
      }
    }

    public bool GroupTabSelected
    {
      get { return _groupTabSelected; }
      set
      {
        _groupTabSelected = value;
        OnPropertyChanged("GroupTabSelected");

        if (CurrentGroup != null)
          CurrentGroup.OnSelected();
      }
    }

    public int ActiveUsers
    {
      // Both counts are computed on each read and raise no change notification on their own, so
      // the commands raise "TotalUsers" and "ActiveUsers" by hand after changing the list.
      get { return Users.Count(o => !o.IsDeactivated); }
    }

    public int TotalUsers
    {
      get { return Users.Count; }
    }

    protected override void OnIsActiveChanged()
    {
      base.OnIsActiveChanged();
      // Loading happens only on the first activation; later activations keep the in-memory edits.
      if (IsActive &&
          _groups == null)
      {
        Users = new ObservableCollection<UserViewModel>();
        Groups = new ObservableCollection<UserGroupViewModel>();

        // Create all users.
        _userManager.GetAllUsers().Select(o => new UserViewModel(o, Groups, Context)).ToList().ForEach(o =>
              Users.Add(o));

        // Then groups with references to users, that were just created.
        _userManager.GetAllGroups().ToList().Select(o => new UserGroupViewModel(o, _userManager, Users, Context))
          .ToList().ForEach(o => Groups.Add(o));

        // The Reload passes come after both collections are filled, because each side looks up
        // objects in the other.
        foreach (UserGroupViewModel group in Groups)
          group.Reload();

        foreach (UserViewModel user in Users)
          user.Reload();

        RefreshUsersCollectionView();

        OnPropertyChanged("Users");
        OnPropertyChanged("Groups");
      }
    }

    /// <summary>
    /// Queued deletions run first, then the remaining users and groups write back their edits.
    /// Deleted items were already removed from Users and Groups, so they are not written back.
    /// </summary>
    public override void EndEdit()
    {
      base.EndEdit();

      // Deleting a user also receives the message service and object selector.
      foreach (IUser user in _deletedUsers.Select(o => o.User))
      {
        _userManager.DeleteUser(user, _messageService, _objectSelector);
      }

      foreach (IUserGroup group in _deletedGroups.Select(o => o.Group))
      {
        _userManager.DeleteGroup(group);
      }

      if (Users != null)
      {
        foreach (UserViewModel user in Users)
        {
          user.EndEdit();
        }
      }

      if (Groups != null)
      {
        foreach (UserGroupViewModel group in Groups)
        {
          group.EndEdit();
        }
      }
    }

    public bool ShowDeactivatedUsers
    {
      get { return _showDeactivatedUsers; }
      set
      {
        _showDeactivatedUsers = value;
        OnPropertyChanged("ShowDeactivatedUsers");
        RefreshUsersCollectionView();
      }
    }

    public ObservableCollection<UserViewModel> Users
    {
      get { return _users; }
      private set
      {
        _users = value;
        RefreshUsersCollectionView();
      }
    }

    /// <summary>
    /// Sorting on IsDeactivated ascending puts active users (false) before deactivated ones (true),
    /// then orders each block by username. Assigning the filter again also makes the view
    /// re-evaluate it, which is why this runs after every activation change and after
    /// ShowDeactivatedUsers changes.
    /// </summary>
    private void RefreshUsersCollectionView()
    {
      var defaultView = CollectionViewSource.GetDefaultView(_users);
      defaultView.SortDescriptions.Clear();
      defaultView.SortDescriptions.Add(new SortDescription("IsDeactivated", ListSortDirection.Ascending));
      defaultView.SortDescriptions.Add(new SortDescription("Username", ListSortDirection.Ascending));
      defaultView.Filter = o =>
      {
        // With ShowDeactivatedUsers on, every item passes; otherwise only active UserViewModel
        // items are shown.
        if (ShowDeactivatedUsers)
          return true;

        var user = o as UserViewModel;
        return user != null && !user.IsDeactivated;
      };
    }

    public UserViewModel CurrentUser
    {
      get { return _currentUser; }
      set
      {
        _currentUser = value;
        OnPropertyChanged("CurrentUser");

        if (_currentUser != null)
          _currentUser.OnSelected();
      }
    }

    public ObservableCollection<UserGroupViewModel> Groups
    {
      get { return _groups; }
      private set { _groups = value; }
    }

    public UserGroupViewModel CurrentGroup
    {
      get { return _currentGroup; }
      set
      {
        _currentGroup = value;
        OnPropertyChanged("CurrentGroup");

        if (_currentGroup != null)
          _currentGroup.OnSelected();
      }
    }

    public ICommand AddGroupCommand
    {
      get { return _addGroupCommand ?? (_addGroupCommand = new RelayCommand(AddGroupCommandExecuted, AddGroupCommandCanExecute)); }
    }

    private void AddGroupCommandExecuted(object param)
    {
      // The group is created through the user manager at once but is only kept in the local Groups
      // list until EndEdit.
      var newItem = new UserGroupViewModel(_userManager.CreateGroup("new group"), _userManager, Users, Context);
      Groups.Add(newItem);
      CurrentGroup = newItem;
    }

    private bool AddGroupCommandCanExecute(object param)
    {
      return true;
    }

    public ICommand DeleteGroupCommand
    {
      get { return _deleteGroupCommand ?? (_deleteGroupCommand = new RelayCommand(DeleteGroupCommandExecuted, DeleteGroupCommandCanExecute)); }
    }

    private void DeleteGroupCommandExecuted(object param)
    {
      // A group that still has users cannot be removed; an error is shown and nothing is queued.
      if (CurrentGroup.Users.Count > 0)
      {
        _messageService.ShowDialog(
          LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.UserManager.CannotDeleteNonEmptyGroup", "Text", "Cannot delete group that has users assigned to it"),
          MessageType.Error);
        return;
      }

      _deletedGroups.Add(CurrentGroup);
      Groups.Remove(CurrentGroup);
    }

    /// <summary>
    /// Disabled when no group is selected, and for the logged-in user's own group; when nobody is
    /// logged in, any selected group may be deleted.
    /// </summary>
    private bool DeleteGroupCommandCanExecute(object param)
    {
      if (CurrentGroup == null)
        return false;

      if (_loginService.LoggedInUser == null)
        return true;

      return _loginService.LoggedInUser.Group != CurrentGroup.Group;
    }

    public ICommand AddUserCommand
    {
      get { return _addUserCommand ?? (_addUserCommand = new RelayCommand(AddUserCommandExecuted, AddUserCommandCanExecute)); }
    }

    private void AddUserCommandExecuted(object param)
    {
      // New users count against the license. For example, with MaxDatabaseUsers 10 and 10 users
      // not deactivated, the dialog shows "(10)" and no user is created; deactivated users do not
      // count.
      var licensedUserCount = _licenseService.LicenseAuthDataParameters.MaxDatabaseUsers;
      if (Users.Count(o => !o.IsDeactivated) >= licensedUserCount)
      {
        var message =
          LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabUserManagement.ReachedMaxUserCount", "Text", "You have reached the maximum amount of users allowed by your license ({0})");
        _messageService.ShowDialog(string.Format(message, licensedUserCount));
        return;
      }

      // New users start with a placeholder name, and only new users get an editable username, so
      // EndEdit writes the name back only for them.
      var newItem = new UserViewModel(_userManager.CreateUser("new_user", "new_user"), Groups, Context);
      newItem.UsernameIsEditable = true;
      Users.Add(newItem);
      // Reload copies the created user's data into the view model and assigns its group and
      // account settings.
      newItem.Reload();
      CurrentUser = newItem;
      OnPropertyChanged("TotalUsers");
      OnPropertyChanged("ActiveUsers");
    }

    private bool AddUserCommandCanExecute(object param)
    {
      return true;
    }

    public ICommand DeleteUserCommand
    {
      get { return _deleteUserCommand ?? (_deleteUserCommand = new RelayCommand(DeleteUserCommandExecuted, DeleteUserCommandCanExecute)); }
    }

    private void DeleteUserCommandExecuted(object param)
    {
      var firstDeleteConfirmation = true;

      // Login state is read through a fresh context from the factory instead of the shared
      // Context.
      using (var tempContext = _contextFactory.Create())
      {
        var dbStoredUser = tempContext.GetQuery<User>().FirstOrDefault(o => o.Username == CurrentUser.Username);

        // Make sure the user is not logged in at the moment. LastActivity is checked - if now is "AFK time" earlier, user is considered logged out
        if (dbStoredUser != null && DateTime.Now - dbStoredUser.LastActivity < TimeSpan.FromMinutes(5))
        {
          var question =
            LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabUserManagement.ErrorCannotDeleteUserLoggedIn", "Text", "User is logged in at the moment, delete anyway?");
          firstDeleteConfirmation = _messageService.ShowDialog(question, MessageType.Question, Common.UI.Windows.CommonButtonTypes.YesNo) ==
                                    Common.UI.Windows.MessageWindowResult.Yes;
        }
      }
      if (!firstDeleteConfirmation)
        return;
      // The user is only queued here; the actual deletion happens in EndEdit.
      _deletedUsers.Add(CurrentUser);
      Users.Remove(CurrentUser);
      OnPropertyChanged("TotalUsers");
      OnPropertyChanged("ActiveUsers");
    }

    /// <summary>
    /// Users cannot delete their own account; when nobody is logged in, any selected user may be
    /// deleted.
    /// </summary>
    private bool DeleteUserCommandCanExecute(object param)
    {
      if (CurrentUser == null)
        return false;

      if (_loginService.LoggedInUser == null)
        return true;

      return _loginService.LoggedInUser.Username != CurrentUser.Username;
    }

    public ICommand ReactivateUserCommand
    {
      get { return _reactivateUserCommand ?? (_reactivateUserCommand = new RelayCommand(ReactivateUserCommandExecuted, ReactivateUserCommandCanExecute)); }
    }

    private void ReactivateUserCommandExecuted(object param)
    {
      // The check uses the stored ReactivationCount loaded by Reload. With a count of 5 or more,
      // the dialog reports that count and the user stays deactivated.
      if (CurrentUser.ReactivationCount >= MaxReactivations)
      {
        var message =
          LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabUserManagement.CannotReactivateUserMaxReactivationsReached", "Text", "Cannot reactivate user - maximum number of reactivations already reached ({0})");
        _messageService.ShowDialog(message.FormatEx(CurrentUser.ReactivationCount));
        return;
      }

      var licensedUserCount = _licenseService.LicenseAuthDataParameters.MaxDatabaseUsers;
      // Reactivation also has to fit under the license's active-user limit, checked the same way
      // as for new users.
      if (Users.Count(o => !o.IsDeactivated) >= licensedUserCount)
      {
        var message =
          LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabUserManagement.ReachedMaxUserCount", "Text", "You have reached the maximum amount of users allowed by your license ({0})");
        _messageService.ShowDialog(string.Format(message, licensedUserCount));
        return;
      }

      CurrentUser.IsDeactivated = false;
      // Reactivate marks the user so that EndEdit increments the stored ReactivationCount when the
      // settings are saved.
      CurrentUser.Reactivate = true;
      OnPropertyChanged("TotalUsers");
      OnPropertyChanged("ActiveUsers");
      RefreshUsersCollectionView();
    }

    private bool ReactivateUserCommandCanExecute(object param)
    {
      if (CurrentUser == null)
        return false;

      // Users cannot reactivate or deactivate their own account, and the command is only enabled
      // for users who are currently deactivated.
      if (_loginService.LoggedInUser != null && _loginService.LoggedInUser.Username == CurrentUser.Username)
        return false;

      return CurrentUser.IsDeactivated;
    }

    public ICommand DeactivateUserCommand
    {
      get { return _deactivateUserCommand ?? (_deactivateUserCommand = new RelayCommand(DeactivateUserCommandExecuted, DeactivateUserCommandCanExecute)); }
    }

    private void DeactivateUserCommandExecuted(object param)
    {
      // Uses the same five-minute LastActivity rule as delete, but here a recently active user is
      // refused outright instead of being asked about.
      using (var tempContext = _contextFactory.Create())
      {
        var dbStoredUser = tempContext.GetQuery<User>().FirstOrDefault(o => o.Username == CurrentUser.Username);

        // Can't "deactivate" a user that is logged in. Even if they'll get logged out eventually, this is still bad practice
        // LastActivity is checked - if now is "AFK time" earlier, user is considered logged out
        if (dbStoredUser != null && DateTime.Now - dbStoredUser.LastActivity < TimeSpan.FromMinutes(5))
        {
          var message =
            LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabUserManagement.CannotDeactivateUserUserIsLoggedIn", "Text", "Cannot deactivate user - user is logged in at the moment");
          _messageService.ShowDialog(message, MessageType.Information);
          return;
        }
      }

      CurrentUser.IsDeactivated = true;
      // Clears any pending reactivation so that deactivating after reactivating in the same
      // session does not increment the count.
      CurrentUser.Reactivate = false;
      OnPropertyChanged("TotalUsers");
      OnPropertyChanged("ActiveUsers");
      RefreshUsersCollectionView();
    }

    private bool DeactivateUserCommandCanExecute(object param)
    {
      if (CurrentUser == null)
        return false;

      if (_loginService.LoggedInUser != null && _loginService.LoggedInUser.Username == CurrentUser.Username)
        return false;

      return !CurrentUser.IsDeactivated;
    }

    /// <summary>
    /// Every column gets the same answer. For example, with usernames "clerk", "clerk" and "admin",
    /// the message lists "clerk". Nothing is reported while NeedsSaving is false.
    /// </summary>
    public override string this[string columnName]
    {
      get
      {
        if (!NeedsSaving)
          return null;

        var duplicateUsernames = Users.GroupBy(o => o.Username).Where(o => o.Count() > 1).ToList();
        if (duplicateUsernames.Any())
          return
            LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabUserManagement.ErrorDuplicateUsernames", "Text", "There are users with duplicate usernames ({0})").
              FormatEx(string.Join(", ", duplicateUsernames.Select(o => o.First().Username)));

        return null;
      }
    }
  }
}
