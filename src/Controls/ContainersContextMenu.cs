/*
 * Adds a blob container from an account's "Blob Containers" node. The menu item finds the node it
 * was opened on, reads its TreeViewItemHelper, asks for a name, creates the container under that
 * helper's account through BlobHelper, and then asks the service whether the container exists.
 * Only then does it hand a new Container-type helper to the ContainerAdded listeners. Any
 * exception during the add ends the click with nothing shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic;
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.Storage;
using Pelvoto.AzureUtility.Core.StorageHelpers;

namespace Pelvoto.AzureUtility.Controls
{
    /// <summary>
    /// Context menu of an account's "Blob Containers" node. It takes the TreeViewItemHelper from
    /// the Tag of the node it opened on.
    /// </summary>
    class ContainersContextMenu : BaseContextMenu
    {
        public event TreeViewItemHelperDelegate ContainerAdded;

        public ContainersContextMenu() : base()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "Add Container..";
            menuItem.Click += new RoutedEventHandler(AddContainer);
            this.Items.Add(menuItem);
        }

        protected virtual void OnContainerAdded(TreeViewItemHelper helper)
        {
            if (ContainerAdded != null)
            {
                ContainerAdded(helper);
            }
        }

        /// <summary>
        /// A cancelled or empty name does nothing. ContainerAdded is raised only when the
        /// container exists afterwards, so a name the service refuses adds no node.
        /// </summary>
        private void AddContainer(object sender, RoutedEventArgs e)
        {
            try
            {
                // The item sits in this ContextMenu, whose parent is the Popup placed on the
                // right-clicked tree node. If any cast or parent along the chain fails, the catch
                // below ends the click.
                TreeViewItem treeViewItem = (TreeViewItem)((((MenuItem)sender).Parent as ContextMenu).Parent as System.Windows.Controls.Primitives.Popup).PlacementTarget;

                if (treeViewItem != null && treeViewItem.Tag != null)
                {
                    // The helper of the "Blob Containers" node supplies the account name for the
                    // lookup and for the new node.
                    _helper = treeViewItem.Tag as TreeViewItemHelper;

                    string containerName = Interaction.InputBox("Name of the new container:", "Add Container", "");
                    if (containerName.Length > 0)
                    {
                        ConfigAccount account = Config.Instance.GetAccount(_helper.AccountName);

                        BlobHelper.Instance.AddContainer(account, containerName);
                        // Getting the container makes no request. The GetContainerProperties call
                        // below does, and it returns null when no such container exists.
                        BlobContainer container = BlobHelper.Instance.GetContainer(account, containerName);
                        if (container.GetContainerProperties() != null)
                        {
                            // The new helper describes the container node that listeners add. It
                            // keeps the parent's account name so later actions on that node find
                            // the same account.
                            TreeViewItemHelper helper = new TreeViewItemHelper();
                            helper.AccountName = _helper.AccountName;
                            helper.Container = containerName;
                            helper.NodeType = TreeViewItemHelper.NodeTypeEnum.Container;
                            OnContainerAdded(helper);
                        }
                    }
                    _helper = null;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
