/*
 * Shows a right-click menu for account nodes in a tree, with Edit, Disable/Enable and Remove
 * actions. Each action works on the account named by the TreeViewItemHelper in the clicked node's
 * Tag. Every handler walks from the menu back through its Popup to the PlacementTarget node,
 * stores the helper in _helper, and looks the account up in Config.Instance. The Opened handler
 * sets the toggle item's header, and the Disable/Enable click handler later reads that header to
 * choose the new state. Edits and removals are reported to listeners through AccountAdded and
 * AccountRemoved.
 */
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.StorageHelpers;
using Pelvoto.AzureUtility.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Pelvoto.AzureUtility.Controls
{
    internal class AccountContextMenu : BaseContextMenu
    {
        public event NoParameterDelegate AccountRemoved;
        public event NoParameterDelegate AccountAdded;

        /// <summary>
        /// Kept as a field, unlike the other two items, because the Opened handler rewrites its
        /// header for each account.
        /// </summary>
        private MenuItem _itemDisable = new MenuItem();

        public AccountContextMenu()
        {
            MenuItem itemEdit = new MenuItem();
            itemEdit.Header = "Edit";
            itemEdit.Click += new RoutedEventHandler(OnItemEditClick);
            Items.Add(itemEdit);

            _itemDisable.Header = "Disable";
            _itemDisable.Click += new RoutedEventHandler(OnItemDisableClick);
            Items.Add(_itemDisable);

            MenuItem itemRemove = new MenuItem();
            itemRemove.Header = "Remove";
            itemRemove.Click += new RoutedEventHandler(OnItemRemoveClick);
            Items.Add(itemRemove);

            // Opened fires each time the menu is shown, so the toggle header follows the account's
            // current Enabled value rather than the value at construction.
            this.Opened += new RoutedEventHandler(AccountContextMenu_Opened);
        }

        private void AccountContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                // Here sender is the ContextMenu itself, so one Parent hop reaches the Popup,
                // whose PlacementTarget is the node that was right-clicked.
                TreeViewItem treeViewItem = (TreeViewItem)((Popup)(((ContextMenu)sender).Parent)).PlacementTarget;
                if (treeViewItem != null)
                {
                    if (treeViewItem.Tag != null)
                    {
                        _helper = (treeViewItem.Tag as TreeViewItemHelper);
                        ConfigAccount configAccount = Config.Instance.GetAccount(_helper.AccountName);
                        // For example, an account stored with Enabled false shows "Enable", and
                        // clicking that item then stores true.
                        if (configAccount.Enabled == true)
                        {
                            _itemDisable.Header = "Disable";
                        }
                        else
                        {
                            _itemDisable.Header = "Enable";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to open URI.  " + ex.Message);
            }
        }

        private void OnItemDisableClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked MenuItem's Parent is the ContextMenu, and that menu's Parent is the
                // Popup, which is one hop more than in the Opened handler.
                TreeViewItem treeViewItem = (TreeViewItem)((Popup)(((ContextMenu)((MenuItem)sender).Parent).Parent)).PlacementTarget;
                if (treeViewItem != null)
                {
                    if (treeViewItem.Tag != null)
                    {
                        _helper = (treeViewItem.Tag as TreeViewItemHelper);
                        ConfigAccount configAccount = Config.Instance.GetAccount(_helper.AccountName);
                        // The header text set on opening decides the action, so the strings here
                        // and in the Opened handler must match exactly.
                        if(((MenuItem)sender).Header.ToString() == "Disable")
                        {
                            // The account is written back with its name, key and Local flag
                            // unchanged; only the enabled flag differs between the two branches.
                            Config.Instance.UpsertAccount(configAccount.AccountName, configAccount.SharedKey, configAccount.Local, false);
                        }
                        else
                        {
                            Config.Instance.UpsertAccount(configAccount.AccountName, configAccount.SharedKey, configAccount.Local, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to change the account.  " + ex.Message);
            }
        }

        private void OnItemEditClick(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem treeViewItem = (TreeViewItem)((Popup)(((ContextMenu)((MenuItem)sender).Parent).Parent)).PlacementTarget;
                if (treeViewItem != null)
                {
                    if (treeViewItem.Tag != null)
                    {
                        _helper = (treeViewItem.Tag as TreeViewItemHelper);
                        ConfigAccount configAccount = Config.Instance.GetAccount(_helper.AccountName);
                        // ShowDialog blocks until the dialog closes, so the AccountChanged handler
                        // has to be attached before the call.
                        ManageAccount dialog = new ManageAccount(configAccount);
                        dialog.AccountChanged += OnAccountChanged;
                        // The first window in the application's window list becomes the owner, so
                        // the modal dialog sits over it.
                        dialog.Owner = Application.Current.Windows[0];
                        dialog.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                _helper = null;
                MessageBox.Show("Unable to edit the account.  " + ex.Message);
            }
        }

        /// <summary>
        /// An edited account is reported through AccountAdded, the same event used for a new
        /// account, and the stored helper is then cleared.
        /// </summary>
        private void OnAccountChanged()
        {
            OnAccountAdded();
            _helper = null;
        }

        private void OnItemRemoveClick(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem treeViewItem = (TreeViewItem)((Popup)(((ContextMenu)((MenuItem)sender).Parent).Parent)).PlacementTarget;
                if (treeViewItem != null)
                {
                    if (treeViewItem.Tag != null)
                    {
                        _helper = (treeViewItem.Tag as TreeViewItemHelper);
                        
                        //Remove the account

                        ConfigAccount configAccount = Config.Instance.GetAccount(_helper.AccountName);
                        // Answering No leaves the config untouched, and the handler only clears
                        // _helper below.
                        if(MessageBox.Show("Really delete?", "Confirm delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // A right-click does not select the node, and the tree drops the
                            // selected node's account.
                            treeViewItem.IsSelected = true;
                            Config.Instance.DeleteAccount(configAccount.AccountName);
                            // Listeners are told only after the config entry has been deleted.
                            OnAccountRemoved();
                        }
                        _helper = null;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure here only clears _helper and shows no message, unlike the Edit and
                // Disable handlers.
                _helper = null;
            }
        }

        /// <summary>
        /// Raises AccountRemoved if anything has subscribed; with no subscribers the call does
        /// nothing.
        /// </summary>
        protected virtual void OnAccountRemoved()
        {
            if (AccountRemoved != null)
            {
                AccountRemoved();
            }
        }
        
        /// <summary>
        /// Uses the same null-checked pattern for AccountAdded, which this menu raises after an
        /// edit.
        /// </summary>
        protected virtual void OnAccountAdded()
        {
            if (AccountAdded != null)
            {
                AccountAdded();
            }
        }
    }
}
