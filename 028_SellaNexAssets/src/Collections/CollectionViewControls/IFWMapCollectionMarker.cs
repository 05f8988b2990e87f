using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Controls;
using SellaNex.Common;
using SellaNex.Interfaces;
using SellaNex.Maps.Controls.GreatMaps.Markers;
using SellaNex.MVVM.ViewModel;
using GMap.NET;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// One marker stands for one item of a collection view. It holds a reference on the item only
    /// while it has a control, and it drops that reference when disposed.
    /// </summary>
    public class IFWMapCollectionMarker : IFWGreatMapsMarker, IDisposable
    {
        #region properties

        #region ContainerInterface

        /// <summary>
        ///   Gets or sets interface of the data context contained in the ContainerControl.
        /// </summary>
        public IIFWMapContainerFamily ContainerInterface
        {
            get
            {
                return m_refContainerInterface;
            }
            set
            {
                IIFWMapContainerFamily refOldValue = m_refContainerInterface;
                // Setting the same instance again is ignored, so the reference count on the item
                // is never incremented twice for one assignment.
                if (ValidateContainerInterfaceChange(refOldValue, value))
                {
                    m_refContainerInterface = value;
                    HandleContainerInterfaceChanged(refOldValue, m_refContainerInterface);
                    OnPropertyChanged("ContainerInterface");
                    RaiseContainerInterfaceChanged(refOldValue, m_refContainerInterface);
                }
            }
        }
        protected IIFWMapContainerFamily m_refContainerInterface;

        /// <summary>
        ///   Delegate type for the ContainerInterfaceChanged event.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="args">The event arguments. Contains the old and the new values of ContainerInterface.</param>
        public event IFWPropertyChangedEventHandler<IIFWMapContainerFamily> ContainerInterfaceChanged;

        /// <summary>
        ///   Raises the ContainerInterfaceChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value of ContainerInterface.</param>
        /// <param name="refNewValue">The new value of ContainerInterface.</param>
        protected void RaiseContainerInterfaceChanged(IIFWMapContainerFamily refOldValue, IIFWMapContainerFamily refNewValue)
        {
            // No subscriber means nothing is raised; the check prevents calling a null delegate.
            if (ContainerInterfaceChanged != null)
            {
                ContainerInterfaceChanged(this, new IFWPropertyChangedEventArgs<IIFWMapContainerFamily>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///   Returns a value that tells whether or not the change of ContainerInterface property is valid
        /// </summary>
        /// <param name="refOldValue">The old value of ContainerInterface property.</param>
        /// <param name="refRequestedValue">The new (requested) value of ContainerInterface property.</param>
        /// <returns>Whether or not the change of ContainerInterface property is valid.</returns>
        protected virtual bool ValidateContainerInterfaceChange(IIFWMapContainerFamily refOldValue, IIFWMapContainerFamily refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        ///   Handles all internal properties modifications needed when ContainerInterface property changes.
        /// </summary>
        /// <param name="refOldValue">The old value of ContainerInterface property.</param>
        /// <param name="refNewValue">The new value of ContainerInterface property.</param>
        protected virtual void HandleContainerInterfaceChanged(IIFWMapContainerFamily refOldValue, IIFWMapContainerFamily refNewValue)
        {
            // Every handler attached below must be detached here, otherwise the old item keeps
            // this marker alive and keeps moving it.
            if (refOldValue != null)
            {
                refOldValue.LatitudeChanged -= OnContainerInterfaceLatitudeChanged;
                refOldValue.LongitudeChanged -= OnContainerInterfaceLongitudeChanged;
                ((IFWContainerVM)refOldValue).IsVisibleChanged -= OnContainerInterfaceIsVisibleChanged;
                ((IIFWReferencable)refOldValue).RemoveReference(null);
            }
            // The reference is added before the handlers are attached, matching the removal above,
            // which detaches the handlers before releasing the reference.
            if (refNewValue != null)
            {
                ((IIFWReferencable)refNewValue).AddReference(null);
                refNewValue.LatitudeChanged += OnContainerInterfaceLatitudeChanged;
                refNewValue.LongitudeChanged += OnContainerInterfaceLongitudeChanged;
                ((IFWContainerVM)refNewValue).IsVisibleChanged += OnContainerInterfaceIsVisibleChanged;
            }
        }

        #endregion

        #region ContainerControl

        /// <summary>
        ///   Gets or sets control into the collection view.
        /// </summary>
        public Control ContainerControl
        {
            get
            {
                return m_refContainerControl;
            }
            set
            {
                Control refOldValue = m_refContainerControl;
                if (ValidateContainerControlChange(refOldValue, value))
                {
                    m_refContainerControl = value;
                    HandleContainerControlChanged(refOldValue, m_refContainerControl);
                    OnPropertyChanged("ContainerControl");
                    RaiseContainerControlChanged(refOldValue, m_refContainerControl);
                }
            }
        }
        protected Control m_refContainerControl;

        /// <summary>
        ///   Delegate type for the ContainerControlChanged event.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="args">The event arguments. Contains the old and the new values of ContainerControl.</param>
        public event IFWPropertyChangedEventHandler<Control> ContainerControlChanged;

        /// <summary>
        ///   Raises the ContainerControlChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value of ContainerControl.</param>
        /// <param name="refNewValue">The new value of ContainerControl.</param>
        protected void RaiseContainerControlChanged(Control refOldValue, Control refNewValue)
        {
            // No subscriber means nothing is raised; the check prevents calling a null delegate.
            if (ContainerControlChanged != null)
            {
                ContainerControlChanged(this, new IFWPropertyChangedEventArgs<Control>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///   Returns a value that tells whether or not the change of ContainerControl property is valid.
        /// </summary>
        /// <param name="refOldValue">The old value of ContainerControl property.</param>
        /// <param name="refRequestedValue">The new (requested) value of ContainerControl property.</param>
        /// <returns>Whether or not the change of ContainerControl property is valid.</returns>
        protected virtual bool ValidateContainerControlChange(Control refOldValue, Control refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        ///   Handles all internal properties modifications needed when ContainerControl property changes.
        /// </summary>
        /// <param name="refOldValue">The old value of ContainerControl property.</param>
        /// <param name="refNewValue">The new value of ContainerControl property.</param>
        protected virtual void HandleContainerControlChanged(Control refOldValue, Control refNewValue)
        {
            if (null != refOldValue)
            {
                // Drop the old item first, so its position, latitude and visibility handlers are
                // detached and its reference is released before any new item is attached.
                ContainerInterface = null;
            }
            // A control that does not implement IIFWContainerControl leaves ContainerInterface
            // null, so the marker shows the control but never follows a position or a visibility.
            if (null != refNewValue && refNewValue is IIFWContainerControl)
            {
                ContainerInterface = ((IIFWContainerControl)refNewValue).ContainerInterface as IIFWMapContainerFamily;
            }
            // Visibility is applied before the control becomes the Shape, so the map receives it
            // already shown or collapsed.
            UpdateVisibility();
            Shape = refNewValue;
            // Position is set last, after Shape, so the marker for a new control starts at its
            // item's coordinates; with no item the previous Position is kept.
            UpdatePosition();
        }

        #endregion

        #endregion

        #region members

        protected Canvas m_refRootCanvas;

        #endregion

        #region constructors

        /// <summary>
        ///   Instantiates a new MapCollectionMarker
        /// </summary>
        public IFWMapCollectionMarker()
        {
            // nothing to do
        }

        #endregion

        #region methods

        /// <summary>
        ///   Update the container position from its latitude and longitude
        /// </summary>
        protected void UpdatePosition()
        {
            if (null == ContainerInterface)
            {
                // nothing to do
                return;
            }

            // Latitude and Longitude are read through Value, so both must be set on the item
            // whenever it is attached or either one changes.
            Position = new PointLatLng(ContainerInterface.Latitude.Value, ContainerInterface.Longitude.Value);
        }

        /// <summary>
        ///   Update the container visibility 
        /// </summary>
        protected void UpdateVisibility()
        {
            IFWContainerVM refItemVMAsContainerVM = ContainerInterface as IFWContainerVM;
            // Both the item and the control are needed; with either one missing the control's
            // current Visibility is left unchanged.
            if (refItemVMAsContainerVM != null && ContainerControl != null)
            {
                // Collapsed rather than Hidden, so a hidden item takes no layout space inside the
                // marker.
                ContainerControl.Visibility = refItemVMAsContainerVM.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #region event handlers

        /// <summary>
        /// A change of latitude alone moves the marker; the longitude that is already stored is
        /// reused.
        /// </summary>
        protected void OnContainerInterfaceLatitudeChanged(object sender, IFWPropertyChangedEventArgs<IFWLatitude> args)
        {
            UpdatePosition();
        }

        protected void OnContainerInterfaceLongitudeChanged(object sender, IFWPropertyChangedEventArgs<IFWLongitude> args)
        {
            UpdatePosition();
        }

        /// <summary>
        /// Private, unlike the other handlers, yet it is attached and detached in the same places
        /// as they are.
        /// </summary>
        private void OnContainerInterfaceIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateVisibility();
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Clearing ContainerControl runs the same cleanup as a control change: it detaches the
        /// item's handlers and releases the reference taken in HandleContainerInterfaceChanged. A
        /// second call does nothing, because the value is already null.
        /// </summary>
        public void Dispose()
        {
            ContainerControl = null;
        }
        #endregion

        #endregion
    }
}
