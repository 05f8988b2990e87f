/*
 * Checks that a JSON document with no signature fails CheckSignature, including a second call on
 * the same object, and returns no signature data. The key is freshly generated, and the file is
 * deleted on disposal.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using SellaNex.Cryptography;
using Xunit;

namespace Program.Tests
{
    public class SignedJsonTests : IDisposable
    {
        private readonly string m_strPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ifd");

        public void Dispose()
        {
            File.Delete(m_strPath);
        }

        [Fact]
        public void UnsignedDocument_FailsEveryCheck()
        {
            File.WriteAllText(m_strPath, "{ \"name\": \"Demo\", \"protocol\": \"excel\" }");
            using (var rsa = new RSACryptoServiceProvider(1024))
            using (var json = new IFWSignedJson(m_strPath))
            {
                IFWSignatureData data;
                // A second call on the same object must give the same failure, so a failed check
                // leaves nothing behind that changes the next answer.
                Assert.False(json.CheckSignature(rsa, out data));
                Assert.False(json.CheckSignature(rsa, out data));
                Assert.Null(data);
            }
        }
    }
}
