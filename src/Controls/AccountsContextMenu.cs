using Pelvoto.AzureUtility.Core.StorageHelpers;
using Pelvoto.AzureUtility.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace Pelvoto.AzureUtility.Controls
{
    /// <summary>
    /// Context menu of the top "Accounts" node in the tree.
    /// </summary>
    internal class AccountsContextMenu : BaseContextMenu
    {
        public event NoParameterDelegate AccountAdded;

        public AccountsContextMenu()
        {
            MenuItem itemAdd = new MenuItem();
            itemAdd.Header = "Add Account";
            itemAdd.Click += new RoutedEventHandler(OnItemAddClick);
            Items.Add(itemAdd);
        }

        /// <summary>
        /// AccountAdded is raised only once the dialog has saved the account.
        /// </summary>
        private void OnItemAddClick(object sender, RoutedEventArgs e)
        {
            ManageAccount dialog = new ManageAccount(null);
            dialog.AccountChanged += OnAccountAdded;
            dialog.Owner = Application.Current.Windows[0];
            dialog.ShowDialog();
        }

        protected virtual void OnAccountAdded()
        {
            if (AccountAdded != null)
            {
                AccountAdded();
            }
        }
    }
}
