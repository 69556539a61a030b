/*
 * Checks that Globals derives content types and video/text flags from the lower-case extension,
 * expecting text/html for unmatched or empty extensions.
 */
using Pelvoto.AzureUtility.Core;
using Xunit;

namespace Pelvoto.AzureUtility.Tests
{
    public class GlobalsTests
    {
        [Fact]
        public void ContentTypeAndTextFollowTheLowerCaseExtension()
        {
            Assert.Equal("video/x-ms-wmv", Globals.GetHttpContentType(".wmv"));
            Assert.True(Globals.IsVideo(null, ".wmv"));
            Assert.Equal("text/xml", Globals.GetHttpContentType(".xml"));
            // Upper-case .PNG is expected to match nothing and get the same fallback as an empty
            // extension.
            Assert.Equal("text/html", Globals.GetHttpContentType(".PNG"));
            Assert.Equal("text/html", Globals.GetHttpContentType(""));

            // The extension, not the content type argument, is expected to decide IsText, so
            // upper-case .TXT fails.
            Assert.True(Globals.IsText("image/png", ".txt"));
            Assert.False(Globals.IsText("plain/text", ".TXT"));
            Assert.False(Globals.IsText("text/html", ".html"));
        }
    }
}
