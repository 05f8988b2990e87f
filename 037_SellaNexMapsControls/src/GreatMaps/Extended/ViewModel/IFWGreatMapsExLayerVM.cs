/*
 * Mirrors a geodesic layer view model's "Items" into GMap markers, each with a pushpin control as
 * its shape, and manages the stacking order of those pushpins. Assigning ViewModel releases the
 * old view model and disposes the current marker collection, then takes a reference on the new one
 * and builds a synchronized collection over its "Items" property with CreateLayerItemControl and
 * FinalizeLayerItemControl. Every pushpin control made here is kept in one list, which
 * HasPushpinControl searches and SetPushpinOnForeground restacks. Each property setter follows the
 * same order: validate, store, handle, notify, raise the typed change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using GMap.NET.WindowsPresentation;
using SellaNex.Maps.ViewModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Maps.Controls.GreatMaps.Extended.ViewModel
{
    public partial class IFWGreatMapsExLayerVM : IFWViewModel
    {
        #region New framework properties

        ///<summary>
        ///Gets or sets ViewModel
        ///</summary>
        protected IFWGeodesicLayerVM m_refViewModel;

        /// <summary>
        /// Assigning the reference it already holds does nothing. HandleViewModelChanged runs after
        /// the field is stored, and listeners hear of the change only after the markers are
        /// rebuilt.
        /// </summary>
        public IFWGeodesicLayerVM ViewModel
        {
            get { return m_refViewModel; }
            set
            {
                IFWGeodesicLayerVM refOldValue = m_refViewModel;
                if (ValidateViewModelChange(refOldValue, value))
                {
                    m_refViewModel = value;
                    HandleViewModelChanged(refOldValue, m_refViewModel);
                    NotifyPropertyChanged("ViewModel");
                    RaiseViewModelChanged(refOldValue, m_refViewModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWGeodesicLayerVM> ViewModelChanged;

        /// <summary>
        /// Handlers get both the old and the new view model, so a listener can detach from the old
        /// one.
        /// </summary>
        protected void RaiseViewModelChanged(IFWGeodesicLayerVM refOldValue, IFWGeodesicLayerVM refNewValue)
        {
            if (null != ViewModelChanged)
            {
                ViewModelChanged(this, new IFWPropertyChangedEventArgs<IFWGeodesicLayerVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// By default only a different reference is accepted, which stops a repeated assignment
        /// from rebuilding every marker; an override can reject other values.
        /// </summary>
        protected virtual bool ValidateViewModelChange(IFWGeodesicLayerVM refOldValue, IFWGeodesicLayerVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The old marker collection is disposed before the old view model loses its reference, and
        /// the new view model gains its reference before a collection is built over it. Setting
        /// Markers here goes through its setter, so MarkersChanged fires too.
        /// </summary>
        protected virtual void HandleViewModelChanged(IFWGeodesicLayerVM refOldValue, IFWGeodesicLayerVM refNewValue)
        {
            if (null != refOldValue)
            {
                if (null != Markers)
                {
                    Markers.Dispose();
                    Markers = null;
                }

                refOldValue.RemoveReference();
            }
            if (null != refNewValue)
            {
                refNewValue.AddReference();
                // Bound to the "Items" property of the new view model, with the create and
                // finalize methods of this class passed in.
                Markers = new IFWSynchronizedCollection<IIFWLayerItemVM, GMapMarker>(refNewValue, "Items", CreateLayerItemControl, FinalizeLayerItemControl);
            }
        }

        #endregion New framework properties

        #region Framework properties

        ///<summary>
        ///Gets or sets Markers
        ///</summary>
        protected IFWObservableCollection<GMapMarker> m_refMarkers;

         /// <summary>
         /// Same setter pattern as ViewModel; HandleMarkersChanged does nothing unless overridden.
         /// </summary>
         public IFWObservableCollection<GMapMarker> Markers
        {
            get { return m_refMarkers; }
            set
            {
                IFWObservableCollection<GMapMarker> refOldValue = m_refMarkers;
                if (ValidateMarkersChange(refOldValue, value))
                {
                    m_refMarkers = value;
                    HandleMarkersChanged(refOldValue, m_refMarkers);
                    NotifyPropertyChanged("Markers");
                    RaiseMarkersChanged(refOldValue, m_refMarkers);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<GMapMarker>> MarkersChanged;

        protected void RaiseMarkersChanged(IFWObservableCollection<GMapMarker> refOldValue, IFWObservableCollection<GMapMarker> refNewValue)
        {
            if (null != MarkersChanged)
            {
                MarkersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<GMapMarker>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateMarkersChange(IFWObservableCollection<GMapMarker> refOldValue, IFWObservableCollection<GMapMarker> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleMarkersChanged(IFWObservableCollection<GMapMarker> refOldValue, IFWObservableCollection<GMapMarker> refNewValue)
        {
        }

        ///<summary>
        ///Gets or sets CurrentZIndex
        ///</summary>
        protected int m_refCurrentZIndex;

        /// <summary>
        /// Z-index last handed to a pushpin brought to the front; new markers start at this value.
        /// Starts at 0.
        /// </summary>
        public int CurrentZIndex
        {
            get { return m_refCurrentZIndex; }
            set
            {
                int refOldValue = m_refCurrentZIndex;
                if (ValidateCurrentZIndexChange(refOldValue, value))
                {
                    m_refCurrentZIndex = value;
                    HandleCurrentZIndexChanged(refOldValue, m_refCurrentZIndex);
                    NotifyPropertyChanged("CurrentZIndex");
                    RaiseCurrentZIndexChanged(refOldValue, m_refCurrentZIndex);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> CurrentZIndexChanged;

        protected void RaiseCurrentZIndexChanged(int refOldValue, int refNewValue)
        {
            if (null != CurrentZIndexChanged)
            {
                CurrentZIndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCurrentZIndexChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCurrentZIndexChanged(int refOldValue, int refNewValue)
        {
        }

        ///<summary>
        ///Gets or sets MinZIndex
        ///</summary>
        protected int m_refMinZIndex;

        /// <summary>
        /// Value every tracked pushpin drops to when CurrentZIndex reaches MaxZIndex. Starts at 0.
        /// </summary>
        public int MinZIndex
        {
            get { return m_refMinZIndex; }
            set
            {
                int refOldValue = m_refMinZIndex;
                if (ValidateMinZIndexChange(refOldValue, value))
                {
                    m_refMinZIndex = value;
                    HandleMinZIndexChanged(refOldValue, m_refMinZIndex);
                    NotifyPropertyChanged("MinZIndex");
                    RaiseMinZIndexChanged(refOldValue, m_refMinZIndex);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> MinZIndexChanged;

        protected void RaiseMinZIndexChanged(int refOldValue, int refNewValue)
        {
            if (null != MinZIndexChanged)
            {
                MinZIndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateMinZIndexChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleMinZIndexChanged(int refOldValue, int refNewValue)
        {
        }

        ///<summary>
        ///Gets or sets MaxZIndex
        ///</summary>
        protected int m_refMaxZIndex = int.MaxValue;

        /// <summary>
        /// Starts at int.MaxValue, so with the defaults the restack in SetPushpinOnForeground only
        /// runs after that many calls.
        /// </summary>
        public int MaxZIndex
        {
            get { return m_refMaxZIndex; }
            set
            {
                int refOldValue = m_refMaxZIndex;
                if (ValidateMaxZIndexChange(refOldValue, value))
                {
                    m_refMaxZIndex = value;
                    HandleMaxZIndexChanged(refOldValue, m_refMaxZIndex);
                    NotifyPropertyChanged("MaxZIndex");
                    RaiseMaxZIndexChanged(refOldValue, m_refMaxZIndex);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> MaxZIndexChanged;

        protected void RaiseMaxZIndexChanged(int refOldValue, int refNewValue)
        {
            if (null != MaxZIndexChanged)
            {
                MaxZIndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateMaxZIndexChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleMaxZIndexChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion Framework properties

        #region Common properties

        /// <summary>
        /// Holds each control made by CreateLayerItemControl until FinalizeLayerItemControl removes
        /// it; set to null by Dispose.
        /// </summary>
        protected List<FrameworkElement> m_lstPushpinControls;

        #endregion Common properties

        #region Constructors/Destructor

        public IFWGreatMapsExLayerVM()
        {
            m_lstPushpinControls = new List<FrameworkElement>();
        }

        #endregion Constructors/Destructor

        #region Public methods

        /// <summary>
        /// The marker takes the current z-index, gets the pushpin control as its shape, and the
        /// control is recorded so later restacking can reach it.
        /// </summary>
        protected virtual GMapMarker CreateLayerItemControl(IIFWLayerItemVM refLayerItemVM)
        {
            GMapMarker marker = new GMapMarker();
            marker.ZIndex = CurrentZIndex;

            // The marker is handed to the pushpin so the pushpin can move it to its item's
            // position.
            Control control = GetPushpinControl(refLayerItemVM, marker);
            
            marker.Shape = control;
            m_lstPushpinControls.Add(control);
            
            return marker;
        }

        /// <summary>
        /// The pushpin control showing a layer item; it moves the marker to the item's position.
        /// </summary>
        protected virtual Control GetPushpinControl(IIFWLayerItemVM refLayerItemVM, GMapMarker marker)
        {
            return new IFWGreatMapsExPushpin { ViewModel = refLayerItemVM as IFWAbstractGeodesicPushpinVM, GMapMarker = marker };
        }

        /// <summary>
        /// A null marker is ignored. Only the shape is disposed, and only if it implements
        /// IDisposable; the marker itself is not disposed. The control then leaves the tracking
        /// list.
        /// </summary>
        protected virtual void FinalizeLayerItemControl(GMapMarker refLayerItemControl)
        {
            if (refLayerItemControl == null) return;

            if (refLayerItemControl.Shape != null)
            {
                Control control = refLayerItemControl.Shape as Control;
                if (refLayerItemControl.Shape is IDisposable)
                    (refLayerItemControl.Shape as IDisposable).Dispose();

                if (control != null && m_lstPushpinControls.Contains(control))
                {
                    m_lstPushpinControls.Remove(control);
                }
            }
        }

        /// <summary>
        /// Returns false for a null argument or after Dispose has cleared the list.
        /// </summary>
        public bool HasPushpinControl(FrameworkElement refGeodesicPushpinControl)
        {
            return m_lstPushpinControls != null && refGeodesicPushpinControl != null && m_lstPushpinControls.Contains(refGeodesicPushpinControl);
        }

        /// <summary>
        /// Sets the attached Panel.ZIndex on the control, not GMapMarker.ZIndex. Example with
        /// MinZIndex 0, MaxZIndex 5, CurrentZIndex 4: the counter becomes 5, equals the maximum,
        /// every tracked control drops to 0, the counter becomes 1 and the target gets 1, above all
        /// the others.
        /// </summary>
        public void SetPushpinOnForeground(FrameworkElement refGeodesicPushpinControl)
        {
            CurrentZIndex++;
            if (CurrentZIndex == MaxZIndex)
            {
                // Each tracked element is cast to Control, which holds for the elements
                // CreateLayerItemControl adds.
                foreach (Control control in m_lstPushpinControls)
                {
                    Panel.SetZIndex(control, MinZIndex);
                }
                CurrentZIndex = MinZIndex + 1;
            }
            Panel.SetZIndex(refGeodesicPushpinControl, CurrentZIndex);
        }

        #endregion Public methods

        #region IFWViewModel implementation

        /// <summary>
        /// Clearing ViewModel first disposes the markers and releases the view model through
        /// HandleViewModelChanged; the later Markers assignment then does nothing if Markers is
        /// already null.
        /// </summary>
        public override void Dispose()
        {
            this.ViewModel = null;
            this.Markers = null;

            if (m_lstPushpinControls != null)
            {
                m_lstPushpinControls.Clear();
                m_lstPushpinControls = null;
            }

            base.Dispose();
        }

        #endregion IFWViewModel implementation
    }
}
