/*
 * Provides the right-click menu for a blob list, with five actions: edit, download, copy URI, open
 * URI and delete. Each click handler finds the clicked blob the same way: it goes from the menu
 * item to its ContextMenu, then to the Popup that hosts it, then to that Popup's PlacementTarget
 * ListView, and reads its SelectedItem as BlobProperties. Delete and Edit also use the container
 * stored by LoadContainer, so LoadContainer must be called before those actions run. Each time the
 * menu opens, Edit is shown only for blobs that Globals.IsText accepts.
 */
namespace Pelvoto.AzureUtility.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using Pelvoto.AzureUtility.Dialogs;
	using Pelvoto.AzureUtility.Core.Storage;
	using Pelvoto.AzureUtility.Core;
	using System.Diagnostics;
	using System.IO;
	using Pelvoto.AzureUtility.Core.StorageHelpers;

	internal class BlobContextMenu : BaseContextMenu
	{
		// Member fields
		private BlobContainer _container;
		/// <summary>
		/// The items appear in the menu in the order the constructor adds them, not in the order
		/// these fields are declared.
		/// </summary>
		private MenuItem _editItem = new MenuItem();
		private MenuItem _downloadItem = new MenuItem();
		private MenuItem _copyItem = new MenuItem();
		private MenuItem _openItem = new MenuItem();
		private MenuItem _deleteItem = new MenuItem();

		/// <summary>
		/// Class constructor
		/// </summary>
		public BlobContextMenu() : base()
		{
			this._editItem.Header = "Edit";
			this._editItem.Click += new RoutedEventHandler( this.editItem_Click );
			this.Items.Add( this._editItem );

			this._downloadItem.Header = "Download";
			this._downloadItem.Click += new RoutedEventHandler( this.downloadItem_Click );
			this.Items.Add( this._downloadItem );

			this._copyItem.Header = "Copy URI to clipboard";
			this._copyItem.Click += new RoutedEventHandler( this.copyItem_Click );
			this.Items.Add( this._copyItem );

			this._openItem.Header = "Open URI in browser";
			this._openItem.Click += new RoutedEventHandler( this.openItem_Click );
			this.Items.Add( this._openItem );

			this._deleteItem.Header = "Delete";
			this._deleteItem.Click += new RoutedEventHandler( this.deleteItem_Click );
			this.Items.Add( this._deleteItem );

			// The Opened handler runs before the items are shown, so it can hide Edit for the blob
			// that is selected now.
			this.Opened += new RoutedEventHandler( this.BlobContextMenu_Opened );
		}

		/// <summary>
		/// Event for context menu opened to determine which menu items to display
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void BlobContextMenu_Opened( object sender, RoutedEventArgs e )
		{
			try
			{
				var contextMenu = (ContextMenu)sender;
				// The menu's Parent is the Popup that WPF hosts it in, and PlacementTarget is the
				// ListView the menu was opened on.
				var listView = (ListView)( (Popup)contextMenu.Parent ).PlacementTarget;
				var blob = listView.SelectedItem as BlobProperties;

				// With no selection, blob is null and reading its ContentType throws; the catch
				// below then shows a message box.
				if( Globals.IsText( blob.ContentType, Path.GetExtension( blob.Name ) ) )
					this._editItem.Visibility = Visibility.Visible;
				else
					this._editItem.Visibility = Visibility.Collapsed;
			}
			catch( Exception exc )
			{
				MessageBox.Show( "Unable to open URI.  " + exc.Message );
			}
		}

		/// <summary>
		/// Updates container information
		/// </summary>
		/// <param name="container">Blob container</param>
		public void LoadContainer( BlobContainer container )
		{
			// Delete and Edit read this container later for the account name and the container
			// name.
			this._container = container;
		}

		/// <summary>
		/// Event for Open menu clicked
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void openItem_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				var menuItem = (MenuItem)sender;
				var contextMenu = (ContextMenu)menuItem.Parent;
				var listView = (ListView)( (Popup)contextMenu.Parent ).PlacementTarget;
				var blob = listView.SelectedItem as BlobProperties;

				// Starting a process with a URI lets the shell open it with the default handler,
				// which is normally the browser.
				Process.Start( new ProcessStartInfo( blob.Uri.ToString() ) );
			}
			catch( Exception exc )
			{
				MessageBox.Show( "Unable to open URI.  " + exc.Message );
			}
		}

		/// <summary>
		/// Event for copy clicked
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void copyItem_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				var menuItem = (MenuItem)sender;
				var contextMenu = (ContextMenu)menuItem.Parent;
				var listView = (ListView)( (Popup)contextMenu.Parent ).PlacementTarget;
				var blob = listView.SelectedItem as BlobProperties;

				// Passing true asks the clipboard to keep the text after the application exits.
				System.Windows.Clipboard.SetDataObject( blob.Uri.ToString(), true );
			}
			catch( Exception exc )
			{
				MessageBox.Show( "Unable to copy URI.  " + exc.Message );
			}
		}

		/// <summary>
		/// Event for delete clicked
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void deleteItem_Click( object sender, RoutedEventArgs e )
		{
			var menuItem = (MenuItem)sender;
			var contextMenu = (ContextMenu)menuItem.Parent;
			var listView = (ListView)( (Popup)contextMenu.Parent ).PlacementTarget;
			var blob = listView.SelectedItem as BlobProperties;

			try
			{
				// Nothing is deleted unless the user answers Yes.
				if( MessageBox.Show( "Really delete?", "Confirm delete", MessageBoxButton.YesNo ) == MessageBoxResult.Yes )
				{
					// The account is looked up by the stored container's account name; the blob is
					// then deleted by container name and blob name.
					var account = Config.Instance.GetAccount( this._container.AccountName );
					BlobHelper.Instance.DeleteBlob( account, this._container.ContainerName, blob.Name );
				}
			}
			catch( Exception exc )
			{
				MessageBox.Show( "Unable to delete blob.  " + exc.Message );
			}
		}

		/// <summary>
		/// Event for download clicked
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void downloadItem_Click( object sender, RoutedEventArgs e )
		{
			var menuItem = (MenuItem)sender;
			var contextMenu = (ContextMenu)menuItem.Parent;
			var listView = (ListView)( (Popup)contextMenu.Parent ).PlacementTarget;
			var blob = listView.SelectedItem as BlobProperties;

			try
			{
				using( var dlg = new System.Windows.Forms.SaveFileDialog() )
				{
					dlg.InitialDirectory = System.Environment.GetFolderPath( System.Environment.SpecialFolder.MyComputer );
					// The suggested file name is the last path segment of the blob URI. For
					// example, .../docs/report.txt gives report.txt.
					dlg.FileName = Path.GetFileName( blob.Uri.ToString() );
					if( dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK )
					{
						// The file is fetched by a plain HTTP GET on the blob URI through
						// WebClient; no account details are passed, unlike Delete.
						using( var wc = new System.Net.WebClient() )
							wc.DownloadFile( blob.Uri, dlg.FileName );
					}
				}
			}
			catch( Exception exc )
			{
				MessageBox.Show( "Download error.  " + exc.Message );
			}
		}

		/// <summary>
		/// Event for edit clicked
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void editItem_Click( object sender, RoutedEventArgs e )
		{
			var menuItem = (MenuItem)sender;
			var contextMenu = (ContextMenu)menuItem.Parent;
			var listView = (ListView)( (Popup)contextMenu.Parent ).PlacementTarget;
			var blob = listView.SelectedItem as BlobProperties;
	
			try
			{
				// This repeats the Opened check, so the editor opens only for blobs that count as
				// text.
				if( Globals.IsText( blob.ContentType, Path.GetExtension( blob.Name ) ) )
				{
					var dlg = new TextEditor( blob, this._container );
					// The first application window becomes the owner, so the modal editor stays
					// above it.
					dlg.Owner = Application.Current.Windows[0];
					dlg.ShowDialog();
				}
			}
			catch( Exception exc )
			{
				MessageBox.Show( "Unable to edit blob.  " + exc.Message );
			}
		}
	}
}
