/*
 * Signs an HttpWebRequest with an account key. The string to sign is built from these parts, in
 * order: the method; one line for each of a fixed list of standard headers; the x-ms- headers,
 * sorted by lower-case name; the account and path; and the sorted query parameters. It is hashed
 * with HMAC-SHA256 under the key bytes given at construction. The Base64 result becomes the
 * Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Pelvoto.AzureUtility.Core.Storage
{
    /// <summary>
    /// Signs requests with an account's key, as the service's Shared Key authorization asks.
    /// </summary>
    public class SharedKeyCredentials
    {
        /// <summary>
        /// Order matters: each header adds exactly one line in this sequence. A header the request
        /// lacks returns null, and appending null adds nothing, so it signs as an empty line.
        /// </summary>
        private static readonly string[] SignedHeaders = { "Content-Encoding", "Content-Language", "Content-Length", "Content-MD5",
            "Content-Type", "Date", "If-Modified-Since", "If-Match", "If-None-Match", "If-Unmodified-Since", "Range" };

        private string accountName;
        private byte[] key;

        public SharedKeyCredentials(string accountName, byte[] key)
        {
            this.accountName = accountName;
            this.key = key;
        }

        /// <summary>
        /// Adds the Authorization header. It signs the headers that the request holds now, so it
        /// comes last, after every header is set.
        /// </summary>
        public void SignRequest(HttpWebRequest request, ResourceUriComponents uriComponents)
        {
            StringBuilder stringToSign = new StringBuilder(request.Method).Append('\n');
            foreach (string header in SignedHeaders)
            {
                // A length of 0 signs as an empty line.
                string value = header == "Content-Length"
                    ? (request.ContentLength > 0 ? request.ContentLength.ToString() : string.Empty)
                    : request.Headers[header];
                stringToSign.Append(value).Append('\n');
            }

            // Canonicalized headers and query parameters are ordered by their lower-case names.
            SortedList<string, string> msHeaders = new SortedList<string, string>(StringComparer.Ordinal);
            // This picks up x-ms-date and x-ms-version, which CreateHttpRequest sets. Each one
            // signs as "name:value" on its own line.
            foreach (string name in request.Headers.AllKeys)
            {
                if (name.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase))
                    msHeaders.Add(name.ToLowerInvariant(), request.Headers[name]);
            }
            foreach (KeyValuePair<string, string> msHeader in msHeaders)
                stringToSign.Append(msHeader.Key).Append(':').Append(msHeader.Value).Append('\n');

            // The path is taken as sent, still escaped. For example, account "acct", container
            // "docs" and blob "a b" in host style give "/acct/docs/a%20b".
            stringToSign.Append('/').Append(uriComponents.AccountName).Append(request.RequestUri.AbsolutePath);
            SortedList<string, string> parameters = new SortedList<string, string>(StringComparer.Ordinal);
            // Each parameter is split at its first '=', so a value may itself hold '='. Values are
            // unescaped before signing. For example, "?timeout=30&comp=list" signs as the lines
            // "comp:list" then "timeout:30".
            foreach (string parameter in request.RequestUri.Query.TrimStart('?').Split('&'))
            {
                string[] pair = parameter.Split(new[] { '=' }, 2);
                parameters.Add(pair[0].ToLowerInvariant(), Uri.UnescapeDataString(pair[1]));
            }
            // Each parameter line starts with '\n', so the string to sign ends without a newline.
            foreach (KeyValuePair<string, string> parameter in parameters)
                stringToSign.Append('\n').Append(parameter.Key).Append(':').Append(parameter.Value);

            using (HMACSHA256 hmac = new HMACSHA256(this.key))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign.ToString())));
                // The header reads "SharedKey acct:signature", using the account name given at
                // construction.
                request.Headers["Authorization"] = "SharedKey " + this.accountName + ":" + signature;
            }
        }
    }
}
