/*
 * Contracts for composites: objects built from parts keyed by IFWCompositePartTypes that also hold
 * a binding context and raise cascading dispatch and activity events. The base contract lists and
 * reads parts, sets properties on a part and looks up or invokes a part's services by name. The
 * three derived contracts each add one strongly typed member for a view, container or domain
 * component, plus that member's change event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using SellaNex.Attributes;
using SellaNex.SystemCore;
using SellaNex.Assets.Common;
using SellaNex.Assets.Bindings;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Containers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.DomainComponents;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Collections;
using SellaNex.Assets.States;

namespace SellaNex.Assets.Composites
{
    [IFWViewModelInterface(Description = "IIFWEventDispatcher", Version = 1)]
    public interface IIFWComposite : INotifyPropertyChanged, IIFWBindingContextHolder
    {
        [IFWViewModelInterfaceProperty()]
        IFWAbstractStateVM State { get; }

        [IFWViewModelInterfaceEvent(Description = "Event being raised when the dispatcher dispatchs an event")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        event EventDispatchedHandler EventDispatched;

        [IFWViewModelInterfaceEvent(Description = "Event being raised when the dispatcher dispatchs an \"ActivityNotified\" event")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        event IFWActivityNotifiedHandler ActivityNotified;

        bool HasPart(IFWCompositePartTypes ePartType);

        IFWAbstractLibraryItem GetPart(IFWCompositePartTypes ePartType);

        Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem> GetParts();

        /// <summary>
        /// Returns bool so the caller can tell whether the property was set on the given part.
        /// </summary>
        bool SetPartPropertyValue(IFWCompositePartTypes ePart, string strPropertyName, object refValue);

        /// <summary>
        /// Pairs with InvokeService: both select the part first, then the service by name.
        /// </summary>
        IFWMethodInfo GetServiceInfo(IFWCompositePartTypes ePartType, String strServiceName);

        /// <summary>
        /// Arguments are passed as a dictionary keyed by string; the result is untyped, so callers
        /// cast it themselves.
        /// </summary>
        object InvokeService(IFWCompositePartTypes ePartType, String strServiceName, Dictionary<string, object> dicArguments);
    }

    /// <summary>
    /// Adds the view part; the base interfaces restated here already come with IIFWComposite.
    /// </summary>
    public interface IIFWViewComposite : IIFWComposite, INotifyPropertyChanged, IIFWBindingContextHolder
    {
        IFWAbstractViewVM View { get; }
        event IFWPropertyChangedEventHandler<IFWAbstractViewVM> ViewChanged;
    }

    public interface IIFWContainerComposite : IIFWComposite, INotifyPropertyChanged, IIFWBindingContextHolder
    {
        /// <summary>
        /// Read-only; a replacement container is announced through ContainerInterfaceChanged.
        /// </summary>
        IFWContainerVM ContainerInterface { get; }
        event IFWPropertyChangedEventHandler<IFWContainerVM> ContainerInterfaceChanged;
    }

    public interface IIFWDomainComponentComposite : IIFWComposite, INotifyPropertyChanged, IIFWBindingContextHolder
    {
        /// <summary>
        /// Read-only; a replacement domain component is announced through DomainComponentChanged.
        /// </summary>
        IFWDomainComponentVM DomainComponent { get; }
        event IFWPropertyChangedEventHandler<IFWDomainComponentVM> DomainComponentChanged;
    }
}
