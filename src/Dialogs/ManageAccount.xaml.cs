using System;
using System.Windows;
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.StorageHelpers;

namespace Pelvoto.AzureUtility.Dialogs
{
	/// <summary>
	/// Interaction logic for ManageAccount.xaml
	/// </summary>
	public partial class ManageAccount : Window
	{
        public event NoParameterDelegate AccountChanged;

        protected virtual void OnAccountChanged()
        {
            if (AccountChanged != null)
            {
                AccountChanged();
            }
        }

        /// <summary>
        /// With null the dialog adds an account. With an account it edits that one, and its name
        /// can't be changed, since accounts are found by name.
        /// </summary>
        public ManageAccount(ConfigAccount account)
		{
			this.InitializeComponent();
            if (account != null)
            {
                uiTextboxAccountName.Text = account.AccountName;
                uiTextboxAccountName.IsReadOnly = true;
                uiTextboxSharedKey.Text = account.SharedKey;
                uiCheckboxLocal.IsChecked = account.Local;
                uiCheckboxEnabled.IsChecked = account.Enabled;
            }
		}

        private void uiButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void uiButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (uiTextboxAccountName.Text.Length == 0)
            {
                MessageBox.Show("Please enter an account name.");
                return;
            }
            Config.Instance.UpsertAccount(uiTextboxAccountName.Text, uiTextboxSharedKey.Text, uiCheckboxLocal.IsChecked == true, uiCheckboxEnabled.IsChecked == true);
            OnAccountChanged();
            this.Close();
        }
    }
}
