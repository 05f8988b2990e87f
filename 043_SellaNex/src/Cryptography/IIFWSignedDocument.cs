/*
 * Declares a disposable document tied to a file path, whose signature is checked against an RSA
 * provider that yields signature data, and which can be reloaded from a path.
 */
using System;
using System.Security.Cryptography;

namespace SellaNex.Cryptography
{
    internal enum IFWDataFormat
    {
        Binary,
        Json
    }

    public interface IIFWSignedDocument : IDisposable
    {
        String FilePath { get; }
        bool CheckSignature(RSACryptoServiceProvider algorithm, out IFWSignatureData data);
        void ReloadFile(String path = null);
    }
}
