/*
 * Exception for external asset failures; the descriptor manager throws it when descriptor JSON
 * cannot be parsed, keeping the parser's exception as inner exception.
 */
using System;

using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1;

namespace SellaNex.Assets.ExternalAssets.DomainComponents
{
    public class IFWExternalAssetException : Exception
    {
        public IFWExternalAssetException(string message) : base(message) { }
        public IFWExternalAssetException(string message, Exception innerException) : base(message, innerException) { }
    }
}
