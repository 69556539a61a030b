/*
 * Holds a file name, a blob name and whether the add action is for a file or a folder; the
 * constructor sets all three and each stays writable.
 */
using System;

namespace Pelvoto.AzureUtility.Core
{
    public class AddBlobDetails
    {
        public enum AddActionType
        {
            File,
            Folder
        }

        public AddActionType Action { get; set; }
        public String FileName { get; set; }
        public String BlobName { get; set; }

        public AddBlobDetails(String fileName, String blobName, AddActionType action)
        {
            FileName = fileName;
            BlobName = blobName;
            Action = action;
        }
    }
}
