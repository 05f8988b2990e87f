using SellaNex.Presentation.Model.Common;
using System;

namespace SellaNex.Composer.Wrapper
{
    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.RuntimeInstanceIdChanged"/> from
    /// composites owning <paramref name="refComposite"/>.
    /// </summary>
    /// <param name="refComposite">The affected composite.</param>
    /// <param name="refRuntimeInstanceId">The affected instance.</param>
    public delegate void CompositRuntimeInstanceIdChangedDelegate(CompositeModel refComposite, Object refRuntimeInstanceId);
}
