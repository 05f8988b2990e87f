/*
 * Checks that a file can carry an embedded signature as a trailing comment. The signature and the
 * content without the trailer are read back from one stream. A file without a trailer gives no
 * signature and its own stream back.
 */
using System;
using System.IO;
using System.Text;
using SellaNex.IO;
using Xunit;

namespace Program.Tests
{
    public class SignedFileTests
    {
        [Fact]
        public void SignedFile_GivesSignatureAndUnsignedContent()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<xml>content</xml>");
                var signature = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                IFWSignedFileUtils.EmbedSignature(file, signature);

                // The signature is appended to the file as an XML comment, and the test pins its
                // exact text.
                Assert.EndsWith("<!-- AQIDBAUGBwg=000C -->", File.ReadAllText(file));
                using (var stream = File.OpenRead(file))
                {
                    Assert.Equal(signature, IFWSignedFileUtils.RetrieveSignature(stream));
                    // The unsigned stream holds only the original text, with the trailer cut off.
                    using (var reader = new StreamReader(IFWSignedFileUtils.RetrieveNonSignedStream(stream), Encoding.UTF8))
                    {
                        Assert.Equal("<xml>content</xml>", reader.ReadToEnd());
                    }
                }

                // Without a trailer there is no signature and the content is the whole file.
                File.WriteAllText(file, "<xml/>");
                using (var stream = File.OpenRead(file))
                {
                    Assert.Null(IFWSignedFileUtils.RetrieveSignature(stream));
                    // Without a trailer the method hands back the very same stream object, not a
                    // copy.
                    Assert.Same(stream, IFWSignedFileUtils.RetrieveNonSignedStream(stream));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
