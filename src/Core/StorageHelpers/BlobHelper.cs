/*
 * Wraps blob storage work for a configured account: checking that its credentials work, listing
 * containers and blobs, downloading a blob into memory, creating containers, uploading single
 * files, folder trees and text, and deleting blobs and containers. Each operation builds a new
 * storage client through GetBlobStorage, which points at the local emulator or the live service
 * according to the account's Local flag. Most operations catch their own exceptions, wrap them and
 * raise Error, then hand back null, false or nothing, so callers learn of failures through that
 * event or the return value. Several operations bracket their work with StartTask and EndTask,
 * report each blob through ShowStatus and raise BlobListChanged after a change, so a view
 * subscribed to the shared Instance can follow progress.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Pelvoto.AzureUtility.Core.Storage;

namespace Pelvoto.AzureUtility.Core.StorageHelpers
{
    /// <summary>
    /// Callback signatures for the events; StringParameterDelegate carries a status or task message
    /// and BlobContainerDelegate the container that was deleted.
    /// </summary>
    public delegate void NoParameterDelegate();
    public delegate void BlobContainerDelegate(BlobContainer container);
    public delegate void StringParameterDelegate(string message);
    public delegate void ParameterDelegate(object parameter);
    public delegate void BlobPropertiesDelegate(BlobContainer container, BlobProperties properties);
    public delegate void TreeViewItemHelperDelegate(TreeViewItemHelper sender);

    class BlobHelper
    {
        /// <summary>
        /// Shared object, created on the first read of Instance.
        /// </summary>
        private static BlobHelper _instance;
        /// <summary>
        /// Base address for accounts whose Local flag is false.
        /// </summary>
        private Uri _liveBaseUri = new Uri("http://blob.core.windows.net");
        private Uri _devBaseUri = new Uri("http://127.0.0.1:10000");

        public event NoParameterDelegate LoadBlobListComplete;
        public event BlobContainerDelegate ContainerDeleted;
        public event NoParameterDelegate BlobListChanged;
        public event NoParameterDelegate BlobDeleted;
        public event StringParameterDelegate ShowStatus;
        public event StringParameterDelegate StartTask;
        public event NoParameterDelegate EndTask;
        /// <summary>
        /// Raised by OnError with the wrapping exception as the sender and empty arguments, so
        /// handlers must cast sender to Exception to read the failure.
        /// </summary>
        public event EventHandler Error;

        #region Private Methods

        /// <summary>
        /// Each raiser checks for a subscriber first, so raising an event nobody handles does
        /// nothing instead of throwing a null reference exception.
        /// </summary>
        protected virtual void OnShowStatus(string message)
        {
            if (ShowStatus != null)
                ShowStatus(message);
        }

        protected virtual void OnStartTask(string message)
        {
            if (StartTask != null)
                StartTask(message);
        }

        protected virtual void OnEndTask()
        {
            if (EndTask != null)
                EndTask();
        }

        protected virtual void OnBlobListChanged()
        {
            if (BlobListChanged != null)
                BlobListChanged();
        }

        protected virtual void OnBlobDeleted()
        {
            if (BlobDeleted != null)
                BlobDeleted();
        }

        /// <summary>
        /// Public, unlike the other raisers, so code outside the class can signal that a blob list
        /// load finished; no method of this class raises it.
        /// </summary>
        public virtual void OnLoadBlobListComplete()
        {
            if (LoadBlobListComplete != null)
                LoadBlobListComplete();
        }
        
        protected virtual void OnContainerDeleted(BlobContainer container)
        {
            if (ContainerDeleted != null)
                ContainerDeleted(container);
        }

        protected virtual void OnError(Exception ex)
        {
            if (Error != null)
                Error(ex, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Creates the shared object on first access and returns that same object afterwards.
        /// </summary>
        public static BlobHelper Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new BlobHelper();

                return _instance;
            }
        }

        /// <summary>
        /// Public, so separate instances can also be made; each keeps its own event subscribers,
        /// apart from those on Instance.
        /// </summary>
        public BlobHelper()
        {
        }

        public Uri LiveBaseUri
        {
            get
            {
                return _liveBaseUri;
            }
        }

        public Uri DevBaseUri
        {
            get
            {
                return _devBaseUri;
            }
        }

        /// <summary>
        /// Builds a client only to read the base address it reports for the account.
        /// </summary>
        public Uri GetBaseUri(ConfigAccount account)
        {
            BlobStorage blobs = GetBlobStorage(account);
            return blobs.BaseUri;
        }

        private BlobStorage GetBlobStorage(ConfigAccount account)
        {
            // The Local flag picks the base address and is also passed on to StorageAccountInfo
            // alongside the account name and shared key.
            BlobStorage blobs = BlobStorage.Create(new Core.Storage.StorageAccountInfo(account.Local ? _devBaseUri : _liveBaseUri, account.Local, account.AccountName, account.SharedKey));
            // One-minute timeout for this client's requests; Test uses its own ten-second timeout
            // for its hand-built request.
            blobs.Timeout = new TimeSpan(0, 1, 0);
            blobs.RetryPolicy = RetryPolicies.RetryN(2, TimeSpan.FromMilliseconds(100));

            return blobs;
        }

        /// <summary>
        /// Sends one signed request that lists the account's containers: true on 200, false on 404
        /// or 410, false after ProcessUnexpectedStatusCode for other statuses, and false plus an
        /// Error event when anything throws.
        /// </summary>
        public bool Test(ConfigAccount account)
        {
            bool result = false;

            try
            {
                BlobStorage blobs = GetBlobStorage(account);
                ResourceUriComponents uriComponents;

                NameValueCollection queryParams = new NameValueCollection();
                queryParams.Add("comp", "list");

                // With no container or blob name and comp=list, the address names the account
                // itself, so only a correctly signed request gets a 200 reply.
                Uri requestUri = Utilities.CreateRequestUri(blobs.BaseUri, account.Local, blobs.AccountName, null, null,
                    new TimeSpan(0, 0, 10), queryParams, out uriComponents);

                HttpWebRequest request = Utilities.CreateHttpRequest(requestUri, "GET", new TimeSpan(0, 0, 10));
                // The stored key is Base64 text; decoding it to bytes for signing throws on
                // malformed input, which the outer catch turns into false and an Error event.
                SharedKeyCredentials credentials = new SharedKeyCredentials(blobs.AccountName, Convert.FromBase64String(blobs.Base64Key));
                // Signing comes after the request is fully built, because the signature covers its
                // address and headers.
                credentials.SignRequest(request, uriComponents);

                try
                {
                    // HttpWebRequest throws WebException for error statuses, so 404 and 410
                    // normally arrive in the catch below; the checks here cover replies that
                    // return without throwing.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            result = true;
                        }
                        else if (response.StatusCode == HttpStatusCode.Gone || response.StatusCode == HttpStatusCode.NotFound)
                        {
                            result = false;
                        }
                        else
                        {
                            Utilities.ProcessUnexpectedStatusCode(response);
                            result = false;
                        }
                        response.Close();
                    }
                }
                catch (WebException webEx)
                {
                    // Response is null for timeouts and connection failures; those, and statuses
                    // other than 404 and 410, are translated and rethrown to the outer catch.
                    if (webEx.Response != null && (((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.Gone ||
                        ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.NotFound))
                    {
                        result = false;
                        webEx.Response.Close();
                    }
                    else
                        throw Utilities.TranslateWebException(webEx);
                }
            }
            catch (Exception ex)
            {
                result = false;
                OnError(new Exception("An error occured.", ex));
            }

            return result;
        }

        /// <summary>
        /// Returns the client's container sequence, or null after a reported error, so callers must
        /// check for null.
        /// </summary>
        public IEnumerable<BlobContainer> ListContainers(ConfigAccount account)
        {
            try
            {
                BlobStorage blobs = GetBlobStorage(account);
                return blobs.ListBlobContainers();
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }

            return null;
        }

        /// <summary>
        /// Returns a reference to the named container, or null after a reported error.
        /// </summary>
        public BlobContainer GetContainer(ConfigAccount account, string container)
        {
            try
            {
                BlobStorage blobs = GetBlobStorage(account);
                return blobs.GetBlobContainer(container);
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }

            return null;
        }

        /// <summary>
        /// Lists the whole container with an empty prefix; the items may be BlobProperties or
        /// strings, as the delete methods handle them. Gives null for a null or empty name as well
        /// as after an error.
        /// </summary>
        public IEnumerable<object> ListBlobs(ConfigAccount account, string containerName)
        {
            try
            {
                BlobStorage blobs = GetBlobStorage(account);
                
                if (containerName != null && containerName != string.Empty)
                {
                    BlobContainer container = blobs.GetBlobContainer(containerName);
                    return container.ListBlobs("", false);
                }
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }

            return null;
        }

        /// <summary>
        /// Downloads the blob into a new memory stream that the caller owns and should dispose;
        /// null after a reported error, and EndTask fires on both paths.
        /// </summary>
        public MemoryStream GetBlobContents(ConfigAccount account, string containerName, string blobName)
        {
            try
            {
                OnStartTask("Downloading blob contents...");

                BlobStorage blobs = GetBlobStorage(account);
                BlobContainer container = blobs.GetBlobContainer(containerName);
                
                MemoryStream blobStream = new MemoryStream();
                
                BlobContents contents = new BlobContents(blobStream);

                // GetBlob fills blobStream and leaves its position at the end, which is why the
                // rewind that follows lets the caller read from the first byte.
                container.GetBlob(blobName, contents, false);
                
                /* Reset stream position */
                blobStream.Seek(0, System.IO.SeekOrigin.Begin);

                OnEndTask();

                return blobStream;
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
                OnEndTask();
            }

            return null;
        }

        /// <summary>
        /// Creates the container with its own name stored as Name metadata and public access, so
        /// its blobs can be read without the shared key.
        /// </summary>
        public void AddContainer(ConfigAccount account, string containerName)
        {
            try
            {
                OnStartTask("Adding storage container...");

                BlobStorage blobs = GetBlobStorage(account);
                BlobContainer container = blobs.GetBlobContainer(containerName);

                NameValueCollection metadata = new NameValueCollection();
                metadata.Add("Name", containerName);
                
                container.CreateContainer(
                    metadata,
                    ContainerAccessControl.Public);

                OnEndTask();
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
                OnEndTask();
            }
        }

        /// <summary>
        /// Empties the container first, then deletes it; true only when DeleteContainer reports
        /// success, which also raises ContainerDeleted. EndTask fires in the finally block on every
        /// path.
        /// </summary>
        public bool DeleteContainer(ConfigAccount account, string containerName)
        {
            try
            {
                OnStartTask("Deleting storage container...");

                BlobStorage blobs = GetBlobStorage(account);
                BlobContainer container = blobs.GetBlobContainer(containerName);

                /* delete all blobs */
                foreach (object blob in container.ListBlobs("", false))
                {
                    // Each blob gets its own try, so one failed delete is reported and the loop
                    // goes on to the next.
                    try
                    {
                        // BlobProperties items are deleted by Name and string items by their text;
                        // the exact type comparison skips anything else, subclasses included.
                        if (blob.GetType() == typeof(BlobProperties))
                        {
                            BlobProperties blobProp = (BlobProperties)blob;
                            OnShowStatus("Deleting blob '" + blobProp.Name + "'");
                            container.DeleteBlob(blobProp.Name);
                        }
                        if (blob.GetType() == typeof(string))
                        {
                            OnShowStatus("Deleting blob '" + blob.ToString() + "'");
                            container.DeleteBlob(blob.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        OnError(new Exception("An error occured.", ex));
                    }
                }

                // A false result here falls through to return false without raising
                // ContainerDeleted.
                if (container.DeleteContainer())
                {
                    OnContainerDeleted(container);
                    return true;
                }
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }
            finally
            {
                OnEndTask();
            }

            return false;
        }

        /// <summary>
        /// Deletes one blob; BlobListChanged fires only after DeleteBlob returns, so a failed
        /// delete raises Error but no list change.
        /// </summary>
        public void DeleteBlob(ConfigAccount account, string containerName, string blobName)
        {
            try
            {
                OnStartTask("Deleting blob...");

                BlobStorage blobs = GetBlobStorage(account);
                BlobContainer container = blobs.GetBlobContainer(containerName);

                OnShowStatus("Deleting blob '" + blobName + "'");
                container.DeleteBlob(blobName);

                OnBlobListChanged();
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }
            finally
            {
                OnEndTask();
            }
        }

        /// <summary>
        /// Unlike DeleteContainer, the loop has no per-blob try, so the first failed delete stops
        /// it, leaves the remaining blobs and skips BlobListChanged.
        /// </summary>
        public void DeleteAllBlobs(ConfigAccount account, string containerName)
        {
            try
            {
                OnStartTask("Deleting blobs...");

                BlobStorage blobs = GetBlobStorage(account);
                BlobContainer container = blobs.GetBlobContainer(containerName);

                /* delete all blobs */
                foreach (object blob in container.ListBlobs("", false))
                {
                    if (blob.GetType() == typeof(BlobProperties))
                    {
                        BlobProperties blobProp = (BlobProperties)blob;
                        OnShowStatus("Deleting blob '" + blobProp.Name + "'");
                        container.DeleteBlob(blobProp.Name);
                    }
                    if (blob.GetType() == typeof(string))
                    {
                        OnShowStatus("Deleting blob '" + blob.ToString() + "'");
                        container.DeleteBlob(blob.ToString());
                    }
                }

                OnBlobListChanged();
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }
            finally
            {
                OnEndTask();
            }
        }

        /// <summary>
        /// The lower-cased path less the root; with an empty root, the whole lower-cased path.
        /// </summary>
        private static string GetBlobName(string path, string root)
        {
            // Replace removes every occurrence of the root, not just a leading one: path
            // "C:\Site\Img\a.png" with root "C:\Site" gives "\img\a.png", keeping the backslashes
            // and the leading separator.
            return root.Length == 0 ? path.ToLower() : path.ToLower().Replace(root.ToLower(), "");
        }

        /// <summary>
        /// Uploads one file as a blob named by GetBlobName with a content type chosen from its
        /// extension. Building the client and container reference sits outside the try, so
        /// exceptions there reach the caller; opening or upload failures raise Error. No task
        /// events are raised.
        /// </summary>
        public void AddFile(ConfigAccount account, string containerName, string path, string root)
        {
            BlobStorage blobs = GetBlobStorage(account);
            BlobContainer container = blobs.GetBlobContainer(containerName);

            try
            {
                using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    BlobContents contents = new BlobContents(stream);

                    BlobProperties blobProperties = new BlobProperties(GetBlobName(path, root));
                    blobProperties.ContentType = Globals.GetHttpContentType(System.IO.Path.GetExtension(path));

                    OnShowStatus("Uploading '" + path.ToLower() + "'");
                    container.CreateBlob(blobProperties, contents, true);
                }
                OnBlobListChanged();
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }
        }

        /// <summary>
        /// Uploads a folder tree by recursion: the top call passes true and every nested call
        /// false, so BlobListChanged fires once, from the top call, and only if it finishes without
        /// an exception.
        /// </summary>
        public void AddDirectory(ConfigAccount account, string containerName, string path, string root, bool fireCompleteEvent)
        {
            try
            {
                // Only the first call, which fires the complete event, starts and ends the task;
                // the calls for its subfolders run inside it.
                if (fireCompleteEvent)
                    OnStartTask("Uploading blobs...");

                // A new client is built for every folder visited.
                BlobStorage blobs = GetBlobStorage(account);

                // Case-sensitive substring test on the whole path, so any folder whose path
                // contains ".svn", and everything under it, is skipped; a skipped top path still
                // raises the task events.
                if (path.Contains(".svn") == false)
                {
                    var container = blobs.GetBlobContainer(containerName);

                    var directory = new System.IO.DirectoryInfo(path);
                    // A folder holding at least one file first gets an empty blob named after the
                    // folder, for example "\img" for "C:\Site\Img" under root "C:\Site"; a folder
                    // with only subfolders gets none.
                    if (directory.GetFiles().Length > 0)
                    {
                        try
                        {
                            BlobContents contents = new BlobContents(new MemoryStream());
                            BlobProperties blobProperties = new BlobProperties(GetBlobName(path, root));

                            OnShowStatus("Uploading '" + path.ToLower() + "' to blob '" + blobProperties.Name + "'");
                            container.CreateBlob(blobProperties, contents, true);
                        }
                        catch (Exception ex)
                        {
                            OnError(new Exception("An error occured.", ex));
                        }
                    }

                    foreach (System.IO.FileInfo file in directory.GetFiles())
                    {
                        // Opening the file sits outside the inner try, so a file that cannot be
                        // opened goes to the outer catch and ends this folder's remaining files
                        // and subfolders; upload failures stay inside and the loop continues.
                        using (FileStream stream = System.IO.File.Open(file.FullName, FileMode.Open, FileAccess.Read))
                        {
                            try
                            {
                                BlobContents contents = new BlobContents(stream);
                                BlobProperties blobProperties = new BlobProperties(GetBlobName(file.FullName, root));
                                blobProperties.ContentType = Globals.GetHttpContentType(System.IO.Path.GetExtension(file.FullName));

                                OnShowStatus("Uploading '" + file.FullName.ToLower() + "'");
                                container.CreateBlob(blobProperties, contents, true);
                            }
                            catch (Exception ex)
                            {
                                OnError(new Exception("An error occured.", ex));
                            }
                        }
                    }

                    // Subfolders run after this folder's files; a failure inside a nested call is
                    // reported there and does not stop its siblings.
                    foreach (System.IO.DirectoryInfo dir in directory.GetDirectories())
                    {
                        this.AddDirectory(account, containerName, dir.FullName, root, false);
                    }

                    if (fireCompleteEvent)
                    {
                        OnBlobListChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }
            finally
            {
                if (fireCompleteEvent)
                    OnEndTask();
            }
        }

        /// <summary>
        /// True once the blob is written; a failure is reported through Error and gives false.
        /// </summary>
        public bool SaveBlob(ConfigAccount account, string containerName, string blobName, string contentText)
        {
            // Encodes the text as UTF-8 without a byte order mark and picks the content type from
            // the blob name's extension; null text throws inside the try and gives false. No task
            // or list-change events are raised.
            try
            {
                BlobStorage blobs = GetBlobStorage(account);
                BlobContainer container = blobs.GetBlobContainer(containerName);

                MemoryStream stream = new MemoryStream();

                byte[] content = Encoding.UTF8.GetBytes(contentText);
                stream.Write(content, 0, content.Length);

                // Write leaves the position at the end of the stream, so it is rewound for the
                // upload to read the content from the first byte.
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                BlobContents contents = new BlobContents(stream);

                BlobProperties properties = new BlobProperties(blobName);
                properties.ContentType = Globals.GetHttpContentType(System.IO.Path.GetExtension(blobName));

                container.CreateBlob(properties, contents, true);
                return true;
            }
            catch (Exception ex)
            {
                OnError(new Exception("An error occured.", ex));
            }

            return false;
        }
    }
}
