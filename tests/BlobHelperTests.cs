/*
 * Drives BlobHelper through the same calls the windows make, against the local emulator account,
 * and checks both the results and what the helper reports through its Error event. xUnit makes a
 * new instance for each test, so each test gets its own container name and temporary upload
 * folder. Because BlobHelper.Instance is shared, the constructor subscribes OnError and Dispose
 * must unsubscribe it, or handlers from earlier tests would keep filling their own lists. The
 * errors list tells a call that failed quietly from one that worked, and ListBlobs reads the
 * container back in name order for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.Storage;
using Pelvoto.AzureUtility.Core.StorageHelpers;
using Xunit;

namespace Pelvoto.AzureUtility.Tests
{
    /// <summary>
    /// Runs BlobHelper, as the windows call it, against the Azurite that .ci/run starts on
    /// 127.0.0.1:10000.
    /// </summary>
    public class BlobHelperTests : IDisposable
    {
        private const string EmulatorKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        private readonly ConfigAccount emulator = new ConfigAccount("devstoreaccount1", EmulatorKey, true, true);
        private readonly BlobHelper helper = BlobHelper.Instance;
        private readonly List<Exception> errors = new List<Exception>();
        /// <summary>
        /// The N format gives 32 lowercase hex digits, so the name is a valid container name and no
        /// two tests share a container.
        /// </summary>
        private readonly string container = "test" + Guid.NewGuid().ToString("N");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "upload" + Guid.NewGuid().ToString("N"));

        public BlobHelperTests()
        {
            helper.Error += OnError;
        }

        public void Dispose()
        {
            helper.Error -= OnError;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private void OnError(object sender, EventArgs e)
        {
            // BlobHelper passes the exception itself as the sender, so the cast recovers it.
            errors.Add((Exception)sender);
        }

        private List<BlobProperties> ListBlobs()
        {
            // Cast fails on a common-prefix string, so these tests rely on every listed item being
            // a BlobProperties; sorting by name fixes the order for Assert.Equal.
            return helper.ListBlobs(emulator, container).Cast<BlobProperties>().OrderBy(blob => blob.Name).ToList();
        }

        private string WriteFile(string relativePath, string text)
        {
            string path = Path.Combine(folder, relativePath);
            // Creates nested folders such as up/sub before the file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void TreeLoadTestsTheAccountAndListsItsContainers()
        {
            helper.AddContainer(emulator, container);

            Assert.True(helper.Test(emulator));
            Assert.Contains(helper.ListContainers(emulator), listed => listed.ContainerName == container);
            Assert.Empty(errors);

            ConfigAccount wrongKey = new ConfigAccount("devstoreaccount1", Convert.ToBase64String(new byte[64]), true, true);
            // A failed check returns false and is reported once through Error, not thrown.
            Assert.False(helper.Test(wrongKey));
            Assert.Single(errors);
        }

        [Fact]
        public void AddContainerCreatesItAndReportsAnInvalidName()
        {
            helper.AddContainer(emulator, container);
            Assert.NotNull(helper.GetContainer(emulator, container).GetContainerProperties());
            Assert.Empty(errors);

            // Container names may not hold uppercase letters, so the service rejects this one and
            // the helper reports it through Error instead of throwing.
            helper.AddContainer(emulator, "Upper" + container);
            Assert.Single(errors);
        }

        [Fact]
        public void DeleteContainerDeletesItsBlobsAndRaisesContainerDeleted()
        {
            helper.AddContainer(emulator, container);
            helper.SaveBlob(emulator, container, "a.txt", "a");
            BlobContainer deleted = null;
            BlobContainerDelegate onDeleted = deletedContainer => deleted = deletedContainer;
            helper.ContainerDeleted += onDeleted;
            try
            {
                // Returns true and raises ContainerDeleted with that container, even though the
                // container still held a blob.
                Assert.True(helper.DeleteContainer(emulator, container));
            }
            finally
            {
                helper.ContainerDeleted -= onDeleted;
            }

            Assert.Equal(container, deleted.ContainerName);
            Assert.Null(helper.GetContainer(emulator, container).GetContainerProperties());
            Assert.Empty(errors);
        }

        [Fact]
        public void UploadNamesBlobsByPathLessRootAndSkipsSvnFolders()
        {
            helper.AddContainer(emulator, container);
            string image = WriteFile("top.png", "png");
            WriteFile(Path.Combine("up", "a.txt"), "a");
            WriteFile(Path.Combine("up", "sub", "b.xml"), "<b/>");
            WriteFile(Path.Combine("up", ".svn", "entries"), "svn");

            // With folder as the root, a blob's name is its path after the root with '/'
            // separators, so top.png becomes /top.png.
            helper.AddFile(emulator, container, image, folder);
            helper.AddDirectory(emulator, container, Path.Combine(folder, "up"), folder, true);

            List<BlobProperties> blobs = ListBlobs();
            // Each folder under the uploaded one gets a blob of its own, /up and /up/sub, while
            // .svn and its entries are left out; the content type follows the extension.
            Assert.Equal(new[] { "/top.png", "/up", "/up/a.txt", "/up/sub", "/up/sub/b.xml" }, blobs.Select(blob => blob.Name));
            Assert.Equal("image/png", blobs[0].ContentType);
            Assert.Equal("text/xml", blobs[4].ContentType);
            Assert.Empty(errors);
        }

        [Fact]
        public void AddFileWithAnEmptyRootNamesTheBlobByTheWholeLowerCasePath()
        {
            helper.AddContainer(emulator, container);
            string path = WriteFile("Notes.txt", "notes");

            helper.AddFile(emulator, container, path, string.Empty);

            // With no root to cut off, the blob name is the file's whole path in lower case.
            Assert.Equal(path.ToLower(), Assert.Single(ListBlobs()).Name);
            Assert.Empty(errors);
        }

        [Fact]
        public void ListBlobsGivesNamesContentTypesAndUris()
        {
            helper.AddContainer(emulator, container);
            helper.SaveBlob(emulator, container, "a.txt", "a");
            helper.SaveBlob(emulator, container, "b.css", "b");

            List<BlobProperties> blobs = ListBlobs();

            Assert.Equal(new[] { "a.txt", "b.css" }, blobs.Select(blob => blob.Name));
            // The content type is taken from each name's extension when it is saved.
            Assert.Equal(new[] { "text/plain", "text/css" }, blobs.Select(blob => blob.ContentType));
            Assert.Equal(new Uri("http://127.0.0.1:10000/devstoreaccount1/" + container + "/a.txt"), blobs[0].Uri);
        }

        [Fact]
        public void EditedTextIsSavedAndReadBack()
        {
            helper.AddContainer(emulator, container);
            // Non-ASCII letters and a CRLF show that the text is stored as UTF-8 bytes and read
            // back unchanged.
            string text = "Grüße,\r\nmonde été";

            Assert.True(helper.SaveBlob(emulator, container, "my notes.txt", text));

            using (MemoryStream contents = helper.GetBlobContents(emulator, container, "my notes.txt"))
                Assert.Equal(text, Encoding.UTF8.GetString(contents.ToArray()));
            Assert.Empty(errors);

            // A save that fails tells the editor, which then keeps the edits as unsaved.
            Assert.False(helper.SaveBlob(emulator, "missing" + container, "my notes.txt", text));
            Assert.Single(errors);
        }

        [Fact]
        public void DownloadGetsTheBlobByItsUriWithoutAKey()
        {
            helper.AddContainer(emulator, container);
            helper.SaveBlob(emulator, container, "page.xml", "<page/>");

            // WebClient sends no key, so this passes only if the container AddContainer creates
            // lets anyone read its blobs.
            using (WebClient client = new WebClient())
                Assert.Equal(Encoding.UTF8.GetBytes("<page/>"), client.DownloadData(Assert.Single(ListBlobs()).Uri));
        }

        [Fact]
        public void DeleteBlobRemovesOneAndDeleteAllBlobsEmptiesTheContainer()
        {
            helper.AddContainer(emulator, container);
            helper.SaveBlob(emulator, container, "a.txt", "a");
            helper.SaveBlob(emulator, container, "b.txt", "b");
            helper.SaveBlob(emulator, container, "c.txt", "c");
            int changes = 0;
            NoParameterDelegate onChanged = () => changes++;
            helper.BlobListChanged += onChanged;
            try
            {
                helper.DeleteBlob(emulator, container, "b.txt");
                // One deleted blob raises BlobListChanged once.
                Assert.Equal(1, changes);
                Assert.Equal(new[] { "a.txt", "c.txt" }, ListBlobs().Select(blob => blob.Name));

                helper.DeleteAllBlobs(emulator, container);
                Assert.Empty(ListBlobs());
            }
            finally
            {
                helper.BlobListChanged -= onChanged;
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void RetryNRetriesAServerErrorAndPoliciesUnwrapOnlyAWrappedError()
        {
            // Two retries with no delay: one first try plus two retries gives three attempts.
            RetryPolicy policy = RetryPolicies.RetryN(2, TimeSpan.Zero);
            StorageServerException serverError = new StorageServerException(StorageErrorCode.ServiceInternalError, "busy", HttpStatusCode.InternalServerError, null);
            int attempts = 0;

            // A server error is retried until the count runs out, and then the same exception
            // object comes out.
            Assert.Same(serverError, Assert.Throws<StorageServerException>(() => policy(() => { attempts++; throw serverError; })));
            Assert.Equal(3, attempts);

            WebException refused = new WebException("refused");
            StorageClientException clientError = new StorageClientException(StorageErrorCode.BadRequest, "bad", HttpStatusCode.BadRequest, refused);
            // A StorageClientException comes out as its InnerException, the WebException.
            Assert.Same(refused, Assert.Throws<WebException>(() => policy(() => { throw clientError; })));

            InvalidOperationException plain = new InvalidOperationException("plain");
            // An exception that is not a StorageException passes through unchanged, and NoRetry
            // unwraps a wrapped one the same way RetryN does.
            Assert.Same(plain, Assert.Throws<InvalidOperationException>(() => policy(() => { throw plain; })));
            Assert.Same(plain, Assert.Throws<InvalidOperationException>(() => RetryPolicies.NoRetry(() => { throw plain; })));
            Assert.Same(refused, Assert.Throws<WebException>(() => RetryPolicies.NoRetry(() => { throw clientError; })));
        }
    }
}
