/*
 * Sends the blob service's REST requests for one storage account and its containers. Every
 * operation goes through Send, which builds the address with Utilities, signs the request with the
 * account's Shared Key and runs it under the storage's RetryPolicy. BlobContainerRest keeps its
 * BlobStorageRest and uses its address style, account name, key and timeout on every call. Answers
 * come back two ways: the read callback parses the XML or copies the body while the response is
 * still open, and the returned status lets a caller treat a tolerated error, such as 404 or 409,
 * as an ordinary outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Xml;

namespace Pelvoto.AzureUtility.Core.Storage
{
    /// <summary>
    /// The blob storage client that talks to the service's REST interface with Shared Key
    /// signed requests.
    /// </summary>
    public class BlobStorageRest : BlobStorage
    {
        internal BlobStorageRest(Uri baseUri, bool? usePathStyleUris, string accountName, string base64Key)
            : base(baseUri, usePathStyleUris, accountName, base64Key)
        {
        }

        public override BlobContainer GetBlobContainer(string containerName)
        {
            return new BlobContainerRest(this, containerName);
        }

        public override IEnumerable<BlobContainer> ListBlobContainers()
        {
            List<BlobContainer> containers = new List<BlobContainer>();
            // With no container or blob name the request goes to the account's own address with
            // comp=list, and the container names are read from that answer.
            Send("GET", null, null, new NameValueCollection { { "comp", "list" } }, null, null, response =>
            {
                foreach (XmlNode name in LoadXml(response).SelectNodes("EnumerationResults/Containers/Container/Name"))
                    containers.Add(new BlobContainerRest(this, name.InnerText));
            });
            return containers;
        }

        internal static XmlDocument LoadXml(HttpWebResponse response)
        {
            XmlDocument doc = new XmlDocument();
            // Reads the whole answer stream, so it must be called inside a read callback, before
            // Send disposes the response.
            doc.Load(response.GetResponseStream());
            return doc;
        }

        /// <summary>
        /// Sends one signed request through RetryPolicy, with Timeout. prepare sets the headers
        /// before the request is signed; body is sent from the position it has now, again on each
        /// attempt; read gets the answer. An error answer with the tolerated status returns that
        /// status instead of failing.
        /// </summary>
        internal HttpStatusCode Send(string method, string containerName, string blobName, NameValueCollection query,
            Action<HttpWebRequest> prepare, Stream body, Action<HttpWebResponse> read, HttpStatusCode tolerated = 0)
        {
            // The key is decoded once for all attempts; a Base64Key that isn't valid Base64 fails
            // here with a FormatException before any request is made.
            SharedKeyCredentials credentials = new SharedKeyCredentials(this.AccountName, Convert.FromBase64String(this.Base64Key));
            // The body's start is taken once, so every attempt seeks back to it and resends the
            // same bytes; a body must therefore support Position, Length and Seek.
            long start = body == null ? 0 : body.Position;
            HttpStatusCode status = 0;

            this.RetryPolicy(() =>
            {
                ResourceUriComponents uriComponents;
                // The address, request and date header are rebuilt on each attempt, since an
                // HttpWebRequest can be sent only once and the signature covers the x-ms-date that
                // CreateHttpRequest sets.
                Uri uri = Utilities.CreateRequestUri(this.BaseUri, this.UsePathStyleUris, this.AccountName, containerName, blobName,
                    this.Timeout, query, out uriComponents);
                HttpWebRequest request = Utilities.CreateHttpRequest(uri, method, this.Timeout);
                if (prepare != null)
                    prepare(request);
                // This is set before signing because the Shared Key signature covers
                // Content-Length and the headers prepare added. A PUT or DELETE without a body
                // states 0, and a 50-byte body at position 10 gives 40.
                if (method == "PUT" || method == "DELETE")
                    request.ContentLength = body == null ? 0 : body.Length - start;
                credentials.SignRequest(request, uriComponents);

                try
                {
                    if (body != null)
                    {
                        body.Seek(start, SeekOrigin.Begin);
                        using (Stream requestStream = request.GetRequestStream())
                            body.CopyTo(requestStream);
                    }
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        status = response.StatusCode;
                        if (read != null)
                            read(response);
                    }
                }
                catch (WebException webEx)
                {
                    // The error answer is closed, so it holds no connection.
                    using (HttpWebResponse response = webEx.Response as HttpWebResponse)
                    {
                        // No answer at all, as on a lost connection or time-out, or any status
                        // other than tolerated, is thrown as a StorageException inside the policy,
                        // which decides on a retry. With the default tolerated of 0, every error
                        // answer throws, since no HTTP answer carries 0.
                        if (response == null || response.StatusCode != tolerated)
                            throw Utilities.TranslateWebException(webEx);
                        status = tolerated;
                    }
                }
            });

            // For example, DeleteContainer on a missing container gets NotFound back here instead
            // of an exception.
            return status;
        }
    }

    /// <summary>
    /// A container reached through BlobStorageRest.
    /// </summary>
    public class BlobContainerRest : BlobContainer
    {
        private BlobStorageRest storage;

        internal BlobContainerRest(BlobStorageRest storage, string containerName)
            : base(storage.BaseUri, storage.AccountName, containerName,
                new Uri(Utilities.CreateResourceAddress(storage.BaseUri, storage.UsePathStyleUris, storage.AccountName, containerName, null)))
        {
            this.storage = storage;
        }

        private static NameValueCollection ContainerQuery()
        {
            return new NameValueCollection { { "restype", "container" } };
        }

        private Uri GetBlobUri(string name)
        {
            return new Uri(Utilities.CreateResourceAddress(this.BaseUri, storage.UsePathStyleUris, this.AccountName, this.ContainerName, name));
        }

        public override bool CreateContainer(NameValueCollection metadata, ContainerAccessControl access)
        {
            // Conflict is tolerated, so an existing container yields Conflict, which is not
            // Created, and the method returns false instead of throwing.
            return storage.Send("PUT", this.ContainerName, null, ContainerQuery(), request =>
            {
                // Each metadata entry becomes an x-ms-meta- header, e.g. owner=ops gives
                // x-ms-meta-owner: ops, and Send signs these headers with the rest.
                foreach (string name in metadata)
                    request.Headers["x-ms-meta-" + name] = metadata[name];
                if (access == ContainerAccessControl.Public)
                    request.Headers["x-ms-blob-public-access"] = "container";
            }, null, null, HttpStatusCode.Conflict) == HttpStatusCode.Created;
        }

        public override bool DeleteContainer()
        {
            return storage.Send("DELETE", this.ContainerName, null, ContainerQuery(), null, null, null, HttpStatusCode.NotFound)
                == HttpStatusCode.Accepted;
        }

        public override ContainerProperties GetContainerProperties()
        {
            if (storage.Send("HEAD", this.ContainerName, null, ContainerQuery(), null, null, null, HttpStatusCode.NotFound) == HttpStatusCode.NotFound)
                return null;
            return new ContainerProperties();
        }

        /// <summary>
        /// Asks for page after page until the service gives no NextMarker.
        /// </summary>
        public override IEnumerable<object> ListBlobs(string prefix, bool combineCommonPrefixes)
        {
            List<object> items = new List<object>();
            // An empty marker means none yet; the loop runs at least once and stops after a page
            // with no NextMarker, or an empty one.
            string marker = string.Empty;
            do
            {
                // The query is rebuilt for each page because NameValueCollection.Add joins a
                // second value under an existing key with a comma instead of replacing it.
                NameValueCollection query = ContainerQuery();
                query.Add("comp", "list");
                if (!string.IsNullOrEmpty(prefix))
                    query.Add("prefix", prefix);
                // With the delimiter, the service folds names below the next '/' into BlobPrefix
                // entries, which are added further down as plain strings.
                if (combineCommonPrefixes)
                    query.Add("delimiter", "/");
                if (marker.Length > 0)
                    query.Add("marker", marker);

                storage.Send("GET", this.ContainerName, null, query, null, null, response =>
                {
                    XmlDocument doc = BlobStorageRest.LoadXml(response);
                    foreach (XmlNode node in doc.SelectNodes("EnumerationResults/Blobs/Blob"))
                    {
                        BlobProperties blob = new BlobProperties(node["Name"].InnerText);
                        blob.ContentType = node["Properties"]["Content-Type"].InnerText;
                        blob.Uri = GetBlobUri(blob.Name);
                        items.Add(blob);
                    }
                    foreach (XmlNode node in doc.SelectNodes("EnumerationResults/Blobs/BlobPrefix/Name"))
                        items.Add(node.InnerText);
                    XmlNode nextMarker = doc.SelectSingleNode("EnumerationResults/NextMarker");
                    marker = nextMarker == null ? string.Empty : nextMarker.InnerText;
                });
            } while (marker.Length > 0);

            return items;
        }

        public override void CreateBlob(BlobProperties properties, BlobContents contents, bool overwrite)
        {
            storage.Send("PUT", this.ContainerName, properties.Name, null, request =>
            {
                request.Headers["x-ms-blob-type"] = "BlockBlob";
                request.ContentType = properties.ContentType;
                // If-None-Match: * makes the service refuse the upload when the blob exists, and
                // because no status is tolerated, Send then throws.
                if (!overwrite)
                    request.Headers["If-None-Match"] = "*";
            }, contents.AsStream, null);
        }

        /// <summary>
        /// The body always comes in one request, whatever transferAsChunks says.
        /// </summary>
        public override BlobProperties GetBlob(string name, BlobContents contents, bool transferAsChunks)
        {
            BlobProperties properties = new BlobProperties(name);
            properties.Uri = GetBlobUri(name);
            storage.Send("GET", this.ContainerName, name, null, null, null, response =>
            {
                // The body is written from contents.AsStream's current position and leaves that
                // position after the written bytes, so a caller must rewind before reading it
                // back.
                properties.ContentType = response.ContentType;
                using (Stream responseStream = response.GetResponseStream())
                    responseStream.CopyTo(contents.AsStream);
            });
            return properties;
        }

        public override void DeleteBlob(string name)
        {
            // No status is tolerated, so deleting a missing blob throws a StorageClientException
            // for ResourceNotFound.
            storage.Send("DELETE", this.ContainerName, name, null, null, null, null);
        }
    }
}
