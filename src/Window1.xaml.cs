/*
 * Main window that ties together an account tree, a blob list control, an info panel and the
 * shared BlobHelper, and keeps the status text and cursor in step with their work. Loading runs in
 * three steps: InitTree starts a background thread that calls uiTree.Init, the tree's LoadComplete
 * triggers Render, and RenderComplete sets the cursor back to Arrow and shows "Ready". Many
 * handlers may be raised from worker threads, so the cursor and status helpers check the
 * dispatcher and re-invoke themselves on the UI thread. Menu handlers edit accounts through Config
 * and then reload or trim the tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.StorageHelpers;
using System.Threading;
using Pelvoto.AzureUtility.Dialogs;
namespace Pelvoto.AzureUtility
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
            // The window is shown before any handlers are attached and before loading starts, so
            // it is already visible while the account data loads.
            Show();

            #region AzureTree Events
            uiTree.RenderComplete += OnAzureTreeRendered;
            uiTree.LoadComplete += OnAzureTreeLoaded;
            uiTree.AccountItemClicked += OnAzureTreeAccountItemClicked;
            uiTree.ContainersItemClicked += OnAzureTreeContainersItemClicked;
            uiTree.ContainerItemClicked += OnAzureTreeContainerItemClicked;
            // Container and account clicks each reach two handlers, which run in the order they
            // were added: first this window's own handler, then the info panel's Show.
            uiTree.ContainerItemClicked += uiInfoPanel.Show;
            uiTree.AccountItemClicked += uiInfoPanel.Show;
            #endregion

            #region BlobHelper Events
            // These subscriptions go to the shared BlobHelper instance, so its progress, status
            // and error events from any source drive this window's cursor and status bar.
            BlobHelper.Instance.LoadBlobListComplete += OnBlobListViewFinishedLoading;
            BlobHelper.Instance.EndTask += EndTask;
            BlobHelper.Instance.StartTask += StartTask;
            BlobHelper.Instance.Error += BlobHelperError;
            BlobHelper.Instance.ShowStatus += BlobHelperShowStatus;
            #endregion

            #region ViewBlobControl
            uiViewBlobControl.SelectedIndexChanged += OnBlobViewSelectedIndexChanged;
            uiViewBlobControl.SelectedIndexChanged += uiInfoPanel.Show;
            #endregion

            // Passing true makes InitTree set the wait cursor and hand the actual tree load to a
            // background thread.
            InitTree(true);
        }

        void BlobHelperShowStatus(string message)
        {
            UpdateStatus(message);
        }

        void OnBlobViewSelectedIndexChanged(Core.Storage.BlobContainer container, Core.Storage.BlobProperties properties)
        {

        }

        /// <summary>
        /// The exception arrives as the sender. The loop joins the messages of the whole
        /// inner-exception chain, each followed by a space, so an outer "A" wrapping an inner "B"
        /// gives "A B ". The status bar shows only the outermost message, and the message box shows
        /// the full chain.
        /// </summary>
        void BlobHelperError(object sender, EventArgs e)
        {
            CursorArrow();
            Exception exception = sender as Exception;
            string msg = string.Empty;
            while (exception != null)
            {
                msg += exception.Message + " ";
                exception = exception.InnerException;
            }

            UpdateStatus(((Exception)sender).Message);
            MessageBox.Show(msg);
        }

        void StartTask(string message)
        {
            CursorWait();
            UpdateStatus(message);
        }

        /// <summary>
        /// When called off the UI thread, Dispatcher.Invoke runs this same method synchronously on
        /// the UI thread, where CheckAccess is true and the cursor is set. The other cursor helpers
        /// below work the same way.
        /// </summary>
        void CursorArrow()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Cursor = Cursors.Arrow;
            }
            else
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoParameterDelegate(CursorArrow));
        }

        void CursorWait()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Cursor = Cursors.Wait;
            }
            else
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoParameterDelegate(CursorWait));
        }

        /// <summary>
        /// Resets both the cursor and the status text, which closes what StartTask opened.
        /// </summary>
        void EndTask()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Cursor = Cursors.Arrow;
                UpdateStatus("Ready");
            }
            else
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoParameterDelegate(EndTask));
        }

        void DeleteAllBlobsStart()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Cursor = Cursors.Wait;
                UpdateStatus("Deleting all blobs...");
            }
            else
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoParameterDelegate(DeleteAllBlobsStart));
        }

        void DeleteAllBlobsEnd()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Cursor = Cursors.Arrow;
                UpdateStatus("Ready");
            }
            else
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoParameterDelegate(DeleteAllBlobsEnd));
        }

        /// <summary>
        /// The container is resolved from the clicked node's account name and container name. The
        /// wait cursor stays until BlobHelper raises LoadBlobListComplete, which
        /// OnBlobListViewFinishedLoading handles by setting the cursor back to Arrow.
        /// </summary>
        void OnAzureTreeContainerItemClicked(TreeViewItemHelper sender)
        {
            var configAccount = Config.Instance.GetAccount(sender.AccountName);
            var container = BlobHelper.Instance.GetContainer(configAccount, sender.Container);
            uiViewBlobControl.LoadContainer(container);
            uiViewBlobControl.Visibility = Visibility.Visible;
            this.Cursor = Cursors.Wait;
            UpdateStatus("Loading blobs data...");
            uiViewBlobControl.LoadBlobs();
        }

        void OnBlobListViewFinishedLoading()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Cursor = Cursors.Arrow;
                UpdateStatus("Ready");
            }
            else
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoParameterDelegate(OnBlobListViewFinishedLoading));
        }

        /// <summary>
        /// Selecting the containers node or an account node hides the blob list, because only a
        /// single container has blobs to show.
        /// </summary>
        void OnAzureTreeContainersItemClicked(TreeViewItemHelper sender)
        {
            uiViewBlobControl.Visibility = Visibility.Hidden;
        }

        void OnAzureTreeAccountItemClicked(TreeViewItemHelper sender)
        {
            uiViewBlobControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Rendering is started only after loading reports completion, so Render works on the data
        /// that Init gathered.
        /// </summary>
        void OnAzureTreeLoaded()
        {
            UpdateStatus("Rendering storage account data...");
            uiTree.Render();
        }

        void OnAzureTreeRendered()
        {
            this.Cursor = Cursors.Arrow;
            UpdateStatus("Ready");
        }

        /// <summary>
        /// The parameter is an object so that the method fits ParameterizedThreadStart and can be
        /// the thread's own entry point. With true, it sets the wait cursor and status on the
        /// calling thread, then starts a thread that calls back with false, which runs uiTree.Init
        /// off the UI thread. IsBackground keeps that thread from holding the process open after
        /// the window closes.
        /// </summary>
        void InitTree(object startThread)
        {
            if (bool.Parse(startThread.ToString()))
            {
                this.Cursor = Cursors.Wait;
                UpdateStatus("Loading storage account data...");
                var thread = new Thread(new ParameterizedThreadStart(InitTree));
                thread.IsBackground = true;
                thread.Start(false);
            }
            else
                uiTree.Init();
        }

        /// <summary>
        /// The message is typed as object so it can be passed as the argument to Dispatcher.Invoke
        /// with StringParameterDelegate. The access check uses the status text's own dispatcher.
        /// </summary>
        void UpdateStatus(object message)
        {
            if (uiStatusText.Dispatcher.CheckAccess())
            {
                uiStatusText.Text = message.ToString();
            }
            else
                uiStatusText.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new StringParameterDelegate(UpdateStatus), message);
        }

        /// <summary>
        /// A null or Arrow cursor becomes Wait. Any other cursor becomes Arrow, so Wait turns into
        /// Arrow and so would Hand.
        /// </summary>
        void ToggleCursor()
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (this.Cursor == null || this.Cursor == Cursors.Arrow)
                    this.Cursor = Cursors.Wait;
                else
                    this.Cursor = Cursors.Arrow;
            }
            else
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoParameterDelegate(ToggleCursor));
        }

        #region Menu Item Clicks
        void OpenSettings(object sender, RoutedEventArgs e)
        {
            var dlg = new Settings();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void RefreshAccounts(object sender, RoutedEventArgs e)
        {
            InitTree(true);
        }

        void AddAccount(object sender, RoutedEventArgs e)
        {
            var accountForm = new ManageAccount(null);
            accountForm.AccountChanged += OnAccountChanged;
            // The dialog's owner is the application's first window, not this window as in
            // OpenSettings.
            accountForm.Owner = Application.Current.Windows[0];
            accountForm.ShowDialog();
        }

        void EditAccount(object sender, RoutedEventArgs e)
        {
            // The account is looked up through the selected node's AccountName, so a selected
            // container node edits the account it belongs to.
            var selectedItemHelper = uiTree.GetSelectedHelper();
            if (selectedItemHelper == null)
            {
                MessageBox.Show("Please select an account.");
                return;
            }
            var storageAccount = Config.Instance.GetAccount(selectedItemHelper.AccountName);
            var accountForm = new ManageAccount(storageAccount);
            accountForm.AccountChanged += OnAccountChanged;
            accountForm.Owner = Application.Current.Windows[0];
            accountForm.ShowDialog();
        }

        /// <summary>
        /// Any change saved in the account dialog reloads the whole tree on a background thread.
        /// </summary>
        void OnAccountChanged()
        {
            InitTree(true);
        }

        void RemoveAccount(object sender, RoutedEventArgs e)
        {
            var selectedItemHelper = uiTree.GetSelectedHelper();
            if (selectedItemHelper == null)
            {
                MessageBox.Show("Please select an account.");
                return;
            }
            var account = Config.Instance.GetAccount(selectedItemHelper.AccountName);
            // Only Yes deletes; No or closing the box leaves both Config and the tree unchanged.
            var delete = MessageBox.Show("Really delete?", "Confirm delete", MessageBoxButton.YesNo);
            if (delete == MessageBoxResult.Yes)
            {
                // The account is removed from Config first and then the tree drops the selected
                // node's whole account, with no reload from storage.
                Config.Instance.DeleteAccount(account.AccountName);
                uiTree.RemoveSelectedItem();
            }
        }

        void OpenHelpAbout(object sender, RoutedEventArgs e)
        {
            var dlg = new About();
            dlg.Owner = this;
            dlg.ShowDialog();
        }
        #endregion
    }
}
