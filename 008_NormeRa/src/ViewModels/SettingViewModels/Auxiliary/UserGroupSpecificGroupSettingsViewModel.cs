/*
 * Shows the given root groups as a tree of nodes tied to one user group, with every root node
 * starting expanded. The tree is built in the constructor, and the getter builds it again from the
 * same roots if it has been set to null.
 */
using System.Collections.Generic;
using System.Linq;
using Common.UI.Helpers;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class UserGroupSpecificGroupSettingsViewModel : BaseSettingsViewModel
    {
        private UserGroup _userGroup;
        private List<Group> _rootGroups;

        private TreeCollectionManager<UserGroupSpecificGroupTreeNode> _groupTree;

        public UserGroup UserGroup
        {
            get { return _userGroup; }
            set
            {
                _userGroup = value;
                OnPropertyChanged("UserGroup");
            }
        }

        public UserGroupSpecificGroupSettingsViewModel(UserGroup userGroup, IEnumerable<Group> rootGroups, ISalesDataContext context) : base(context)
        {
            UserGroup = userGroup;
            // The roots are copied to a list so that every Init builds from the same groups.
            _rootGroups = rootGroups.ToList();

            Init();
        }

        private void Init()
        {
            // Each node gets the UserGroup current at Init time; setting UserGroup later does not
            // rebuild the tree.
            IEnumerable<UserGroupSpecificGroupTreeNode> nodes = _rootGroups.Select(o => new UserGroupSpecificGroupTreeNode(o, UserGroup) { IsExpanded = true });

            GroupTree = TreeCollectionManager<UserGroupSpecificGroupTreeNode>.CreateWithNewCollection(nodes);
        }

        public TreeCollectionManager<UserGroupSpecificGroupTreeNode> GroupTree
        {
            get
            {
                // Rebuilds the tree when it has been set to null.
                if (_groupTree == null)
                    Init();
                return _groupTree;
            }
            set
            {
                _groupTree = value;
                OnPropertyChanged("GroupTree");
            }
        }
    }
}
