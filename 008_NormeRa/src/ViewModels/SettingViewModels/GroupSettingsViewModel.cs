/*
 * Backs the groups settings tab. It shows the groups of a TransactionSettingsSnapshot as a tree of
 * GroupTreeNode items and lists per-user-group settings built from the root groups. Init rebuilds
 * both on every activation, and the Groups getter also runs it when the tree has not been built
 * yet. Adding a group creates a Group in the data context and the snapshot and links it under its
 * parent in both the data and the tree. Deleting asks for confirmation, refuses groups that still
 * have children, and goes through the group repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.Helpers;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class GroupSettingsViewModel : BaseSettingsViewModel
    {
        private readonly TransactionSettingsSnapshot _settingsSnapshot;
        private readonly IMessage _messageService;
        private readonly IUser _currentUser;

        private TreeCollectionManager<GroupTreeNode> _groups;
        private ICommand _deleteGroup;
        private ICommand _addNewGroup;

        private ObservableCollection<UserGroupSpecificGroupSettingsViewModel> _userGroupSpecificSettings;
        private UserGroupSpecificGroupSettingsViewModel _selectedUserGroupSpecificSettings;

        private bool _isReadOnly = true;

        /// <summary>
        /// All three collaborators are required; a null argument throws ArgumentNullException
        /// before any state is stored.
        /// </summary>
        public GroupSettingsViewModel(ISalesDataContext context, IUser currentUser, TransactionSettingsSnapshot snapshotToEdit, IMessage messageService) : base (context)
        {
            if (currentUser == null)
            {
                throw new ArgumentNullException("currentUser");
            }

            if (snapshotToEdit == null)
            {
                throw new ArgumentNullException("snapshotToEdit");
            }

            if (messageService == null)
            {
                throw new ArgumentNullException("messageService");
            }

            _currentUser = currentUser;
            _settingsSnapshot = snapshotToEdit;
            _messageService = messageService;
            SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive)
            {
                Init();
            }
        }

        /// <summary>
        /// No guard stops this method from running again, so each activation discards the current
        /// tree and user-group view models and rebuilds them from the snapshot and the database.
        /// </summary>
        private void Init()
        { 
            // Root groups are those without a Parent, and their descendants are reached through
            // each node's lazily built Children. ToList makes one list that the tree and every
            // user-group view model share.
            var rootGroups = _settingsSnapshot.Groups.Where(o => o.Parent == null).ToList();
            var children = rootGroups.Select(o => new GroupTreeNode(o)
            {
                IsExpanded = true
            });
            Groups = TreeCollectionManager<GroupTreeNode>.CreateWithNewCollection(children);

            // Editing is allowed only with the Settings_GroupEditing privilege; the add and delete
            // commands check this flag.
            IsReadOnly = !_currentUser.HasPrivilege("Settings_GroupEditing");


            // User groups are sorted by Name, and each gets its own settings view model over the
            // same root groups and Context.
            var userGroups = Context.GetQuery<UserGroup>().OrderBy(o => o.Name).ToList();
            UserGroupSpecificSettings = new ObservableCollection<UserGroupSpecificGroupSettingsViewModel>(userGroups.Select(o => new UserGroupSpecificGroupSettingsViewModel(o, rootGroups, Context)));

        }

        public ObservableCollection<UserGroupSpecificGroupSettingsViewModel> UserGroupSpecificSettings
        {
            get => _userGroupSpecificSettings;
            set
            {
                _userGroupSpecificSettings = value;
                OnPropertyChanged(nameof(UserGroupSpecificSettings));
            }
        }

        public UserGroupSpecificGroupSettingsViewModel SelectedUserGroupSpecificSettings
        {
            get => _selectedUserGroupSpecificSettings;
            set
            {
                _selectedUserGroupSpecificSettings = value;
                OnPropertyChanged(nameof(SelectedUserGroupSpecificSettings));
            }
        }

        public TreeCollectionManager<GroupTreeNode> Groups
        {
            get
            {
                // A binding can read Groups before the tab is activated; this null check then runs
                // Init so that the tree is built on the first read.
                if (_groups == null)
                {
                    Init();
                }

                return _groups;
            }
            set
            {
                _groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGroups", "Header", "Groups");

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public ICommand AddNewGroup => _addNewGroup 
                             ?? (_addNewGroup = new RelayCommand(AddNewGroupExecuted, AddNewGroupCanExecute));

        /// <summary>
        /// IsReadOnly is checked again here because Execute can be invoked directly, without going
        /// through CanExecute.
        /// </summary>
        private void AddNewGroupExecuted(object param)
        {
            if (IsReadOnly) return;

            // A null or non-node parameter adds the new group as a root.
            var group = param as GroupTreeNode;
            // The new Group is registered in Context and in the snapshot, so a later Init rebuild
            // from the snapshot includes it.
            var g = Context.CreateObject<Group>();
            Context.AddObject(g);
            _settingsSnapshot.Groups.Add(g);
            g.Id = Guid.NewGuid();
            g.Name = "untitled";
            var groupTreeNode = new GroupTreeNode(g);
            // For a child, both the data relation in Data.Children and the node's child list are
            // updated. RefreshChildren rebuilds nodes from Data.Children, so updating only the
            // node would lose the child on the next refresh.
            if (group != null)
            {
                group.Data.Children.Add(g);
                group.AddChild(groupTreeNode);
            }
            else
            {
                Groups.AddRoot(groupTreeNode);
            }
        }

        /// <summary>
        /// Enabled for a null parameter (new root) or a node whose Level is 0. AddChild gives a new
        /// node its parent's Level plus one, so a node added under a Level 0 node has Level 1 and
        /// cannot take children through this command.
        /// </summary>
        private bool AddNewGroupCanExecute(object param)
        {
            if (IsReadOnly) return false;

            var group = param as GroupTreeNode;
            if (group == null)
            {
                return true;
            }

            return group.Level == 0;
        }

        public ICommand DeleteGroup => _deleteGroup 
                         ?? (_deleteGroup = new RelayCommand(DeleteGroupExecuted, DeleteGroupCanExecute));

        private void DeleteGroupExecuted(object param)
        {
            if (IsReadOnly) return;

            var group = param as GroupTreeNode;
            if (group == null) return;

            // A group with children is refused with a warning instead of being deleted, matching
            // DeleteGroupCanExecute.
            if (group.Children.Any())
            {
                string msgDelete =
                    LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGroups.CannotDeleteGroupWithChildren",
                        "Text",
                        "Cannot remove a group with children - remove child groups first please");
                _messageService.ShowDialog(msgDelete, MessageType.Warning, CommonButtonTypes.OK);
            }
            else
            {
                string msg =
                    LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGroups.ConfirmDeleteGroup", "Text",
                        "Are you sure you want to delete this group?");
                MessageWindowResult? result = _messageService.ShowDialog(msg, MessageType.Question, CommonButtonTypes.YesNo);
                // Only an explicit Yes deletes. No, or a dismissed dialog that returns null,
                // leaves everything unchanged.
                if (result == MessageWindowResult.Yes)
                {
                     // The group is deleted through the repository first, then its node leaves the
                     // tree: from the root list when it has no ParentItem, otherwise from its
                     // parent node.
                     Context.GroupRepository.Delete(group.Data);
                    if (group.ParentItem == null)
                    {
                        Groups.RemoveRoot(group);
                    }
                    else
                    {
                        group.ParentItem.RemoveChild(group);
                    }
                }
            }
        }

        private bool DeleteGroupCanExecute(object param)
        {
            if (IsReadOnly) return false;

            var group = param as GroupTreeNode;
            return group != null && !group.Children.Any();
        }

        /// <summary>
        /// Only the base behaviour runs; the commands already write group changes into Context and
        /// the snapshot as they execute.
        /// </summary>
        public override void EndEdit()
        {
            base.EndEdit();
        }
    }

    /// <summary>
    /// Wraps one Group for the tree view. On the first read of Children, child nodes are built from
    /// Data.Children, each with this node as ParentItem. Level and IsExpanded are view state held
    /// only in the node.
    /// </summary>
    public class GroupTreeNode : ViewModelBase, ITreeCollectionItem<GroupTreeNode>
    {
        private Group _data;
        private bool _isExpanded;
        private int _level;
        private List<GroupTreeNode> _children;
        private GroupTreeNode _parent;

        public GroupTreeNode(Group data) : this (data, null)
        {
        }

        public GroupTreeNode(Group data, GroupTreeNode parent)
        {
            _parent = parent;
            Data = data;
        }

        public GroupTreeNode ParentItem
        {
            get => _parent;
            set
            {
                _parent = value;
                OnPropertyChanged(nameof(ParentItem));
            }
        }
        public Group Data
        {
            get => _data;
            set
            {
                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        public void RefreshChildren()
        {
            // Children are sorted by Order, then Name: children with Order 2 "A", 1 "C" and 1 "B"
            // come out as B, C, A. Rebuilding creates new node objects, so the expansion and Level
            // of earlier child nodes are not carried over.
            _children = Data.Children.OrderBy(o => o.Order).ThenBy(o => o.Name).Select(o => new GroupTreeNode(o, this)).ToList();
            OnPropertyChanged("Children");
        }
        public IEnumerable<GroupTreeNode> Children
        {
            get
            {
                if (_children == null)
                {
                    RefreshChildren();
                }
                return _children;
            }
        }

        /// <summary>
        /// Reading this builds the child nodes if they do not exist yet.
        /// </summary>
        public bool HasChildren => Children.Count() > 0;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public int Level
        {
            get => _level;
            set
            {
                _level = value;
                OnPropertyChanged("Level");
                // Padding is derived from Level, so its change is announced as well.
                OnPropertyChanged("Padding");
            }
        }

        /// <summary>
        /// Indent grows by 20 per level, so Level 2 gives 40.
        /// </summary>
        public int Padding => Level * 20;

        ITreeCollectionItem ITreeCollectionItem.ParentItem
        {
            get => ParentItem;
            // The cast throws InvalidCastException if a parent of another ITreeCollectionItem type
            // is assigned; null passes through.
            set => ParentItem = (GroupTreeNode)value;
        }

        IEnumerable<ITreeCollectionItem> ITreeCollectionItem.Children => Children;

        internal void AddChild(GroupTreeNode groupTreeNode)
        {
            // The child is placed one level deeper than this node. The collapse-expand pair raises
            // two IsExpanded notifications, which gives a bound view a reason to re-read Children,
            // a plain List that raises no change events of its own.
            groupTreeNode.Level = this.Level + 1;
            _children.Add(groupTreeNode);
            IsExpanded = false;
            IsExpanded = true;
        }

        internal void RemoveChild(GroupTreeNode groupTreeNode)
        {
            // A node that is not in the list is ignored, and no notifications are raised.
            if (_children.Contains(groupTreeNode))
            {
                IsExpanded = false;

                _children.Remove(groupTreeNode);

                IsExpanded = true;
            }
        }
    }
}
