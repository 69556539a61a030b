using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Pelvoto.AzureUtility.Core.Storage
{
    /// <summary>
    /// The parts of a request's address: its account, its container and the rest of the path.
    /// </summary>
    public class ResourceUriComponents
    {
        public string AccountName { get; internal set; }
        public string ContainerName { get; internal set; }
        public string RemainingPart { get; internal set; }
    }

    /// <summary>
    /// Builds the addresses and requests of the blob service and turns its error answers into
    /// storage exceptions.
    /// </summary>
    public static class Utilities
    {
        private const string StorageVersion = "2019-12-12";

        public static bool StringIsIPAddress(string address)
        {
            IPAddress ip;
            return IPAddress.TryParse(address, out ip);
        }

        /// <summary>
        /// The address of an account, a container or a blob: base/account/container/blob in path
        /// style, account.host/container/blob in host style. The blob name is escaped.
        /// </summary>
        internal static string CreateResourceAddress(Uri baseUri, bool usePathStyleUris, string accountName, string containerName, string blobName)
        {
            string address = usePathStyleUris
                ? baseUri.GetLeftPart(UriPartial.Authority) + "/" + accountName
                : baseUri.Scheme + "://" + accountName + "." + baseUri.Authority;
            if (containerName != null)
                address += "/" + containerName;
            if (blobName != null)
                address += "/" + Uri.EscapeDataString(blobName);
            return address;
        }

        /// <summary>
        /// The resource's address with the timeout, in whole seconds, and the query parameters.
        /// </summary>
        public static Uri CreateRequestUri(Uri baseUri, bool usePathStyleUris, string accountName, string containerName, string blobName,
            TimeSpan timeout, NameValueCollection queryParameters, out ResourceUriComponents uriComponents)
        {
            uriComponents = new ResourceUriComponents { AccountName = accountName, ContainerName = containerName, RemainingPart = blobName };

            StringBuilder address = new StringBuilder(CreateResourceAddress(baseUri, usePathStyleUris, accountName, containerName, blobName));
            address.Append("?timeout=").Append((int)timeout.TotalSeconds);
            if (queryParameters != null)
            {
                foreach (string name in queryParameters)
                    address.Append('&').Append(name).Append('=').Append(Uri.EscapeDataString(queryParameters[name]));
            }
            return new Uri(address.ToString());
        }

        /// <summary>
        /// A request with the date and service version headers that every signed request needs.
        /// </summary>
        public static HttpWebRequest CreateHttpRequest(Uri uri, string method, TimeSpan timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Timeout = (int)timeout.TotalMilliseconds;
            request.Headers["x-ms-date"] = DateTime.UtcNow.ToString("R");
            request.Headers["x-ms-version"] = StorageVersion;
            return request;
        }

        public static void ProcessUnexpectedStatusCode(HttpWebResponse response)
        {
            throw CreateStorageException(response.StatusCode, response.StatusDescription, null);
        }

        /// <summary>
        /// A StorageServerException for a 5xx answer or a time-out, else a StorageClientException.
        /// The WebException is the InnerException.
        /// </summary>
        public static StorageException TranslateWebException(WebException webException)
        {
            HttpWebResponse response = webException.Response as HttpWebResponse;
            HttpStatusCode status = response != null ? response.StatusCode
                : webException.Status == WebExceptionStatus.Timeout ? HttpStatusCode.RequestTimeout : 0;
            return CreateStorageException(status, webException.Message, webException);
        }

        private static StorageException CreateStorageException(HttpStatusCode status, string message, Exception innerException)
        {
            switch (status)
            {
                case HttpStatusCode.BadRequest:
                    return new StorageClientException(StorageErrorCode.BadRequest, message, status, innerException);
                case HttpStatusCode.Forbidden:
                    return new StorageClientException(StorageErrorCode.AuthenticationFailure, message, status, innerException);
                case HttpStatusCode.NotFound:
                    return new StorageClientException(StorageErrorCode.ResourceNotFound, message, status, innerException);
                case HttpStatusCode.Conflict:
                    return new StorageClientException(StorageErrorCode.ResourceAlreadyExists, message, status, innerException);
                case HttpStatusCode.RequestTimeout:
                    return new StorageServerException(StorageErrorCode.ServiceTimeout, message, status, innerException);
            }
            if (status >= HttpStatusCode.InternalServerError)
                return new StorageServerException(StorageErrorCode.ServiceInternalError, message, status, innerException);
            return new StorageClientException(StorageErrorCode.None, message, status, innerException);
        }
    }
}
