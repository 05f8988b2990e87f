/*
 * Tests signing of XML documents. SignDocument signs a file in place with an RSA key and signature
 * data, and a new IFWSignedXml opened on that file checks it against a key. One test expects the
 * check to pass and return the data, then to fail once a single content byte changes. The other
 * expects the check to fail with a different key. Each instance uses its own random temporary file
 * and deletes it on disposal.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SellaNex.Cryptography;
using Xunit;

namespace Program.Tests
{
    public class SignedXmlTests : IDisposable
    {
        private readonly string m_strPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ifx");

        public void Dispose()
        {
            // File.Delete does nothing when the file is missing, so disposal works even if a test
            // failed before writing.
            File.Delete(m_strPath);
        }

        private static IFWSignatureData NewSignatureData()
        {
            // A new id on every call. CreatorID and OriginalExperienceId are the values the test
            // later reads back from the check.
            return new IFWSignatureData(Guid.NewGuid().ToString(), "author-1", "author@example.org", "creator-1", "creator@example.org",
                "api-key", "device-1", "host-1", "FREE", false, false, false, "experience-1");
        }

        /// <summary>
        /// Returns the first index where pattern starts in bytes, or -1 if it does not occur. An
        /// empty pattern matches at 0. The loop bound stops i where pattern would run past the end.
        /// </summary>
        private static int IndexOf(byte[] bytes, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= bytes.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && bytes[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        [Fact]
        public void SignedDocument_PassesTheCheck_UntilOneByteOfItsContentChanges()
        {
            File.WriteAllText(m_strPath, "<Presentation Name=\"Demo\" Id=\"42\"><Space Name=\"Hall\" /><Space Name=\"Room\" /></Presentation>");
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                IFWSignedXml.SignDocument(m_strPath, NewSignatureData(), rsa);

                IFWSignatureData data;
                using (var signed = new IFWSignedXml(m_strPath))
                {
                    // This reader is disposed before the file is rewritten below.
                    Assert.True(signed.CheckSignature(rsa, out data));
                }
                // data is read after the reader is disposed, so the returned signature data does
                // not depend on it staying open.
                Assert.Equal("creator-1", data.CreatorID);
                Assert.Equal("experience-1", data.OriginalExperienceId);

                byte[] bytes = File.ReadAllBytes(m_strPath);
                int index = IndexOf(bytes, Encoding.ASCII.GetBytes("Hall"));
                // "Hall" becomes "Hell": one byte of the Space name changes and everything else
                // stays the same.
                bytes[index + 1] = (byte)'e';
                File.WriteAllBytes(m_strPath, bytes);

                using (var signed = new IFWSignedXml(m_strPath))
                {
                    Assert.False(signed.CheckSignature(rsa, out data));
                }
            }
        }

        [Fact]
        public void SignedDocument_FailsTheCheck_WithAnotherKey()
        {
            File.WriteAllText(m_strPath, "<Presentation Name=\"Demo\" Id=\"42\"><Space Name=\"Hall\" /></Presentation>");
            using (var rsa = new RSACryptoServiceProvider(1024))
            using (var otherRsa = new RSACryptoServiceProvider(1024))
            {
                IFWSignedXml.SignDocument(m_strPath, NewSignatureData(), rsa);

                IFWSignatureData data;
                using (var signed = new IFWSignedXml(m_strPath))
                {
                    // Signed with rsa but checked with otherRsa, an independently generated key
                    // pair.
                    Assert.False(signed.CheckSignature(otherRsa, out data));
                }
            }
        }
    }
}
