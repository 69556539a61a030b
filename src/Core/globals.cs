/*
 * Classifies files by fixed tables, deciding whether a file is text, image, audio or video and
 * which HTTP content type it gets. Extensions are compared exactly, including the leading dot and
 * letter case, so ".TXT" matches no case. IsText and IsVideo decide from the extension alone,
 * IsImage from the content type alone, and IsAudio returns false for any input.
 */
using System;
using Pelvoto.AzureUtility.Core.StorageHelpers;
using System.Security.Principal;

namespace Pelvoto.AzureUtility.Core
{
    class Globals
    {
        /// <summary>
        /// An extension listed here may still map differently in GetHttpContentType; for example,
        /// ".config" has no case there and gets "text/html".
        /// </summary>
        public static bool IsText(string contentType, string extension)
        {
            switch (extension)
            {
                case ".config":
                case ".rtf":
                case ".txt":
                case ".xsd":
                case ".xsl":
                case ".xslt":
                case ".xml":
                case ".css":
                case ".js":
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsImage(string contentType, string extension)
        {
            // This is a case-sensitive prefix test: "image/png" passes, "Image/PNG" does not, and
            // a null content type throws.
            return contentType.StartsWith("image/");
        }

        public static bool IsAudio(string contentType, string extension)
        {
            return false;
        }

        /// <summary>
        /// Only .wmv and .mov count as video; other extensions with a video type in
        /// GetHttpContentType, such as .mp4, return false.
        /// </summary>
        public static bool IsVideo(string contentType, string extension)
        {
            switch (extension)
            {
                case ".wmv":
                case ".mov":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Any extension not listed, including a null or one in another letter case such as ".PNG",
        /// falls through to "text/html".
        /// </summary>
        public static string GetHttpContentType(string extension)
        {
            switch (extension)
            {
                case ".dot":
                    return "application/msword";
                case ".doc":
                    return "application/msword";
                case ".avi":
                    return "video/avi";
                case ".mov":
                    return "video/quicktime";
                case ".mp3":
                    return "audio/mpeg3";
                case ".mp4":
                    return "video/mp4";
                case ".mpp":
                    return "application/vnd.ms-project";
                case ".pps":
                    return "application/mspowerpoint";
                case ".rtf":
                    return "application/rtf";
                case ".tif":
                    return "image/tiff";
                case ".txt":
                    return "text/plain";
                case ".wav":
                    return "audio/wav";
                case ".xls":
                    return "application/excel";
                case ".zip":
                    return "application/zip";
                case ".xsd":
                    return "text/xml";
                case ".xsl":
                    return "application/xml";
                case ".xslt":
                    return "application/xml";
                case ".xml":
                    return "text/xml";
                case ".css":
                    return "text/css";
                case ".bmp":
                    return "image/bmp";
                case ".gif":
                    return "image/gif";
                case ".jpeg":
                    return "image/jpeg";
                case ".jpg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".x-png":
                    return "image/png";
                case ".js":
                    return "application/x-javascript";
                case ".pdf":
                    return "application/pdf";
                case ".ico":
                    return "image/x-icon";
                case ".flv":
                    return "video/x-flv";
                case ".wmv":
                    return "video/x-ms-wmv";
                case ".swf":
                    return "application/x-shockwave-flash";
                default:
                    return "text/html";
            }
        }

    }
}
