/*
 * Shows the blobs of one container in a list view and raises SelectedIndexChanged when a
 * BlobProperties row is selected. LoadContainer has to run first: it stores the container, its
 * account and properties, points the context menu at the container and wires the selection
 * handler. BlobHelper's BlobListChanged and BlobDeleted events call LoadBlobs, which lists blobs
 * on a background thread and marshals the result back to the UI thread through the dispatcher
 * before telling BlobHelper the load is complete. LoadBlobs also resizes the first column to fill
 * the width the other columns leave.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.Storage;
using Pelvoto.AzureUtility.Core.StorageHelpers;
using System.Threading;

namespace Pelvoto.AzureUtility.Controls
{
	/// <summary>
	/// Interaction logic for ViewBlobControl.xaml
	/// </summary>
	public partial class ViewBlobControl : UserControl
    {
        public event BlobPropertiesDelegate SelectedIndexChanged;
        
        protected virtual void OnSelectedIndexChanged(BlobContainer container, BlobProperties properties)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(container, properties);
            }
        }

        /// <summary>
        /// One menu instance serves the control for its lifetime; LoadContainer retargets it at the
        /// current container.
        /// </summary>
        private BlobContextMenu _blobContextMenu = new BlobContextMenu();

        public ViewBlobControl()
		{
			this.InitializeComponent();

            //hook BlobListChanged listener
            BlobHelper.Instance.BlobListChanged += LoadBlobs;
            // Both events lead to a full relist through LoadBlobs.
            BlobHelper.Instance.BlobDeleted += LoadBlobs;
            uiListViewMain.PreviewMouseRightButtonDown += new MouseButtonEventHandler(uiListViewMain_PreviewMouseRightButtonDown);
        }

        void uiListViewMain_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// _account and _container set here are what the background listing later reads, so they
        /// must be assigned before any LoadBlobs call.
        /// </summary>
        public void LoadContainer(BlobContainer container)
        {
            _container = container;
            _account = Config.Instance.GetAccount(_container.AccountName);
            _containerProperties = _container.GetContainerProperties();
            _blobContextMenu.LoadContainer(_container);
            uiListViewMain.SelectionChanged += OnListViewSelectedChanged;
            uiListViewMain.ContextMenu = _blobContextMenu;
        }

        void OnListViewSelectedChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listview = (sender as ListView);

            if (listview.SelectedItem == null)
            {
                return;
            }

            // The list holds plain objects, so a row of any other type, including a subclass of
            // BlobProperties, raises nothing.
            if (listview.SelectedItem.GetType() == typeof(BlobProperties))
            {
                BlobProperties properties = listview.SelectedItem as BlobProperties;

                OnSelectedIndexChanged(_container, properties);
            }
        }

        private ConfigAccount _account;
        private BlobContainer _container;
        private ContainerProperties _containerProperties;

        public void LoadBlobs() 
        {
            // Before LoadContainer there is no container whose list could have changed.
            if (_container == null)
                return;
            ListBlobs(true);
            ChangeColumns();
        }
        
        private void ChangeColumns()
        {
            // From a non-UI thread this re-invokes itself synchronously on the dispatcher, so the
            // column widths are only touched on the UI thread.
            if (this.Dispatcher.CheckAccess() == true)
            {
                //this bit makes the gridview columns expand to fill the listview
                double w = 10.0;
                // Starts at 1 because column 0 takes whatever the others leave. For example, a
                // control 600 wide with two other columns of 100 and 150 gives w = 10 + 250 = 260
                // and column 0 = 340.
                for (int i = 1; i < uiGridView.Columns.Count; i++)
                {
                    w += uiGridView.Columns[i].ActualWidth;
                }
                uiGridView.Columns[0].Width = this.ActualWidth - w;
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoParameterDelegate(ChangeColumns));
            }
        }
        
        /// <summary>
        /// startThread must render as "true" or "false", otherwise bool.Parse throws. True restarts
        /// this method on a background thread with false, and that call does the listing.
        /// </summary>
        private void ListBlobs(object startThread)
        {
            if (bool.Parse(startThread.ToString()))
            {
                /*starts the the main loop in a different thread. We do this to free up the ui for updates*/
                new Thread(new ParameterizedThreadStart(ListBlobs)) { IsBackground = true }.Start(false);
                return;
            }
            
            Thread.Sleep(1);

            // Runs on the worker thread, reading the fields set by LoadContainer.
            IEnumerable<object> blobs = BlobHelper.Instance.ListBlobs(_account, _container.ContainerName);

            UpdateBlobList(blobs);
        }

        
        /// <summary>
        /// Takes object so the dispatcher can call it back through ParameterDelegate with the blob
        /// list as its argument.
        /// </summary>
        private void UpdateBlobList(object blobs)
        {
            if (uiListViewMain.Dispatcher.CheckAccess() == true)
            {
                uiListViewMain.ItemsSource = blobs as IEnumerable<object>;
                // Called on the UI thread after ItemsSource is replaced, so BlobHelper hears of
                // completion only once the new list is bound.
                BlobHelper.Instance.OnLoadBlobListComplete();
            }
            else
            {
                uiListViewMain.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ParameterDelegate(UpdateBlobList), blobs);
            }
        }
    }
}
