using System;

namespace Pelvoto.AzureUtility.Core.Storage
{
    /// <summary>
    /// The address and credentials of one storage account, as BlobStorage.Create takes them. A
    /// null usePathStyleUris lets BlobStorage decide by the host.
    /// </summary>
    public class StorageAccountInfo
    {
        public StorageAccountInfo(Uri baseUri, bool? usePathStyleUris, string accountName, string base64Key)
        {
            this.BaseUri = baseUri;
            this.UsePathStyleUris = usePathStyleUris;
            this.AccountName = accountName;
            this.Base64Key = base64Key;
        }

        public Uri BaseUri { get; private set; }
        public bool? UsePathStyleUris { get; private set; }
        public string AccountName { get; private set; }
        public string Base64Key { get; private set; }
    }
}
