using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Wrapper
{
    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.PropertiesAdded"/> from
    /// composites owning <paramref name="refCompositeId"/>.
    /// </summary>
    /// <param name="refCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="lstWrapperPropertyInfos">The list of properties added in the observed subtree.</param>
    public delegate void CompositePropertyDefinitionsAddedDelegate(Object refCompositeId, List<WrapperPropertyInfo> lstWrapperPropertyInfos);

    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.PropertiesRemoved"/> from
    /// composites owning <paramref name="refCompositeId"/>.
    /// </summary>
    /// <param name="refCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="lstWrappedPropertyInfos">The list of properties removed from the observed subtree.</param>
    public delegate void CompositePropertyDefinitionsRemovedDelegate(Object refCompositeId, List<WrappedRemovedProperty> lstWrappedPropertyInfos);

    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.EventsAdded"/> from
    /// composites owning <paramref name="refCompositeId"/>.
    /// </summary>
    /// <param name="refCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="lstWrapperEventInfos">The list of event added in the observed subtree.</param>
    public delegate void CompositeEventDefinitionsAddedDelegate(Object refCompositeId, List<WrapperEventInfo> lstWrapperEventInfos);

    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.EventsRemoved"/> from
    /// composites owning <paramref name="refCompositeId"/>.
    /// </summary>
    /// <param name="refCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="lstWrappedEventInfos">The list of event removed from the observed subtree.</param>
    public delegate void CompositeEventDefinitionsRemovedDelegate(Object refCompositeId, List<WrappedRemovedEvent> lstWrappedEventInfos);

    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.MethodsAdded"/> from
    /// composites owning <paramref name="refCompositeId"/>.
    /// </summary>
    /// <param name="refCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="lstWrapperMethodInfos">The list of methods added in the observed subtree.</param>
    public delegate void CompositeMethodDefinitionsAddedDelegate(Object refCompositeId, List<WrapperMethodInfo> lstWrapperMethodInfos);

    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.MethodsRemoved"/> from
    /// composites owning <paramref name="refCompositeId"/>.
    /// </summary>
    /// <param name="refCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="lstWrappedMethodInfos">The list of methods removed from the observed subtree.</param>
    public delegate void CompositeMethodDefinitionsRemovedDelegate(Object refCompositeId, List<WrappedRemovedMethod> lstWrappedMethodInfos);

    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.DefinitionsAdded"/> from
    /// composites owning <paramref name="refCompositeId"/>.
    /// </summary>
    /// <param name="refCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="lstWrapperPropertyInfos">The list of properties added in the observed subtree.</param>
    /// <param name="lstWrapperEventInfos">The list of event added in the observed subtree.</param>
    /// <param name="lstWrapperMethodInfos">The list of methods added in the observed subtree.</param>
    public delegate void CompositePropertyEventMethodDefinitionsAddedDelegate(Object refCompositeId,
        List<WrapperPropertyInfo> lstWrapperPropertyInfos, List<WrapperEventInfo> lstWrapperEventInfos,
        List<WrapperMethodInfo> lstWrapperMethodInfos);

    /// <summary>
    /// Represents the method that handles and aggregates <see cref="IWrapper.DefinitionsRemoved"/> from
    /// composites owning <paramref name="refCompositeId"/>.
    /// </summary>
    /// <param name="refCompositeId">The reference tag of the visual scene model owning Wrapper.</param>
    /// <param name="lstWrappedPropertyInfos">The list of properties removed from the observed subtree.</param>
    /// <param name="lstWrappedEventInfos">The list of event removed from the observed subtree.</param>
    /// <param name="lstWrappedMethodInfos">The list of methods removed from the observed subtree.</param>
    public delegate void CompositePropertyEventMethodDefinitionsRemovedDelegate(Object refCompositeId,
        List<WrappedRemovedProperty> lstWrappedPropertyInfos, List<WrappedRemovedEvent> lstWrappedEventInfos, List<WrappedRemovedMethod> lstWrappedMethodInfos); 
}
