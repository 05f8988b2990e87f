using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Represents a service to handle visual guide like dynamic grid.
    /// </summary>
    public interface IVisualGuidesManagementService : IIFWService
    {
        /// <summary>
        /// Occurs when the value on the dynamic guides visibility has changed.
        /// </summary>
        event EventHandler<IFWPropertyChangedEventArgs<Boolean>> AreDynamicGuidesVisibleChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the dynamic grid guide should be visible.
        /// </summary>
        Boolean AreDynamicGuidesVisible { get; set; }

        /// <summary>
        /// Occurs when the value on the magnetism activation has changed.
        /// </summary>
        event EventHandler<IFWPropertyChangedEventArgs<Boolean>> IsMagnetismEnabledChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the visual items should use magnetism.
        /// </summary>
        Boolean IsMagnetismEnabled { get; set; }

        /// <summary>
        /// Occurs when the containables collection has changed.
        /// </summary>
        event EventHandler<IFWPropertyChangedEventArgs<IFWObservableCollection<Object>>> ContainablesChanged;

        /// <summary>
        /// Gets or sets the containables collection to use.
        /// </summary>
        IFWObservableCollection<Object> Containables { get; set; }
    }
}
