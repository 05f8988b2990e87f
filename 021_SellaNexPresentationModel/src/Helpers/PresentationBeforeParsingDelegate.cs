using SellaNex.Cryptography;

namespace SellaNex.Presentation.Model.Helpers
{
    /// <summary>
    /// Represents the method to call before a signed project is parsed.
    /// </summary>
    public delegate OpenProjectResult PresentationBeforeParsingDelegate(IFWSignedXml signedProject, IFWSignatureData signatureData, bool hasValideSignature);
}
