/*
 * Edits one user group. It copies the group's name and privileges into bindable properties, lists
 * the users whose UserGroup is this view model, and loads the group's general texts from the data
 * context. Privileges are added through an object selector dialog and removed through the
 * SelectedPrivileges list; removals are remembered. EndEdit writes the name back, removes the
 * remembered privileges, adds any listed privilege the group lacks, and stores the general text
 * values.
 */
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.UserManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class UserGroupViewModel:ViewModelBase
    {
        private IUserGroup _group = null;
        private string _name = string.Empty;
        private readonly IUserManager _userManager = null;
        private ICommand _addPrivilegesCommand;
        private ICommand _deletePrivilegesCommand;
        private ObservableCollection<IPrivilege> _privileges;
        private ObservableCollection<IPrivilege> _selectedPrivileges;
        /// <summary>
        /// Privileges removed since the last Reload, to be removed from the group in EndEdit.
        /// </summary>
        private List<IPrivilege> _deletedPrivileges;
        private ObservableCollection<UserViewModel> _users;

	    public UserGroupViewModel(IUserGroup group, IUserManager userManager, ObservableCollection<UserViewModel> users, ISalesDataContext context)
	    {
	        // The Group setter calls Reload while AllUsers is still unset, so Users stays null
	        // until OnSelected or a later Reload runs.
	        this.Group = group;
	        _userManager = userManager;
		    this.AllUsers = users;
			// General texts are loaded once here. Reload does not refresh them.
			LoadUserGroupGeneralTexts(context);
	    }

		private void LoadUserGroupGeneralTexts(ISalesDataContext context)
		{
			// Offers all general texts of the UserGroup scope, ordered by Order, together with the
			// values already stored on the group.
			var availableGeneralTexts = context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.UserGroup).OrderBy(o => o.Order);
			var selectedGeneralTexts = this.Group.UserGroupGeneralTextValues;
			this.GeneralTexts = new GeneralTextValueCollection(availableGeneralTexts, selectedGeneralTexts);

		}

		public GeneralTextValueCollection GeneralTexts { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public ObservableCollection<UserViewModel> Users
        {
            get { return _users; }
            private set
            {
                _users = value;
                OnPropertyChanged("Users");
            }
        }

        public ObservableCollection<IPrivilege> Privileges
        {
            get { return _privileges; }
            private set
            {
                _privileges = value;
                OnPropertyChanged("Privileges");
            }
        }

        public ObservableCollection<IPrivilege> SelectedPrivileges
        {
            get { return _selectedPrivileges; }
            private set
            {
                _selectedPrivileges = value;
                OnPropertyChanged("SelectedPrivileges");
            }
        }

        public IUserGroup Group
        {
            get
            {
                return _group;
            }
            set
            {
                _group = value;

                OnPropertyChanged("Group");

                this.Reload();
            }
        }

        /// <summary>
        /// Throws away pending edits: the name and privileges are copied from the group again. The
        /// existing selection and deletion collections are cleared in place rather than replaced.
        /// </summary>
        public void Reload()
        {
            this.Name = Group.Name;
            this.Privileges = new ObservableCollection<IPrivilege>(Group.Privileges);
            if (this.SelectedPrivileges == null)
            {
                this.SelectedPrivileges = new ObservableCollection<IPrivilege>();
            }
            this.SelectedPrivileges.Clear();
            if (_deletedPrivileges == null)
            {
                _deletedPrivileges = new List<IPrivilege>();
            }
            _deletedPrivileges.Clear();

            if (this.AllUsers == null) { return; }
            // A user belongs here only when its UserGroup is this exact view model instance.
            this.Users = new ObservableCollection<UserViewModel>(this.AllUsers.Where(o => ReferenceEquals(o.UserGroup, this)));
        }

        public void EndEdit()
        {
            // Removals are applied before additions. A privilege is added only when the group does
            // not already have it, so running EndEdit twice does not add it twice.
            this.Group.Name = this.Name;
            foreach (IPrivilege privilegeToDelete in _deletedPrivileges)
            {
                this.Group.RemovePrivilege(privilegeToDelete);
            }
            foreach (IPrivilege privilege in this.Privileges)
            {
                if (!this.Group.HasPrivilege(privilege))
                {
                    this.Group.AddPrivilege(privilege);
                }
            }
			this.Group.SetGeneralTexts(this.GeneralTexts.AllValues);
        }

        public ICommand AddPrivilegesCommand
        {
            get
            {
                return _addPrivilegesCommand ?? (_addPrivilegesCommand = new RelayCommand(AddPrivilegesCommandExecuted, AddPrivilegesCommandCanExecute));
            }
        }

        private void AddPrivilegesCommandExecuted(object param)
        {
            // The dialog offers only the privileges that are not already in the list.
            var privileges = _userManager.GetAllPrivileges().Except(Privileges);
            string header = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabUserManager.ColumnPrivilegeName", "Header", "Name");
            var result = Services.Get<IObjectSelector>().Show(typeof(IPrivilege), privileges, new[] { "Display" }, new[] { header }, false);

            // A null result means the dialog was cancelled, so nothing changes.
            if (result == null)
            {
                return;
            }

            // The selection is replaced by the privileges added just now, so the delete command
            // would apply to them.
            this.SelectedPrivileges.Clear();
            foreach (IPrivilege resultPrivilege in result.Cast<IPrivilege>())
            {
                if (!this.Privileges.Contains(resultPrivilege))
                {
                    this.Privileges.Add(resultPrivilege);
                    this.SelectedPrivileges.Add(resultPrivilege);
                    //In case we first deleted a privilege, but then added the same privilege:
                    if (_deletedPrivileges.Contains(resultPrivilege))
                    {
                        _deletedPrivileges.Remove(resultPrivilege);
                    }
                }
            }
        }

        private bool AddPrivilegesCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand DeletePrivilegesCommand
        {
            get
            {
                return _deletePrivilegesCommand ?? (_deletePrivilegesCommand = new RelayCommand(DeletePrivilegesCommandExecuted, DeletePrivilegesCommandCanExecute));
            }
        }

        private void DeletePrivilegesCommandExecuted(object param)
        {
            // Each selected privilege is recorded for EndEdit and taken off the visible list. The
            // loop runs over a copy of the selection.
            foreach (IPrivilege privilege in SelectedPrivileges.Cast<IPrivilege>().ToList())
            {
                _deletedPrivileges.Add(privilege);
                Privileges.Remove(privilege);
            }
            this.SelectedPrivileges.Clear();
        }

        private bool DeletePrivilegesCommandCanExecute(object param)
        {
            // Deleting is enabled only while at least one privilege is selected.
            return SelectedPrivileges.Count > 0;
        }

        public void OnSelected()
        {
            if (this.AllUsers == null) { return; }
            // Recomputes Users each time the group is selected, so it picks up users moved to or
            // from this group since the last time.
            this.Users = new ObservableCollection<UserViewModel>(this.AllUsers.Where(o => ReferenceEquals(o.UserGroup, this)));

        }

        public ObservableCollection<UserViewModel> AllUsers
        {
            get { return _allUsers; }
            private set
            {
                _allUsers = value;
                OnPropertyChanged("AllUsers");
            }
        }
        private ObservableCollection<UserViewModel> _allUsers;

    }
}
