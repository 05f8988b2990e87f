using System;

namespace SellaNex.Composer.Wrapper
{
    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.ContainerChanged"/> from
    /// composites owning <paramref name="refContainableCompositeId"/>.
    /// </summary>
    /// <param name="refContainableCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="refInstanceContainer">The updated container.</param>
    public delegate void ContainerChangedDelegate(Object refContainableCompositeId, WrapperInstanceContainer? refInstanceContainer);
}
