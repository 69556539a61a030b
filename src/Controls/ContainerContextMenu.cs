using System;
using System.Windows.Controls;
using System.Windows;
using Pelvoto.AzureUtility.Core;
using System.Threading;
using System.IO;
using Pelvoto.AzureUtility.Core.Storage;
using Pelvoto.AzureUtility.Dialogs;
using Pelvoto.AzureUtility.Core.StorageHelpers;

namespace Pelvoto.AzureUtility.Controls
{
    /// <summary>
    /// Each handler takes the TreeViewItemHelper from the Tag of the node the menu opened on. It
    /// keeps that helper in _helper until the started work clears it or, for work on a
    /// background thread, hands it to that thread.
    /// </summary>
    class ContainerContextMenu : BaseContextMenu
    {
        public ContainerContextMenu() : base()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "Add Blob(s)..";
            menuItem.Click += new RoutedEventHandler(AddBlob);
            this.Items.Add(menuItem);

            MenuItem deleteContainer = new MenuItem();
            deleteContainer.Header = "Delete Container";
            deleteContainer.Click += new RoutedEventHandler(DeleteContainer);
            this.Items.Add(deleteContainer);

            MenuItem deleteAllBlobs = new MenuItem();
            deleteAllBlobs.Header = "Delete All Blobs";
            deleteAllBlobs.Click += new RoutedEventHandler(DeleteAllBlobs);
            this.Items.Add(deleteAllBlobs);
        }

        private void DeleteAllBlobs(object sender, RoutedEventArgs e)
        {
            try
            {
                // The chain runs MenuItem, ContextMenu, Popup, and PlacementTarget is the tree
                // node that was right-clicked. Any failed cast lands in the empty catch, so the
                // click does nothing.
                TreeViewItem treeViewItem = (TreeViewItem)((((MenuItem)sender).Parent as ContextMenu).Parent as System.Windows.Controls.Primitives.Popup).PlacementTarget;

                if (treeViewItem != null && treeViewItem.Tag != null)
                {
                    if (System.Windows.MessageBox.Show("Really delete?", "Confirm delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        _helper = treeViewItem.Tag as TreeViewItemHelper;

                        // _helper has to be set before the thread starts, which hands it to the
                        // worker.
                        DeleteAllBlobs(true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void DeleteContainer(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem treeViewItem = (TreeViewItem)((((MenuItem)sender).Parent as ContextMenu).Parent as System.Windows.Controls.Primitives.Popup).PlacementTarget;

                if (treeViewItem != null && treeViewItem.Tag != null)
                {
                    if (System.Windows.MessageBox.Show("Really delete?", "Confirm delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        _helper = treeViewItem.Tag as TreeViewItemHelper;

                        ConfigAccount account = Config.Instance.GetAccount(_helper.AccountName);

                        BlobHelper.Instance.DeleteContainer(account, _helper.Container);

                        _helper = null;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void AddBlob(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem treeViewItem = (TreeViewItem)((((MenuItem)sender).Parent as ContextMenu).Parent as System.Windows.Controls.Primitives.Popup).PlacementTarget;

                if (treeViewItem != null && treeViewItem.Tag != null)
                {
                    _helper = treeViewItem.Tag as TreeViewItemHelper; 

                    UploadBlob uploader = new UploadBlob();
                    uploader.AddBlob += OnAddNewBlobAdded;
                    uploader.Owner = Application.Current.Windows[0];
                    // ShowDialog blocks until the dialog closes, and OnAddNewBlobAdded runs during
                    // it while _helper is still set.
                    uploader.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                _helper = null;
                MessageBox.Show("Unable to add blobs.  " + exc.Message);
            }
        }

        private AddBlobDetails _details;

        /// <summary>
        /// A single file uploads here on the UI thread. A folder uploads on a background thread,
        /// which gets _details and _helper when it starts; both are then cleared.
        /// </summary>
        private void OnAddNewBlobAdded(AddBlobDetails details)
        {
            _details = details;

            if (_details.Action == AddBlobDetails.AddActionType.File)
            {
                ConfigAccount account = Config.Instance.GetAccount(_helper.AccountName);
                
                BlobHelper.Instance.AddFile(account, _helper.Container, _details.FileName, _details.BlobName);
                _details = null;
                _helper = null;
                return;
            }

            UploadDirectory(true);
        }

        /// <summary>
        /// Passing true starts this again on a background thread with _helper, and that call
        /// deletes the blobs of that helper's container. The worker so never reads or clears
        /// _helper, which another action may have set by then.
        /// </summary>
        public void DeleteAllBlobs(object startThread)
        {
            if (true.Equals(startThread))
            {
                new Thread(new ParameterizedThreadStart(DeleteAllBlobs)) { IsBackground = true }.Start(_helper);
                _helper = null;
                return;
            }

            TreeViewItemHelper helper = (TreeViewItemHelper)startThread;
            ConfigAccount account = Config.Instance.GetAccount(helper.AccountName);

            BlobHelper.Instance.DeleteAllBlobs(account, helper.Container);
        }

        /// <summary>
        /// Same threading rule as DeleteAllBlobs: true hands _helper and _details off to a
        /// background thread, and that call does the upload.
        /// </summary>
        public void UploadDirectory(object startThread) 
        {
            if (true.Equals(startThread))
            {
                new Thread(new ParameterizedThreadStart(UploadDirectory)) { IsBackground = true }.Start(Tuple.Create(_helper, _details));
                _details = null;
                _helper = null;
                return;
            }

            Tuple<TreeViewItemHelper, AddBlobDetails> upload = (Tuple<TreeViewItemHelper, AddBlobDetails>)startThread;
            ConfigAccount account = Config.Instance.GetAccount(upload.Item1.AccountName);

            BlobHelper.Instance.AddDirectory(account, upload.Item1.Container, upload.Item2.FileName, upload.Item2.BlobName, true);
        }
    }
}
