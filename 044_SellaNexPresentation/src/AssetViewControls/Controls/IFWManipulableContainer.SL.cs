/*
 * Hosts content in a WPF ContentControl that can be dragged with touch or the left mouse button
 * and that runs an open/close lifecycle tied to visual states in its template. The CloseState
 * dependency property is the central state: its coercion keeps it Opened while IsClosable is
 * false, and each accepted change goes through ManageCloseState, which sets the four read-only
 * flags, raises the matching routed event and may raise the Opened or Closed command. Visual state
 * groups found in OnApplyTemplate write back into CloseState as their states change, with
 * m_bIsUserActionEnabled marking those writes so ManageCloseState does not drive the visual state
 * a second time. An animated Close first slides the control's render offset back to zero over 400
 * ms and only then enters the Closed visual state. Touch and mouse input both funnel into shared
 * handlers that capture the device, feed MultitouchGestureManager and keep IsActive true while any
 * capture remains.
 */
namespace SellaNex.Presentation.AssetViewControls.Controls
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Xaml;
    using SellaNex.Common;
    using SellaNex.Events;
    using SellaNex.Helpers;
    using SellaNex.Input;
    using SellaNex.Interfaces;
    using SellaNex.Interfaces.Closable;
    using SellaNex.MGRE.Gestures;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Style;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.ViewModel;
    using SellaNex.Presentation.Visuals.Common;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.Styles.Strato.Controls;
    using System.ComponentModel;
    using Microsoft.Surface.Presentation.Input;
    using SellaNex.Assets.Features.AssetViews;
    using SellaNex.Presentation.Model.Services;
    using SellaNex.Commands;

    #endregion Namespaces

    /// <summary>
    /// This class defines a container which displays its content and allows it to be moved and closed.
    /// The multitouch capacity is added so as to all multi-touched input can be processed.
    /// </summary>
    public class IFWManipulableContainer : ContentControl, IDisposable, IIFWClosable, IIFWServicesClient
    {
        /// <summary>
        /// Holds the transition flag last passed to Open or Close. OnCloseVisualStateChanging reads
        /// it to decide whether the transient Opening and Closing states are reported.
        /// ManageCloseState clears it when it snaps to Closed without animation.
        /// </summary>
        private bool m_bUseTransitions;
        /// <summary>
        /// Non-null only while the closing slide animation runs. Close returns early while it is
        /// set, so a second animated close cannot start a competing animation.
        /// OnTranslateStoryboardCompleted sets it back to null.
        /// </summary>
        private Storyboard m_refTranslatePositionStoryboard;
        /// <summary>
        /// Template group for the Closable and NotClosable states. It is kept so OnApplyTemplate
        /// can detach its handler before a new template is applied.
        /// </summary>
        private VisualStateGroup m_refClosableStatesGroup;
        /// <summary>
        /// Template group for the Opened and Closed states. Its Changing and Changed events feed
        /// CloseState. It is kept so the handlers can be detached on re-templating.
        /// </summary>
        private VisualStateGroup m_refCloseStatesGroup;
        private IFWStratoImageButton m_refCloseButton;
        /// <summary>
        /// True only inside the visual-state callbacks while they assign CloseState. It tells
        /// ManageCloseState that the visual state has already moved, so calling Open, Close or
        /// GoToState again is not needed. Without it, each state change would start a further
        /// visual transition from inside the callback that reported it.
        /// </summary>
        protected bool m_bIsUserActionEnabled = false;

        #region Properties

        #region IsOpening

        /// <summary>
        /// Identifies the IsOpening dependency property
        /// </summary>
        private static readonly DependencyPropertyKey IsOpeningPropertyKey = DependencyProperty.RegisterReadOnly("IsOpening", typeof(bool), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Public identifier taken from the private key. Outside code can read and bind it, but
        /// only this class and subclasses can write it, through SetIsOpening.
        /// </summary>
        public static readonly DependencyProperty IsOpeningProperty = IsOpeningPropertyKey.DependencyProperty;

        /// <summary>
        /// True only while CloseState is Opening. ManageCloseState sets it together with the other
        /// three flags.
        /// </summary>
        public bool IsOpening
        {
            get
            {
                return (bool)GetValue(IsOpeningProperty);
            }
        }

        /// <summary>
        /// Writes through the private key because the property is registered read-only. A plain
        /// SetValue on IsOpeningProperty would throw.
        /// </summary>
        protected void SetIsOpening(bool value)
        {
            SetValue(IsOpeningPropertyKey, value);
        }

        #endregion IsOpening

        #region IsOpened

        /// <summary>
        /// Identifies the IsOpened dependency property
        /// </summary>
        private static readonly DependencyPropertyKey IsOpenedPropertyKey = DependencyProperty.RegisterReadOnly("IsOpened", typeof(bool), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Defaults to true, which matches CloseState's default of Opened, so the flags agree
        /// before any state change runs.
        /// </summary>
        public static readonly DependencyProperty IsOpenedProperty = IsOpenedPropertyKey.DependencyProperty;

        /// <summary>
        /// True only while CloseState is Opened. Together with IsClosable, it controls whether the
        /// Open command can execute.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return (bool)GetValue(IsOpenedProperty);
            }
        }

        /// <summary>
        /// Writes through the private key, which is needed for a read-only property.
        /// </summary>
        protected void SetIsOpened(bool value)
        {
            SetValue(IsOpenedPropertyKey, value);
        }

        #endregion IsOpened

        #region IsClosing

        /// <summary>
        /// Identifies the IsClosing dependency property
        /// </summary>
        private static readonly DependencyPropertyKey IsClosingPropertyKey = DependencyProperty.RegisterReadOnly("IsClosing", typeof(bool), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Public read-only identifier for the Closing flag.
        /// </summary>
        public static readonly DependencyProperty IsClosingProperty = IsClosingPropertyKey.DependencyProperty;

        /// <summary>
        /// True only while CloseState is Closing. Close checks it and returns early, so no second
        /// close can start during one already running.
        /// </summary>
        public bool IsClosing
        {
            get
            {
                return (bool)GetValue(IsClosingProperty);
            }
        }

        /// <summary>
        /// Writes through the private key, which is needed for a read-only property.
        /// </summary>
        protected void SetIsClosing(bool value)
        {
            SetValue(IsClosingPropertyKey, value);
        }

        #endregion IsClosing

        #region IsClosed

        /// <summary>
        /// Identifies the IsClosed dependency property
        /// </summary>
        private static readonly DependencyPropertyKey IsClosedPropertyKey = DependencyProperty.RegisterReadOnly("IsClosed", typeof(bool), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Public read-only identifier for the Closed flag.
        /// </summary>
        public static readonly DependencyProperty IsClosedProperty = IsClosedPropertyKey.DependencyProperty;

        /// <summary>
        /// True only while CloseState is Closed. Close returns early when it is set, and it
        /// disables the Close command.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return (bool)GetValue(IsClosedProperty);
            }
        }

        /// <summary>
        /// Writes through the private key, which is needed for a read-only property.
        /// </summary>
        protected void SetIsClosed(bool value)
        {
            SetValue(IsClosedPropertyKey, value);
        }

        #endregion IsClosed

        #region IsClosable

        /// <summary>
        /// Identifies the IsClosable dependency property
        /// </summary>
        public static readonly DependencyProperty IsClosableProperty = DependencyProperty.Register("IsClosable", typeof(bool), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(false, OnIsClosableChanged, CoerceIsClosable));

        /// <summary>
        /// Defaults to false. Until it is set to true, CoerceCloseStateValue forces every
        /// CloseState write to Opened, and both Open and Close commands report that they cannot
        /// execute.
        /// </summary>
        public bool IsClosable
        {
            get
            {
                return (bool)GetValue(IsClosableProperty);
            }
            set
            {
                SetValue(IsClosableProperty, value);
            }
        }

        /// <summary>
        /// Forwards the change to the instance virtual so subclasses can extend it.
        /// </summary>
        private static void OnIsClosableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWManipulableContainer c = (IFWManipulableContainer)d;
            c.OnIsClosableChanged(e); 
        }

        /// <summary>
        /// Moves the template to Closable or NotClosable, animating only once the control is
        /// loaded. Turning closability off while the control is Closed puts CloseState back to
        /// Opened, because that stored value is not re-coerced on its own. The requery afterwards
        /// makes the Open and Close commands re-evaluate, since both depend on this flag.
        /// </summary>
        protected virtual void OnIsClosableChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                VisualStateManager.GoToState(this, "Closable", this.IsLoaded);
            }
            else
            {
                VisualStateManager.GoToState(this, "NotClosable", this.IsLoaded);
                if(CloseState == IFWClosableState.Closed)
                    CloseState = IFWClosableState.Opened;
            }
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Static coercion entry point that delegates to the overridable instance method.
        /// </summary>
        public static object CoerceIsClosable(DependencyObject d, object baseValue)
        {
            IFWManipulableContainer c = (IFWManipulableContainer)d;
            return c.CoerceIsClosable(baseValue);
        }

        /// <summary>
        /// The base coercion accepts any value unchanged. Subclasses can override it to force the
        /// flag, for example to keep a container always closable.
        /// </summary>
        public virtual object CoerceIsClosable(object baseValue)
        {
            return baseValue;
        }

        #endregion IsClosable

        #region CloseState
        /// <summary>
        /// Identifies the CloseState dependency property
        /// </summary>
        public static readonly DependencyProperty CloseStateProperty = DependencyProperty.Register(
            "CloseState", typeof(IFWClosableState), typeof(IFWManipulableContainer),
            new FrameworkPropertyMetadata(IFWClosableState.Opened,
                new PropertyChangedCallback(OnCloseStateChanged),
                new CoerceValueCallback(CoerceCloseStateValue)));

        /// <summary>
        /// Writing this property is the programmatic way to open or close the container. Coercion
        /// can replace the written value, and ManageCloseState only runs when the effective value
        /// actually changes.
        /// </summary>
        public IFWClosableState CloseState
        {
            get { return (IFWClosableState)GetValue(CloseStateProperty); }
            set { SetValue(CloseStateProperty, value); }
        }

        /// <summary>
        /// Static callback that forwards to the instance virtual.
        /// </summary>
        private static void OnCloseStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWManipulableContainer c = d as IFWManipulableContainer;
            c.OnCloseStateChanged(e);
        }

        /// <summary>
        /// ManageCloseState runs before CloseStateChanged is raised, so handlers of that event
        /// already see the matching IsOpened/IsClosing/IsClosed flags. The requery refreshes the
        /// Open and Close commands.
        /// </summary>
        protected virtual void OnCloseStateChanged(DependencyPropertyChangedEventArgs e)
        {
            IFWClosableState eOldState = (IFWClosableState)e.OldValue;
            IFWClosableState eNewState = (IFWClosableState)e.NewValue;
            ManageCloseState(eNewState);
            RaiseCloseStateChangedEvent(eOldState, eNewState);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Coercion rules, checked in this order. When the control is not closable, the result is
        /// always Opened. When the control is loaded, a request for Opening while already Opened,
        /// or for Closing while already Closed, keeps the current state. For example, when a
        /// loaded, Opened control receives Opening from a transition, the value stays Opened and no
        /// change callback fires. Every other value passes through unchanged.
        /// </summary>
        private static object CoerceCloseStateValue(DependencyObject d, object value)
        {
            IFWClosableState eState = (IFWClosableState)value;
            IFWManipulableContainer c = d as IFWManipulableContainer;
            if (c == null)
            {
                return eState;
            }
            if (!c.IsClosable)
            {
                return IFWClosableState.Opened;
            }
            if ((eState == IFWClosableState.Opening && c.CloseState == IFWClosableState.Opened && c.IsLoaded) ||
                (eState == IFWClosableState.Closing && c.CloseState == IFWClosableState.Closed && c.IsLoaded))
            {
                return c.CloseState;
            }
            return eState;
        }
        #endregion CloseState

        #region OpenedCommand & OpenedCommandTarget

        /// <summary>
        /// Identifies the OpenedCommand dependency property
        /// </summary>
        public static readonly DependencyProperty OpenedCommandProperty = DependencyProperty.Register("OpenedCommand", typeof(ICommand), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Raised through IFWCommandHelper each time ManageCloseState handles the Opened state. The
        /// control itself is passed as the parameter, and OpenedCommandTarget as the target.
        /// </summary>
        public ICommand OpenedCommand
        {
            get
            {
                return (ICommand)GetValue(OpenedCommandProperty);
            }
            set
            {
                SetValue(OpenedCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the OpenedCommandTarget dependency property
        /// </summary>
        public static readonly DependencyProperty OpenedCommandTargetProperty = DependencyProperty.Register("OpenedCommandTarget", typeof(IInputElement), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Command target passed along when OpenedCommand is raised. When it is null, the control
        /// is passed as the target.
        /// </summary>
        public IInputElement OpenedCommandTarget
        {
            get
            {
                return (IInputElement)GetValue(OpenedCommandTargetProperty);
            }
            set
            {
                SetValue(OpenedCommandTargetProperty, value);
            }
        }
        #endregion OpenedCommand & OpenedCommandTarget

        #region ClosedCommand & ClosedCommandTarget
        /// <summary>
        /// Identifies the ClosedCommand dependency property
        /// </summary>
        public static readonly DependencyProperty ClosedCommandProperty = DependencyProperty.Register("ClosedCommand", typeof(ICommand), typeof(IFWManipulableContainer), new UIPropertyMetadata(null));

        /// <summary>
        /// Raised through IFWCommandHelper each time ManageCloseState handles the Closed state,
        /// with the control as the parameter.
        /// </summary>
        public ICommand ClosedCommand
        {
            get
            {
                return (ICommand)(GetValue(ClosedCommandProperty));
            }
            set
            {
                SetValue(ClosedCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ClosedCommandTarget dependency property
        /// </summary>
        public static readonly DependencyProperty ClosedCommandTargetProperty = DependencyProperty.Register("ClosedCommandTarget", typeof(IInputElement), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Command target passed along when ClosedCommand is raised.
        /// </summary>
        public IInputElement ClosedCommandTarget
        {
            get
            {
                return (IInputElement)GetValue(ClosedCommandTargetProperty);
            }
            set
            {
                SetValue(ClosedCommandTargetProperty, value);
            }
        }
        #endregion ClosedCommand & ClosedCommandTarget

        #region OpenButtonImage
        /// <summary>
        /// Identifies the OpenButtonImage dependency property
        /// </summary>
        public static readonly DependencyProperty OpenButtonImageProperty =
            DependencyProperty.Register("OpenButtonImage", typeof(Uri), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(null, OnOpenButtonImageChanged));

        /// <summary>
        /// Stores an image URI. Changes are only forwarded to OnOpenButtonImageChanged, which does
        /// nothing in this class.
        /// </summary>
        public Uri OpenButtonImage
        {
            get { return (Uri)GetValue(OpenButtonImageProperty); }
            set { SetValue(OpenButtonImageProperty, value); }
        }

        /// <summary>
        /// Reads the new value back from the control rather than from the event args, then hands
        /// the old and new values to the instance hook.
        /// </summary>
        private static void OnOpenButtonImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWManipulableContainer c = d as IFWManipulableContainer;
            Uri refOldOpenButtonImage = (Uri)e.OldValue;
            Uri refNewOpenButtonImage = c.OpenButtonImage;
            c.OnOpenButtonImageChanged(refOldOpenButtonImage, refNewOpenButtonImage);
        }

        /// <summary>
        /// Empty hook so that subclasses can react to the image change.
        /// </summary>
        protected virtual void OnOpenButtonImageChanged(Uri oldOpenButtonImage, Uri newOpenButtonImage)
        {
        }

        #endregion OpenButtonImage
        #region Display custom properties

        /// <summary>
        /// Identifies the DisplayButtonsFillColor dependency property
        /// </summary>
        public static readonly DependencyProperty DisplayButtonsFillColorProperty = DependencyProperty.Register("DisplayButtonsFillColor", typeof(IFWColor), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Display colour left null by default. Like the other display properties below, it has no
        /// logic here and is meant to be filled from style data or the template.
        /// </summary>
        public IFWColor DisplayButtonsFillColor
        {
            get
            {
                return (IFWColor)GetValue(DisplayButtonsFillColorProperty);
            }
            set
            {
                SetValue(DisplayButtonsFillColorProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DisplayButtonsOutlineColor dependency property
        /// </summary>
        public static readonly DependencyProperty DisplayButtonsOutlineColorProperty = DependencyProperty.Register("DisplayButtonsOutlineColor", typeof(IFWColor), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(null));

        public IFWColor DisplayButtonsOutlineColor
        {
            get
            {
                return (IFWColor)GetValue(DisplayButtonsOutlineColorProperty);
            }
            set
            {
                SetValue(DisplayButtonsOutlineColorProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DisplayButtonsPressedColor dependency property
        /// </summary>
        public static readonly DependencyProperty DisplayButtonsPressedColorProperty = DependencyProperty.Register("DisplayButtonsPressedColor", typeof(IFWColor), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(null));

        public IFWColor DisplayButtonsPressedColor
        {
            get
            {
                return (IFWColor)GetValue(DisplayButtonsPressedColorProperty);
            }
            set
            {
                SetValue(DisplayButtonsPressedColorProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DisplayButtonsRadius dependency property
        /// </summary>
        public static readonly DependencyProperty DisplayButtonsRadiusProperty = DependencyProperty.Register("DisplayButtonsRadius", typeof(double), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// The default must be written as 0.0, not 0, because WPF requires the metadata default to
        /// match the registered double type exactly.
        /// </summary>
        public double DisplayButtonsRadius
        {
            get
            {
                return (double)GetValue(DisplayButtonsRadiusProperty);
            }
            set
            {
                SetValue(DisplayButtonsRadiusProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DisplayButtonsShadow dependency property
        /// </summary>
        public static readonly DependencyProperty DisplayButtonsShadowProperty = DependencyProperty.Register("DisplayButtonsShadow", typeof(bool), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(false));

        public bool DisplayButtonsShadow
        {
            get
            {
                return (bool)GetValue(DisplayButtonsShadowProperty);
            }
            set
            {
                SetValue(DisplayButtonsShadowProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DisplayButtonsFlat dependency property
        /// </summary>
        public static readonly DependencyProperty DisplayButtonsFlatProperty = DependencyProperty.Register("DisplayButtonsFlat", typeof(bool), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(false));

        public bool DisplayButtonsFlat
        {
            get
            {
                return (bool)GetValue(DisplayButtonsFlatProperty);
            }
            set
            {
                SetValue(DisplayButtonsFlatProperty, value);
            }
        }

        #region CloseButtonIcon

        /// <summary>
        /// Identifies the CloseButtonIcon dependency property
        /// </summary>
        public static readonly DependencyProperty CloseButtonIconProperty = DependencyProperty.Register("CloseButtonIcon", typeof(Uri), typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// UpdateCloseButtonStyle lets a style property named "CloseButtonIcon" through its icon
        /// filter, and that name matches this property.
        /// </summary>
        public Uri CloseButtonIcon
        {
            get
            {
                return (Uri)(GetValue(CloseButtonIconProperty));
            }
            set
            {
                SetValue(CloseButtonIconProperty, value);
            }
        }

        #endregion CloseButtonIcon

        #endregion Display custom properties

        #endregion Properties

        #region Routed Events

        #region Opening

        /// <summary>
        /// Identifies the Opening routed event.
        /// </summary>
        public static readonly RoutedEvent OpeningEvent = EventManager.RegisterRoutedEvent("Opening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWManipulableContainer));

        /// <summary>
        /// Bubbling event raised whenever ManageCloseState enters Opening, so ancestors can observe
        /// it too.
        /// </summary>
        public event RoutedEventHandler Opening
        {
            add { AddHandler(OpeningEvent, value); }
            remove { RemoveHandler(OpeningEvent, value); }
        }

        /// <summary>
        /// Raises Opening with this control as the source and returns the args so callers can
        /// inspect them.
        /// </summary>
        protected RoutedEventArgs RaiseOpeningEvent()
        {
            return RaiseOpeningEvent(this);
        }

        /// <summary>
        /// Attached-style helper for adding an Opening handler to any element, typically an
        /// ancestor that listens for the bubbling event.
        /// </summary>
        public static void AddOpeningHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, OpeningEvent, handler);
        }

        public static void RemoveOpeningHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, OpeningEvent, handler);
        }

        /// <summary>
        /// Returns null and raises nothing when the target is null. Otherwise it builds fresh args
        /// for OpeningEvent and raises them on the target.
        /// </summary>
        internal static RoutedEventArgs RaiseOpeningEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs ref_args = new RoutedEventArgs()
            {
                RoutedEvent = IFWManipulableContainer.OpeningEvent
            };
            IFWRoutedEventHelper.RaiseEvent(target, ref_args);
            return ref_args;
        }

        #endregion Opening

        #region Opened

        /// <summary>
        /// Identifies the Opened routed event.
        /// </summary>
        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWManipulableContainer));

        /// <summary>
        /// Bubbling event raised each time ManageCloseState handles Opened, which includes the
        /// repeated calls from OnLoaded and OnApplyTemplate.
        /// </summary>
        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        protected RoutedEventArgs RaiseOpenedEvent()
        {
            return RaiseOpenedEvent(this);
        }

        public static void AddOpenedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, OpenedEvent, handler);
        }

        public static void RemoveOpenedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, OpenedEvent, handler);
        }

        /// <summary>
        /// Null target gives a null result and raises no event. Otherwise the new args are returned
        /// once raised.
        /// </summary>
        internal static RoutedEventArgs RaiseOpenedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs ref_args = new RoutedEventArgs()
            {
                RoutedEvent = IFWManipulableContainer.OpenedEvent
            };
            IFWRoutedEventHelper.RaiseEvent(target, ref_args);
            return ref_args;
        }

        #endregion Opened

        #region Closing

        /// <summary>
        /// Identifies the Closing routed event.
        /// </summary>
        public static readonly RoutedEvent ClosingEvent = EventManager.RegisterRoutedEvent("Closing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWManipulableContainer));

        /// <summary>
        /// Bubbling event raised each time ManageCloseState handles Closing.
        /// </summary>
        public event RoutedEventHandler Closing
        {
            add { AddHandler(ClosingEvent, value); }
            remove { RemoveHandler(ClosingEvent, value); }
        }

        protected RoutedEventArgs RaiseClosingEvent()
        {
            return RaiseClosingEvent(this);
        }

        public static void AddClosingHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, ClosingEvent, handler);
        }

        public static void RemoveClosingHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, ClosingEvent, handler);
        }

        /// <summary>
        /// Same pattern as the other raisers: a null target is ignored, and the args are returned
        /// after raising.
        /// </summary>
        internal static RoutedEventArgs RaiseClosingEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs ref_args = new RoutedEventArgs()
            {
                RoutedEvent = IFWManipulableContainer.ClosingEvent
            };
            IFWRoutedEventHelper.RaiseEvent(target, ref_args);
            return ref_args;
        }

        #endregion Closing

        #region Closed

        /// <summary>
        /// Identifies the Closed routed event.
        /// </summary>
        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWManipulableContainer));

        /// <summary>
        /// Bubbling event raised each time ManageCloseState handles Closed, just before
        /// ClosedCommand runs.
        /// </summary>
        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        protected RoutedEventArgs RaiseClosedEvent()
        {
            return RaiseClosedEvent(this);
        }

        public static void AddClosedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, ClosedEvent, handler);
        }

        public static void RemoveClosedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, ClosedEvent, handler);
        }

        /// <summary>
        /// Null target gives null. Otherwise the Closed args are raised on the target and returned.
        /// </summary>
        internal static RoutedEventArgs RaiseClosedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs ref_args = new RoutedEventArgs()
            {
                RoutedEvent = IFWManipulableContainer.ClosedEvent
            };
            IFWRoutedEventHelper.RaiseEvent(target, ref_args);
            return ref_args;
        }

        #endregion Closed

        #region CloseStateChanged

        /// <summary>
        /// Identifies the CloseStateChanged routed event.
        /// </summary>
        public static readonly RoutedEvent CloseStateChangedEvent = EventManager.RegisterRoutedEvent("CloseStateChanged", RoutingStrategy.Bubble, typeof(IFWClosableStateChangedRoutedEventHandler), typeof(IFWManipulableContainer));

        /// <summary>
        /// Carries both the previous and the new CloseState. It is raised only from
        /// OnCloseStateChanged, after the flags have been updated.
        /// </summary>
        public event IFWClosableStateChangedRoutedEventHandler CloseStateChanged
        {
            add { AddHandler(CloseStateChangedEvent, value); }
            remove { RemoveHandler(CloseStateChangedEvent, value); }
        }

        public static void AddCloseStateChangedHandler(DependencyObject element, IFWClosableStateChangedRoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, CloseStateChangedEvent, handler);
        }

        public static void RemoveCloseStateChangedHandler(DependencyObject element, IFWClosableStateChangedRoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, CloseStateChangedEvent, handler);
        }
        protected IFWClosableStateChangedRoutedEventArgs RaiseCloseStateChangedEvent(IFWClosableState eOldState, IFWClosableState eNewState)
        {
            return RaiseCloseStateChangedEvent(this, eOldState, eNewState);
        }

        /// <summary>
        /// Builds args with the old and new states and tags them with CloseStateChangedEvent before
        /// raising. A null target is ignored.
        /// </summary>
        internal static IFWClosableStateChangedRoutedEventArgs RaiseCloseStateChangedEvent(DependencyObject target, IFWClosableState eOldState, IFWClosableState eNewState)
        {
            if (target == null)
            {
                return null;
            }
            IFWClosableStateChangedRoutedEventArgs ref_args = new IFWClosableStateChangedRoutedEventArgs(eOldState, eNewState)
            {
                RoutedEvent = IFWManipulableContainer.CloseStateChangedEvent
            };
            IFWRoutedEventHelper.RaiseEvent(target, ref_args);
            return ref_args;
        }

        #endregion CloseStateChanged

        #endregion Routed Events

        /// <summary>
        /// Handler for the Open container command. It always asks for an animated opening.
        /// </summary>
        private void ExecuteOpen(object sender, ExecutedRoutedEventArgs e)
        {
            Open(true);
        }

        /// <summary>
        /// Handler for the Close container command. It always asks for an animated close, which
        /// slides the content home first when possible.
        /// </summary>
        private void ExecuteClose(object sender, ExecutedRoutedEventArgs e)
        {
            Close(true);
        }

        /// <summary>
        /// Enabled when the control is closable and not already fully Opened. This means it is also
        /// enabled during Opening, Closing and Closed.
        /// </summary>
        private void CanExecuteOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsClosable && !IsOpened;
        }

        /// <summary>
        /// Enabled when the control is closable and not fully Closed, which includes the Closing
        /// state.
        /// </summary>
        private void CanExecuteClose(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsClosable && !IsClosed;
        }

        /// <summary>
        /// Runs when the close state group starts a transition. Only when transitions are in use
        /// does it report the intermediate Opening or Closing state. With instant changes,
        /// CloseState jumps straight to the final value in OnCloseVisualStateChanged. The flag
        /// around the assignment stops ManageCloseState from calling Open or Close again for a
        /// change the visual state machine is already making.
        /// </summary>
        protected virtual void OnCloseVisualStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            m_bIsUserActionEnabled = true;
            if (m_bUseTransitions)
            {
                if (e.NewState.Name == "Opened")
                {
                    CloseState = IFWClosableState.Opening;
                }
                else if (e.NewState.Name == "Closed")
                {
                    CloseState = IFWClosableState.Closing;
                }
            }
            m_bIsUserActionEnabled = false;
        }

        /// <summary>
        /// Reports the final visual state as Opened or Closed. When the value equals the current
        /// one, for example Closed after ManageCloseState already snapped there, no change callback
        /// fires. States with other names are ignored.
        /// </summary>
        protected virtual void OnCloseVisualStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            m_bIsUserActionEnabled = true;
            if (e.NewState.Name == "Opened")
            {
                CloseState = IFWClosableState.Opened;
            }
            else if (e.NewState.Name == "Closed")
            {
                CloseState = IFWClosableState.Closed;
            }
            m_bIsUserActionEnabled = false;
        }

        /// <summary>
        /// Mirrors the template's Closable and NotClosable states back into IsClosable. The checks
        /// avoid writing a value that is already set, which would otherwise start another round
        /// through OnIsClosableChanged.
        /// </summary>
        protected virtual void OnClosableVisualStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState.Name == "Closable")
            {
                if (!IsClosable)
                {
                    IsClosable = true;
                }
            }
            else if (e.NewState.Name == "NotClosable")
            {
                if (IsClosable)
                {
                    IsClosable = false;
                }
            }
        }

        /// <summary>
        /// Makes exactly one of the four read-only flags true for the given state. Then, unless the
        /// change came from a visual-state callback, it drives the template to match. Each call
        /// raises the state's routed event, and Opened and Closed also raise their commands, so the
        /// calls from OnLoaded and OnApplyTemplate re-raise them for the current state.
        /// </summary>
        private void ManageCloseState(IFWClosableState refCloseState)
        {
            switch (refCloseState)
            {
                case IFWClosableState.Opened:
                    {
                        SetIsClosed(false);
                        SetIsOpened(true);
                        SetIsClosing(false);
                        SetIsOpening(false);
                        // A programmatic switch to Opened snaps the template to Opened without
                        // animation.
                        if (!m_bIsUserActionEnabled)
                        {
                            Open(false);
                        }
                        RaiseOpenedEvent();
                        IFWCommandHelper.RaiseCommand(OpenedCommand, this, this, OpenedCommandTarget);
                        break;
                    }
                case IFWClosableState.Opening:
                    {
                        SetIsClosed(false);
                        SetIsOpened(false);
                        SetIsClosing(false);
                        SetIsOpening(true);
                        // A programmatic switch to Opening starts an animated open.
                        if (!m_bIsUserActionEnabled)
                        {
                            Open(true);
                        }
                        RaiseOpeningEvent();
                        break;
                    }
                case IFWClosableState.Closing:
                    {
                        // Close is called before the flags are updated, because Close returns
                        // early when IsClosing is already true. Setting the flags first would stop
                        // the animation from ever starting.
                        if (!m_bIsUserActionEnabled)
                        {
                            Close(true);
                        }
                        SetIsClosed(false);
                        SetIsOpened(false);
                        SetIsClosing(true);
                        SetIsOpening(false);
                        RaiseClosingEvent();
                        break;
                    }
                case IFWClosableState.Closed:
                    {
                        SetIsClosed(true);
                        SetIsOpened(false);
                        SetIsClosing(false);
                        SetIsOpening(false);
                        // Snaps to the Closed visual state without animation and clears the
                        // transition flag. As a result, OnCloseVisualStateChanging reports no
                        // Closing step, and OnCloseVisualStateChanged writes back the Closed value
                        // already set.
                        if (!m_bIsUserActionEnabled)
                        {
                            m_bUseTransitions = false;
                            VisualStateManager.GoToState(this, "Closed", false);
                        }
                        RaiseClosedEvent();
                        IFWCommandHelper.RaiseCommand(ClosedCommand, this, this, ClosedCommandTarget);
                        break;
                    }
            }
        }

        /// <summary>
        /// Copies display style values from the current experience style onto this control. It does
        /// nothing when there is no locator or when either needed service is missing. A missing
        /// current style is logged as a high-priority error instead.
        /// </summary>
        private void UpdateCloseButtonStyle()
        {
            // Update the style of the close button according to the current style model
            if (ServicesLocator == null)
            {
                return;
            }
            else if (ServicesLocator.HasService<IPresentationModelService>()
                && ServicesLocator.HasService<IExperienceStylesService>())
            {
                // Get the services
                PresentationModel presentationModel = ServicesLocator.Resolve<IPresentationModelService>().PresentationModel;
                // Both the presentation model and the style lookup come from the services resolved
                // through ServicesLocator, so the result follows whichever locator is set at the
                // time.
                ExperienceStyleModel currentStyle = ServicesLocator.Resolve<IExperienceStylesService>().GetCurrentStyle(presentationModel);
                
                if (currentStyle != null)
                {
                    // Get the stylable props list
                    List<StylableProperty> stylablePropsList = ServicesLocator.Resolve<IExperienceStylesService>().GetStylablePropertiesForType(
                        StylablePropertyType.Display);

                    // Apply every stylable property defined in the style model
                    foreach (StylableProperty prop in stylablePropsList)
                    {
                        // Filter on display stylable properties. A non-icon property is applied
                        // unless it is named DisplayButtonsCheckedColor, and an icon property is
                        // applied only if it is CloseButtonIcon. For example, an icon property
                        // "CloseButtonIcon" passes, while any other icon property is skipped.
                        if ((!prop.IsIconProperty && prop.PropertyName != "DisplayButtonsCheckedColor") || prop.PropertyName == "CloseButtonIcon")
                        {
                            // Read prop from currentStyle model and set it
                            PropertyValueModel propValue = currentStyle.GetPropertyValue(prop.PropertyName, prop.PropertyType);

                            // When the style defines no value for a property, that property on the
                            // control is left as it is.
                            if (propValue != null)
                            {
                                PresentationHelper.SetPropertyFromPropertyValueModel(propValue, this, prop.PropertyName, null);
                            }
                        }
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "IFWManipulableContainer.UpdateCloseButtonStyle() : The default current style could not be found. Potential major side effects.", IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Refreshes the button style on every open, then records whether transitions are wanted
        /// and moves the template to Opened. There is no IsClosable check here. When the control is
        /// not closable, the CloseState writes from the visual-state callbacks are coerced to
        /// Opened anyway. The requery refreshes the Open and Close commands.
        /// </summary>
        public void Open(bool bUserTransition)
        {
            UpdateCloseButtonStyle();
            m_bUseTransitions = bUserTransition;
            VisualStateManager.GoToState(this, "Opened", bUserTransition);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Ignored when the control is not closable or is already Closed or Closing. An instant
        /// close goes straight to the Closed visual state. An animated close slides the content
        /// back to the origin first, and OnTranslateStoryboardCompleted then enters Closed.
        /// </summary>
        public void Close(bool bUserTransition)
        {
            if(!IsClosable || IsClosed || IsClosing)
                return;
            m_bUseTransitions = bUserTransition;
            if(bUserTransition)
            {
                // An animated close is already sliding the content, so this call is dropped.
                if (m_refTranslatePositionStoryboard != null)
                    return;
                // Only the translation parts of the current matrix, OffsetX and OffsetY, are
                // carried into the new TranslateTransform. The slide then animates that transform,
                // because the path used below addresses child 0 of a TransformGroup.
                MatrixTransform refMatrixTransform = RenderTransform as MatrixTransform;
                if (refMatrixTransform != null)
                {
                    TranslateTransform refTranslateTransform = new TranslateTransform();
                    refTranslateTransform.X = refMatrixTransform.Matrix.OffsetX;
                    refTranslateTransform.Y = refMatrixTransform.Matrix.OffsetY;
                    TransformGroup refTransformGroup = new TransformGroup();
                    refTransformGroup.Children.Add(refTranslateTransform);
                    RenderTransform = refTransformGroup;

                    // The storyboard lasts 400 ms, matching the last key frame. HoldEnd keeps the
                    // zero offset applied until the completion handler removes the storyboard.
                    m_refTranslatePositionStoryboard = new Storyboard();
                    m_refTranslatePositionStoryboard.Duration = TimeSpan.FromMilliseconds(400);
                    m_refTranslatePositionStoryboard.FillBehavior = FillBehavior.HoldEnd;
                    m_refTranslatePositionStoryboard.Completed += OnTranslateStoryboardCompleted;

                    DoubleAnimationUsingKeyFrames refTranslateHorizontalAnimation = new DoubleAnimationUsingKeyFrames();
                    // Two key frames per axis: the current offset at time zero, then 0 at 400 ms
                    // with a cubic ease-in-out. For example, an offset of (120, -40) slides to (0,
                    // 0).
                    refTranslateHorizontalAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(refMatrixTransform.Matrix.OffsetX, KeyTime.FromTimeSpan(TimeSpan.Zero), new CubicEase()));
                    refTranslateHorizontalAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400)), new CubicEase() { EasingMode = EasingMode.EaseInOut }));

                    DoubleAnimationUsingKeyFrames refTranslateVerticalAnimation = new DoubleAnimationUsingKeyFrames();
                    refTranslateVerticalAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(refMatrixTransform.Matrix.OffsetY, KeyTime.FromTimeSpan(TimeSpan.Zero), new CubicEase()));
                    refTranslateVerticalAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400)), new CubicEase() { EasingMode = EasingMode.EaseInOut }));                    
                        

                    Storyboard.SetTarget(refTranslateHorizontalAnimation, this);
                    // Index 0 is the TranslateTransform inserted into the group above. If the
                    // render transform is replaced during the slide, the path no longer resolves.
                    Storyboard.SetTargetProperty(refTranslateHorizontalAnimation, new PropertyPath("(RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.X)"));

                    Storyboard.SetTarget(refTranslateVerticalAnimation, this);
                    Storyboard.SetTargetProperty(refTranslateVerticalAnimation, new PropertyPath("(RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.Y)"));

                    m_refTranslatePositionStoryboard.Children.Add(refTranslateHorizontalAnimation);
                    m_refTranslatePositionStoryboard.Children.Add(refTranslateVerticalAnimation);
                    // Starts the storyboard as controllable, which is required for the later
                    // Remove(this) call in the completion handler to take effect.
                    m_refTranslatePositionStoryboard.Begin(this, true);
                    return;
                }
            }
            else
            {
                VisualStateManager.GoToState(this, "Closed", false);
            }
        }

        /// <summary>
        /// Runs after the slide ends. It unhooks the handler, removes the held animation values,
        /// clears the storyboard field so a later animated close can run, and resets
        /// RenderTransform to an identity MatrixTransform, which matches the zero offset the slide
        /// ended on. Entering Closed with transitions then flows through OnCloseVisualStateChanging
        /// (Closing) and OnCloseVisualStateChanged (Closed).
        /// </summary>
        private void OnTranslateStoryboardCompleted(object sender, EventArgs eventArgs)
        {
            Storyboard refStoryboard = sender as Storyboard;
            if (refStoryboard != null)
            {
                refStoryboard.Completed -= OnTranslateStoryboardCompleted;
                refStoryboard.Remove(this);
            }
            m_refTranslatePositionStoryboard = null;
            RenderTransform = new MatrixTransform();
            VisualStateManager.GoToState(this, "Closed", true);
        }

        #region ServicesLocator

        /// <summary>
        /// Identifies the ServicesLocator dependency property
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWManipulableContainer),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnServicesLocatorChanged)));

        /// <summary>
        /// Source of the presentation and style services used by UpdateCloseButtonStyle. While it
        /// is null, styling is skipped.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Forwards the old locator and the new value read back from the control to the instance
        /// hook.
        /// </summary>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWManipulableContainer c = d as IFWManipulableContainer;
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = c.ServicesLocator;
            c.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Restyles as soon as a locator becomes available or is replaced.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            UpdateCloseButtonStyle();
        }

        #endregion ServicesLocator

        #region IsActive

        /// <summary>
        /// Identifies the IsActive dependency property
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(IFWManipulableContainer),
                    new FrameworkPropertyMetadata(false, OnIsActiveChanged));

        /// <summary>
        /// True while this control holds the mouse capture or at least one touch capture. It is set
        /// by the input handlers below.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Forwards the old value and the current value to the overridable hook.
        /// </summary>
        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWManipulableContainer c = d as IFWManipulableContainer;
            bool oldIsActive = (bool)e.OldValue;
            bool newIsActive = c.IsActive;
            c.OnIsActiveChanged(oldIsActive, newIsActive);
        }

        /// <summary>
        /// Empty hook so that subclasses can react when interaction starts or stops.
        /// </summary>
        protected virtual void OnIsActiveChanged(bool oldIsActive, bool newIsActive)
        {
        }

        #endregion IsActive

        #region ToolAssetView

        /// <summary>
        /// Identifies the ToolAssetView dependency property
        /// </summary>
        public static readonly DependencyProperty ToolAssetViewProperty =
            DependencyProperty.Register("ToolAssetView", typeof(IIFWToolAssetView), typeof(IFWManipulableContainer),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnToolAssetViewChanged))
                {
                    Inherits = false
                });

        /// <summary>
        /// Registered with Inherits set to false, so the value is not passed down to descendant
        /// elements.
        /// </summary>
        public IIFWToolAssetView ToolAssetView
        {
            get { return (IIFWToolAssetView)GetValue(ToolAssetViewProperty); }
            set { SetValue(ToolAssetViewProperty, value); }
        }

        /// <summary>
        /// Forwards the old value and the value read back from the control to the instance hook.
        /// </summary>
        private static void OnToolAssetViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWManipulableContainer c = d as IFWManipulableContainer;
            IIFWToolAssetView oldToolAssetView = (IIFWToolAssetView)e.OldValue;
            IIFWToolAssetView newToolAssetView = c.ToolAssetView;
            c.OnToolAssetViewChanged(oldToolAssetView, newToolAssetView);
        }

        /// <summary>
        /// Empty hook so that subclasses can react to a new tool asset view.
        /// </summary>
        protected virtual void OnToolAssetViewChanged(IIFWToolAssetView oldToolAssetView, IIFWToolAssetView newToolAssetView)
        {
        }

        #endregion ToolAssetView

        /// <summary>
        /// Makes WPF look up this type's own default style and template rather than the
        /// ContentControl one. The template supplies the state groups that OnApplyTemplate looks
        /// for.
        /// </summary>
        static IFWManipulableContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWManipulableContainer), new FrameworkPropertyMetadata(typeof(IFWManipulableContainer)));
        }

        /// <summary>
        /// In the designer, no command bindings or Loaded handler are attached, so commands and
        /// state syncing are inactive there.
        /// </summary>
        public IFWManipulableContainer()
            : base()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                PrepareManipulationCommandBindings();
                    
                this.CommandBindings.Add(new CommandBinding(IFWContainerCommands.Open, ExecuteOpen, CanExecuteOpen));
                this.CommandBindings.Add(new CommandBinding(IFWContainerCommands.Close, ExecuteClose, CanExecuteClose));
                this.Loaded += OnLoaded;
            }
        }


        /// <summary>
        /// Once loaded, the template is synced without animation. A closable control also re-runs
        /// ManageCloseState so the close visual state matches CloseState.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (IsClosable)
                {
                    VisualStateManager.GoToState(this, "Closable", false);
                    ManageCloseState(CloseState);
                }
                else
                {
                    VisualStateManager.GoToState(this, "NotClosable", false);
                }
            }
        }

        /// <summary>
        /// Routes the multitouch Translate gesture command to CommandTranslateHandler. Its
        /// CanExecute handler always allows it.
        /// </summary>
        protected void PrepareManipulationCommandBindings()
        {
            // Define multitouch manipulation gestures for the control
            CommandBinding refTranslateCommandBinding =
                new CommandBinding(MultitouchGestureCommands.Translate, CommandTranslateHandler, CommandCanExecuteHandler);
            
            this.CommandBindings.Add(refTranslateCommandBinding);
        }

        /// <summary>
        /// Handlers on the previous template's groups are detached before the new template is
        /// applied, so an old group cannot keep writing into this control. When a close state group
        /// is found, ManageCloseState runs with the current CloseState so the new template starts
        /// in the matching visual state.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (m_refCloseStatesGroup != null)
                {
                    m_refCloseStatesGroup.CurrentStateChanging -= OnCloseVisualStateChanging;
                    m_refCloseStatesGroup.CurrentStateChanged -= OnCloseVisualStateChanged;
                }

                if (m_refClosableStatesGroup != null)
                {
                    m_refClosableStatesGroup.CurrentStateChanged -= OnClosableVisualStateChanged;
                }

                base.OnApplyTemplate();

                m_refClosableStatesGroup = GetTemplateChild("ClosableStatesGroup") as VisualStateGroup;
                if (m_refClosableStatesGroup != null)
                {
                    m_refClosableStatesGroup.CurrentStateChanged += OnClosableVisualStateChanged;
                }

                m_refCloseStatesGroup = GetTemplateChild("CloseStatesGroup") as VisualStateGroup;
                if (m_refCloseStatesGroup != null)
                {
                    m_refCloseStatesGroup.CurrentStateChanging += OnCloseVisualStateChanging;
                    m_refCloseStatesGroup.CurrentStateChanged += OnCloseVisualStateChanged;
                    ManageCloseState(CloseState);
                }

                // Gesture management for this control is switched off here, and input instead
                // reaches MultitouchGestureManager through the explicit Process calls in the
                // device handlers below.
                MultitouchGestureManager.SetAreGesturesManaged(this, false);
            }
        }

        #region Input events handling

        #region Touch Events

        /// <summary>
        /// Each touch override runs the base behaviour first and then forwards the event to the
        /// shared device handler.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            OnInputDeviceDown(e);
        }

        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            OnGotInputDeviceCapture(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            OnInputDeviceMove(e);
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);
            OnLostInputDeviceCapture(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            OnInputDeviceUp(e);
        }

        #endregion Touch Events

        #region Mouse Events

        /// <summary>
        /// Only a left-button press from a real mouse is processed. Mouse events promoted from
        /// touch are skipped, so the same contact is not handled twice. The event is marked handled
        /// even when it is skipped, so it does not bubble to parents.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && e.MouseEventIsNotATouch())
            {
                OnInputDeviceDown(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Mouse capture gained from a touch-promoted event is ignored, since the touch path
        /// already handles it.
        /// </summary>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            if (e.MouseEventIsNotATouch())
            {
                OnGotInputDeviceCapture(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Drag moves are forwarded only while the left button is held and the event comes from a
        /// real mouse.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                OnInputDeviceMove(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Forwards loss of a real mouse capture and marks the event handled either way.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (e.MouseEventIsNotATouch())
            {
                OnLostInputDeviceCapture(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// A release of the left button from a real mouse ends the drag. The event is marked
        /// handled either way.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left && e.MouseEventIsNotATouch())
            {
                OnInputDeviceUp(e);
            }
            e.Handled = true;
        }

        #endregion Mouse Events

        #region Common device Events

        /// <summary>
        /// Captures the device on this control. The resulting GotCapture event is what starts
        /// gesture tracking.
        /// </summary>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Device.Capture(this);
            e.Handled = true;
        }

        /// <summary>
        /// Capture events bubble up from descendants, so this acts only when this control itself
        /// holds the capture. It then marks the control active and reports the contact to the
        /// gesture manager.
        /// </summary>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                IsActive = true;
                MultitouchGestureManager.ProcessTouchDown(this, e.Device);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Forwards moves only for devices captured by this control.
        /// </summary>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                MultitouchGestureManager.ProcessTouchMove(this, e.Device);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The OriginalSource check ignores capture losses that bubble up from descendants.
        /// IsActive is recomputed, so lifting one of two fingers leaves one touch captured and the
        /// control stays active.
        /// </summary>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                MultitouchGestureManager.ProcessTouchUp(this, e.Device);
                IsActive = this.TouchesCaptured.Count() != 0 ||
                           this.IsMouseCaptured;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releasing the capture raises LostCapture, which ends gesture tracking. IsActive is then
        /// recomputed from whatever captures remain.
        /// </summary>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            e.Device.Capture(null);
            IsActive = this.TouchesCaptured.Count() != 0 ||
                           this.IsMouseCaptured;
            e.Handled = true;
        }

        #endregion Common device Events

        #endregion Input events handling

        #region Gesture-based Commands

        /// <summary>
        /// Gesture commands bound here are always executable.
        /// </summary>
        protected virtual void CommandCanExecuteHandler(object sender, CanExecuteRoutedEventArgs eventArgs)
        {
            eventArgs.CanExecute = true;
        }

        /// <summary>
        /// Delegates the translation to MultitouchGestureCommands.ExecuteTranslate with true, then
        /// marks the command handled so it stops here.
        /// </summary>
        protected virtual void CommandTranslateHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            MultitouchGestureCommands.ExecuteTranslate(sender, eventArgs, true);
            eventArgs.Handled = true;
        }

        #endregion Gesture-based Commands

        #region IDisposable Methods

        /// <summary>
        /// Calls the DisposeGeneric extension and detaches the Loaded handler added in the
        /// constructor.
        /// </summary>
        public virtual void Dispose()
        {
            this.DisposeGeneric();
            this.Loaded -= OnLoaded;
        }

        #endregion
    }
}
