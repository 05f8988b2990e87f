using System;
using System.ComponentModel;
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Events;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    ///     Represent the base ScatterView Abstract Manipulable Container
    /// </summary>
    public abstract class IFWAbstractManipulableScatterViewContainerVM : IFWAbstractScatterViewContainerVM, IIFWDraggableContainer
    {
        #region Members

        /// <summary>
        ///     Tree event raised when the asset has been maximized
        /// </summary>
        public static IFWTreeEvent MaximizedTreeEvent = new IFWDispatchableTreeEvent("Maximized", IFWRoutingMode.Direct, IFWDispatchingModes.DispatchToChildren);

        /// <summary>
        ///     Tree event raised when the asset has been unmaximized
        /// </summary>
        public static IFWTreeEvent UnmaximizedTreeEvent = new IFWDispatchableTreeEvent("Unmaximized", IFWRoutingMode.Direct, IFWDispatchingModes.DispatchToChildren);

        /// <summary>
        ///     Tree event raised when the asset has been minimized
        /// </summary>
        public static IFWTreeEvent MinimizedTreeEvent = new IFWDispatchableTreeEvent("Minimized", IFWRoutingMode.Direct, IFWDispatchingModes.DispatchToChildren);

        /// <summary>
        ///     Tree event raised when the asset has been unminimized
        /// </summary>
        public static IFWTreeEvent UnminimizedTreeEvent = new IFWDispatchableTreeEvent("Unminimized", IFWRoutingMode.Direct, IFWDispatchingModes.DispatchToChildren);

        /// <summary>
        /// Resolved from the services locator. It can be null, and it is read only through a null
        /// check in HandleInitialViewStateChanged.
        /// </summary>
        private IIFWRuntimeService m_refRuntimeSvc;

        /// <summary>
        /// Old view state
        /// </summary>
        protected ScatterViewInitialViewStates m_refOldViewState;

        /// <summary>
        ///     Indicates if the asset can be moved when minimized
        /// </summary>
        protected bool m_refAllowMoveWhenMinimized = true;

        /// <summary>
        ///     Indicates the minimize position
        /// </summary>
        protected MinimizePositions m_refMinimizePosition = MinimizePositions.MinimizeToInitialPosition;

        /// <summary>
        ///     Indicates the image to display when minimized
        /// </summary>
        protected Uri m_refMinimizedImage;

        /// <summary>
        ///     Indicate the image displayed when the minimized button is pressed
        /// </summary>
        protected Uri m_refMinimizedPressedImage;

        /// <summary>
        ///     Indicates the X position when the asset is minimized
        /// </summary>
        protected double m_dMinimizedX = 30;

        /// <summary>
        ///     Indicates the Y position when the asset is minimized
        /// </summary>
        protected double m_dMinimizedY = 30;

        /// <summary>
        ///     Indicates the width when the asset is minimized
        /// </summary>
        protected double m_dMinimizedWidth = 50;

        /// <summary>
        ///     Indicates the height when the asset is minimized
        /// </summary>
        protected double m_dMinimizedHeight = 50;

        /// <summary>
        ///     Indicates the Orientation when the asset is minimized
        /// </summary>
        protected double m_dMinimizedOrientation;

        /// <summary>
        ///     Indicates if the asset can rotate
        /// </summary>
        protected bool m_refAllowRotate = true;

        /// <summary>
        ///     Indicates if the asset can resize
        /// </summary>
        protected bool m_refAllowResize = true;

        /// <summary>
        ///     Indicates if the asset can move
        /// </summary>
        protected bool m_refAllowTranslate = true;

        /// <summary>
        ///     Indicates direction allowed when user translate this SVI
        /// </summary>
        protected TranslateDirection m_refTranslateDirection;

        /// <summary>
        ///     The show maximize button
        /// </summary>
        protected bool m_refShowMaximizeButton;

        /// <summary>
        ///     Maximize button icon
        /// </summary>
        protected Uri m_refMaximizeButtonIcon;

        /// <summary>
        ///     Unmaximize button icon
        /// </summary>
        protected Uri m_refUnmaximizeButtonIcon;

        /// <summary>
        ///     The show minimize button
        /// </summary>
        protected bool m_refShowMinimizedButton;

        /// <summary>
        ///     Minimize button icon
        /// </summary>
        protected Uri m_refMinimizeButtonIcon;

        /// <summary>
        ///     The show Close button
        /// </summary>
        protected bool m_refShowCloseButton;

        /// <summary>
        ///     Close button icon
        /// </summary>
        protected Uri m_refCloseButtonIcon;

        /// <summary>
        ///     The initial view state
        /// </summary>
        protected ScatterViewInitialViewStates m_refInitialViewState;

        /// <summary>
        /// Indicates whether resize buttons are flat or not
        /// </summary>
        protected bool m_refDisplayButtonsFlat;

        /// <summary>
        /// Indicates whether resize buttons have shadow or not
        /// </summary>
        protected bool m_refDisplayButtonsShadow;

        /// <summary>
        /// Indicates the radius of resize buttons
        /// </summary>
        protected double m_refDisplayButtonsRadius = 19;

        /// <summary>
        /// Indicates the fill color of resize buttons
        /// </summary>
        protected IFWColor m_refDisplayButtonsFillColor = new IFWColor("#E5000000");

        /// <summary>
        /// Indicates the outline color of resize buttons
        /// </summary>
        protected IFWColor m_refDisplayButtonsOutlineColor = new IFWColor("#7F000000");

        /// <summary>
        /// Indicates the pressed color of resize buttons
        /// </summary>
        protected IFWColor m_refDisplayButtonsPressedColor = new IFWColor("#7F000000");

        /// <summary>
        /// Indicates the checked color of close/maximize/minimize buttons when they are checked
        /// </summary>
        protected IFWColor m_refDisplayButtonsCheckedColor = new IFWColor("#B2DEDEDE");

        /// <summary>
        /// Indicates whether the SVI border il visible or not
        /// </summary>
        protected bool m_refShowBorder;

        /// <summary>
        /// Raise MaximizeAnimationRequested
        /// </summary>
        public event IFWAnimationRequestedEventHandler MaximizeAnimationRequested;

        /// <summary>
        /// Raise MaximizeAnimationRequested
        /// </summary>
        protected void RaiseMaximizeAnimationRequested(long duration, long repeatCount, long timeBeforeRepeat, bool resetAtEnd, IFWTweeningTypes tweeningType, IFWAnimationRepeatBehaviors repeatBehavior, Action endAnimationDelegate)
        {
            // The handler receives durations in ticks and the delegate that commits the new state.
            // If it never calls the delegate, InitialViewState is not updated.
            if (MaximizeAnimationRequested != null)
            {
                // Every argument is forwarded unchanged; no range checks are made on the count or
                // the durations here.
                MaximizeAnimationRequested(this, new IFWAnimationRequestedEventArgs
                {
                    Duration = duration,
                    RepeatCount = repeatCount,
                    DelayBeforeRepeat = timeBeforeRepeat,
                    ResetAtEnd = resetAtEnd,
                    Easing = tweeningType,
                    RepeatBehavior = repeatBehavior,
                    EndAnimationDelegate = endAnimationDelegate
                });
            }
        }

        /// <summary>
        /// Raise MinimizeAnimationRequested
        /// </summary>
        public event IFWAnimationRequestedEventHandler MinimizeAnimationRequested;

        /// <summary>
        /// Raise MinimizeAnimationRequested
        /// </summary>
        protected void RaiseMinimizeAnimationRequested(long duration, long repeatCount, long timeBeforeRepeat, bool resetAtEnd, IFWTweeningTypes tweeningType, IFWAnimationRepeatBehaviors repeatBehavior, Action endAnimationDelegate)
        {
            // Same contract as the maximize request: the end delegate commits Minimized.
            if (MinimizeAnimationRequested != null)
            {
                MinimizeAnimationRequested(this, new IFWAnimationRequestedEventArgs
                {
                    Duration = duration,
                    RepeatCount = repeatCount,
                    DelayBeforeRepeat = timeBeforeRepeat,
                    ResetAtEnd = resetAtEnd,
                    Easing = tweeningType,
                    RepeatBehavior = repeatBehavior,
                    EndAnimationDelegate = endAnimationDelegate
                });
            }
        }

        /// <summary>
        /// Raise GoToNormalAnimationRequested
        /// </summary>
        public event IFWAnimationRequestedEventHandler GoToNormalAnimationRequested;

        /// <summary>
        /// Raise GoToNormalAnimationRequested
        /// </summary>
        protected void RaiseGoToNormalAnimationRequested(long duration, long repeatCount, long timeBeforeRepeat, bool resetAtEnd, IFWTweeningTypes tweeningType, IFWAnimationRepeatBehaviors repeatBehavior, Action endAnimationDelegate)
        {
            // Same contract: the end delegate commits Normal.
            if (GoToNormalAnimationRequested != null)
            {
                GoToNormalAnimationRequested(this, new IFWAnimationRequestedEventArgs
                {
                    Duration = duration,
                    RepeatCount = repeatCount,
                    DelayBeforeRepeat = timeBeforeRepeat,
                    ResetAtEnd = resetAtEnd,
                    Easing = tweeningType,
                    RepeatBehavior = repeatBehavior,
                    EndAnimationDelegate = endAnimationDelegate
                });
            }
        }

        #endregion // Members

        #region Properties

        /// <summary>
        ///     Indicates the image to display when minimized
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimized image", IsBrowsable = true, Role = IFWComposerResourceRole.Image, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        // ReSharper disable MemberCanBePrivate.Global
        public Uri MinimizedImage
        // ReSharper restore MemberCanBePrivate.Global
        {
            get
            {
                return m_refMinimizedImage;
            }
            set
            {
                Uri refOldValue = m_refMinimizedImage;

                // All properties of this class follow the same order: validate, store, run the
                // Handle hook, notify, then raise the typed event. Handle hooks therefore see the
                // field already updated but run before any listener is told.
                if (ValidateMinimizedImageChange(refOldValue, value))
                {
                    m_refMinimizedImage = value;
                    // The hook runs before NotifyPropertyChanged, so a derived class can adjust
                    // dependent state before bindings refresh.
                    HandleMinimizedImageChanged(refOldValue, m_refMinimizedImage);

                    base.NotifyPropertyChanged("MinimizedImage");
                    // The typed event carries both old and new values, which NotifyPropertyChanged
                    // does not.
                    RaiseMinimizedImageChanged(refOldValue, m_refMinimizedImage);
                }
            }
        }

        /// <summary>
        ///     The MinimizedImageChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> MinimizedImageChanged;

        /// <summary>
        ///     Raises the <see cref="MinimizedImageChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseMinimizedImageChanged(Uri refOldValue, Uri refNewValue)
        {
            if (MinimizedImageChanged != null)
            {
                MinimizedImageChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicate the image displayed when the minimized button is pressed
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimized pressed image", IsBrowsable = true, Role = IFWComposerResourceRole.Image, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public Uri MinimizedPressedImage
        {
            get
            {
                return m_refMinimizedPressedImage;
            }
            set
            {
                Uri refOldValue = m_refMinimizedPressedImage;

                // The Uri is compared by the overridable validation, which by default uses the !=
                // operator of Uri.
                if (ValidateMinimizedPressedImageChange(refOldValue, value))
                {
                    m_refMinimizedPressedImage = value;
                    HandleMinimizedPressedImageChanged(refOldValue, m_refMinimizedPressedImage);

                    base.NotifyPropertyChanged("MinimizedPressedImage");
                    RaiseMinimizedPressedImageChanged(refOldValue, m_refMinimizedPressedImage);
                }
            }
        }

        /// <summary>
        ///     The MinimizedPressedImageChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> MinimizedPressedImageChanged;

        /// <summary>
        ///     Raises the <see cref="MinimizedPressedImageChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseMinimizedPressedImageChanged(Uri refOldValue, Uri refNewValue)
        {
            if (MinimizedPressedImageChanged != null)
            {
                MinimizedPressedImageChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates if the asset can be moved when minimized
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Allow move when minimized", IsBrowsable = true, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual bool AllowMoveWhenMinimized
        {
            get
            {
                return m_refAllowMoveWhenMinimized;
            }
            set
            {
                var refOldValue = m_refAllowMoveWhenMinimized;
                // The default validation accepts only a real change, so assigning the same value
                // raises nothing.
                if (ValidateAllowMoveWhenMinimizedChange(refOldValue, value))
                {
                    m_refAllowMoveWhenMinimized = value;
                    HandleAllowMoveWhenMinimizedChanged(refOldValue, m_refAllowMoveWhenMinimized);

                    base.NotifyPropertyChanged("AllowMoveWhenMinimized");

                    RaiseAllowMoveWhenMinimizedChanged(refOldValue, m_refAllowMoveWhenMinimized);
                }
            }
        }

        /// <summary>
        ///     The AllowMoveWhenMinimizedChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowMoveWhenMinimizedChanged;

        /// <summary>
        ///     Raises the <see cref="AllowMoveWhenMinimizedChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseAllowMoveWhenMinimizedChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowMoveWhenMinimizedChanged != null)
            {
                AllowMoveWhenMinimizedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates the minimize position
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimized position", IsBrowsable = true, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual MinimizePositions MinimizePosition
        {
            get
            {
                return m_refMinimizePosition;
            }

            set
            {
                MinimizePositions refOldValue = m_refMinimizePosition;

                // A repeated assignment of the same position is ignored.
                if (ValidateMinimizePositionChange(refOldValue, value))
                {
                    m_refMinimizePosition = value;
                    HandleMinimizePositionChanged(refOldValue, m_refMinimizePosition);

                    base.NotifyPropertyChanged("MinimizePosition");
                    RaiseMinimizePositionChanged(refOldValue, m_refMinimizePosition);
                }
            }
        }

        /// <summary>
        ///     The MinimizePositionChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<MinimizePositions> MinimizePositionChanged;

        /// <summary>
        ///     Raises the <see cref="MinimizePositionChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseMinimizePositionChanged(MinimizePositions refOldValue, MinimizePositions refNewValue)
        {
            if (MinimizePositionChanged != null)
            {
                MinimizePositionChanged(this, new IFWPropertyChangedEventArgs<MinimizePositions>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates the X position when the asset is minimized
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimized X", IsBrowsable = false, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual double MinimizedX
        {
            get
            {
                return m_dMinimizedX;
            }

            set
            {
                double refOldValue = m_dMinimizedX;
                // This setter calls ValidateXChange, not ValidateMinimizedXChange, so overriding
                // ValidateMinimizedXChange does not affect it.
                if (ValidateXChange(refOldValue, value))
                {
                    m_dMinimizedX = value;
                    HandleMinimizedXChanged(refOldValue, m_dMinimizedX);

                    base.NotifyPropertyChanged("MinimizedX");
                    RaiseMinimizedXChanged(refOldValue, m_dMinimizedX);
                }
            }
        }

        /// <summary>
        ///     The MinimizedXChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MinimizedXChanged;

        /// <summary>
        ///     Raises the <see cref="MinimizedXChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseMinimizedXChanged(double refOldValue, double refNewValue)
        {
            if (MinimizedXChanged != null)
            {
                MinimizedXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates the Y position when the asset is minimized
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimized Y", IsBrowsable = false, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual double MinimizedY
        {
            get
            {
                return m_dMinimizedY;
            }

            set
            {
                double refOldValue = m_dMinimizedY;
                // Equality is checked through the Equal extension, not through ==.
                if (ValidateMinimizedYChange(refOldValue, value))
                {
                    m_dMinimizedY = value;
                    HandleMinimizedYChanged(refOldValue, m_dMinimizedY);

                    base.NotifyPropertyChanged("MinimizedY");
                    RaiseMinimizedYChanged(refOldValue, m_dMinimizedY);
                }
            }
        }

        /// <summary>
        ///     The MinimizedYChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MinimizedYChanged;

        /// <summary>
        ///     Raises the <see cref="MinimizedYChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseMinimizedYChanged(double refOldValue, double refNewValue)
        {
            if (MinimizedYChanged != null)
            {
                MinimizedYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates the width when the asset is minimized
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimized width", IsBrowsable = true, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 2000)]
        public virtual double MinimizedWidth
        {
            get
            {
                return m_dMinimizedWidth;
            }

            set
            {
                double refOldValue = m_dMinimizedWidth;

                // Passes 1 as an extra argument to Equal, unlike the X, Y and orientation checks.
                if (ValidateMinimizedWidthChange(refOldValue, value))
                {
                    m_dMinimizedWidth = value;
                    HandleMinimizedWidthChanged(refOldValue, m_dMinimizedWidth);

                    base.NotifyPropertyChanged("MinimizedWidth");
                    RaiseMinimizedWidthChanged(refOldValue, m_dMinimizedWidth);
                }
            }
        }

        /// <summary>
        ///     The MinimizedWidthChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MinimizedWidthChanged;

        /// <summary>
        ///     Raises the <see cref="MinimizedWidthChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseMinimizedWidthChanged(double refOldValue, double refNewValue)
        {
            if (MinimizedWidthChanged != null)
            {
                MinimizedWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates the height when the asset is minimized
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimized height", IsBrowsable = true, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 2000)]
        public virtual double MinimizedHeight
        {
            get
            {
                return m_dMinimizedHeight;
            }
            set
            {
                double refOldValue = m_dMinimizedHeight;

                // Same check as MinimizedWidth, including the argument 1.
                if (ValidateMinimizedHeightChange(refOldValue, value))
                {
                    m_dMinimizedHeight = value;
                    HandleMinimizedHeightChanged(refOldValue, m_dMinimizedHeight);

                    base.NotifyPropertyChanged("MinimizedHeight");
                    RaiseMinimizedHeightChanged(refOldValue, m_dMinimizedHeight);
                }
            }
        }

        /// <summary>
        ///     The MinimizedHeightChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MinimizedHeightChanged;

        /// <summary>
        ///     Raises the <see cref="MinimizedHeightChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseMinimizedHeightChanged(double refOldValue, double refNewValue)
        {
            if (MinimizedHeightChanged != null)
            {
                MinimizedHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates the Orientation when the asset is minimized
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimized orientation", IsBrowsable = true, Category = "Minimize")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 1)]
        public virtual double MinimizedOrientation
        {
            get
            {
                return m_dMinimizedOrientation;
            }
            set
            {
                double refOldValue = m_dMinimizedOrientation;

                // Compared with Equal, without the extra argument used for width and height.
                if (ValidateMinimizedOrientationChange(refOldValue, value))
                {
                    m_dMinimizedOrientation = value;
                    HandleMinimizedOrientationChanged(refOldValue, m_dMinimizedOrientation);

                    base.NotifyPropertyChanged("MinimizedOrientation");
                    RaiseMinimizedOrientationChanged(refOldValue, m_dMinimizedOrientation);
                }
            }
        }

        /// <summary>
        ///     The MinimizedOrientationChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MinimizedOrientationChanged;

        /// <summary>
        ///     Raises the <see cref="MinimizedOrientationChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseMinimizedOrientationChanged(double refOldValue, double refNewValue)
        {
            if (MinimizedOrientationChanged != null)
            {
                MinimizedOrientationChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates if the asset can rotate
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Allow rotate", IsBrowsable = true, Category = "Move, resize & rotate")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual bool AllowRotate
        {
            get
            {
                return m_refAllowRotate;
            }
            set
            {
                var refOldValue = m_refAllowRotate;
                // No change event is raised unless the flag actually flips.
                if (ValidateAllowRotateChange(refOldValue, value))
                {
                    m_refAllowRotate = value;
                    HandleAllowRotateChanged(refOldValue, m_refAllowRotate);

                    base.NotifyPropertyChanged("AllowRotate");
                    RaiseAllowRotateChanged(refOldValue, m_refAllowRotate);
                }
            }
        }

        /// <summary>
        ///     The AllowRotateChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowRotateChanged;

        /// <summary>
        ///     Raises the <see cref="AllowRotateChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseAllowRotateChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowRotateChanged != null)
            {
                AllowRotateChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates if the asset can resize
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Allow resize", IsBrowsable = true, Category = "Move, resize & rotate")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual bool AllowResize
        {
            get
            {
                return m_refAllowResize;
            }
            set
            {
                var refOldValue = m_refAllowResize;
                // No change event is raised unless the flag actually flips.
                if (ValidateAllowResizeChange(refOldValue, value))
                {
                    m_refAllowResize = value;
                    HandleAllowResizeChanged(refOldValue, m_refAllowResize);

                    base.NotifyPropertyChanged("AllowResize");
                    RaiseAllowResizeChanged(refOldValue, m_refAllowResize);
                }
            }
        }

        /// <summary>
        ///     The AllowResizeChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowResizeChanged;

        /// <summary>
        ///     Raises the <see cref="AllowResizeChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseAllowResizeChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowResizeChanged != null)
            {
                AllowResizeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Indicates if the asset can move horizontally and vertically
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Allow move", IsBrowsable = true, Category = "Move, resize & rotate")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual bool AllowTranslate
        {
            get
            {
                return m_refAllowTranslate;
            }
            set
            {
                var refOldValue = m_refAllowTranslate;
                // No change event is raised unless the flag actually flips.
                if (ValidateAllowTranslateChange(refOldValue, value))
                {
                    m_refAllowTranslate = value;
                    HandleAllowTranslateChanged(refOldValue, m_refAllowTranslate);

                    base.NotifyPropertyChanged("AllowTranslate");
                    RaiseAllowTranslateChanged(refOldValue, m_refAllowTranslate);
                }
            }
        }

        /// <summary>
        ///     The AllowTranslateChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowTranslateChanged;

        /// <summary>
        ///     Raises the <see cref="AllowTranslateChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseAllowTranslateChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowTranslateChanged != null)
            {
                AllowTranslateChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Gets or sets the Translate direction
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Move direction", IsBrowsable = true, Category = "Move, resize & rotate", Description = "Indicates direction allowed when user translate this SVI")]
        // ReSharper disable MemberCanBePrivate.Global
        public TranslateDirection TranslateDirection
        // ReSharper restore MemberCanBePrivate.Global
        {
            get
            {
                return m_refTranslateDirection;
            }
            set
            {
                TranslateDirection refOldValue = m_refTranslateDirection;
                // The enum change is validated like the other properties; a repeat assignment is
                // ignored.
                if (ValidateTranslateDirectionChange(refOldValue, value))
                {
                    m_refTranslateDirection = value;
                    HandleTranslateDirectionChanged(refOldValue, m_refTranslateDirection);
                    base.NotifyPropertyChanged("TranslateDirection");
                    RaiseTranslateDirectionChanged(refOldValue, m_refTranslateDirection);
                }
            }
        }

        /// <summary>
        /// Event TranslateDirectionChanged
        /// </summary>
        public event IFWPropertyChangedEventHandler<TranslateDirection> TranslateDirectionChanged;

        /// <summary>
        /// Raise TranslateDirectionChanged
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseTranslateDirectionChanged(TranslateDirection refOldValue, TranslateDirection refNewValue)
        {
            if (TranslateDirectionChanged != null)
            {
                TranslateDirectionChanged(this, new IFWPropertyChangedEventArgs<TranslateDirection>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Find if a change in TranslateDirection must be applied
        /// </summary>
        /// <param name="refOldValue">Old TranslateDirection value</param>
        /// <param name="refRequestedValue">New TranslateDirection value</param>
        /// <returns>Indicates if the change to TranslateDirection must be applied</returns>
        protected virtual bool ValidateTranslateDirectionChange(TranslateDirection refOldValue, TranslateDirection refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Take specific actions that must be taken when TranslateDirection has changed
        /// </summary>
        /// <param name="refOldValue">Old TranslateDirection value</param>
        /// <param name="refNewValue">New TranslateDirection value</param>
        protected virtual void HandleTranslateDirectionChanged(TranslateDirection refOldValue, TranslateDirection refNewValue)
        {
        }

        /// <summary>
        /// show the maximize button
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show maximize button", IsBrowsable = true, Category = "Display buttons")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        // ReSharper disable MemberCanBePrivate.Global
        public virtual bool ShowMaximizeButton
        // ReSharper restore MemberCanBePrivate.Global
        {
            get
            {
                return m_refShowMaximizeButton;
            }
            set
            {
                var refOldValue = m_refShowMaximizeButton;
                // No change event is raised unless the flag actually flips.
                if (ValidateShowMaximizeButtonChange(refOldValue, value))
                {
                    m_refShowMaximizeButton = value;
                    HandleShowMaximizeButtonChanged(refOldValue, m_refShowMaximizeButton);

                    base.NotifyPropertyChanged("ShowMaximizeButton");
                    RaiseShowMaximizeButtonChanged(refOldValue, m_refShowMaximizeButton);
                }
            }
        }

        /// <summary>
        ///     The ShowMaximizeButtonChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowMaximizeButtonChanged;

        /// <summary>
        ///     Raises the <see cref="ShowMaximizeButtonChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseShowMaximizeButtonChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowMaximizeButtonChanged != null)
            {
                ShowMaximizeButtonChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Maximize button icon
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Maximize", IsBrowsable = true, Category = "Display buttons", Role = IFWComposerResourceRole.Icon, Description = "Indicates maximize icon")]
        // ReSharper disable MemberCanBePrivate.Global
        public Uri MaximizeButtonIcon
        // ReSharper restore MemberCanBePrivate.Global
        {
            get
            {
                return m_refMaximizeButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refMaximizeButtonIcon;
                // The Uri is compared with the != operator of Uri.
                if (ValidateMaximizeButtonIconChange(refOldValue, value))
                {
                    m_refMaximizeButtonIcon = value;
                    HandleMaximizeButtonIconChanged(refOldValue, m_refMaximizeButtonIcon);
                    base.NotifyPropertyChanged("MaximizeButtonIcon");
                    RaiseMaximizeButtonIconChanged(refOldValue, m_refMaximizeButtonIcon);
                }
            }
        }

        /// <summary>
        /// Event MaximizeButtonIconChanged
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> MaximizeButtonIconChanged;

        /// <summary>
        /// Raise MaximizeButtonIconChanged
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseMaximizeButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (MaximizeButtonIconChanged != null)
            {
                MaximizeButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Find if a change in MaximizeButtonIcon must be applied
        /// </summary>
        /// <param name="refOldValue">Old MaximizeButtonIcon value</param>
        /// <param name="refRequestedValue">New MaximizeButtonIcon value</param>
        /// <returns>Indicates if the change to MaximizeButtonIcon must be applied</returns>
        protected virtual bool ValidateMaximizeButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Take specific actions that must be taken when MaximizeButtonIcon has changed
        /// </summary>
        /// <param name="refOldValue">Old MaximizeButtonIcon value</param>
        /// <param name="refNewValue">New MaximizeButtonIcon value</param>
        protected virtual void HandleMaximizeButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Unmaximize button icon
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Unmaximize", IsBrowsable = true, Category = "Display buttons", Role = IFWComposerResourceRole.Icon, Description = "Indicates icon for maximize button when asset is already maximized")]
        // ReSharper disable MemberCanBePrivate.Global
        public Uri UnmaximizeButtonIcon
        // ReSharper restore MemberCanBePrivate.Global
        {
            get
            {
                return m_refUnmaximizeButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refUnmaximizeButtonIcon;
                // The Uri is compared with the != operator of Uri.
                if (ValidateUnmaximizeButtonIconChange(refOldValue, value))
                {
                    m_refUnmaximizeButtonIcon = value;
                    HandleUnmaximizeButtonIconChanged(refOldValue, m_refUnmaximizeButtonIcon);
                    base.NotifyPropertyChanged("UnmaximizeButtonIcon");
                    RaiseUnmaximizeButtonIconChanged(refOldValue, m_refUnmaximizeButtonIcon);
                }
            }
        }

        /// <summary>
        /// Event UnmaximizeButtonIconChanged
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> UnmaximizeButtonIconChanged;

        /// <summary>
        /// Raise UnmaximizeButtonIconChanged
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseUnmaximizeButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (UnmaximizeButtonIconChanged != null)
            {
                UnmaximizeButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Find if a change in UnmaximizeButtonIcon must be applied
        /// </summary>
        /// <param name="refOldValue">Old UnmaximizeButtonIcon value</param>
        /// <param name="refRequestedValue">New UnmaximizeButtonIcon value</param>
        /// <returns>Indicates if the change to UnmaximizeButtonIcon must be applied</returns>
        protected virtual bool ValidateUnmaximizeButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Take specific actions that must be taken when UnmaximizeButtonIcon has changed
        /// </summary>
        /// <param name="refOldValue">Old UnmaximizeButtonIcon value</param>
        /// <param name="refNewValue">New UnmaximizeButtonIcon value</param>
        protected virtual void HandleUnmaximizeButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// show the minimize button
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show minimize button", IsBrowsable = true, Category = "Display buttons")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public bool ShowMinimizedButton
        {
            get
            {
                return m_refShowMinimizedButton;
            }
            set
            {
                bool refOldValue = m_refShowMinimizedButton;
                // Compared inline rather than through a Validate method, so derived classes cannot
                // override this check. The Handle hook is still called.
                if (m_refShowMinimizedButton != value)
                {
                    m_refShowMinimizedButton = value;
                    HandleShowMinimizedButtonChanged(refOldValue, m_refShowMinimizedButton);

                    base.NotifyPropertyChanged("ShowMinimizedButton");
                    RaiseShowMinimizedButtonChanged(refOldValue, m_refShowMinimizedButton);
                }
            }
        }

        /// <summary>
        ///     The ShowMinimizedButtonChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowMinimizedButtonChanged;

        /// <summary>
        ///     Raises the <see cref="ShowMinimizedButtonChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseShowMinimizedButtonChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowMinimizedButtonChanged != null)
            {
                ShowMinimizedButtonChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Take specific actions that must be taken when ShowMinimizedButton has changed
        /// </summary>
        /// <param name="refOldValue">Old ShowMinimizedButton value</param>
        /// <param name="refNewValue">New ShowMinimizedButton value</param>
        protected virtual void HandleShowMinimizedButtonChanged(bool refOldValue, bool refNewValue)
        {
        }
        /// <summary>
        /// Minimize button icon
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimize", IsBrowsable = true, Category = "Display buttons", Role = IFWComposerResourceRole.Icon, Description = "Indicates the minimize icon")]
        // ReSharper disable MemberCanBePrivate.Global
        public Uri MinimizeButtonIcon
        // ReSharper restore MemberCanBePrivate.Global
        {
            get
            {
                return m_refMinimizeButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refMinimizeButtonIcon;
                // The Uri is compared with the != operator of Uri.
                if (ValidateMinimizeButtonIconChange(refOldValue, value))
                {
                    m_refMinimizeButtonIcon = value;
                    HandleMinimizeButtonIconChanged(refOldValue, m_refMinimizeButtonIcon);
                    base.NotifyPropertyChanged("MinimizeButtonIcon");
                    RaiseMinimizeButtonIconChanged(refOldValue, m_refMinimizeButtonIcon);
                }
            }
        }

        /// <summary>
        /// Event MinimizeButtonIconChanged
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> MinimizeButtonIconChanged;

        /// <summary>
        /// Raise MinimizeButtonIconChanged
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseMinimizeButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (MinimizeButtonIconChanged != null)
            {
                MinimizeButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Find if a change in MinimizeButtonIcon must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizeButtonIcon value</param>
        /// <param name="refRequestedValue">New MinimizeButtonIcon value</param>
        /// <returns>Indicates if the change to MinimizeButtonIcon must be applied</returns>
        protected virtual bool ValidateMinimizeButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizeButtonIcon has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizeButtonIcon value</param>
        /// <param name="refNewValue">New MinimizeButtonIcon value</param>
        protected virtual void HandleMinimizeButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// show the Close button
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show close button", IsBrowsable = true, Category = "Display buttons")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual bool ShowCloseButton
        {
            get
            {
                return m_refShowCloseButton;
            }
            set
            {
                bool refOldValue = m_refShowCloseButton;
                // No change event is raised unless the flag actually flips.
                if (ValidateShowCloseButtonChange(refOldValue, value))
                {
                    m_refShowCloseButton = value;
                    HandleShowCloseButtonChanged(refOldValue, m_refShowCloseButton);

                    base.NotifyPropertyChanged("ShowCloseButton");
                    RaiseShowCloseButtonChanged(refOldValue, m_refShowCloseButton);
                }
            }
        }

        /// <summary>
        ///     The ShowCloseButtonChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowCloseButtonChanged;

        /// <summary>
        ///     Raises the <see cref="ShowCloseButtonChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseShowCloseButtonChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowCloseButtonChanged != null)
            {
                ShowCloseButtonChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// close button icon
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Close", IsBrowsable = true, Category = "Display buttons", Role = IFWComposerResourceRole.Icon, Description = "Indicates icon used for close button")]
        // ReSharper disable MemberCanBePrivate.Global
        public Uri CloseButtonIcon
        // ReSharper restore MemberCanBePrivate.Global
        {
            get
            {
                return m_refCloseButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refCloseButtonIcon;
                // The Uri is compared with the != operator of Uri.
                if (ValidateCloseButtonIconChange(refOldValue, value))
                {
                    m_refCloseButtonIcon = value;
                    HandleCloseButtonIconChanged(refOldValue, m_refCloseButtonIcon);
                    base.NotifyPropertyChanged("CloseButtonIcon");
                    RaiseCloseButtonIconChanged(refOldValue, m_refCloseButtonIcon);
                }
            }
        }

        /// <summary>
        /// Event CloseButtonIconChanged
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> CloseButtonIconChanged;

        /// <summary>
        /// Raise CloseButtonIconChanged
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseCloseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (CloseButtonIconChanged != null)
            {
                CloseButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Find if a change in CloseButtonIcon must be applied
        /// </summary>
        /// <param name="refOldValue">Old CloseButtonIcon value</param>
        /// <param name="refRequestedValue">New CloseButtonIcon value</param>
        /// <returns>Indicates if the change to CloseButtonIcon must be applied</returns>
        protected virtual bool ValidateCloseButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Take specific actions that must be taken when CloseButtonIcon has changed
        /// </summary>
        /// <param name="refOldValue">Old CloseButtonIcon value</param>
        /// <param name="refNewValue">New CloseButtonIcon value</param>
        protected virtual void HandleCloseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the asset Initial View State
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Initial view state", IsBrowsable = true, Category = "Initial view state")]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public ScatterViewInitialViewStates InitialViewState
        {
            get
            {
                return m_refInitialViewState;
            }
            set
            {
                ScatterViewInitialViewStates refOldValue = m_refInitialViewState;
                // The value is filtered by ValidateInitialViewStateChange, so only the three
                // supported states are ever stored.
                if (ValidateInitialViewStateChange(refOldValue, value))
                {
                    m_refInitialViewState = value;
                    // The handler records the old state and may rewrite the minimized position
                    // before listeners are notified.
                    HandleInitialViewStateChanged(refOldValue, m_refInitialViewState);

                    base.NotifyPropertyChanged("InitialViewState");
                    RaiseInitialViewStateChanged(refOldValue, m_refInitialViewState);
                }
            }
        }

        /// <summary>
        ///     The InitialViewStateChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ScatterViewInitialViewStates> InitialViewStateChanged;

        /// <summary>
        ///     Raises the <see cref="InitialViewStateChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseInitialViewStateChanged(ScatterViewInitialViewStates refOldValue, ScatterViewInitialViewStates refNewValue)
        {
            if (InitialViewStateChanged != null)
            {
                InitialViewStateChanged(this, new IFWPropertyChangedEventArgs<ScatterViewInitialViewStates>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates whether resize buttons are flat or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Display buttons", SubCategory = "Display buttons style")]
        public bool DisplayButtonsFlat
        {
            get
            {
                return m_refDisplayButtonsFlat;
            }
            set
            {
                var refOldValue = m_refDisplayButtonsFlat;
                // This style property has no Validate or Handle hooks; only an actual change
                // notifies.
                if (m_refDisplayButtonsFlat != value)
                {
                    m_refDisplayButtonsFlat = value;

                    base.NotifyPropertyChanged("DisplayButtonsFlat");
                    RaiseDisplayButtonsFlatChanged(refOldValue, m_refDisplayButtonsFlat);
                }
            }
        }

        /// <summary>
        ///     The DisplayButtonsFlatChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> DisplayButtonsFlatChanged;

        /// <summary>
        ///     Raises the <see cref="DisplayButtonsFlatChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseDisplayButtonsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (DisplayButtonsFlatChanged != null)
            {
                DisplayButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates whether resize buttons have shadow or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Display buttons", SubCategory = "Display buttons style")]
        public bool DisplayButtonsShadow
        {
            get
            {
                return m_refDisplayButtonsShadow;
            }
            set
            {
                var refOldValue = m_refDisplayButtonsShadow;
                // This style property has no Validate or Handle hooks; only an actual change
                // notifies.
                if (m_refDisplayButtonsShadow != value)
                {
                    m_refDisplayButtonsShadow = value;

                    base.NotifyPropertyChanged("DisplayButtonsShadow");
                    RaiseDisplayButtonsShadowChanged(refOldValue, m_refDisplayButtonsShadow);
                }
            }
        }

        /// <summary>
        ///     The DisplayButtonsShadowChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> DisplayButtonsShadowChanged;

        /// <summary>
        ///     Raises the <see cref="DisplayButtonsShadowChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseDisplayButtonsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (DisplayButtonsShadowChanged != null)
            {
                DisplayButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates the radius of resize buttons
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Display buttons", SubCategory = "Display buttons style")]
        [IFWComposerRangeConstraint(Min = 0, Max = 20, Precision = 1)]
        public double DisplayButtonsRadius
        {
            get
            {
                return m_refDisplayButtonsRadius;
            }
            set
            {
                var refOldValue = m_refDisplayButtonsRadius;
                // Compared with the Equal extension; the range constraint of 0 to 20 applies only
                // in the composer, and the setter does not clamp.
                if (!(m_refDisplayButtonsRadius.Equal(value)))
                {
                    m_refDisplayButtonsRadius = value;

                    base.NotifyPropertyChanged("DisplayButtonsRadius");
                    RaiseDisplayButtonsRadiusChanged(refOldValue, m_refDisplayButtonsRadius);
                }
            }
        }

        /// <summary>
        ///     The DisplayButtonsRadiusChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DisplayButtonsRadiusChanged;

        /// <summary>
        ///     Raises the <see cref="DisplayButtonsRadiusChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseDisplayButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (DisplayButtonsRadiusChanged != null)
            {
                DisplayButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates the fill color of resize buttons
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Display buttons", SubCategory = "Display buttons style")]
        public IFWColor DisplayButtonsFillColor
        {
            get
            {
                return m_refDisplayButtonsFillColor;
            }
            set
            {
                IFWColor refOldValue = m_refDisplayButtonsFillColor;
                // Compared with the != operator of IFWColor; there are no Validate or Handle hooks
                // for this property.
                if (m_refDisplayButtonsFillColor != value)
                {
                    m_refDisplayButtonsFillColor = value;

                    base.NotifyPropertyChanged("DisplayButtonsFillColor");
                    RaiseDisplayButtonsFillColorChanged(refOldValue, m_refDisplayButtonsFillColor);
                }
            }
        }

        /// <summary>
        ///     The DisplayButtonsFillColorChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> DisplayButtonsFillColorChanged;

        /// <summary>
        ///     Raises the <see cref="DisplayButtonsFillColorChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseDisplayButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (DisplayButtonsFillColorChanged != null)
            {
                DisplayButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates the outline color of resize buttons
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Display buttons", SubCategory = "Display buttons style")]
        public IFWColor DisplayButtonsOutlineColor
        {
            get
            {
                return m_refDisplayButtonsOutlineColor;
            }
            set
            {
                IFWColor refOldValue = m_refDisplayButtonsOutlineColor;
                // Compared with the != operator of IFWColor; there are no Validate or Handle hooks
                // for this property.
                if (m_refDisplayButtonsOutlineColor != value)
                {
                    m_refDisplayButtonsOutlineColor = value;

                    base.NotifyPropertyChanged("DisplayButtonsOutlineColor");
                    RaiseDisplayButtonsOutlineColorChanged(refOldValue, m_refDisplayButtonsOutlineColor);
                }
            }
        }

        /// <summary>
        ///     The DisplayButtonsOutlineColorChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> DisplayButtonsOutlineColorChanged;

        /// <summary>
        ///     Raises the <see cref="DisplayButtonsOutlineColorChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseDisplayButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (DisplayButtonsOutlineColorChanged != null)
            {
                DisplayButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates the pressed color of resize buttons
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Pressed color", IsBrowsable = true, Category = "Display buttons", SubCategory = "Display buttons style")]
        public IFWColor DisplayButtonsPressedColor
        {
            get
            {
                return m_refDisplayButtonsPressedColor;
            }
            set
            {
                IFWColor refOldValue = m_refDisplayButtonsPressedColor;
                // Compared with the != operator of IFWColor; there are no Validate or Handle hooks
                // for this property.
                if (m_refDisplayButtonsPressedColor != value)
                {
                    m_refDisplayButtonsPressedColor = value;

                    base.NotifyPropertyChanged("DisplayButtonsPressedColor");
                    RaiseDisplayButtonsPressedColorChanged(refOldValue, m_refDisplayButtonsPressedColor);
                }
            }
        }

        /// <summary>
        ///     The DisplayButtonsPressedColorChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> DisplayButtonsPressedColorChanged;

        /// <summary>
        ///     Raises the <see cref="DisplayButtonsPressedColorChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseDisplayButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (DisplayButtonsPressedColorChanged != null)
            {
                DisplayButtonsPressedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates the checked color of close/maximize/minimize buttons when they are checked
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Checked color", IsBrowsable = true, Category = "Display buttons", SubCategory = "Display buttons style")]
        public IFWColor DisplayButtonsCheckedColor
        {
            get
            {
                return m_refDisplayButtonsCheckedColor;
            }
            set
            {
                IFWColor refOldValue = m_refDisplayButtonsCheckedColor;
                // Compared with the != operator of IFWColor; there are no Validate or Handle hooks
                // for this property.
                if (m_refDisplayButtonsCheckedColor != value)
                {
                    m_refDisplayButtonsCheckedColor = value;

                    base.NotifyPropertyChanged("DisplayButtonsCheckedColor");
                    RaiseDisplayButtonsCheckedColorChanged(refOldValue, m_refDisplayButtonsCheckedColor);
                }
            }
        }

        /// <summary>
        ///     The DisplayButtonsCheckedColorChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> DisplayButtonsCheckedColorChanged;

        /// <summary>
        ///     Raises the <see cref="DisplayButtonsCheckedColorChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseDisplayButtonsCheckedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (DisplayButtonsCheckedColorChanged != null)
            {
                DisplayButtonsCheckedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates whether the SVI border il visible or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show border", IsBrowsable = false, Category = "Appearance")]
        public bool ShowBorder
        {
            get
            {
                return m_refShowBorder;
            }
            set
            {
                var refOldValue = m_refShowBorder;
                // This property has no Validate or Handle hooks; only an actual change notifies.
                if (m_refShowBorder != value)
                {
                    m_refShowBorder = value;

                    base.NotifyPropertyChanged("ShowBorder");
                    RaiseShowBorderChanged(refOldValue, m_refShowBorder);
                }
            }
        }

        /// <summary>
        ///     The ShowBorderChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowBorderChanged;

        /// <summary>
        ///     Raises the <see cref="ShowBorderChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">
        ///     The ref old value. value of property before the change.
        /// </param>
        /// <param name="refNewValue">
        ///     The ref new value. new value of property.
        /// </param>
        protected void RaiseShowBorderChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowBorderChanged != null)
            {
                ShowBorderChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Minimal width of the container
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimum width", Description = "Minimal width of the container", IsBrowsable = true, Category = "Move, resize & rotate")]
        [IFWComposerRangeConstraint(Min = 0)]
        public override double MinWidth
        {
            get
            {
                return base.MinWidth;
            }
            set
            {
                // The override only adds composer attributes; storage and notification stay in the
                // base class. Min = 0 is enforced by the composer, not by this setter.
                base.MinWidth = value;
            }
        }

        /// <summary>
        /// Minimal height of the container
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Minimum height", Description = "Minimal height of the container", IsBrowsable = true, Category = "Move, resize & rotate")]
        [IFWComposerRangeConstraint(Min = 0)]
        public override double MinHeight
        {
            get
            {
                return base.MinHeight;
            }
            set
            {
                // The override only adds composer attributes; storage and notification stay in the
                // base class.
                base.MinHeight = value;
            }
        }

        /// <summary>
        /// Maximal width of the container
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Maximum width", Description = "Maximal width of the container", IsBrowsable = true, Category = "Move, resize & rotate")]
        public override double MaxWidth
        {
            get
            {
                return base.MaxWidth;
            }
            set
            {
                // The override only adds composer attributes; storage and notification stay in the
                // base class.
                base.MaxWidth = value;
            }
        }

        /// <summary>
        /// Maximal height of the container
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Maximum height", Description = "Maximal height of the container", IsBrowsable = true, Category = "Move, resize & rotate")]
        public override double MaxHeight
        {
            get
            {
                return base.MaxHeight;
            }
            set
            {
                // The override only adds composer attributes; storage and notification stay in the
                // base class.
                base.MaxHeight = value;
            }
        }

        #endregion // Properties

        #region Events
        #region Maximized

        /// <summary>
        ///     Raised when this asset has been maximized.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been maximized.")]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Is maximized", Description = "Raised when this asset has been maximized.", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWTreeEventHandler Maximized
        // ReSharper restore  InconsistentNaming
        {
            // Handlers are stored in the tree-event table under the shared static
            // MaximizedTreeEvent, not in a delegate field.
            add { AddTreeEventHandler(MaximizedTreeEvent, value); }
            remove { RemoveTreeEventHandler(MaximizedTreeEvent, value); }
        }

        /// <summary>
        ///     Raises the Maximized Tree Event.
        /// </summary>
        public void RaiseMaximized()
        {
            // The state is not changed here; this only dispatches the tree event.
            RaiseEvent(new IFWTreeEventArgs(MaximizedTreeEvent, this));
        }

        #endregion // Maximized

        #region Unmaximized

        /// <summary>
        ///     Raised when this asset has been unmaximized.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been unmaximized.")]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Is unmaximized", Description = "Raised when this asset has been unmaximized.", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWTreeEventHandler Unmaximized
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(UnmaximizedTreeEvent, value); }
            remove { RemoveTreeEventHandler(UnmaximizedTreeEvent, value); }
        }

        /// <summary>
        ///     Raises the Unmaximized Tree Event.
        /// </summary>
        public void RaiseUnmaximized()
        {
            // The state is not changed here; this only dispatches the tree event.
            RaiseEvent(new IFWTreeEventArgs(UnmaximizedTreeEvent, this));
        }

        #endregion // Unmaximized

        #region Minimized

        /// <summary>
        ///     Raised when this asset has been minimized.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been minimized.")]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Is minimized", Description = "Raised when this asset has been minimized.", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWTreeEventHandler Minimized
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(MinimizedTreeEvent, value); }
            remove { RemoveTreeEventHandler(MinimizedTreeEvent, value); }
        }

        /// <summary>
        ///     Raises the Minimized Tree Event.
        /// </summary>
        public void RaiseMinimized()
        {
            // The state is not changed here; this only dispatches the tree event.
            RaiseEvent(new IFWTreeEventArgs(MinimizedTreeEvent, this));
        }

        #endregion // Minimized

        #region Unminimized

        /// <summary>
        ///     Raised when this asset has been unminimized.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been unminimized.")]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Is unminimized", Description = "Raised when this asset has been unminimized.", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWTreeEventHandler Unminimized
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(UnminimizedTreeEvent, value); }
            remove { RemoveTreeEventHandler(UnminimizedTreeEvent, value); }
        }

        /// <summary>
        ///     Raises the Unminimized Tree Event.
        /// </summary>
        public void RaiseUnminimized()
        {
            // The state is not changed here; this only dispatches the tree event.
            RaiseEvent(new IFWTreeEventArgs(UnminimizedTreeEvent, this));
        }

        #endregion // Unminimized

        #region ManipulationEvent

        /// <summary>
        ///     Raised when this asset has been manipulated.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been manipulated.")]
        [IFWComposer(Category = "Touch and Gestures", SubCategory = "Free manipulation", Family = " ",
            DisplayedName = "Is manipulated", Description = "Raised after manipulation of this asset is completed.", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWManipulationContainerTreeEventHandler Manipulated
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(IFWManipulationContainerTreeEventArgs.MANIPULATED, value); }
            remove { RemoveTreeEventHandler(IFWManipulationContainerTreeEventArgs.MANIPULATED, value); }
        }

        /// <summary>
        ///     Raises the Manipulated Tree Event.
        /// </summary>
        public void RaiseManipulated()
        {
            // X, Y and Orientation are captured when the event is raised, so listeners see the
            // position at that moment.
            RaiseEvent(new IFWManipulationContainerTreeEventArgs(IFWManipulationContainerTreeEventArgs.MANIPULATED,
                this, X, Y, Orientation));
        }

        /// <summary>
        ///     Raised when manipulation starts on this asset.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when manipulation starts on this asset.")]
        [IFWComposer(Category = "Touch and Gestures", SubCategory = "Free manipulation", Family = " ",
            DisplayedName = "Starts to be manipulated", Description = "Raised the moment this asset is touched.", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWManipulationContainerTreeEventHandler ManipulationStarted
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(IFWManipulationContainerTreeEventArgs.MANIPULATION_STARTED, value); }
            remove { RemoveTreeEventHandler(IFWManipulationContainerTreeEventArgs.MANIPULATION_STARTED, value); }
        }

        /// <summary>
        ///     Raises the ManipulationStarted Tree Event.
        /// </summary>
        public void RaiseManipulationStarted()
        {
            // Captures the position at the start of the manipulation.
            RaiseEvent(new IFWManipulationContainerTreeEventArgs(
                IFWManipulationContainerTreeEventArgs.MANIPULATION_STARTED, this, X, Y, Orientation));
        }

        #endregion // ManipulationEvent

        #region IIFWDragDropContainer events

        /// <summary>
        ///     Raised when something has been dragged
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when drag started")]
        [IFWComposer(Category = "Drag & drop", SubCategory = " ", Family = " ",
            DisplayedName = "DragStarted", Description = "Raised when ...", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWTreeEventHandler DragStarted
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(IFWDragDropTriggers.DragStarted, value); }
            remove { RemoveTreeEventHandler(IFWDragDropTriggers.DragStarted, value); }
        }

        /// <summary>
        ///     Raise event DragStarted
        /// </summary>
        public void RaiseDragStarted()
        {
            // Passes the Visual of this container as the dragged element.
            RaiseEvent(new IFWDragTreeEventArgs(IFWDragDropTriggers.DragStarted, this, Visual));
        }

        /// <summary>
        ///     Raised when something has been dragged
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWComposer(Category = "Drag & drop", SubCategory = " ", Family = " ",
            DisplayedName = "DragEnter", Description = "Raised when ...", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWTreeEventHandler DragEnter
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(IFWDragDropTriggers.DragEnter, value); }
            remove { RemoveTreeEventHandler(IFWDragDropTriggers.DragEnter, value); }
        }

        /// <summary>
        ///     Raise event DragEnter
        /// </summary>
        /// <param name="dropTarget">The dropTarget</param>
        public void RaiseDragEnter(IFWVisualVM dropTarget)
        {
            // The drop target is forwarded unchanged; no null check is made here.
            RaiseEvent(new IFWDragDropTreeEventArgs(IFWDragDropTriggers.DragEnter, this, Visual, dropTarget));
        }

        /// <summary>
        ///     Raised when something has been dragged
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWComposer(Category = "Drag & drop", SubCategory = " ", Family = " ",
            DisplayedName = "DragLeave", Description = "Raised when ...", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWTreeEventHandler DragLeave
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(IFWDragDropTriggers.DragLeave, value); }
            remove { RemoveTreeEventHandler(IFWDragDropTriggers.DragLeave, value); }
        }

        /// <summary>
        ///     Raise event DragLeave
        /// </summary>
        /// <param name="dropTarget"> The dropTarget</param>
        public void RaiseDragLeave(IFWVisualVM dropTarget)
        {
            // The drop target is forwarded unchanged; no null check is made here.
            RaiseEvent(new IFWDragDropTreeEventArgs(IFWDragDropTriggers.DragLeave, this, Visual, dropTarget));
        }

        /// <summary>
        ///     Raised when something has been dragged
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWComposer(Category = "Drag & drop", SubCategory = " ", Family = " ",
            DisplayedName = "DroppedOver", Description = "Raised when ...", IsBrowsable = true)]
        // ReSharper disable  InconsistentNaming
        public event IFWTreeEventHandler DroppedOver
        // ReSharper restore  InconsistentNaming
        {
            add { AddTreeEventHandler(IFWDragDropTriggers.DroppedOver, value); }
            remove { RemoveTreeEventHandler(IFWDragDropTriggers.DroppedOver, value); }
        }

        /// <summary>
        ///     Raise event DroppedOver
        /// </summary>
        /// <param name="dropTarget">The dropTarget</param>
        public void RaiseDroppedOver(IFWVisualVM dropTarget)
        {
            // The drop target is forwarded unchanged; no null check is made here.
            RaiseEvent(new IFWDragDropTreeEventArgs(IFWDragDropTriggers.DroppedOver, this, Visual, dropTarget));
        }

        #endregion // IIFWDragDropContainer events

        #endregion // Events

        #region Handlers

        /// <summary>
        /// Find if a change in MinimizePosition must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizePosition value</param>
        /// <param name="refRequestedValue">New MinimizePosition value</param>
        /// <returns>Indicates if the change to MinimizePosition must be applied</returns>
        protected virtual bool ValidateMinimizePositionChange(MinimizePositions refOldValue, MinimizePositions refRequestedValue)
        {
            // Overridable; a derived class can reject some positions, and the setter then does
            // nothing.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Find if a change in AllowMoveWhenMinimized must be applied
        /// </summary>
        /// <param name="refOldValue">Old AllowMoveWhenMinimized value</param>
        /// <param name="refRequestedValue">New AllowMoveWhenMinimized value</param>
        /// <returns>Indicates if the change to AllowMoveWhenMinimized must be applied</returns>
        protected virtual bool ValidateAllowMoveWhenMinimizedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Find if a change in AllowRotate must be applied
        /// </summary>
        /// <param name="refOldValue">Old AllowRotate value</param>
        /// <param name="refRequestedValue">New AllowRotate value</param>
        /// <returns>Indicates if the change to AllowRotate must be applied</returns>
        protected virtual bool ValidateAllowRotateChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Find if a change in AllowResize must be applied
        /// </summary>
        /// <param name="refOldValue">Old AllowResize value</param>
        /// <param name="refRequestedValue">New AllowResize value</param>
        /// <returns>Indicates if the change to AllowResize must be applied</returns>
        protected virtual bool ValidateAllowResizeChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Find if a change in AllowTranslate must be applied
        /// </summary>
        /// <param name="refOldValue">Old AllowTranslate value</param>
        /// <param name="refRequestedValue">New AllowTranslate value</param>
        /// <returns>Indicates if the change to AllowTranslate must be applied</returns>
        protected virtual bool ValidateAllowTranslateChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Find if a change in ShowMaximizeButton must be applied
        /// </summary>
        /// <param name="refOldValue">Old ShowMaximizeButton value</param>
        /// <param name="refRequestedValue">New ShowMaximizeButton value</param>
        /// <returns>Indicates if the change to ShowMaximizeButton must be applied</returns>
        protected virtual bool ValidateShowMaximizeButtonChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Find if a change in ShowCloseButton must be applied
        /// </summary>
        /// <param name="refOldValue">Old ShowCloseButton value</param>
        /// <param name="refRequestedValue">New ShowCloseButton value</param>
        /// <returns>Indicates if the change to ShowCloseButton must be applied</returns>
        protected virtual bool ValidateShowCloseButtonChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Find if a change in InitialViewState must be applied
        /// </summary>
        /// <param name="refOldValue">Old InitialViewState value</param>
        /// <param name="refRequestedValue">New InitialViewState value</param>
        /// <returns>Indicates if the change to InitialViewState must be applied</returns>
        protected virtual bool ValidateInitialViewStateChange(ScatterViewInitialViewStates refOldValue, ScatterViewInitialViewStates refRequestedValue)
        {
            // Accepts a change only when the value actually changes and the target is Minimized,
            // Maximized or Normal. Any other enum value is silently ignored: no field update, no
            // handler call, no notification.
            if (refOldValue != refRequestedValue)
            {
                if (refRequestedValue == ScatterViewInitialViewStates.Minimized ||
                    refRequestedValue == ScatterViewInitialViewStates.Maximized ||
                    refRequestedValue == ScatterViewInitialViewStates.Normal)
                {
                    return true;
                }
            }
            // Reached for both duplicate values and unsupported states, so callers cannot tell the
            // two apart.
            return false;
        }

        /// <summary>
        /// Find if a change in MinimizedX must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizedX value</param>
        /// <param name="refRequestedValue">New MinimizedX value</param>
        /// <returns>Indicates if the change to MinimizedX must be applied</returns>
        protected virtual bool ValidateMinimizedXChange(double refOldValue, double refRequestedValue)
        {
            // Not used by the MinimizedX setter, which calls ValidateXChange.
            return !(refOldValue.Equal(refRequestedValue));
        }

        /// <summary>
        /// Find if a change in MinimizedY must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizedY value</param>
        /// <param name="refRequestedValue">New MinimizedY value</param>
        /// <returns>Indicates if the change to MinimizedY must be applied</returns>
        protected virtual bool ValidateMinimizedYChange(double refOldValue, double refRequestedValue)
        {
            return !(refOldValue.Equal(refRequestedValue));
        }

        /// <summary>
        /// Find if a change in MinimizedWidth must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizedWidth value</param>
        /// <param name="refRequestedValue">New MinimizedWidth value</param>
        /// <returns>Indicates if the change to MinimizedWidth must be applied</returns>
        protected virtual bool ValidateMinimizedWidthChange(double refOldValue, double refRequestedValue)
        {
            // Passes 1 to Equal, unlike the X, Y and orientation checks.
            return !(refOldValue.Equal(refRequestedValue, 1));
        }

        /// <summary>
        /// Find if a change in MinimizedHeight must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizedHeight value</param>
        /// <param name="refRequestedValue">New MinimizedHeight value</param>
        /// <returns>Indicates if the change to MinimizedHeight must be applied</returns>
        protected virtual bool ValidateMinimizedHeightChange(double refOldValue, double refRequestedValue)
        {
            return !(refOldValue.Equal(refRequestedValue, 1));
        }

        /// <summary>
        /// Find if a change in MinimizedOrientation must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizedOrientation value</param>
        /// <param name="refRequestedValue">New MinimizedOrientation value</param>
        /// <returns>Indicates if the change to MinimizedOrientation must be applied</returns>
        protected virtual bool ValidateMinimizedOrientationChange(double refOldValue, double refRequestedValue)
        {
            return !(refOldValue.Equal(refRequestedValue));
        }

        /// <summary>
        /// Find if a change in MinimizedImage must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizedImage value</param>
        /// <param name="refRequestedValue">New MinimizedImage value</param>
        /// <returns>Indicates if the change to MinimizedImage must be applied</returns>
        protected virtual bool ValidateMinimizedImageChange(Uri refOldValue, Uri refRequestedValue)
        {
            // The Uri is compared with its != operator, so a null value against a non-null value
            // counts as a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Find if a change in MinimizedPressedImage must be applied
        /// </summary>
        /// <param name="refOldValue">Old MinimizedPressedImage value</param>
        /// <param name="refRequestedValue">New MinimizedPressedImage value</param>
        /// <returns>Indicates if the change to MinimizedPressedImage must be applied</returns>
        protected virtual bool ValidateMinimizedPressedImageChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizePosition has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizePosition value</param>
        /// <param name="refNewValue">New MinimizePosition value</param>
        protected virtual void HandleMinimizePositionChanged(MinimizePositions refOldValue, MinimizePositions refNewValue)
        {
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizedX has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizedX value</param>
        /// <param name="refNewValue">New MinimizedX value</param>
        protected virtual void HandleMinimizedXChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizedY has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizedY value</param>
        /// <param name="refNewValue">New MinimizedY value</param>
        protected virtual void HandleMinimizedYChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizedWidth has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizedWidth value</param>
        /// <param name="refNewValue">New MinimizedWidth value</param>
        protected virtual void HandleMinimizedWidthChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizedHeight has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizedHeight value</param>
        /// <param name="refNewValue">New MinimizedHeight value</param>
        protected virtual void HandleMinimizedHeightChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizedOrientation has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizedOrientation value</param>
        /// <param name="refNewValue">New MinimizedOrientation value</param>
        protected virtual void HandleMinimizedOrientationChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizedImage has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizedImage value</param>
        /// <param name="refNewValue">New MinimizedImage value</param>
        protected virtual void HandleMinimizedImageChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Take specific actions that must be taken when MinimizedPressedImage has changed
        /// </summary>
        /// <param name="refOldValue">Old MinimizedPressedImage value</param>
        /// <param name="refNewValue">New MinimizedPressedImage value</param>
        protected virtual void HandleMinimizedPressedImageChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Take specific actions that must be taken when AllowMoveWhenMinimized has changed
        /// </summary>
        /// <param name="refOldValue">Old AllowMoveWhenMinimized value</param>
        /// <param name="refNewValue">New AllowMoveWhenMinimized value</param>
        protected virtual void HandleAllowMoveWhenMinimizedChanged(bool refOldValue, bool refNewValue)
        {
        }
        /// <summary>
        /// Take specific actions that must be taken when AllowRotate has changed
        /// </summary>
        /// <param name="refOldValue">Old AllowRotate value</param>
        /// <param name="refNewValue">New AllowRotate value</param>
        protected virtual void HandleAllowRotateChanged(bool refOldValue, bool refNewValue)
        {
        }
        /// <summary>
        /// Take specific actions that must be taken when AllowResize has changed
        /// </summary>
        /// <param name="refOldValue">Old AllowResize value</param>
        /// <param name="refNewValue">New AllowResize value</param>
        protected virtual void HandleAllowResizeChanged(bool refOldValue, bool refNewValue)
        {
        }
        /// <summary>
        /// Take specific actions that must be taken when AllowTranslate has changed
        /// </summary>
        /// <param name="refOldValue">Old AllowTranslate value</param>
        /// <param name="refNewValue">New AllowTranslate value</param>
        protected virtual void HandleAllowTranslateChanged(bool refOldValue, bool refNewValue)
        {
        }
        /// <summary>
        /// Take specific actions that must be taken when ShowMaximizeButton has changed
        /// </summary>
        /// <param name="refOldValue">Old ShowMaximizeButton value</param>
        /// <param name="refNewValue">New ShowMaximizeButton value</param>
        protected virtual void HandleShowMaximizeButtonChanged(bool refOldValue, bool refNewValue)
        {
        }
        /// <summary>
        /// Take specific actions that must be taken when ShowCloseButton has changed
        /// </summary>
        /// <param name="refOldValue">Old ShowCloseButton value</param>
        /// <param name="refNewValue">New ShowCloseButton value</param>
        protected virtual void HandleShowCloseButtonChanged(bool refOldValue, bool refNewValue)
        {
        }
        /// <summary>
        /// Take specific actions that must be taken when InitialViewState has changed
        /// </summary>
        /// <param name="refOldValue">Old InitialViewState value</param>
        /// <param name="refNewValue">New InitialViewState value</param>
        protected virtual void HandleInitialViewStateChanged(ScatterViewInitialViewStates refOldValue, ScatterViewInitialViewStates refNewValue)
        {
            // Recorded before any other step, so that ToggleMaximize and ToggleMinimize can return
            // to the state that was active before the latest change. Only changes that pass
            // ValidateInitialViewStateChange reach this point, so the stored value always differs
            // from the new one.
            m_refOldViewState = refOldValue;

            // user is currently moving/rotating/resizing this SVI: 
            // when switching to minimized state set Minimized properties to the current X,Y,H,W,O values
            if (refNewValue == ScatterViewInitialViewStates.Minimized &&
                (MinimizePosition == MinimizePositions.MinimizeToCurrentPosition
                 || (MinimizePosition == MinimizePositions.MinimizeToInitialPosition
                     && refOldValue != ScatterViewInitialViewStates.Maximized
                     && m_refRuntimeSvc != null && m_refRuntimeSvc.IsInDesignMode)))
            {
                // Each assignment goes through its property setter, so it raises its own change
                // notification and event. If the value is equal, the setter raises nothing.
                MinimizedX = X;
                MinimizedY = Y;
                MinimizedOrientation = Orientation;
            }
        }

        /// <summary>
        /// Handle changes in the services locator instance
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            // The base handler runs first so that base-class state follows the new locator before
            // this class resolves its own service.
            base.HandleServicesLocatorChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // The runtime service is optional. Without it, m_refRuntimeSvc stays unresolved
                // and the design-mode branch in HandleInitialViewStateChanged is not taken.
                if (refNewValue.HasService<IIFWRuntimeService>())
                {
                    m_refRuntimeSvc = refNewValue.Resolve<IIFWRuntimeService>();
                }
            }
            else
            {
                // A cleared locator drops the runtime service so it is not used after the locator
                // goes away.
                m_refRuntimeSvc = null;
            }
        }

        #endregion // Handlers

        #region Methods

        /// <summary>
        /// Get the old view state
        /// </summary>
        /// <returns>Returns the old view state</returns>
        public ScatterViewInitialViewStates GetOldViewState()
        {
            // Returns the state that was active before the latest accepted InitialViewState
            // change. It holds the default enum value until the first change.
            return m_refOldViewState;
        }

        #region Maximize

        /// <summary>
        /// Maximize this asset
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "InitialViewState", "X", "Y", "Width", "Height" })]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Maximize", Description = "Maximize this asset.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Maximize this asset.")]
        public void Maximize(
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.3)]
            double dDuration,

            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            IFWTweeningTypes eTweeningTypes,

            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            long nRunningCount,

            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            double dDelayBeforeRepeat,

            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            bool bResetAtEnd)
        {
            // Check visibility (Visible)
            if (IsVisible)
            {
                // The state is set only inside the end-of-animation delegate. InitialViewState
                // therefore keeps its old value while the animation runs, and it never changes if
                // no view handles MaximizeAnimationRequested. Durations are converted to ticks;
                // the default 0.3 s gives 3,000,000 ticks. TimeSpan.FromSeconds throws for NaN or
                // for values outside the TimeSpan range.
                RaiseMaximizeAnimationRequested(
                    TimeSpan.FromSeconds(dDuration).Ticks,
                    nRunningCount,
                    TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                    bResetAtEnd,
                    eTweeningTypes,
                    eRepeatBehavior,
                    () =>
                    {
                        // Setting the property here runs validation and
                        // HandleInitialViewStateChanged, which records the old state used by the
                        // toggle methods.
                        InitialViewState = ScatterViewInitialViewStates.Maximized;
                    });
            }
            else
            {
                // An invisible asset is left as it is, and nothing is raised; the call is only
                // logged.
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "We don't maximize the asset because it is not visible.",
                    IFWLogPriority.Medium);
            }
        }

        #endregion // Maximize

        #region Minimize

        /// <summary>
        /// Minimize this asset
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "InitialViewState", "X", "Y", "Width", "Height" })]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Minimize", Description = "Minimize this asset.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Minimize this asset.")]
        public void Minimize(
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.3)]
            double dDuration,

            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            IFWTweeningTypes eTweeningTypes,

            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            long nRunningCount,

            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            double dDelayBeforeRepeat,

            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            bool bResetAtEnd)
        {
            // Check visibility (Visible)
            if (IsVisible)
            {
                // As with Maximize, Minimized is applied only when the view invokes the end
                // delegate. Without a subscriber to MinimizeAnimationRequested, the state stays
                // unchanged.
                RaiseMinimizeAnimationRequested(
                    TimeSpan.FromSeconds(dDuration).Ticks,
                    nRunningCount,
                    TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                    bResetAtEnd,
                    eTweeningTypes,
                    eRepeatBehavior,
                    () =>
                    {
                        // The transition into Minimized is what may copy X, Y and Orientation into
                        // the minimized values in HandleInitialViewStateChanged.
                        InitialViewState = ScatterViewInitialViewStates.Minimized;
                    });
            }
            else
            {
                // Same rule as Maximize: nothing is raised for an invisible asset.
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "We don't minimize the asset because it is not visible.",
                    IFWLogPriority.Medium);
            }
        }

        #endregion // Minimize

        #region ToggleMaximize

        /// <summary>
        /// Switch this item from maximized to last known non-maximized state.
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "InitialViewState", "X", "Y", "Width", "Height" })]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Toggle maximize", Description = "Switch between this item’s maximized state and its latest non-maximized state.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Switch between this item’s maximized state and its latest non-maximized state.")]
        public void ToggleMaximize(
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.3)]
            double dDuration,

            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            IFWTweeningTypes eTweeningTypes,

            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            long nRunningCount,

            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            double dDelayBeforeRepeat,

            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            bool bResetAtEnd)
        {
            // Check visibility (Visible)
            if (IsVisible)
            {
                // If currently not maximized
                if (InitialViewState != ScatterViewInitialViewStates.Maximized)
                {
                    // Any state other than Maximized, including Minimized, animates straight to
                    // maximized.
                    RaiseMaximizeAnimationRequested(
                        TimeSpan.FromSeconds(dDuration).Ticks,
                        nRunningCount,
                        TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                        bResetAtEnd,
                        eTweeningTypes,
                        eRepeatBehavior,
                        () =>
                        {
                            InitialViewState = ScatterViewInitialViewStates.Maximized;
                        });
                }
                else // Currently maximized. Restore the previous state.
                {
                    // Restores whichever state was left just before the asset was maximized, using
                    // m_refOldViewState as recorded by HandleInitialViewStateChanged. A value with
                    // no case here raises no animation, and InitialViewState stays Maximized.
                    switch (m_refOldViewState)
                    {
                        case ScatterViewInitialViewStates.Minimized:
                            RaiseMinimizeAnimationRequested(
                                TimeSpan.FromSeconds(dDuration).Ticks,
                                nRunningCount,
                                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                                bResetAtEnd,
                                eTweeningTypes,
                                eRepeatBehavior,
                                () =>
                                {
                                    InitialViewState = ScatterViewInitialViewStates.Minimized;
                                });
                            break;
                        case ScatterViewInitialViewStates.Normal:
                        // The old state can only be Maximized if the state was set to Maximized
                        // twice in a row, and ValidateInitialViewStateChange rejects that. The
                        // case still maps it to Normal so the toggle always leaves the maximized
                        // state when it can.
                        case ScatterViewInitialViewStates.Maximized:
                            RaiseGoToNormalAnimationRequested(
                                TimeSpan.FromSeconds(dDuration).Ticks,
                                nRunningCount,
                                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                                bResetAtEnd,
                                eTweeningTypes,
                                eRepeatBehavior,
                                () =>
                                {
                                    InitialViewState = ScatterViewInitialViewStates.Normal;
                                });
                            break;
                    }
                }
            }
            else
            {
                // Invisible assets are not toggled; only a warning is logged.
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "We don't toggle maximize the asset because it is not visible.",
                    IFWLogPriority.Medium);
            }
        }

        #endregion // ToggleMaximize

        #region ToggleMinimize

        /// <summary>
        /// Switch this item from minimized to last known non-minimized state.
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "InitialViewState", "X", "Y", "Width", "Height" })]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Toggle minimize", Description = "Switch between this item’s minimized state and its latest non-minimized state.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Switch between this item’s minimized state and its latest non-minimized state.")]
        public void ToggleMinimize(
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.3)]
            double dDuration,

            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            IFWTweeningTypes eTweeningTypes,

            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            long nRunningCount,

            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            double dDelayBeforeRepeat,

            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            bool bResetAtEnd)
        {
            // Check visibility (Visible)
            if (IsVisible)
            {
                // If currently not minimized
                if (InitialViewState != ScatterViewInitialViewStates.Minimized)
                {
                    // Any state other than Minimized, including Maximized, animates straight to
                    // minimized.
                    RaiseMinimizeAnimationRequested(
                        TimeSpan.FromSeconds(dDuration).Ticks,
                        nRunningCount,
                        TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                        bResetAtEnd,
                        eTweeningTypes,
                        eRepeatBehavior,
                        () =>
                        {
                            InitialViewState = ScatterViewInitialViewStates.Minimized;
                        });
                }
                else // Currently minimized. Restore maximized or not maximized state.
                {
                    // Mirrors ToggleMaximize: the previous state decides whether the asset leaves
                    // minimized towards maximized or towards normal. A value with no case raises
                    // no animation, and InitialViewState stays Minimized.
                    switch (m_refOldViewState)
                    {
                        case ScatterViewInitialViewStates.Maximized:
                            RaiseMaximizeAnimationRequested(
                                TimeSpan.FromSeconds(dDuration).Ticks,
                                nRunningCount,
                                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                                bResetAtEnd,
                                eTweeningTypes,
                                eRepeatBehavior,
                                () =>
                                {
                                    InitialViewState = ScatterViewInitialViewStates.Maximized;
                                });
                            break;
                        case ScatterViewInitialViewStates.Normal:
                        // Routed to Normal so the toggle never re-minimizes an asset that is
                        // already minimized.
                        case ScatterViewInitialViewStates.Minimized:
                            RaiseGoToNormalAnimationRequested(
                                TimeSpan.FromSeconds(dDuration).Ticks,
                                nRunningCount,
                                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                                bResetAtEnd,
                                eTweeningTypes,
                                eRepeatBehavior,
                                () =>
                                {
                                    InitialViewState = ScatterViewInitialViewStates.Normal;
                                });
                            break;
                    }
                }
            }
            else
            {
                // Invisible assets are not toggled; only a warning is logged.
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "We don't toggle minimize the asset because it is not visible.",
                    IFWLogPriority.Medium);
            }
        }

        #endregion // ToggleMinimize

        #region GoToNormal

        /// <summary>
        /// Resize asset to normal state.
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "InitialViewState", "X", "Y", "Width", "Height" })]
        [IFWComposer(Category = "Container", SubCategory = "Minimize / Maximize", Family = " ",
            DisplayedName = "Normal", Description = "Resize asset to its normal state.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Resize asset to its normal state.")]
        public void GoToNormal(
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.3)]
            double dDuration,

            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            IFWTweeningTypes eTweeningTypes,

            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            long nRunningCount,

            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            double dDelayBeforeRepeat,

            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            bool bResetAtEnd)
        {
            // Unlike Maximize, Minimize and the toggles, this runs without checking IsVisible.
            // Normal is applied only when the view calls the end delegate. Requesting Normal while
            // already Normal is rejected by the validation and changes nothing.
            RaiseGoToNormalAnimationRequested(
                TimeSpan.FromSeconds(dDuration).Ticks,
                nRunningCount,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd,
                eTweeningTypes,
                eRepeatBehavior,
                () =>
                {
                    // Goes through the setter, so if the asset was Minimized or Maximized, that
                    // state is recorded as the old view state.
                    InitialViewState = ScatterViewInitialViewStates.Normal;
                }
                );
        }

        #endregion // GoToNormal

        #endregion // Methods
    }
}
