/*
 * Outcome delivered by a wrapper's Wait or Then: a Value, or an Error and an Exception, plus the
 * wrapper it came from.
 */
using System;

namespace SellaNex.Assets.ExternalAssets.Protocols
{
    public class IFWExternalAsyncResult
    {
        public IFWAbstractExternalAsyncResultWrapper OrigineWrapper { get; set; }
        public object Value { get; set; }
        public string Error { get; set; }
        public Exception Exception { get; set; }
    }
}
