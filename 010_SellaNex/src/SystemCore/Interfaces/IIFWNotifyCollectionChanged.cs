using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SellaNex.SystemCore;
using System;
using SellaNex.Events;
using System.Collections.Specialized;

namespace SellaNex.SystemCore.Interfaces
{
    /// <summary>
    /// This interface represent an object which notify when a change occurs in it.
    /// </summary>
    public interface IIFWNotifyCollectionChanged : ICollection
    {
        #region Properties

        /// <summary>
        /// Delegate called before raising item addition event.
        /// </summary>
        Action<object> ItemAddedInitialAction { get; set; }

        /// <summary>
        /// Delegate called before raising item removed event.
        /// </summary>
        Action<object> ItemRemovedInitialAction { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// This event is raised when a new data item is added in the Collection.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<object>> ItemAdded;

        /// <summary>
        /// This event is raised when a data item is removed from the Collection.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<object>> ItemRemoved;

        /// <summary>
        /// This event is raised when the Collection changed.
        /// </summary>
        event NotifyCollectionChangedEventHandler CollectionItemsChanged;
        #endregion
    }
}
