/*
 * Expands, collapses and searches a WPF TreeView by walking the ItemContainerGenerator of each
 * level. ExpandAll and CollapseAll flip a node, force layout, and revisit it on the dispatcher so
 * the children's containers can exist before the recursion reaches them. The lookups first ask the
 * tree's own generator, then search depth-first through the generator of each generated child
 * container, returning the first hit in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Common.UI
{
    /// <summary>
    /// These helpers only see items that already have generated containers. Collapsed or
    /// virtualized branches have none, so those branches are skipped.
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Only top-level items whose container exists are expanded; each is handed to the
        /// TreeViewItem overload.
        /// </summary>
        public static void ExpandAll(this TreeView treeView)
        {
            for (int i = 0; i < treeView.Items.Count; i++)
            {
                if (treeView.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem ti)
                {
                    ExpandAll(ti);
                }
            }
        }

        /// <summary>
        /// Works in two passes per node: a collapsed node is expanded and re-queued, and the queued
        /// call then takes the else branch and descends into the children that the layout pass
        /// generated.
        /// </summary>
        public static void ExpandAll(TreeViewItem item)
        {
            if (item.IsExpanded == false)
            {
                item.IsExpanded = true;
                // Forcing layout here gives the newly expanded node a chance to generate child
                // containers before the queued call looks for them.
                item.UpdateLayout();
                // The deferred call runs after the current dispatcher work, so the tree is
                // expanded over several dispatcher turns, not before this method returns.
                item.Dispatcher.BeginInvoke(new Action(() => ExpandAll(item)));
            }
            else
            {
                for (int i = 0; i < item.Items.Count; i++)
                {
                    if (item.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem ti)
                    {
                        ExpandAll(ti);
                    }
                }
            }
        }

        public static void CollapseAll(this TreeView treeView)
        {
            for (int i = 0; i < treeView.Items.Count; i++)
            {
                if (treeView.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem ti)
                {
                    CollapseAll(ti);
                }
            }
        }

        /// <summary>
        /// Mirrors ExpandAll(TreeViewItem): an expanded node is collapsed and re-queued, and the
        /// queued call then descends into whatever child containers are generated.
        /// </summary>
        public static void CollapseAll(TreeViewItem item)
        {
            if (item.IsExpanded)
            {
                item.IsExpanded = false;
                item.UpdateLayout();
                item.Dispatcher.BeginInvoke(new Action(() => CollapseAll(item)));
            }
            else
            {
                for (int i = 0; i < item.Items.Count; i++)
                {
                    if (item.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem ti)
                    {
                        CollapseAll(ti);
                    }
                }
            }
        }

        /// <summary>
        /// Top-level items resolve directly; otherwise a depth-first search runs. Returns null when
        /// no generated container holds the item, and if the same object appears under several
        /// parents the first one in depth-first order wins.
        /// </summary>
        public static TreeViewItem ContainerFromItem(this TreeView treeView, object item)
        {
            var containerThatMightContainItem = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
            if (containerThatMightContainItem != null)
            {
                return containerThatMightContainItem;
            }
            else
            {
                return ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
            }
        }

        /// <summary>
        /// Each level first checks the direct children of one container, then recurses into it
        /// before moving on to the next sibling.
        /// </summary>
        private static TreeViewItem ContainerFromItem(ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, object item)
        {
            foreach (var subItem in itemCollection)
            {
                TreeViewItem subContainer = (TreeViewItem)parentItemContainerGenerator.ContainerFromItem(subItem);
                // Since it's possible for containers to be virtualized away (aka, not exist), we need to check for null!
                if (subContainer == null)
                {
                    // A missing container is skipped, since later siblings could still hold the
                    // item.
                    continue;
                }
                // First, we can see if the current subContainer might contain the item.
                var itemContainer = (TreeViewItem)subContainer.ItemContainerGenerator.ContainerFromItem(item);
                if (itemContainer != null)
                {
                    return itemContainer;
                }
                // If we can't find the item in the current subContainer, we can search the subContainer's subContainers.
                var recursiveSearch = ContainerFromItem(subContainer.ItemContainerGenerator, subContainer.Items, item);
                if (recursiveSearch != null)
                {
                    return recursiveSearch;
                }
            }
            return null;
        }

        /// <summary>
        /// The index is relative to the container's own parent, not a position in the flattened
        /// tree: a node that is the third child of some nested node gives 2. Returns -1 for null or
        /// for a container not found in any generated level.
        /// </summary>
        public static int IndexFromContainer(this TreeView treeView, TreeViewItem container)
        {
            if (container == null)
            {
                return -1;
            }

            int index = treeView.ItemContainerGenerator.IndexFromContainer(container);
            if (index != -1)
            {
                return index;
            }
            else
            {
                return IndexFromContainer(treeView.ItemContainerGenerator, treeView.Items, container);
            }
        }

        private static int IndexFromContainer(ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, TreeViewItem container)
        {
            foreach (var subItem in itemCollection)
            {
                TreeViewItem subContainer = (TreeViewItem)parentItemContainerGenerator.ContainerFromItem(subItem);
                if (subContainer == null)
                {
                    // As in ContainerFromItem, a missing container is skipped.
                    continue;
                }
                // A generator returns -1 when the container is not among its own children, which
                // is what lets the search fall through to the deeper levels.
                int index = subContainer.ItemContainerGenerator.IndexFromContainer(container);
                if (index != -1)
                {
                    return index;
                }
                int recursiveSearch = IndexFromContainer(subContainer.ItemContainerGenerator, subContainer.Items, container);
                if (recursiveSearch != -1)
                {
                    return recursiveSearch;
                }
            }

            return -1;
        }

        public static object ItemFromContainer(this TreeView treeView, TreeViewItem container)
        {
            if (container == null)
            {
                return null;
            }

            var contained = treeView.ItemContainerGenerator.ItemFromContainer(container);
            // ItemContainerGenerator.ItemFromContainer reports a container it does not own with
            // DependencyProperty.UnsetValue instead of null, so both count as not found.
            if (contained != null && contained != DependencyProperty.UnsetValue)
            {
                return contained;
            }
            else
            {
                return ItemFromContainer(treeView.ItemContainerGenerator, treeView.Items, container);
            }
        }

        /// <summary>
        /// Uses the same depth-first order as the other private searches and returns null when no
        /// generated level owns the container.
        /// </summary>
        private static object ItemFromContainer(ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, TreeViewItem container)
        {
            if (container == null)
            { 
                return null;
            }

            foreach (var subItem in itemCollection)
            {
                TreeViewItem subContainer = (TreeViewItem)parentItemContainerGenerator.ContainerFromItem(subItem);
                if (subContainer == null)
                {
                    continue;
                }

                var contained = subContainer.ItemContainerGenerator.ItemFromContainer(container);
                if (contained != null && contained != DependencyProperty.UnsetValue)
                {
                    return contained;
                }

                var recursiveSearch = ItemFromContainer(subContainer.ItemContainerGenerator, subContainer.Items, container);
                if (recursiveSearch != null)
                {
                    return recursiveSearch;
                }
            }

            return null;
        }
    }
}
