/*
 * Dialog that edits Config.Instance.Rootpath. The text box starts with the current value, browsing
 * fills it with a lowercased folder path, OK writes it back and Cancel closes without saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Pelvoto.AzureUtility.Core;

namespace Pelvoto.AzureUtility.Dialogs
{
	/// <summary>
	/// Interaction logic for Settings.xaml
	/// </summary>
	public partial class Settings : Window
	{
        public Settings()
		{
			this.InitializeComponent();
            uiTextboxRootPath.Text = Config.Instance.Rootpath;
		}

        private void uiButtonRootPath_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.ShowNewFolderButton = false;
                fbd.RootFolder = Environment.SpecialFolder.MyComputer;
                fbd.SelectedPath = uiTextboxRootPath.Text;

                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Lowercased, matching UploadBlob, which lowercases its root and path before
                    // stripping one from the other.
                    uiTextboxRootPath.Text = fbd.SelectedPath.ToLower();
                }
            }
        }

        private void uiButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void uiButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // The typed text is stored as is, with no check that the folder exists.
            Config.Instance.Rootpath = uiTextboxRootPath.Text;
            this.Close();
        }
    }
}
