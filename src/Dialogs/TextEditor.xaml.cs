/*
 * Window that loads a blob's contents as plain text into a rich text box, tracks unsaved edits and
 * writes the text back to the same blob. The constructor fetches the contents through BlobHelper
 * using the account named by the container and loads them before subscribing to TextChanged, so
 * the initial load does not mark the document as changed. _textChanged drives a trailing '*' on
 * the title: the first edit adds it and a successful menu save removes it. The Save menu item and
 * the prompt on closing both go through SaveBlob, which throws when BlobHelper reports failure.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.Storage;
using Pelvoto.AzureUtility.Core.StorageHelpers;

namespace Pelvoto.AzureUtility.Dialogs
{
	/// <summary>
	/// Interaction logic for TextEditor.xaml
	/// </summary>
	public partial class TextEditor : Window
	{
        private BlobProperties _blobProperties;
        private BlobContainer _blobContainer;

        /// <summary>
        /// Also tells whether the title currently ends in '*', which the save handler relies on
        /// when trimming it.
        /// </summary>
        bool _textChanged = false;

        public TextEditor(BlobProperties properties, BlobContainer container)
        {
            InitializeComponent();

            _blobProperties = properties;
            _blobContainer = container;
            uiBlobName.Text = properties.Name;

            ConfigAccount account = Config.Instance.GetAccount(_blobContainer.AccountName);

            MemoryStream ms = BlobHelper.Instance.GetBlobContents(account, _blobContainer.ContainerName, _blobProperties.Name);

            TextRange tr = new TextRange(uiTextboxMain.Document.ContentStart, uiTextboxMain.Document.ContentEnd);

            tr.Load(ms, DataFormats.Text);

            ms.Close();

            uiTextboxMain.TextChanged +=new TextChangedEventHandler(uiTextboxMain_TextChanged);
        }

        void uiTextboxMain_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_textChanged == false)
            {
                this.Title = this.Title + "*";
                _textChanged = true;
            }
        }

        private void uiMenuItemSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveBlob();
                if (_textChanged)
                {
                    // Trimmed only when the '*' was added, so saving with no edits leaves the
                    // title intact.
                    this.Title = this.Title.Substring(0, this.Title.Length - 1);
                }
                _textChanged = false;
            }
            catch (Exception error)
            {
                MessageBox.Show("Error: " + error.Message);
            }
        }

        private void PromptForSave()
        {
            // With no edits there is no prompt and nothing is saved.
            if (_textChanged == true)
            {
                MessageBoxResult result = MessageBox.Show("Do you wish to save your changes?", "Confirm Save", MessageBoxButton.YesNo);

                if (result == MessageBoxResult.Yes)
                {
                    SaveBlob();
                }
            }
        }

        private void SaveBlob()
        {
            ConfigAccount account = Config.Instance.GetAccount(_blobContainer.AccountName);

            TextRange tr = new TextRange(uiTextboxMain.Document.ContentStart, uiTextboxMain.Document.ContentEnd);
            // The document's last paragraph ends in a line break that the loaded text did not have.
            string text = tr.Text;
            if (text.EndsWith("\r\n"))
                text = text.Substring(0, text.Length - 2);

            // The bool result becomes an exception so both callers can report it through their
            // catch blocks.
            if (!BlobHelper.Instance.SaveBlob(account, _blobContainer.ContainerName, _blobProperties.Name, text))
                throw new IOException("The blob was not saved.");
        }

        private void uiMenuItemClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Every way of closing prompts. Answering No discards the changes; a save that fails
        /// cancels the closing, so the edits stay.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                this.PromptForSave();
            }
            catch (Exception error)
            {
                MessageBox.Show("Error: " + error.Message);
                e.Cancel = true;
            }
            base.OnClosing(e);
        }
    }
}
