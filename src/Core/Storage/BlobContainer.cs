using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Pelvoto.AzureUtility.Core.Storage
{
    /// <summary>
    /// Who may read a container's blobs: Public lets anyone read them by their Uri without a key.
    /// </summary>
    public enum ContainerAccessControl
    {
        Private,
        Public
    }

    /// <summary>
    /// Returned by GetContainerProperties when the container exists.
    /// </summary>
    public class ContainerProperties
    {
    }

    /// <summary>
    /// A blob's name, content type and address. Uri is set on the blobs that a container lists or
    /// returns.
    /// </summary>
    public class BlobProperties
    {
        public BlobProperties(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
        public string ContentType { get; set; }
        public Uri Uri { get; internal set; }
    }

    /// <summary>
    /// Base for a container of a storage account. Getting one makes no request; every method
    /// does.
    /// </summary>
    public abstract class BlobContainer
    {
        protected BlobContainer(Uri baseUri, string accountName, string containerName, Uri containerUri)
        {
            this.BaseUri = baseUri;
            this.AccountName = accountName;
            this.ContainerName = containerName;
            this.ContainerUri = containerUri;
        }

        public Uri BaseUri { get; private set; }
        public string AccountName { get; private set; }
        public string ContainerName { get; private set; }
        public Uri ContainerUri { get; private set; }

        /// <summary>
        /// True when the container was created, false when it exists already.
        /// </summary>
        public abstract bool CreateContainer(NameValueCollection metadata, ContainerAccessControl access);

        /// <summary>
        /// True when the container was deleted, false when there was none.
        /// </summary>
        public abstract bool DeleteContainer();

        /// <summary>
        /// Null when the container does not exist.
        /// </summary>
        public abstract ContainerProperties GetContainerProperties();

        /// <summary>
        /// Every blob whose name starts with prefix, as BlobProperties. With combineCommonPrefixes
        /// the names are cut at the next "/" after the prefix, and each such common prefix comes
        /// once, as a string.
        /// </summary>
        public abstract IEnumerable<object> ListBlobs(string prefix, bool combineCommonPrefixes);

        /// <summary>
        /// Uploads contents.AsStream from its current position. Without overwrite an existing blob
        /// is kept and the call fails.
        /// </summary>
        public abstract void CreateBlob(BlobProperties properties, BlobContents contents, bool overwrite);

        /// <summary>
        /// Writes the blob's body into contents.AsStream and returns its properties.
        /// </summary>
        public abstract BlobProperties GetBlob(string name, BlobContents contents, bool transferAsChunks);

        public abstract void DeleteBlob(string name);
    }
}
