/*
 * One node in a tree of product groups, seen from a single user group. Each node holds that user
 * group's settings for its group, or a new settings object when none exists. Children are built
 * lazily from the group's children, sorted by Order and then Name, and each child keeps this node
 * as its parent. Each price modifier property returns the user group's own value when set,
 * otherwise the group's value, otherwise 0. ResetPriceModifier clears one override by property
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.UI.Helpers;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class UserGroupSpecificGroupTreeNode : ViewModelBase, ITreeCollectionItem
    {
        private UserGroupSpecificGroupSettings _data;
        private bool _isExpanded;
        private int _level;
        /// <summary>
        /// Stays null until Children is first read or RefreshChildren runs.
        /// </summary>
        private List<UserGroupSpecificGroupTreeNode> _children;
        private readonly Group _group;
        private readonly UserGroup _userGroup;
        private UserGroupSpecificGroupTreeNode _parent;

        public UserGroupSpecificGroupTreeNode(Group group, UserGroup userGroup)
            : this(group, userGroup, null)
        {
        }
        
        public UserGroupSpecificGroupTreeNode(Group group, UserGroup userGroup, UserGroupSpecificGroupTreeNode parent)
        {
            _group = group;
            _userGroup = userGroup;
            _parent = parent;
            // Data is resolved once, when the node is built, and keeps that same settings object
            // for the node's lifetime unless Data is set again.
            Data = GetUserGroupSpecificGroupSettings(group, userGroup);
        }

        public UserGroupSpecificGroupTreeNode Parent
        {
            get { return _parent; }
        }

        public UserGroupSpecificGroupSettings Data
        {
            get { return _data; }
            set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }

        private UserGroupSpecificGroupSettings GetUserGroupSpecificGroupSettings(Group group, UserGroup userGroup)
        {
            // A match is accepted by reference or by Id, so a different instance of the same user
            // group still finds its settings. Settings with no UserGroup are skipped.
            var specificGroup = group.UserGroupSpecificGroupSettings.FirstOrDefault(o => o.UserGroup != null && (o.UserGroup == userGroup || o.UserGroup.Id == userGroup.Id));

            if (specificGroup == null)
            {
                // When no settings exist, a new object is built with a fresh Id, linked to this
                // group and user group, and with SellerMultiplier null. That nested initializer
                // sets the property on the existing PriceModifiers object instead of creating a
                // new one.
                specificGroup = new UserGroupSpecificGroupSettings
                {
                    Id = System.Guid.NewGuid(),
                    Group = group,
                    UserGroup = userGroup,
                    PriceModifiers =
                    {
                        SellerMultiplier  	= null
                    }
                };
            }
            
            return specificGroup;
        }

        

        public void RefreshChildren()
        {
            // Rebuilds every child node from the group's current children, so any state held by
            // the old child nodes, such as IsExpanded or Level, is discarded.
            _children= Data.Group.Children.OrderBy(o => o.Order).ThenBy(o => o.Name).Select(o => new UserGroupSpecificGroupTreeNode(o, _userGroup, this)).ToList();
            OnPropertyChanged("Children");
        }

        public IEnumerable<ITreeCollectionItem> Children
        {
            get
            {
                // The first read builds the list, so HasChildren or a binding that touches
                // Children also triggers the build.
                if (_children == null)
                {
                    RefreshChildren();
                }
                return _children;
            }
        }
        
        public bool HasChildren
        {
            get { return Children.Any(); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public int Level
        {
            get { return _level; }
            set
            {
                _level = value;
                OnPropertyChanged("Level");
                OnPropertyChanged("Padding");
            }
        }

        public int Padding
        {
            get
            {
                // Indents 20 units per level: for example, Level 2 gives a Padding of 40.
                return Level * 20;
            }
        }

        /// <summary>
        /// Call this only after Children has been read or RefreshChildren has run, since _children
        /// is null until then. The child's Level is set one deeper than this node's.
        /// </summary>
        internal void AddChild(UserGroupSpecificGroupTreeNode groupTreeNode)
        {
            groupTreeNode.Level = Level + 1;
            _children.Add(groupTreeNode);
            // The child list is a plain List, which raises no collection notifications. Collapsing
            // and then re-expanding the node makes the view refresh the list it shows.
            IsExpanded = false;
            IsExpanded = true;
        }
        
        internal void RemoveChild(UserGroupSpecificGroupTreeNode groupTreeNode)
        {
            // Removing a node that is not a child does nothing, and then the node is not toggled.
            if (_children.Contains(groupTreeNode))
            {
                IsExpanded = false;
                _children.Remove(groupTreeNode);
                IsExpanded = true;
            }
        }

        private ICommand _resetPriceModifier;
        
        public ICommand ResetPriceModifier
        {
            get
            {
                return _resetPriceModifier ?? (_resetPriceModifier = new RelayCommand(ResetPriceModifierExecuted, ResetPriceModifierCanExecute));
            }
        }

        /// <summary>
        /// The parameter names the property to reset. Clearing the override makes that property's
        /// getter fall back to the group's value. A name not listed still raises a notification for
        /// that name, but no data changes.
        /// </summary>
        private void ResetPriceModifierExecuted(object param)
        {
            var priceModifier = param as string;
            if (priceModifier == null)
            {
                return;
            }

            switch (priceModifier)
            {
                case "FactoryDiscount1":
                    this.Data.PriceModifiers.FactoryDiscount1 = default(double?);
                    break;
                case "FactoryDiscount2":
                    this.Data.PriceModifiers.FactoryDiscount2 = default(double?);
                    break;
                case "FactoryDiscount3":
                    this.Data.PriceModifiers.FactoryDiscount3 = default(double?);
                    break;
                case "SellerMultiplier":
                    this.Data.PriceModifiers.SellerMultiplier = default(double?);
                    break;
                case "BuyingTerm1":
                    this.Data.PriceModifiers.BuyingTerm1 = default(double?);
                    break;
                case "BuyingTerm2":
                    this.Data.PriceModifiers.BuyingTerm2 = default(double?);
                    break;
            }

            // The notification uses the same name as the property, so a binding on, for example,
            // FactoryDiscount1 reads the value again.
            OnPropertyChanged(priceModifier);
        }

        /// <summary>
        /// The reset is offered only when this user group has its own value for that modifier. A
        /// non-string or unknown parameter disables it.
        /// </summary>
        private bool ResetPriceModifierCanExecute(object param)
        {
            var paramString = param as string;
            if (paramString == null)
            {
                return false;
            }

            switch (paramString)
            {
                case "FactoryDiscount1":
                    return this.Data.PriceModifiers.FactoryDiscount1.HasValue;
                case "FactoryDiscount2":
                    return this.Data.PriceModifiers.FactoryDiscount2.HasValue;
                case "FactoryDiscount3":
                    return this.Data.PriceModifiers.FactoryDiscount3.HasValue;
                case "SellerMultiplier":
                    return this.Data.PriceModifiers.SellerMultiplier.HasValue;
                case "BuyingTerm1":
                    return this.Data.PriceModifiers.BuyingTerm1.HasValue;
                case "BuyingTerm2":
                    return this.Data.PriceModifiers.BuyingTerm2.HasValue;
                default:
                    return false;
            }
        }

        public double FactoryDiscount1
        {
            get
            {
                // Example: with no override and a group value of 0.15, the getter returns 0.15.
                // With an override of 0.1 it returns 0.1. With neither set it returns 0.
                return Data.PriceModifiers.FactoryDiscount1 ?? Data.Group.PriceModifiers.FactoryDiscount1.GetValueOrDefault();
            }

            set
            {
                // Any edit stores an override, even one equal to the group's value, so
                // ResetPriceModifier is needed to go back to inheriting the group's value.
                Data.PriceModifiers.FactoryDiscount1 = value;
                OnPropertyChanged("FactoryDiscount1");
            }
        }

        public double FactoryDiscount2
        {
            get
            {
                return Data.PriceModifiers.FactoryDiscount2 ?? Data.Group.PriceModifiers.FactoryDiscount2.GetValueOrDefault();
            }

            set
            {
                Data.PriceModifiers.FactoryDiscount2 = value;
                OnPropertyChanged("FactoryDiscount2");
            }
        }

        public double FactoryDiscount3
        {
            get
            {
                return Data.PriceModifiers.FactoryDiscount3 ?? Data.Group.PriceModifiers.FactoryDiscount3.GetValueOrDefault();
            }

            set
            {
                Data.PriceModifiers.FactoryDiscount3 = value;
                OnPropertyChanged("FactoryDiscount3");
            }
        }

        public double SellerMultiplier
        {
            get
            {
                return Data.PriceModifiers.SellerMultiplier ?? Data.Group.PriceModifiers.SellerMultiplier.GetValueOrDefault();
            }

            set
            {
                Data.PriceModifiers.SellerMultiplier = value;
                OnPropertyChanged("SellerMultiplier");
            }
        }

        public double BuyingTerm1
        {
            get
            {
                return Data.PriceModifiers.BuyingTerm1 ?? Data.Group.PriceModifiers.BuyingTerm1.GetValueOrDefault();
            }

            set
            {
                Data.PriceModifiers.BuyingTerm1 = value;
                OnPropertyChanged("BuyingTerm1");
            }
        }

        public double BuyingTerm2
        {
            get
            {
                return Data.PriceModifiers.BuyingTerm2 ?? Data.Group.PriceModifiers.BuyingTerm2.GetValueOrDefault();
            }

            set
            {
                Data.PriceModifiers.BuyingTerm2 = value;
                OnPropertyChanged("BuyingTerm2");
            }
        }

        public ITreeCollectionItem ParentItem
        {
            get { return _parent; }
            // A value that is not a UserGroupSpecificGroupTreeNode turns into null through the
            // "as" cast, so the node then has no parent.
            set { _parent = value as UserGroupSpecificGroupTreeNode; }
        }

    }
}
