using System;
using System.Windows;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.DeepZoom.Contracts;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel; 
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.DeepZoom.AssetViews
{
    /// <summary>
    /// View IFW contract that displays a deepzoom image, using a contract <see cref="IIFWDeepZoomContract"/> 
    /// </summary>
    [IFWAssetViewDefinition(Name="DefaultDeepZoomImage", ContractType=typeof(IIFWDeepZoomContract))]
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWDeepZoomViewVM : IFWAssetViewVM<IIFWDeepZoomContract>
                                    , IIFWTitleConfigurableAssetView
                                    , IIFWColorConfigurableAssetView
    {
        #region Fields
        /// <summary>
        /// These constants give the inclusive zoom bounds. The composer range attributes and the
        /// three zoom validators all use them, so changing them moves the editor limits and the
        /// runtime checks together.
        /// </summary>
        private const double   c_dMINMAXZOOM_MINIMUM           = (0.1);
        private const double   c_dMINMAXZOOM_MAXIMUM           = (5);
        #endregion

        #region Properties

        #region AllowZoom
        /// <summary>
        /// The default of true lets zooming happen unless it is turned off in the composer.
        /// </summary>
        protected bool m_refAllowZoom = true; 

        /// <summary>
        /// When located inside the VisualComposer, the allow zoom property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Allow zoom", IsBrowsable = true, Category = "Deep zoom")]
        public bool AllowZoom
        {
            get
            {
               return this.m_refAllowZoom;
            }
            set
            {
                bool refOldValue = this.m_refAllowZoom;
                // The validator runs before the field is written, so a rejected value leaves both
                // the field and the listeners untouched. The default validator rejects only a
                // value equal to the current one.
                if (this.ValidateAllowZoomChange(refOldValue, value))
                {
                    // The order is store, then the overridable handler, then the property-changed
                    // notification, then the tree event. A subclass handler therefore sees the new
                    // value already in place before any listener is told about it.
                    this.m_refAllowZoom = value;
                    this.HandleAllowZoomChanged(refOldValue, this.m_refAllowZoom);
                    base.NotifyPropertyChanged("AllowZoom");
                    // This raises the routed tree event in addition to the ordinary
                    // property-changed notification. Handlers added through AllowZoomChanged are
                    // reached only this way.
                    RaiseEvent(new IFWTreeEventArgs<bool, bool>(AllowZoomChangedTreeEvent, this, refOldValue, this.m_refAllowZoom));
                 }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="AllowZoom"/> of the object has been modified
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public new event IFWTreeEventHandler AllowZoomChanged
        {
            add
            {
                base.AddTreeEventHandler(AllowZoomChangedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(AllowZoomChangedTreeEvent, value);
            }
        }
        /// <summary>
        /// Direct routing means the event goes to handlers registered on this object, then its parents. It is
        /// static and shared by every instance as the key for the add and remove accessors.
        /// </summary>
        public static IFWTreeEvent AllowZoomChangedTreeEvent = new IFWTreeEvent("AllowZoomChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Method called to handle the event of the modification of the property <see cref="AllowZoom" /> of the object
        /// </summary>
        /// <param name="refOldValue">the old value</param>
        /// <param name="refNewValue">the new value</param>
        protected virtual void HandleAllowZoomChanged(bool refOldValue, bool refNewValue)
        { }

        /// <summary>
        /// Method requested a validation of the AllowZoom change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if the property should be set</returns>
        protected virtual bool ValidateAllowZoomChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        #endregion

        #region Zoom
        /// <summary>
        /// The default of 1 lies inside the [0.1, 5] range that ValidateZoomChange enforces.
        /// </summary>
        protected double m_refZoom = 1; 

        /// <summary>
        /// When located inside the VisualComposer, the zoom level property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Initial view", IsBrowsable = true, Category = "Deep zoom")]
        [IFWComposerRangeConstraint(Min = c_dMINMAXZOOM_MINIMUM, Max = c_dMINMAXZOOM_MAXIMUM, Precision = 0.1)]
        public double Zoom
        {
            get
            {
                return this.m_refZoom;
            }
            set
            {
                double refOldValue = this.m_refZoom;
                if (this.ValidateZoomChange(refOldValue, value))
                {
                    this.m_refZoom = value;
                    this.HandleZoomChanged(refOldValue, this.m_refZoom);
                    NotifyPropertyChanged("Zoom");
                    // Zoom raises a plain CLR event here, not a tree event like AllowZoom, MinZoom
                    // and MaxZoom. Listeners must subscribe to ZoomChanged directly.
                    RaiseZoomChanged(refOldValue, this.m_refZoom);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="Zoom"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ZoomChanged;

        /// <summary>
        /// Raises the event <see cref="ZoomChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="Zoom" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="Zoom" /></param>
        protected void RaiseZoomChanged(double refOldValue, double refNewValue)
        {
            // Without this null check, raising the event with no subscribers would throw a
            // NullReferenceException. The same pattern guards every Raise method in this class.
            if (ZoomChanged != null)
            {
                ZoomChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method called to handle the event of the modification of the property <see cref="Zoom" /> of the object
        /// </summary>
        /// <param name="refOldValue">the old value</param>
        /// <param name="refNewValue">the new value</param>
        protected virtual void HandleZoomChanged(double refOldValue, double refNewValue)
        { }

        /// <summary>
        /// Method requested a validation of the Zoom change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if the property should be set</returns>
        protected virtual bool ValidateZoomChange(double refOldValue, double refRequestedValue)
        {
            // Zoom rejects out-of-range values outright and logs an error; the stored value is
            // left unchanged and no notification or event is raised. The bounds are inclusive, so
            // 0.1 and 5 are accepted and 0.09 or 5.01 are not.
            if (refRequestedValue < c_dMINMAXZOOM_MINIMUM || refRequestedValue > c_dMINMAXZOOM_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Zoom is not within the interval [" + c_dMINMAXZOOM_MINIMUM + "," + c_dMINMAXZOOM_MAXIMUM + "]", IFWLogPriority.High);
                return false;
            }
            // Equals is used instead of == so that a NaN request compared with a NaN field counts
            // as equal. In practice NaN never reaches this line, because every comparison with NaN
            // is false and the range check above therefore does not reject it. An unchanged value
            // returns false, so setting the same zoom twice raises nothing.
            return (!refOldValue.Equals(refRequestedValue));
        }
        #endregion

        #region MinZoom
        /// <summary>
        /// MinZoom and MaxZoom default to the two ends of the allowed range, so a new view starts
        /// with the widest zoom window.
        /// </summary>
        protected double m_refMinZoom = c_dMINMAXZOOM_MINIMUM; 

        /// <summary>
        /// When located inside the VisualComposer, the minimum zoom level property property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Min zoom", IsBrowsable = true, Category = "Deep zoom")]
        [IFWComposerRangeConstraint(Min = c_dMINMAXZOOM_MINIMUM, Max = c_dMINMAXZOOM_MAXIMUM, Precision = 0.1)]
        public double MinZoom
        {
            get
            {
                return this.m_refMinZoom;
            }
            set
            {
                double refOldValue = this.m_refMinZoom;
                if (this.ValidateMinZoomChange(refOldValue, value))
                {
                    this.m_refMinZoom = value;
                    this.HandleMinZoomChanged(refOldValue, this.m_refMinZoom);
                    base.NotifyPropertyChanged("MinZoom");
                    RaiseEvent(new IFWTreeEventArgs<double, double>(MinZoomChangedTreeEvent, this, refOldValue, this.m_refMinZoom));
                 }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="MinZoom"/> of the object has been modified
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public new event IFWTreeEventHandler MinZoomChanged
        {
            add
            {
                base.AddTreeEventHandler(MinZoomChangedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(MinZoomChangedTreeEvent, value);
            }
        }
        public static IFWTreeEvent MinZoomChangedTreeEvent = new IFWTreeEvent("MinZoomChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Method called to handle the event of the modification of the property <see cref="MinZoom" /> of the object
        /// </summary>
        /// <param name="refOldValue">the old value</param>
        /// <param name="refNewValue">the new value</param>
        protected virtual void HandleMinZoomChanged(double refOldValue, double refNewValue)
        { }

        /// <summary>
        /// Method requested a validation of the MinZoom change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if the property should be set</returns>
        protected virtual bool ValidateMinZoomChange(double refOldValue, double refRequestedValue)
        {
            // An out-of-range value is logged here, and the return expression below then rejects
            // it. The log and the rejection test the same bounds, so a value is logged only when
            // it is rejected.
            if (refRequestedValue < c_dMINMAXZOOM_MINIMUM || refRequestedValue > c_dMINMAXZOOM_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "MinZoom is not within the interval [" + c_dMINMAXZOOM_MINIMUM + "," + c_dMINMAXZOOM_MAXIMUM + "]", IFWLogPriority.High);
            }
            // Unlike Zoom, this returns true for an in-range value even when it equals the current
            // one. Setting MinZoom to its present value therefore still runs the handler, notifies
            // and raises the tree event. Nothing here checks MinZoom against MaxZoom or Zoom, so
            // MinZoom can end up greater than MaxZoom.
            return  (refRequestedValue >= c_dMINMAXZOOM_MINIMUM && refRequestedValue <= c_dMINMAXZOOM_MAXIMUM);
        }
        #endregion

        #region MaxZoom
        protected double m_refMaxZoom = c_dMINMAXZOOM_MAXIMUM; 

        /// <summary>
        /// When located inside the VisualComposer, the maximum zoom level property property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Max zoom", IsBrowsable = true, Category = "Deep zoom")]
        [IFWComposerRangeConstraint(Min = c_dMINMAXZOOM_MINIMUM, Max = c_dMINMAXZOOM_MAXIMUM, Precision = 0.1)]
        public double MaxZoom
        {
            get
            {
                return this.m_refMaxZoom;
            }
            set
            {
                double refOldValue = this.m_refMaxZoom;
                if (this.ValidateMaxZoomChange(refOldValue, value))
                {
                    this.m_refMaxZoom = value;
                    this.HandleMaxZoomChanged(refOldValue, this.m_refMaxZoom);
                    base.NotifyPropertyChanged("MaxZoom");
                    RaiseEvent(new IFWTreeEventArgs<double, double>(MaxZoomChangedTreeEvent, this, refOldValue, this.m_refMaxZoom));
                 }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="MaxZoom"/> of the object has been modified
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public new event IFWTreeEventHandler MaxZoomChanged
        {
            add
            {
                base.AddTreeEventHandler(MaxZoomChangedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(MaxZoomChangedTreeEvent, value);
            }
        }
        public static IFWTreeEvent MaxZoomChangedTreeEvent = new IFWTreeEvent("MaxZoomChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Method called to handle the event of the modification of the property <see cref="MaxZoom" /> of the object
        /// </summary>
        /// <param name="refOldValue">the old value</param>
        /// <param name="refNewValue">the new value</param>
        protected virtual void HandleMaxZoomChanged(double refOldValue, double refNewValue)
        { }

        /// <summary>
        /// Method requested a validation of the MaxZoom change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if the property should be set</returns>
        protected virtual bool ValidateMaxZoomChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dMINMAXZOOM_MINIMUM || refRequestedValue > c_dMINMAXZOOM_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "MaxZoom is not within the interval [" + c_dMINMAXZOOM_MINIMUM + "," + c_dMINMAXZOOM_MAXIMUM + "]", IFWLogPriority.High);
            }
            // Like MinZoom, an in-range value equal to the current one is accepted and
            // re-notified. No ordering against MinZoom or Zoom is enforced.
            return (refRequestedValue >= c_dMINMAXZOOM_MINIMUM && refRequestedValue <= c_dMINMAXZOOM_MAXIMUM);
        }

        #endregion

        #region InitialViewport
        /// <summary>
        /// Rect.Empty, rather than a zero-sized rect at the origin, is the default. It marks that
        /// no initial viewport has been chosen yet.
        /// </summary>
        protected Rect m_refInitialViewport = Rect.Empty; 

        /// <summary>
        /// When located inside the VisualComposer, the initial viewport property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName="Initial viewport", IsBrowsable=false, Category="Deep zoom")]
        public Rect InitialViewport
        {
            get
            {
                return this.m_refInitialViewport;
            }
            set
            {
                Rect refOldValue = this.m_refInitialViewport;
                if (this.ValidateInitialViewportChange(refOldValue, value))
                {
                    this.m_refInitialViewport = value;
                    this.HandleInitialViewportChanged(refOldValue, this.m_refInitialViewport);
                    NotifyPropertyChanged("InitialViewport");
                    RaiseInitialViewportChanged(refOldValue, this.m_refInitialViewport);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="InitialViewport"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Windows.Rect> InitialViewportChanged;

        /// <summary>
        /// Raises the event <see cref="InitialViewportChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="InitialViewport" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="InitialViewport" /></param>
        protected void RaiseInitialViewportChanged(System.Windows.Rect refOldValue, System.Windows.Rect refNewValue)
        {
            if (InitialViewportChanged != null)
            {
                InitialViewportChanged(this, new IFWPropertyChangedEventArgs<System.Windows.Rect>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method requested a validation of the InitialViewport change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if the property should be set</returns>
        protected virtual bool ValidateInitialViewportChange(Rect refOldValue, Rect refRequestedValue)
        {
            // Rect equality compares all four components. Rect.Empty, the initial value, compares
            // equal to another Rect.Empty, so setting Empty again is ignored.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Method called to handle the event of the modification of the property <see cref="InitialViewport" /> of the object
        /// </summary>
        /// <param name="refOldValue">the old value</param>
        /// <param name="refNewValue">the new value</param>
        protected virtual void HandleInitialViewportChanged(Rect refOldValue, Rect refNewValue)
        { }
        #endregion

        #region ShowTitle
        protected bool m_refShowTitle = false; 

        /// <summary>
        /// When located inside the VisualComposer, the show title property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show title", IsBrowsable = false, Category = "Title")]
        public virtual bool ShowTitle
        {
            get
            {
               return this.m_refShowTitle;
            }
            set
            {
                bool refOldValue = this.m_refShowTitle;
                // ShowTitle is assigned without a validation or equality check. Every set,
                // including one with the same value, notifies and raises ShowTitleChanged, and the
                // old and new values can be equal.
                this.m_refShowTitle = value;
                NotifyPropertyChanged("ShowTitle");
                RaiseShowTitleChanged(refOldValue, this.m_refShowTitle);
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="ShowTitle"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowTitleChanged;

        /// <summary>
        /// Raises the event <see cref="ShowTitleChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="ShowTitle" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="ShowTitle" /></param>
        protected void RaiseShowTitleChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowTitleChanged != null)
            {
                ShowTitleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region TitleFlat
        protected bool m_refTitleFlat = false; 

        /// <summary>
        /// When located inside the VisualComposer, the flat title property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public bool TitleFlat
        {
            get
            {
                return this.m_refTitleFlat;
            }
            set
            {
                bool refOldValue = this.m_refTitleFlat;
                // A plain inequality check with no overridable validator, so subclasses cannot
                // veto TitleFlat the way they can veto the zoom properties.
                if (this.m_refTitleFlat != value)
                {
                    this.m_refTitleFlat = value;
                    base.NotifyPropertyChanged("TitleFlat");
                    RaiseTitleFlatChanged(refOldValue, this.m_refTitleFlat);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="TitleFlat"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> TitleFlatChanged;

        /// <summary>
        /// Raises the event <see cref="TitleFlatChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="TitleFlat" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="TitleFlat" /></param>
        protected void RaiseTitleFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (TitleFlatChanged != null)
            {
                TitleFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region TitleRadius
        protected double m_refTitleRadius = 10; 

        /// <summary>
        /// When located inside the VisualComposer, the radius title property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        [IFWComposerRangeConstraint(Min=0, Max=50, Precision=1)]
        public double TitleRadius
        {
            get
            {
                return this.m_refTitleRadius;
            }
            set
            {
                double refOldValue = this.m_refTitleRadius;
                // Equals is used, so a NaN written over a NaN field is treated as no change. The
                // composer range of 0 to 50 is not enforced in this setter.
                if (!this.m_refTitleRadius.Equals(value))
                {
                    this.m_refTitleRadius = value;
                    base.NotifyPropertyChanged("TitleRadius");
                    RaiseTitleRadiusChanged(refOldValue, this.m_refTitleRadius);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="TitleRadius"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> TitleRadiusChanged;

        /// <summary>
        /// Raises the event <see cref="TitleRadiusChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="TitleRadius" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="TitleRadius" /></param>
        protected void RaiseTitleRadiusChanged(double refOldValue, double refNewValue)
        {
            if (TitleRadiusChanged != null)
            {
                TitleRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region TextColor
        /// <summary>
        /// The default text colour is fully opaque white, matching the "#AARRGGBB" form that
        /// ColorRegex is checked against.
        /// </summary>
        protected IFWColor m_refTextColor = new IFWColor("#FFFFFFFF"); 

        /// <summary>
        /// When located inside the VisualComposer, the color of the text title property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Text color", IsBrowsable = false, Category = "Title")]
        public virtual IFWColor TextColor
        {
            get
            {
                return this.m_refTextColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refTextColor;
                if (this.ValidateTextColorChange(refOldValue, value))
                {
                    this.m_refTextColor = value;
                    base.NotifyPropertyChanged("TextColor");
                    RaiseTextColorChanged(refOldValue, this.m_refTextColor);
                }
            }
        }

        /// <summary>
        /// Method requested a validation of the TextColor change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if the property should be set</returns>
        private bool ValidateTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // This validates through the string form of the colour. A null request throws a
            // NullReferenceException at ToString, so TextColor cannot be cleared to null through
            // this setter.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);
                return false;
            }
            // The != comparison is an IFWColor operator, or a reference comparison if the type
            // defines none. Which of the two applies decides whether an equal but distinct colour
            // instance counts as a change.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// The event raised when the property <see cref="TextColor"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;

        /// <summary>
        /// Raises the event <see cref="TextColorChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="TextColor" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="TextColor" /></param>
        protected void RaiseTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TextColorChanged != null)
            {
                TextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region TitleFillColor
        protected IFWColor m_refTitleFillColor = new IFWColor("#CC000000"); 

        /// <summary>
        /// When located inside the VisualComposer, the fill color title property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public IFWColor TitleFillColor
        {
            get
            {
                return this.m_refTitleFillColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refTitleFillColor;
                // Same-value assignments are ignored. No format check runs, unlike TextColor and
                // Color, so null or any IFWColor is accepted.
                if (this.m_refTitleFillColor != value)
                {
                    this.m_refTitleFillColor = value;
                    base.NotifyPropertyChanged("TitleFillColor");
                    RaiseTitleFillColorChanged(refOldValue, this.m_refTitleFillColor);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="TitleFillColor"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TitleFillColorChanged;

        /// <summary>
        /// Raises the event <see cref="TitleFillColorChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="TitleFillColor" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="TitleFillColor" /></param>
        protected void RaiseTitleFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TitleFillColorChanged != null)
            {
                TitleFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region TitleOutlineColor
        protected IFWColor m_refTitleOutlineColor = new IFWColor("#C0AAAAAA"); 

        /// <summary>
        /// When located inside the VisualComposer, the outline color title property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public IFWColor TitleOutlineColor
        {
            get
            {
                return this.m_refTitleOutlineColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refTitleOutlineColor;
                if (this.m_refTitleOutlineColor != value)
                {
                    this.m_refTitleOutlineColor = value;
                    base.NotifyPropertyChanged("TitleOutlineColor");
                    RaiseTitleOutlineColorChanged(refOldValue, this.m_refTitleOutlineColor);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="TitleOutlineColor"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TitleOutlineColorChanged;

        /// <summary>
        /// Raises the event <see cref="TitleOutlineColorChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="TitleOutlineColor" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="TitleOutlineColor" /></param>
        protected void RaiseTitleOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TitleOutlineColorChanged != null)
            {
                TitleOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Color
        /// <summary>
        /// This field has no initializer, so Color starts as null, unlike the other colours.
        /// Consumers reading it before it is first set must handle null.
        /// </summary>
        protected IFWColor m_refColor; 

        /// <summary>
        /// When located inside the VisualComposer, the color property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Color", IsBrowsable = false, Category = "Appearance")]
        public virtual IFWColor Color
        {
            get
            {
                return this.m_refColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refColor;
                if (this.ValidateColorChange(refOldValue, value))
                {
                    this.m_refColor = value;
                    base.NotifyPropertyChanged("Color");
                    RaiseColorChanged(refOldValue, this.m_refColor);
                }
            }
        }

        /// <summary>
        /// Method requested a validation of the Color change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if the property should be set</returns>
        protected virtual bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Only the colour format is checked here; an unchanged colour is not filtered out.
            // Setting Color to its current value still notifies and raises ColorChanged. The null
            // case behaves as for TextColor and throws at ToString.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The event raised when the property <see cref="Color"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;

        /// <summary>
        /// Raises the event <see cref="ColorChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="Color" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="Color" /></param>
        protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ColorChanged != null)
            {
                ColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ShowCurtainShadows
        protected bool m_refShowCurtainShadows = false; 

        /// <summary>
        /// When located inside the VisualComposer, the curtain shadows visibility property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show curtain shadows", IsBrowsable = true, Category = "Appearance")]
        public bool ShowCurtainShadows
        {
            get
            {
                return this.m_refShowCurtainShadows;
            }
            set
            {
                bool refOldValue = this.m_refShowCurtainShadows;
                if (this.m_refShowCurtainShadows != value)
                {
                    this.m_refShowCurtainShadows = value;
                    base.NotifyPropertyChanged("ShowCurtainShadows");
                    RaiseShowCurtainShadowsChanged(refOldValue, this.m_refShowCurtainShadows);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="ShowCurtainShadows"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowCurtainShadowsChanged;

        /// <summary>
        /// Raises the event <see cref="ShowCurtainShadowsChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="ShowCurtainShadows" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="ShowCurtainShadows" /></param>
        protected void RaiseShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowCurtainShadowsChanged != null)
            {
                ShowCurtainShadowsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ToolButtonsFlat
        protected bool m_refToolButtonsFlat = false; 

        /// <summary>
        /// When located inside the VisualComposer, the flat tool button property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = false, Category = "Tools", SubCategory = "Tool buttons style")]
        public bool ToolButtonsFlat
        {
            get
            {
                return this.m_refToolButtonsFlat;
            }
            set
            {
                bool refOldValue = this.m_refToolButtonsFlat;
                if (this.m_refToolButtonsFlat != value)
                {
                    this.m_refToolButtonsFlat = value;
                    base.NotifyPropertyChanged("ToolButtonsFlat");
                    RaiseToolButtonsFlatChanged(refOldValue, this.m_refToolButtonsFlat);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="ToolButtonsFlat"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsFlatChanged;

        /// <summary>
        /// Raises the event <see cref="ToolButtonsFlatChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="ToolButtonsFlat" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="ToolButtonsFlat" /></param>
        protected void RaiseToolButtonsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ToolButtonsFlatChanged != null)
            {
                ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ToolButtonsShadow
        protected bool m_refToolButtonsShadow = false; 

        /// <summary>
        /// When located inside the VisualComposer, the shadow tool button property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Shadow", IsBrowsable = false, Category = "Tools", SubCategory = "Tool buttons style")]
        public bool ToolButtonsShadow
        {
            get
            {
                return this.m_refToolButtonsShadow;
            }
            set
            {
                bool refOldValue = this.m_refToolButtonsShadow;
                if (this.m_refToolButtonsShadow != value)
                {
                    this.m_refToolButtonsShadow = value;
                    base.NotifyPropertyChanged("ToolButtonsShadow");
                    RaiseToolButtonsShadowChanged(refOldValue, this.m_refToolButtonsShadow);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="ToolButtonsShadow"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsShadowChanged;

        /// <summary>
        /// Raises the event <see cref="ToolButtonsShadowChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="ToolButtonsShadow" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="ToolButtonsShadow" /></param>
        protected void RaiseToolButtonsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ToolButtonsShadowChanged != null)
            {
                ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ToolButtonsRadius
        protected double m_refToolButtonsRadius = 5; 

        /// <summary>
        /// When located inside the VisualComposer, the tool button title property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = false, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWComposerRangeConstraint(Min = 0, Max = 20, Precision = 1)]
        public double ToolButtonsRadius
        {
            get
            {
                return this.m_refToolButtonsRadius;
            }
            set
            {
                double refOldValue = this.m_refToolButtonsRadius;
                // As with TitleRadius, the composer limit of 0 to 20 is only an editor constraint;
                // this setter accepts any value that differs from the current one.
                if (!this.m_refToolButtonsRadius.Equals(value))
                {
                    this.m_refToolButtonsRadius = value;
                    base.NotifyPropertyChanged("ToolButtonsRadius");
                    RaiseToolButtonsRadiusChanged(refOldValue, this.m_refToolButtonsRadius);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="ToolButtonsRadius"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;

        /// <summary>
        /// Raises the event <see cref="ToolButtonsRadiusChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="ToolButtonsRadius" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="ToolButtonsRadius" /></param>
        protected void RaiseToolButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ToolButtonsRadiusChanged != null)
            {
                ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ToolButtonsFillColor
        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000"); 

        /// <summary>
        /// When located inside the VisualComposer, the fill color tool button property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = false, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsFillColor
        {
            get
            {
                return this.m_refToolButtonsFillColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refToolButtonsFillColor;
                if (this.m_refToolButtonsFillColor != value)
                {
                    this.m_refToolButtonsFillColor = value;
                    base.NotifyPropertyChanged("ToolButtonsFillColor");
                    RaiseToolButtonsFillColorChanged(refOldValue, this.m_refToolButtonsFillColor);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="ToolButtonsFillColor"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;

        /// <summary>
        /// Raises the event <see cref="ToolButtonsFillColorChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="ToolButtonsFillColor" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="ToolButtonsFillColor" /></param>
        protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsFillColorChanged != null)
            {
                ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ToolButtonsOutlineColor
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000"); 

        /// <summary>
        /// When located inside the VisualComposer, the outline color tool button property can be modified
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = false, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsOutlineColor
        {
            get
            {
                return this.m_refToolButtonsOutlineColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refToolButtonsOutlineColor;
                if (this.m_refToolButtonsOutlineColor != value)
                {
                    this.m_refToolButtonsOutlineColor = value;
                    base.NotifyPropertyChanged("ToolButtonsOutlineColor");
                    RaiseToolButtonsOutlineColorChanged(refOldValue, this.m_refToolButtonsOutlineColor);
                }
            }
        }

        /// <summary>
        /// The event raised when the property <see cref="ToolButtonsOutlineColor"/> of the object has been modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;

        /// <summary>
        /// Raises the event <see cref="ToolButtonsOutlineColorChanged"/>
        /// </summary>
        /// <param name="refOldValue">The old value of the property <see cref="ToolButtonsOutlineColor" /></param>
        /// <param name="refNewValue">The new value of the property <see cref="ToolButtonsOutlineColor" /></param>
        protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsOutlineColorChanged != null)
            {
                ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #endregion

        #region Capacities

        #region ViewportChangeRequested

        /// <summary>
        /// The <see cref="IFWTreeEventHandler"/> raised to performed the Template event <see cref="IFWViewportChangeRequestedTreeEventHandler"/>
        /// </summary>
        public event IFWViewportChangeRequestedTreeEventHandler ViewportChangeRequested
		{
			add
			{
				AddTreeEventHandler(IFWViewportChangeRequestedTreeEventArgs.VIEWPORT_CHANGE_REQUESTED, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWViewportChangeRequestedTreeEventArgs.VIEWPORT_CHANGE_REQUESTED, value);
			}
		}

        /// <summary>
        /// Method used to performed the Template event <see cref="ViewportChangeRequested"/>
        /// </summary>
        public void RaiseViewportChangeRequested(double dX, double dY, double dWidth, double dHeight)
        {
            // The tree event carries the requested rectangle to whatever renders the image. This
            // object's own InitialViewport and Zoom stay unchanged.
            RaiseEvent(new IFWViewportChangeRequestedTreeEventArgs(this, dX, dY, dWidth, dHeight));
        }
        #endregion

        #region ViewportChanged

        /// <summary>
        /// The event raised when the viewport has been changed.
        /// </summary>
        [IFWComposer(Category = "Deep Zoom Image", SubCategory = " ", Family = " ", DisplayedName = "Viewport is changed", Description = "Raised when the viewport has been changed.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the viewport has been changed.")]
        public event IFWViewportChangedTreeEventHandler ViewportChanged
        {
            add
            {
                base.AddTreeEventHandler(IFWViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value);
            }
        }

        /// <summary>
        /// Method that perform the raising of the event <see cref="ViewportChanged"/>
        /// </summary>
        public void RaiseViewportChanged(double dX, double dY, double dWidth, double dHeight)
        {
            // This reports a viewport change that has already happened, as opposed to
            // RaiseViewportChangeRequested, which asks for one. The two use separate tree event
            // keys.
            RaiseEvent(new IFWViewportChangedTreeEventArgs(this, dX, dY, dWidth, dHeight));
        }
        #endregion

        #region SetViewportFromRect

        #region Methods

        /// <summary>
        /// Set viewport using the top left coordinate and size.
        /// </summary>
        /// <param name="dX"></param>
        /// <param name="dY"></param>
        /// <param name="dWidth"></param>
        /// <param name="dHeight"></param>
        [IFWComposer(Category = "Deep Zoom Image", SubCategory = " ", Family = " ", DisplayedName = "Set viewport", Description = "Set viewport using the center coordinate and size.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set viewport using the center coordinate and size.")]
        public void SetViewportFromRect(
            [IFWComposer(DisplayedName = "Top left point, x coordinate")]
            [IFWViewModelInterfaceMethodArgument(Description = "Left value", DefaultValue = 0)] 
            double dX,
            [IFWComposer(DisplayedName = "Top left point, y coordinate")]
            [IFWViewModelInterfaceMethodArgument(Description = "Top value", DefaultValue = 0)] 
            double dY,
            [IFWComposer(DisplayedName = "Width")]
            [IFWViewModelInterfaceMethodArgument(Description = "Width", DefaultValue = 100)] 
            double dWidth, 
            [IFWComposer(DisplayedName = "Height")]
            [IFWViewModelInterfaceMethodArgument(Description = "Height", DefaultValue = 100)] 
            double dHeight
            )
        {
            // The rectangle is only forwarded as a request; no clamping or validation against the
            // zoom limits takes place here. Despite the attribute text mentioning a centre, dX and
            // dY are passed on exactly as received.
            RaiseViewportChangeRequested(dX, dY, dWidth, dHeight); 
        }

        #endregion

        #endregion

        #region Snapshot

        /// <summary>
        /// Method that take a snapshot of the current value of the assetview
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        [IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the deepzoom for export.", IsBrowsable = true)]
        public override void TakeSnapshot()
        {
            // This override only calls the base implementation. It exists so the snapshot method
            // can carry the composer and interface attributes for this view.
            base.TakeSnapshot();
        }
        #endregion
        #endregion
    }
}
