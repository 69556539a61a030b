/*
 * Dialog that collects one file or folder path plus a root path and hands them to AddBlob
 * subscribers as an AddBlobDetails. The root comes from a new Config's Rootpath; the file and
 * folder pickers lowercase their results, and a preview label shows the path with the root text
 * removed. Checking either radio button clears the path. The add button always closes the dialog,
 * raising AddBlob first only if a radio button is checked, and subscribers run synchronously
 * inside that raise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Web;
using System.Windows.Forms;
using Pelvoto.AzureUtility.Core;

namespace Pelvoto.AzureUtility.Dialogs
{
	/// <summary>
	/// Interaction logic for UploadBlob.xaml
	/// </summary>
	public partial class UploadBlob : Window
	{
        public delegate void AddBlobDelegate(AddBlobDetails details);
        public event AddBlobDelegate AddBlob;
        protected void OnAddBlob(AddBlobDetails details)
        {
            if (AddBlob != null)
            {
                AddBlob(details);
            }
        }

		public UploadBlob()
		{
			this.InitializeComponent();
            uiTextboxRoot.Text = _config.Rootpath.ToLower();
            uiLabelPreview.Content = string.Empty;

            uiTextboxRoot.TextChanged += UpdatePreview;
            uiTextBoxPath.TextChanged += UpdatePreview;

            uiRadioFile.Checked += RadioClicked;
            uiRadioFolder.Checked += RadioClicked;
		}

        private void RadioClicked(object sender, RoutedEventArgs e)
        {
            uiTextBoxPath.Text = string.Empty;
            UpdatePreview(null, null);
        }

        private void UpdatePreview(object sender, TextChangedEventArgs e)
        {
            string root = uiTextboxRoot.Text.ToLower();
            // Replace removes every occurrence of the root, not only a leading one; root c:\data
            // and path c:\data\x.txt preview as \x.txt. An empty root is skipped because
            // string.Replace throws on an empty old value.
            uiLabelPreview.Content = root.Length == 0 ? uiTextBoxPath.Text : uiTextBoxPath.Text.Replace(root, "");
        }

        /// <summary>
        /// A separate Config instance, not Config.Instance; as a field initializer it exists before
        /// the constructor body reads Rootpath.
        /// </summary>
        private Config _config = new Config();

        public void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Browse(object sender, RoutedEventArgs e)
        {

            if (uiRadioFile.IsChecked == true)
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.InitialDirectory = uiTextboxRoot.Text;
                dlg.RestoreDirectory = true;

                if (dlg.ShowDialog() == true)
                {
                    uiTextBoxPath.Text = dlg.FileName.ToLower();
                    UpdatePreview(null, null);
                }
            }

            if (uiRadioFolder.IsChecked == true )
            {
                using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dlg.ShowNewFolderButton = false;
                    dlg.RootFolder = Environment.SpecialFolder.MyComputer;
                    dlg.SelectedPath = uiTextboxRoot.Text;

                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        uiTextBoxPath.Text = dlg.SelectedPath.ToLower();
                        UpdatePreview(null, null);
                    }
                }
            }
            
        }


        public void AddSaveButtonClick(object sender, RoutedEventArgs e)
        {
            if (uiRadioFile.IsChecked == true)
            {
                // Passes the raw path and root texts, not the preview string, so the subscriber
                // gets both untouched.
                this.OnAddBlob(new AddBlobDetails(uiTextBoxPath.Text, uiTextboxRoot.Text, AddBlobDetails.AddActionType.File));
            }

            if (uiRadioFolder.IsChecked == true)
            {
                this.OnAddBlob(new AddBlobDetails(uiTextBoxPath.Text, uiTextboxRoot.Text, AddBlobDetails.AddActionType.Folder));
            }
            this.Close();
        }
    }
}
