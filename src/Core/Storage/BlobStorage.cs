/*
 * Provides the base for blob storage clients: it holds the account's base URI, name and key plus
 * timeout and retry settings, and leaves fetching and listing containers to derived types. Both
 * Create methods build a BlobStorageRest, and the second unpacks a StorageAccountInfo into the
 * same four values.
 */
using System;
using System.Collections.Generic;

namespace Pelvoto.AzureUtility.Core.Storage
{
    public abstract class BlobStorage
    {
        private bool usePathStyleUris;
        private Uri baseUri;
        private string accountName;

        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// By default requests are not retried; callers can assign a different RetryPolicy on an
        /// instance.
        /// </summary>
        public static readonly RetryPolicy DefaultRetryPolicy = new RetryPolicy(RetryPolicies.NoRetry);

        public abstract BlobContainer GetBlobContainer(string containerName);
        public abstract IEnumerable<BlobContainer> ListBlobContainers();

        public static BlobStorage Create(Uri baseUri, bool? usePathStyleUris, string accountName, string base64Key)
        {
            return new BlobStorageRest(baseUri, usePathStyleUris, accountName, base64Key);
        }

        public static BlobStorage Create(StorageAccountInfo accountInfo)
        {
            return new BlobStorageRest(accountInfo.BaseUri, accountInfo.UsePathStyleUris, accountInfo.AccountName, accountInfo.Base64Key);
        }
        
        public TimeSpan Timeout { get; set; }
        public RetryPolicy RetryPolicy { get; set; }

        public Uri BaseUri
        {
            get
            {
                return this.baseUri;
            }
        }

        public string AccountName
        {
            get
            {
                return this.accountName;
            }
        }

        public bool UsePathStyleUris
        {
            get
            {
                return this.usePathStyleUris;
            }
        }

        /// <summary>
        /// Timeout and RetryPolicy start from the shared defaults, so every instance begins with 30
        /// seconds and no retries until a caller changes them.
        /// </summary>
        protected internal BlobStorage(Uri baseUri, bool? usePathStyleUris, string accountName, string base64Key)
        {
            this.baseUri = baseUri;
            this.accountName = accountName;

            this.Base64Key = base64Key;

            // When the caller passes null, Utilities.StringIsIPAddress applied to the base URI's
            // host decides whether path-style URIs are used.
            if (usePathStyleUris == null)
            {
                this.usePathStyleUris = Utilities.StringIsIPAddress(baseUri.Host);
            }
            else
            {
                this.usePathStyleUris = usePathStyleUris.Value;
            }

            this.Timeout = DefaultTimeout;
            this.RetryPolicy = DefaultRetryPolicy;
        }

        /// <summary>
        /// Holds the key text as passed in, and only derived types and this assembly can reach it.
        /// </summary>
        protected internal string Base64Key { get; set; }

    }
}
