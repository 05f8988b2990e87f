using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Events;
using SellaNex.Attributes;
using SellaNex.ServicesLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SellaNex.Maths;
using SellaNex.Assets.Collections.CollectionAssetViews.Events;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Composites;
using SellaNex.SystemCore.Reflection;
using SellaNex.Helpers;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Assets.Controller3D;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// View model of a scrollable 3D carousel. Index is 1-based and may go outside 1..count; the
    /// focused item is the realized item whose 0-based position matches Index - 1 modulo the count.
    /// </summary>
    public class IFWScrollable3DCollectionViewVM : IFW3DCollectionViewVM, IIFWControlsBarAssetView, IIFWFocusableViewVM
    {
        #region variables

        /// <summary>
        /// This parameter represents the scroll by's minimum value constant.
        /// </summary>
        private const int c_nSCROLL_BY_MINIMUM = 1;

        /// <summary>
        /// This parameter represents the scroll by's maximum value constant.
        /// </summary>
        private const int c_nSCROLL_BY_MAXIMUM = 10;

        /// <summary>
        /// This parameter represents the recenter time's minimum value constant.
        /// </summary>
        private const double c_dRECENTER_TIME_MINIMUM = 0.25;

        /// <summary>
        /// This parameter represents the recenter time's maximum value constant.
        /// </summary>
        private const double c_dRECENTER_TIME_MAXIMUM = 10;

        /// <summary>
        /// This parameter represents the elasticity's minimum value constant.
        /// </summary>
        private const double c_dELASTICITY_MINIMUM = 0;

        /// <summary>
        /// This parameter represents the elasticity's maximum value constant.
        /// </summary>
        private const double c_dELASTICITY_MAXIMUM = 1;

        /// <summary>
        /// This parameter represents the soft move speed's minimum value constant.
        /// </summary> 
        private const double c_dSOFT_MOVE_SPEED_MINIMUM = 0;

        /// <summary>
        /// This parameter represents the soft move speed's maximum value constant.
        /// </summary>
        private const double c_dSOFT_MOVE_SPEED_MAXIMUM = 1;

        /// <summary>
        /// This parameter represents the Index property's value.
        /// </summary>
        protected int m_refIndex = 1;

        /// <summary>
        /// This parameter represents the IsIdleAnimationRunning property's value.
        /// </summary>
        protected bool m_refIsIdleAnimationRunning;

        /// <summary>
        /// This parameter represents the CanRotateWithGestures property's value.
        /// </summary>
        protected bool m_refCanRotateWithGestures = true;

        /// <summary>
        /// This parameter represents the RecenterTime property's value.
        /// </summary>
        protected double m_refRecenterTime = 0.8;

        /// <summary>
        /// This parameter represents the NavigationTime property's value.
        /// </summary>
        protected double m_refNavigationTime = 0.8;

        /// <summary>
        /// This parameter represents the SoftMoveSpeed property's value.
        /// </summary>
        protected double m_refSoftMoveSpeed = 0.95;

        /// <summary>
        /// This parameter represents the ShowControls property's value.
        /// </summary>
        protected bool m_refShowControls = true;

        /// <summary>
        /// This parameter represents the AllowCameraFocus property's value.
        /// </summary>
        protected bool m_refAllowCameraFocus = true;

        /// <summary>
        /// This parameter represents the IsCameraFocused property's value.
        /// </summary>
        protected bool m_refIsCameraFocused = false;

        /// <summary>
        /// This parameter represents the IsOnCameraFocusPath property's value.
        /// </summary>
        protected bool m_refIsOnCameraFocusPath = false;

        /// <summary>
        /// This parameter represents the ControlsFlat property's value.
        /// </summary>
        protected bool m_refControlsFlat = false;

        /// <summary>
        /// This parameter represents the ControlsShadow property's value.
        /// </summary>
        protected bool m_refControlsShadow = false;

        /// <summary>
        /// This parameter represents the ControlsRadius property's value.
        /// </summary>
        protected double m_refControlsRadius = 10;

        /// <summary>
        /// This parameter represents the ControlsFillColor property's value.
        /// </summary>
        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");

        /// <summary>
        /// This parameter represents the ControlsOutlineColor property's value.
        /// </summary>
        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");

        /// <summary>
        /// This parameter represents the NavigationIcon property's value.
        /// </summary>
        protected Uri m_refNavigationIcon;
        #endregion variables

        #region events declaration

        #region properties events declaration
        public event IFWPropertyChangedEventHandler<int> IndexChanged;
        protected void RaiseIndexChanged(int refOldValue, int refNewValue)
        {
            if (IndexChanged != null)
            {
                IndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<bool> CanRotateWithGesturesChanged;
        protected void RaiseCanRotateWithGesturesChanged(bool refOldValue, bool refNewValue)
        {
            if (CanRotateWithGesturesChanged != null)
            {
                CanRotateWithGesturesChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<double> RecenterTimeChanged;
        protected void RaiseRecenterTimeChanged(double refOldValue, double refNewValue)
        {
            if (RecenterTimeChanged != null)
            {
                RecenterTimeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<double> NavigationTimeChanged;
        protected void RaiseNavigationTimeChanged(double refOldValue, double refNewValue)
        {
            if (NavigationTimeChanged != null)
            {
                NavigationTimeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<double> SoftMoveSpeedChanged;
        protected void RaiseSoftMoveSpeedChanged(double refOldValue, double refNewValue)
        {
            if (SoftMoveSpeedChanged != null)
            {
                SoftMoveSpeedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsIdleAnimationRunningChanged;
        protected void RaiseIsIdleAnimationRunningChanged(bool refOldValue, bool refNewValue)
        {
            if (IsIdleAnimationRunningChanged != null)
            {
                IsIdleAnimationRunningChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;
        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowControlsChanged != null)
            {
                ShowControlsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AllowCameraFocusChanged;
        protected void RaiseAllowCameraFocusChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowCameraFocusChanged != null)
            {
                AllowCameraFocusChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsCameraFocusedChanged;
        protected void RaiseIsCameraFocusedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCameraFocusedChanged != null)
            {
                IsCameraFocusedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsOnCameraFocusPathChanged;
        protected void RaiseIsOnCameraFocusPathChanged(bool refOldValue, bool refNewValue)
        {
            if (IsOnCameraFocusPathChanged != null)
            {
                IsOnCameraFocusPathChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This event provides a way to listen for changes on the ControlsFlat property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;
        /// <summary>
        /// This method invokes the event ControlsFlatChanged.
        /// </summary>
        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsFlatChanged != null)
            {
                ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This event provides a way to listen for changes on the ControlsShadow property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;
        /// <summary>
        /// This method invokes the event ControlsShadowChanged.
        /// </summary>
        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsShadowChanged != null)
            {
                ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This event provides a way to listen for changes on the ControlsRadius property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;
        /// <summary>
        /// This method invokes the event ControlsRadiusChanged.
        /// </summary>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ControlsRadiusChanged != null)
            {
                ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This event provides a way to listen for changes on the ControlsFillColor property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;
        /// <summary>
        /// This method invokes the event ControlsFillColorChanged.
        /// </summary>
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsFillColorChanged != null)
            {
                ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This event provides a way to listen for changes on the ControlsOutlineColor property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;
        /// <summary>
        /// This method invokes the event ControlsOutlineColorChanged.
        /// </summary>
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsOutlineColorChanged != null)
            {
                ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> NavigationIconChanged;
        /// <summary>
        /// This method invokes the event NavigationIconChanged.
        /// </summary>
        protected void RaiseNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (NavigationIconChanged != null)
            {
                NavigationIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        #endregion properties events declaration

        #region events declaration
        /// <summary>
        /// Direct routing on the UI thread. The static instance is shared by every view model of
        /// this type.
        /// </summary>
        public static IFWTreeEvent ScrolledTreeEvent = new IFWDispatchableTreeEvent(
            "Scrolled", IFWRoutingMode.Direct, IFWDispatchingModes.UI_THREAD);
        /// <summary>
        /// Scrolled event provides a way for the application to be notified when the collection is scrolled.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection has been scrolled.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Is scrolled", Description = "Raised when this Collection has been scrolled.", IsBrowsable = true)]
        public virtual event IFWTreeEventHandler Scrolled
        {
            add { this.AddTreeEventHandler(ScrolledTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(ScrolledTreeEvent, value); }
        }
        /// <summary>
        /// This method invokes the event Scrolled.
        /// It's named as 'RaiseXXX' instead of 'OnXXX' to avoid conflicts with existing OnXXX method.
        /// </summary>
        public void RaiseScrolled()
        {
            this.RaiseEvent(new IFWTreeEventArgs(ScrolledTreeEvent, this));
        }

        public static IFWTreeEvent MovedToPreviousTreeEvent = new IFWDispatchableTreeEvent(
            "MovedToPrevious", IFWRoutingMode.Direct, IFWDispatchingModes.UI_THREAD);
        /// <summary>
        /// MovedToPrevious event provides a way for the application to be notified when the collection is scrolled to the previous item.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved to the previous item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the previous item", Description = "Raised when this Collection is moved to the previous item.", IsBrowsable = true)]
        public virtual event IFWTreeEventHandler MovedToPrevious
        {
            add { this.AddTreeEventHandler(MovedToPreviousTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(MovedToPreviousTreeEvent, value); }
        }
        /// <summary>
        /// This method invokes the event MovedToPrevious.
        /// It's named as 'RaiseXXX' instead of 'OnXXX' to avoid conflicts with existing OnXXX method.
        /// </summary>
        public void RaiseMovedToPrevious()
        {
            this.RaiseEvent(new IFWTreeEventArgs(MovedToPreviousTreeEvent, this));
        }

        public static IFWTreeEvent MovedToNextTreeEvent = new IFWDispatchableTreeEvent(
            "MovedToNext", IFWRoutingMode.Direct, IFWDispatchingModes.UI_THREAD);
        /// <summary>
        /// MovedToNext event provides a way for the application to be notified when the collection is scrolled to the next item.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved to the next item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the next item", Description = "Raised when this Collection is moved to the next item.", IsBrowsable = true)]
        public virtual event IFWTreeEventHandler MovedToNext
        {
            add { this.AddTreeEventHandler(MovedToNextTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(MovedToNextTreeEvent, value); }
        }
        /// <summary>
        /// This method invokes the event MovedToNext.
        /// It's named as 'RaiseXXX' instead of 'OnXXX' to avoid conflicts with existing OnXXX method.
        /// </summary>
        public void RaiseMovedToNext()
        {
            this.RaiseEvent(new IFWTreeEventArgs(MovedToNextTreeEvent, this));
        }

        /// <summary>
        /// ReachedIndex event provides a way for the application to be notified when the given index is reached.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the index in parameter has been reached.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Reached index", Description = "Raised when the index in parameter has been reached.", IsBrowsable = true)]
        public virtual event IFWReachedIndexTreeEventHandler ReachedIndex
        {
            add { this.AddTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value); }
            remove { this.RemoveTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value); }
        }
        /// <summary>
        /// This method invokes the event ReachedIndex.
        /// It's named as 'RaiseXXX' instead of 'OnXXX' to avoid conflicts with existing OnXXX method.
        /// </summary>
        public void RaiseReachedIndex(int nReachedIndex)
        {
            this.RaiseEvent(new IFWReachedIndexTreeEventArgs(this, nReachedIndex));
        }

        /// <summary>
        /// FocusCameraRequested event provides a way for the 3D collection view to notify that it requests for camera focus.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when item requests camera focus.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Focusing", SubCategory = " ", Family = " ", DisplayedName = "Camera focus requested", Description = "Raised when item request focus.", IsBrowsable = false)]
        public event IFWTreeEventHandler FocusCameraRequested
        {
            add { this.AddTreeEventHandler(IFWRootController3D.s_refFocusCameraEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWRootController3D.s_refFocusCameraEvent, value); }
        }

        /// <summary>
        /// UnfocusCameraRequested event provides a way for the 3D collection view to notify that it requests for camera unfocus.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when item requests camera unfocus.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Unfocusing", SubCategory = " ", Family = " ", DisplayedName = "Camera unfocus requested", Description = "Raised when item request Unfocus.", IsBrowsable = false)]
        public event IFWTreeEventHandler UnfocusCameraRequested
        {
            add { this.AddTreeEventHandler(IFWRootController3D.s_refUnfocusCameraEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWRootController3D.s_refUnfocusCameraEvent, value); }
        }

        [IFWViewModelInterfaceEvent(Description = "Raised when an up gesture is handled by the item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Gestures", SubCategory = " ", Family = " ", DisplayedName = "Up gesture", Description = "Raised when an up gesture is handled.", IsBrowsable = false)]
        public event IFWTreeEventHandler UpGesture
        {
            add { this.AddTreeEventHandler(IFWRootController3D.s_refUpGestureEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWRootController3D.s_refUpGestureEvent, value); }
        }

        [IFWViewModelInterfaceEvent(Description = "Raised when an Down gesture is handled by the item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Gestures", SubCategory = " ", Family = " ", DisplayedName = "Down gesture", Description = "Raised when an Down gesture is handled.", IsBrowsable = false)]
        public event IFWTreeEventHandler DownGesture
        {
            add { this.AddTreeEventHandler(IFWRootController3D.s_refDownGestureEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWRootController3D.s_refDownGestureEvent, value); }
        }

        [IFWViewModelInterfaceEvent(Description = "Raised when an Left gesture is handled by the item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Gestures", SubCategory = " ", Family = " ", DisplayedName = "Left gesture", Description = "Raised when an Left gesture is handled.", IsBrowsable = false)]
        public event IFWTreeEventHandler LeftGesture
        {
            add { this.AddTreeEventHandler(IFWRootController3D.s_refLeftGestureEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWRootController3D.s_refLeftGestureEvent, value); }
        }

        [IFWViewModelInterfaceEvent(Description = "Raised when an Right gesture is handled by the item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Gestures", SubCategory = " ", Family = " ", DisplayedName = "Right gesture", Description = "Raised when an Right gesture is handled.", IsBrowsable = false)]
        public event IFWTreeEventHandler RightGesture
        {
            add { this.AddTreeEventHandler(IFWRootController3D.s_refRightGestureEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWRootController3D.s_refRightGestureEvent, value); }
        }

        [IFWViewModelInterfaceEvent(Description = "Raised when an Push gesture is handled by the item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Gestures", SubCategory = " ", Family = " ", DisplayedName = "Push gesture", Description = "Raised when an Push gesture is handled.", IsBrowsable = false)]
        public event IFWTreeEventHandler PushGesture
        {
            add { this.AddTreeEventHandler(IFWRootController3D.s_refPushGestureEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWRootController3D.s_refPushGestureEvent, value); }
        }

        [IFWViewModelInterfaceEvent(Description = "Raised when an Pull gesture is handled by the item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Gestures", SubCategory = " ", Family = " ", DisplayedName = "Pull gesture", Description = "Raised when an Pull gesture is handled.", IsBrowsable = false)]
        public event IFWTreeEventHandler PullGesture
        {
            add { this.AddTreeEventHandler(IFWRootController3D.s_refPullGestureEvent, value); }
            remove { this.RemoveTreeEventHandler(IFWRootController3D.s_refPullGestureEvent, value); }
        }
        #endregion  events declaration

        /// <summary>
        /// This property provides a way of accessing the view's visual state (i.e. its 3D position, ...).
        /// </summary>
        public IIFWFocusableViewControl3D ViewControl
        {
            get;
            set;
        }

        #endregion events declaration

        #region properties

        #region CWC
        /// <summary>
        /// This property provides a way to get or set the Index property.
        /// Index
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable]
        [IFWComposer(Category = "Scrollable", DisplayedName = "Index in focus", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 1, Precision = 1)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public int Index
        {
            get { return this.m_refIndex; }
            set
            {
                // The old value is captured before assignment so the handler and the typed event
                // both receive the pair. HandleIndexChanged runs before the notifications, so the
                // idle animation is already stopped and focus flags are updated when listeners
                // react.
                int l_nOldIndex = this.m_refIndex;
                if (this.m_refIndex != value)
                {
                    this.m_refIndex = value;
                    HandleIndexChanged(l_nOldIndex, this.m_refIndex);
                    NotifyPropertyChanged("Index");
                    RaiseIndexChanged(l_nOldIndex, this.m_refIndex);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the CanRotateWithGestures property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable]
        [IFWComposer(Category = "Scrollable", DisplayedName = "Rotate with gestures", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public bool CanRotateWithGestures
        {
            get { return m_refCanRotateWithGestures; }
            set
            {
                bool l_bOldValue = m_refCanRotateWithGestures;
                if (this.m_refCanRotateWithGestures != value)
                {
                    this.m_refCanRotateWithGestures = value;
                    HandleCanRotateWithGesturesChanged(l_bOldValue, this.m_refCanRotateWithGestures);
                    NotifyPropertyChanged("CanRotateWithGestures");
                    RaiseCanRotateWithGesturesChanged(l_bOldValue, this.m_refCanRotateWithGestures);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the RecenterTime property.
        /// RecenterTime
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Scrollable", DisplayedName = "Recenter time", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = c_dRECENTER_TIME_MINIMUM, Max = c_dRECENTER_TIME_MAXIMUM, Precision = 0.1)]
        public virtual double RecenterTime
        {
            get { return this.m_refRecenterTime; }
            set
            {
                double l_dOldRecenterTime = this.m_refRecenterTime;
                if (ValidateRecenterTimeChange(l_dOldRecenterTime, value))
                {
                    this.m_refRecenterTime = value;
                    HandleRecenterTimeChanged(l_dOldRecenterTime, this.m_refRecenterTime);
                    NotifyPropertyChanged("RecenterTime");
                    RaiseRecenterTimeChanged(l_dOldRecenterTime, this.m_refRecenterTime);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the NavigationTime property.
        /// NavigationTime
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Scrollable", DisplayedName = "Focus time", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = c_dRECENTER_TIME_MINIMUM, Max = 2, Precision = 0.1)]
        public virtual double NavigationTime
        {
            get { return this.m_refNavigationTime; }
            set
            {
                double l_dOldNavigationTime = this.m_refNavigationTime;
                if (ValidateNavigationTimeChange(l_dOldNavigationTime, value))
                {
                    this.m_refNavigationTime = value;
                    HandleNavigationTimeChanged(l_dOldNavigationTime, this.m_refNavigationTime);
                    NotifyPropertyChanged("NavigationTime");
                    RaiseNavigationTimeChanged(l_dOldNavigationTime, this.m_refNavigationTime);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the SoftMoveSpeed property.
        /// SoftMoveSpeed
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Scrollable", DisplayedName = "Soft move speed", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = c_dSOFT_MOVE_SPEED_MINIMUM, Max = c_dSOFT_MOVE_SPEED_MAXIMUM, Precision = 0.05)]
        public virtual double SoftMoveSpeed
        {
            get { return this.m_refSoftMoveSpeed; }
            set
            {
                double l_dOldSoftMoveSpeed = this.m_refSoftMoveSpeed;
                if (ValidateSoftMoveSpeedChange(l_dOldSoftMoveSpeed, value))
                {
                    this.m_refSoftMoveSpeed = value;
                    HandleSoftMoveSpeedChanged(l_dOldSoftMoveSpeed, this.m_refSoftMoveSpeed);
                    NotifyPropertyChanged("SoftMoveSpeed");
                    RaiseSoftMoveSpeedChanged(l_dOldSoftMoveSpeed, this.m_refSoftMoveSpeed);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the IsIdleAnimationRunning property.
        /// IsIdleAnimationRunning
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Scrollable", DisplayedName = "Is idle animation running", IsBrowsable = true, IsReadOnly = true)]
        public virtual bool IsIdleAnimationRunning
        {
            get { return this.m_refIsIdleAnimationRunning; }
            // The setter is protected, so only the idle animation methods of this class hierarchy
            // change the flag. It has no handler hook, unlike the other properties.
            protected set
            {
                bool l_bOldIsIdleAnimationRunning = this.m_refIsIdleAnimationRunning;
                if (this.m_refIsIdleAnimationRunning != value)
                {
                    this.m_refIsIdleAnimationRunning = value;
                    NotifyPropertyChanged("IsIdleAnimationRunning");
                    RaiseIsIdleAnimationRunningChanged(l_bOldIsIdleAnimationRunning, this.m_refIsIdleAnimationRunning);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the ShowControls property.
        /// ShowControls
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", DisplayedName = "Show controls", IsBrowsable = true)]
        public virtual bool ShowControls
        {
            get { return m_refShowControls; }
            set
            {
                bool l_bValue = m_refShowControls;
                if (m_refShowControls != value)
                {
                    m_refShowControls = value;

                    NotifyPropertyChanged("ShowControls");
                    RaiseShowControlsChanged(l_bValue, m_refShowControls);
                }
            }
        }


        /// <summary>
        /// This property provides a way to get or set the AllowCameraFocus property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "3D Object", DisplayedName = "Allow camera focus", Description = "", IsBrowsable = false)]
        [IFWEditable]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public bool AllowCameraFocus
        {
            get { return m_refAllowCameraFocus; }
            set
            {
                bool l_refOldValue = m_refAllowCameraFocus;
                if (m_refAllowCameraFocus != value)
                {
                    m_refAllowCameraFocus = value;
                    HandleAllowCameraFocusChanged(l_refOldValue, m_refAllowCameraFocus);
                    NotifyPropertyChanged("AllowCameraFocus");
                    RaiseAllowCameraFocusChanged(l_refOldValue, m_refAllowCameraFocus);
                }
            }
        }

        /// <summary>
        /// This property provides a way to whether or not the collection is focused.
        /// IsCameraFocused
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Appearance", DisplayedName = "Is focused", IsBrowsable = true)]
        [IFWEditable]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public virtual bool IsCameraFocused
        {
            get { return this.m_refIsCameraFocused; }
            internal set
            {
                bool l_bOldIsCameraFocused = this.m_refIsCameraFocused;
                if (l_bOldIsCameraFocused != value)
                {
                    this.m_refIsCameraFocused = value;
                    HandleIsCameraFocusedChanged(l_bOldIsCameraFocused, this.m_refIsCameraFocused);
                    NotifyPropertyChanged("IsCameraFocused");
                    RaiseIsCameraFocusedChanged(l_bOldIsCameraFocused, this.m_refIsCameraFocused);
                }
            }
        }

        /// <summary>
        /// This property provides a way to whether or not the collection is on focus path.
        /// IsOnCameraFocusPath
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Appearance", DisplayedName = "Is on camera focus path", IsBrowsable = true)]
        [IFWEditable]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public virtual bool IsOnCameraFocusPath
        {
            get { return this.m_refIsOnCameraFocusPath; }
            internal set
            {
                bool l_bOldIsOnCameraFocusPath = this.m_refIsOnCameraFocusPath;
                if (l_bOldIsOnCameraFocusPath != value)
                {
                    this.m_refIsOnCameraFocusPath = value;
                    HandleIsOnCameraFocusPathChanged(l_bOldIsOnCameraFocusPath, this.m_refIsOnCameraFocusPath);
                    NotifyPropertyChanged("IsOnCameraFocusPath");
                    RaiseIsOnCameraFocusPathChanged(l_bOldIsOnCameraFocusPath, this.m_refIsOnCameraFocusPath);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the ControlsFlat property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Flat", IsBrowsable = true)]
        public virtual bool ControlsFlat
        {
            get { return m_refControlsFlat; }
            set
            {
                bool l_bValueOld = m_refControlsFlat;
                if (m_refControlsFlat != value)
                {
                    m_refControlsFlat = value;

                    NotifyPropertyChanged("ControlsFlat");
                    RaiseControlsFlatChanged(l_bValueOld, m_refControlsFlat);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the ControlsShadow property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Shadow", IsBrowsable = true)]
        public virtual bool ControlsShadow
        {
            get { return m_refControlsShadow; }
            set
            {
                bool l_bValueOld = m_refControlsShadow;
                if (m_refControlsShadow != value)
                {
                    m_refControlsShadow = value;

                    NotifyPropertyChanged("ControlsShadow");
                    RaiseControlsShadowChanged(l_bValueOld, m_refControlsShadow);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the ControlsRadius property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Radius", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 60, Precision = 1)]
        public virtual double ControlsRadius
        {
            get { return m_refControlsRadius; }
            set
            {
                double l_dValueOld = m_refControlsRadius;
                // Compared with a tolerance, so a tiny radius change raises no notification.
                // Unlike the time properties, the 0..60 range is not checked in the setter.
                if (!IFWMathHelper.Equal(m_refControlsRadius, value))
                {
                    m_refControlsRadius = value;

                    NotifyPropertyChanged("ControlsRadius");
                    RaiseControlsRadiusChanged(l_dValueOld, m_refControlsRadius);
                }
            }
        }
        /// <summary>
        /// This property provides a way to get or set the ControlsFillColor property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Fill color", IsBrowsable = true)]
        public virtual IFWColor ControlsFillColor
        {
            get { return m_refControlsFillColor; }
            set
            {
                IFWColor l_cValue = m_refControlsFillColor;
                // This is a reference comparison unless IFWColor overloads the operator. A new
                // instance with the same color may then still raise the change events.
                if (m_refControlsFillColor != value)
                {
                    m_refControlsFillColor = value;

                    NotifyPropertyChanged("ControlsFillColor");
                    RaiseControlsFillColorChanged(l_cValue, m_refControlsFillColor);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get or set the ControlsOutlineColor property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Outline color", IsBrowsable = true)]
        public virtual IFWColor ControlsOutlineColor
        {
            get { return m_refControlsOutlineColor; }
            set
            {
                IFWColor l_cValue = m_refControlsOutlineColor;
                if (m_refControlsOutlineColor != value)
                {
                    m_refControlsOutlineColor = value;

                    NotifyPropertyChanged("ControlsOutlineColor");
                    RaiseControlsOutlineColorChanged(l_cValue, m_refControlsOutlineColor);
                }
            }
        }

        /// <summary>
        /// This property provides a way to get/set the navigation icon of this View
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Navigation", Description = "Indicates navigation icon", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        public Uri NavigationIcon
        {
            get { return this.m_refNavigationIcon; }
            set
            {
                Uri l_sOldValue = this.m_refNavigationIcon;
                if (ValidateNavigationIconChange(l_sOldValue, value))
                {
                    this.m_refNavigationIcon = value;
                    HandleNavigationIconChanged(l_sOldValue, this.m_refNavigationIcon);

                    NotifyPropertyChanged("NavigationIcon");
                    RaiseNavigationIconChanged(l_sOldValue, this.m_refNavigationIcon);
                }
            }
        }

        #endregion CWC
        #endregion properties

        #region current item management
        /// <summary>
        /// Handles changes of the container content relation.
        /// </summary>
        /// <param name="refOldValue">The old relation.</param>
        /// <param name="refNewValue">The new relation.</param>
        protected override void HandleContainerContentRelationChanged(ContainerContentRelations refOldValue,
            ContainerContentRelations refNewValue)
        {
            base.HandleContainerContentRelationChanged(refOldValue, refNewValue);
        }
        #endregion current item management

        #region events handlers
        protected virtual void HandleIndexChanged(int refOldValue, int refNewValue)
        {
            // Any index change, including one made by the user or by ScrollTo, ends the idle
            // rotation.
            StopIdleAnimation();
            UpdateContainerContentRelations();
        }

        protected virtual void HandleCanRotateWithGesturesChanged(bool refOldValue, bool refNewValue)
        {

        }

        protected virtual void HandleRecenterTimeChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Returns false for out-of-range values and for values equal to the current one, so the
        /// setter then does nothing. Rejected values are logged at low priority, not thrown.
        /// </summary>
        protected virtual bool ValidateRecenterTimeChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dRECENTER_TIME_MINIMUM || refRequestedValue > c_dRECENTER_TIME_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Recenter time is not within the interval [" + c_dRECENTER_TIME_MINIMUM + "," + c_dRECENTER_TIME_MAXIMUM + "]", IFWLogPriority.Low);
                return false;
            }
            // Compared with a tolerance, so a value that differs only by floating error is not
            // seen as a change and raises no events.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleNavigationTimeChanged(double refOldValue, double refNewValue)
        {

        }

        protected virtual bool ValidateNavigationTimeChange(double refOldValue, double refRequestedValue)
        {
            // Navigation time is checked against the recenter time bounds [0.25, 10], although the
            // composer range for it stops at 2. Values from 2 to 10 pass here.
            if (refRequestedValue < c_dRECENTER_TIME_MINIMUM || refRequestedValue > c_dRECENTER_TIME_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Navigation time is not within the interval [" + c_dRECENTER_TIME_MINIMUM + "," + c_dRECENTER_TIME_MAXIMUM + "]", IFWLogPriority.Low);
                return false;
            }
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleSoftMoveSpeedChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Soft move speed must lie in [0, 1], both ends included.
        /// </summary>
        protected virtual bool ValidateSoftMoveSpeedChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dSOFT_MOVE_SPEED_MINIMUM || refRequestedValue > c_dSOFT_MOVE_SPEED_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Soft move speed is not within the interval [" + c_dSOFT_MOVE_SPEED_MINIMUM + "," + c_dSOFT_MOVE_SPEED_MAXIMUM + "]", IFWLogPriority.Low);
                return false;
            }
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleAllowCameraFocusChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// The focused item depends on IsCameraFocused as well as Index, so the flags are
        /// recomputed when it changes.
        /// </summary>
        protected virtual void HandleIsCameraFocusedChanged(bool refOldValue, bool refNewValue)
        {
            UpdateContainerContentRelations();
        }

        protected virtual void HandleIsOnCameraFocusPathChanged(bool refOldValue, bool refNewValue)
        {

        }

        protected override void OnCollectionChildVisualAdded(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            base.OnCollectionChildVisualAdded(sender, args);

            // Passes null so the position of the new visual is taken from the collection rather
            // than from the container it may no longer belong to.
            UpdateContainerContentRelations(args.Param, null);
        }

        protected override void OnCollectionChildVisualRemoved(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            base.OnCollectionChildVisualRemoved(sender, args);

            if (this.Collection != null && this.Collection.RealizedItems != null)
            {
                // The relation of the removed container has already been dropped, so refreshing
                // every remaining item keeps exactly one item flagged as focused.
                UpdateContainerContentRelations(); // Info : container content relation is removed when removing container.
                //Thus, there is one which wasn't removed yet.
            }
        }
        #endregion events handlers

        #region Utils
        /// <summary>
        /// Recomputes the focus flag of every realized item from its 0-based position. This runs on
        /// each Index change and on each camera focus change, so the flags follow both.
        /// </summary>
        protected void UpdateContainerContentRelations()
        {
            if (this.Collection != null && this.Collection.RealizedItems != null)
            {
                // The cast truncates Position to an int, so a fractional position counts as the
                // whole number below it, rounding toward zero.
                foreach (IFWCollectionRealizedItemVM refRealizedItem in this.Collection.RealizedItems)
                {
                    UpdateContainerContentRelations(refRealizedItem.Visual, (int)refRealizedItem.Position);
                }
            }
        }

        /// <summary>
        /// Sets the focus flag of one visual's container. nIndex is the 0-based position of the
        /// visual in the collection, while Index is 1-based; if nIndex is null the position is
        /// looked up from the collection.
        /// </summary>
        protected void UpdateContainerContentRelations(IFWContainableVisualVM refVisual, int? nIndex)
        {
            if (refVisual != null)
            {
                // Only containers of the scrollable 3D family hold a focus flag; visuals in other
                // containers are ignored.
                if ((refVisual.ContainerInterface != null) && refVisual.ContainerInterface is IIFWScrollable3DContainerFamily)
                {
                    // Check only when necessary.
                    // Info : We can't rely only on the item since it might now be associated to the container (the container could be removed from the visual tree).
                    // Thus, we need to check information on the collection's side (i.e. check whether or not an item is realized, and, if, so gives us its index in the collection).
                    if (!nIndex.HasValue)
                    {
                        // Only reached when the caller passes no index, as for a newly added
                        // visual. If the visual is not realized, nIndex stays empty and reading
                        // nIndex.Value below throws when the collection is camera focused.
                        IFWCollectionRealizedItemVM l_refCollectionItem = this.Collection.GetRealizedItemFromVisual(refVisual);

                        if (l_refCollectionItem != null)
                        {
                            nIndex = (int)l_refCollectionItem.Position;
                        }
                    }

                    // When the collection is not camera focused, no container is marked focused,
                    // whatever Index says.
                    if (IsCameraFocused)
                    {
                        int nItemsCount = this.Collection.RealizedItems.Count;
                        // Index is 1-based and unbounded, so it can run past the item count or go
                        // below 1; the offset is the start of the lap that Index falls in. With 5
                        // items and Index 7: (6 / 5) * 5 = 5, so the item at position 2 is focused
                        // because 5 + 2 == 6. Throws DivideByZeroException when no items are
                        // realized.
                        int nIndexOffset = ((Index - 1) / nItemsCount) * nItemsCount;

                        // Integer division truncates toward zero, so when Index - 1 is negative and
                        // not an exact multiple of the count the lap offset is one lap too high;
                        // subtracting one count moves it to the lap below. With 5 items and Index -3:
                        // (-4 / 5) * 5 = 0, then 0 - 5 = -5, so position 1 is focused because
                        // -5 + 1 == -4. For Index 0 the offset becomes -5, so position 4 is focused.
                        if ((Index - 1) < 0 && ((Index - 1) % nItemsCount) != 0)
                        {
                            nIndexOffset -= nItemsCount;
                        }

                        (refVisual.ContainerInterface as IIFWScrollable3DContainerFamily).IsFocused =
                            ((nIndexOffset + nIndex.Value) == (Index - 1));
                    }
                    else
                    {
                        (refVisual.ContainerInterface as IIFWScrollable3DContainerFamily).IsFocused = false;
                    }
                }
            }
        }

        /// <summary>
        /// Steps Index back by one with wrap-around, which stops the idle animation through
        /// HandleIndexChanged.
        /// </summary>
        public virtual void Previous()
        {
            // Wraps around. Going back from the first item, or from any Index at or below 1, lands
            // on the last realized item.
            if (Index <= 1)
            {
                // With no realized items, Count is 0, so Index becomes 0.
                Index = this.Collection.RealizedItems.Count;
            }
            else
            {
                Index -= 1;
            }
        }

        /// <summary>
        /// Both Previous and Next read Collection.RealizedItems without a null check, so both need
        /// a collection.
        /// </summary>
        public virtual void Next()
        {
            // Wraps around. Going forward from the last item, or from beyond the count, lands on
            // item 1.
            if (Index >= this.Collection.RealizedItems.Count)
            {
                Index = 1;
            }
            else
            {
                Index += 1;
            }
        }
        #endregion utils

        #region Animation
        /// <summary>
        /// This property provides a way for setting the speed of the idle animation.
        /// </summary>
        public double IdleAnimationSpeed { get; set; }

        /// <summary>
        /// This method provides a way to start the idle animation.
        /// </summary>
        /// <param name="dIdleAnimationSpeed">The speed of the animation.</param>
        public virtual void StartIdleAnimation(double dIdleAnimationSpeed, bool bReverseRotation)
        {
            // The running flag is set before the speed, so listeners to
            // IsIdleAnimationRunningChanged still see the previous speed.
            IsIdleAnimationRunning = true;
            // The sign of IdleAnimationSpeed encodes the direction. A reverse rotation stores the
            // negated speed, so a negative speed passed with bReverseRotation true runs forward.
            IdleAnimationSpeed = (bReverseRotation == false ? dIdleAnimationSpeed : -dIdleAnimationSpeed);
        }

        /// <summary>
        /// This method provides a way to stop the idle animation.
        /// </summary>
        public virtual void StopIdleAnimation()
        {
            // Only the flag is cleared; IdleAnimationSpeed keeps its last value.
            IsIdleAnimationRunning = false;
        }
        #endregion Animation

        #region CWC
        /// <summary>
        /// This method provides a way for navigating on the given index.
        /// </summary>
        /// <param name="nIndex">Item index</param>
        [IFWViewModelInterfaceMethod(Description = "Scroll to an item using its index.")]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Scroll to", Description = "Scroll to an item using its index.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Index" })]
        public virtual void ScrollTo([IFWViewModelInterfaceMethodArgumentAttribute(DefaultValue = 1, Description = "Item index")]
            [IFWComposer(DisplayedName = "Index")] int nIndex)
        {
            // The value is not clamped. Out-of-range indices are accepted, and the focused item is
            // then found by lap arithmetic in UpdateContainerContentRelations.
            Index = nIndex;
        }

        /// <summary>
        /// This method provides a way for navigating on the given item.
        /// </summary>
        /// <param name="strAssetName">Item name</param>
        [IFWViewModelInterfaceMethod(Description = "Scroll to an asset using its Name property.")]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Scroll to an asset", Description = "Scroll to an asset using its Name property.", IsBrowsable = true)]
        public virtual void ScrollToAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name")]
            [IFWComposer(DisplayedName = "Asset name")] string strAssetName)
        {
            // A missing collection is a no-op, while an unknown asset name is logged as an error.
            if (Collection == null) { return; }

            IFWContainableVisualVM item = Collection.GetVisualByName(strAssetName);

            if (item == null)
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "ScrollToAsset: Can't perform this action because there is no visual called '" + strAssetName + "' in the collection '" + Collection.Name + "' !", IFWLogPriority.High);
                return;
            }

            IFWCollectionRealizedItemVM l_refCollectionItem = Collection.GetRealizedItemFromVisual(item);

            // A named visual that is not realized is skipped without logging, and Index stays the
            // same.
            if (l_refCollectionItem != null)
            {
                // Position is 0-based and Index is 1-based, so one is added. The asset at position
                // 0 becomes Index 1.
                Index = (int)(l_refCollectionItem.Position + 1);
            }
        }

        /// <summary>
        /// This method provides a way to focus camera.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Focus the view")]
        [IFWComposer(Category = "View", DisplayedName = "Focus", Description = "Focus the view.", IsBrowsable = false)]
        public void FocusCamera(bool bResetFocusChain)
        {
            // When AllowCameraFocus is false, the request is dropped silently and no event is
            // raised.
            if (AllowCameraFocus)
            {
                // The request is raised as a tree event. IsCameraFocused is not set here; it
                // changes only through SetIsCameraFocused.
                this.RaiseEvent(new RequestedFocusCameraEventArgs(this, bResetFocusChain));
            }
        }

        /// <summary>
        /// This method provides a way to unfocus camera.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Unfocus the view")]
        [IFWComposer(Category = "View", DisplayedName = "Unfocus", Description = "Unfocus the view.", IsBrowsable = false)]
        public void UnfocusCamera()
        {
            // Unfocus requests are gated by the same AllowCameraFocus flag as focus requests.
            if (AllowCameraFocus)
            {
                this.RaiseEvent(new RequestedUnfocusCameraEventArgs(this));
            }
        }

        /// <summary>
        /// Public entry point to the internal setter, so code outside the assembly can report the
        /// camera focus state. Setting it refreshes the item focus flags.
        /// </summary>
        public void SetIsCameraFocused(bool bIsCameraFocused)
        {
            IsCameraFocused = bIsCameraFocused;
        }

        /// <summary>
        /// Public entry point to the internal IsOnCameraFocusPath setter.
        /// </summary>
        public void SetIsOnCameraFocusPath(bool bIsOnCameraFocusPath)
        {
            IsOnCameraFocusPath = bIsOnCameraFocusPath;
        }

        #region abstractions
        /// <summary>
        /// This method handles the change of the NavigationIcon property and has to be overriden by deriving classes.
        /// </summary>
        protected virtual void HandleNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // To be overriden if handling must be perform on Navigation icon change
        }

        /// <summary>
        /// This method validates the set of the NavigationIcon property and has to be overriden by deriving classes.
        /// </summary>
        protected virtual bool ValidateNavigationIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri overloads equality, so an equal URI in a new instance is not treated as a
            // change.
            return refOldValue != refRequestedValue;
        }
        #endregion abstractions
        #endregion CWC
    }
}
