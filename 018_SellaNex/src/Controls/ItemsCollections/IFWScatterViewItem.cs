/*
 * Implements an item for a scatter canvas as a WPF ContentControl whose placement is held in
 * Center and Orientation and turned into a MatrixTransform on RenderTransform. When
 * RenderTransform changes from outside, the two values are read back from it, and two pairs of
 * flags stop each direction from echoing into the other. Touch and left-button mouse input capture
 * the device, mark the item active and feed MultitouchGestureManager, whose routed gesture
 * commands return a matrix that ComputeCenterAndOrientation turns back into Center and
 * Orientation. The close lifecycle runs through CloseState, four read-only flags and the
 * CloseStatesGroup visual states, with m_bIsUserActionEnabled telling writes made by visual-state
 * callbacks apart from direct ones. Pinning works the same way and blocks every gesture command,
 * while MeasureOverride, OnRenderSizeChanged and the Resize command derive and animate the item's
 * size within its min and max bounds.
 */
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Input;
using SellaNex.Interfaces;
using SellaNex.Interfaces.Closable;
using SellaNex.Interfaces.Pinnable;
using SellaNex.Maths;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Commands;
using SellaNex.MGRE.Gestures;
using SellaNex.Notifiers;
using System.Windows.Interactivity;
using SellaNex.Controls.ItemsCollections.Behaviors;
using static SellaNex.Common.IFWDelegates;

namespace SellaNex.Controls.ItemsCollections
{
  [TemplateVisualState(Name = "Closable", GroupName = "ClosableStatesGroup")]
  [TemplateVisualState(Name = "Pinnable", GroupName = "PinnableStatesGroup")]
  [TemplateVisualState(Name = "NotClosable", GroupName = "ClosableStatesGroup")]
  [TemplateVisualState(Name = "Opened", GroupName = "CloseStatesGroup")]
  [TemplateVisualState(Name = "Closed", GroupName = "CloseStatesGroup")]
  [TemplateVisualState(Name = "NotPinnable", GroupName = "PinnableStatesGroup")]
  public class IFWScatterViewItem : ContentControl, IIFWClosable, IDisposable, IIFWPinnable
  {
    #region Fields

    /// <summary>
    /// True only while OnCloseVisualStateChanging or OnCloseVisualStateChanged writes CloseState.
    /// ManageCloseState reads it to skip calling Open or Close, because the visual transition that
    /// produced the write is already running and starting it again would re-enter the state group.
    /// </summary>
    protected bool m_bIsUserActionEnabled;

    /// <summary>
    /// Visual state groups looked up by name in OnApplyTemplate. Keeping them lets a later template
    /// application detach the handlers from the old groups before it attaches handlers to the new
    /// ones.
    /// </summary>
    private VisualStateGroup m_refCloseStatesGroup;
    private VisualStateGroup m_refClosableStatesGroup;
    protected VisualStateGroup m_refPinnableStatesGroup;

    /// <summary>
    /// Action passed in a Tuple&lt;Size, Action&gt; Resize parameter. OnResizeStoryboardCompleted
    /// invokes it once, after the final size is applied, and then clears it.
    /// </summary>
    private Action m_refCallbackOnResizeCompleted;
    /// <summary>
    /// Set just before this class rebuilds RenderTransform itself (OnLoaded, OnCenterChanged,
    /// OnOrientationChanged). OnRenderTransformValueChanged then skips reading Center and
    /// Orientation back out of a transform that was just built from them, and clears both flags.
    /// </summary>
    private bool m_bHasCenterBeenSet;
    private bool m_bHasOrientationBeenSet;
    /// <summary>
    /// Set by OnRenderTransformValueChanged just before it writes Center or Orientation from the
    /// transform. The change callback sees the flag, does not rebuild the transform from the value
    /// it was derived from, and clears it.
    /// </summary>
    private bool m_bHasRenderTransformBeenSetCenterFlag;
    private bool m_bHasRenderTransformBeenSetOrientationFlag;
    /// <summary>
    /// Watches the RenderTransform property. It is created in the constructor and detached and
    /// disposed in Dispose.
    /// </summary>
    private IFWPropertyChangeNotifier m_refRenderTransformNotifier;
    /// <summary>
    /// Last bUserTransition passed to Open or Close. OnCloseVisualStateChanging reports the Opening
    /// or Closing state only when it is true.
    /// </summary>
    private bool m_bUseTransitions;
    /// <summary>
    /// Target size of the running resize animation. The storyboard uses FillBehavior.Stop, so its
    /// animated values vanish at the end, and OnResizeStoryboardCompleted writes these as local
    /// values instead.
    /// </summary>
    private double m_dNewWidth;
    private double m_dNewHeight;
    /// <summary>
    /// Resize storyboard in progress. It is null when none runs, and the completion handler uses
    /// that as its guard.
    /// </summary>
    private Storyboard m_refResizeStoryboard;
    /// <summary>
    /// Set by the ForceClose command. CoerceCloseStateValue reads it to let a Closed state through
    /// on an item whose IsClosable is false.
    /// </summary>
    private bool m_bIsForcingClose;

    protected CommandBinding m_cmdBindingTranslate;
    protected CommandBinding m_cmdBindingRotate;
    protected CommandBinding m_cmdBindingScale;
    protected CommandBinding m_cmdBindingResize;
    protected CommandBinding m_cmdBindingTranslateRotate;
    protected CommandBinding m_cmdBindingTranslateScale;
    protected CommandBinding m_cmdBindingTranslateResize;
    protected CommandBinding m_cmdBindingRotateScale;
    protected CommandBinding m_cmdBindingRotateResize;
    protected CommandBinding m_cmdBindingTranslateRotateScale;
    protected CommandBinding m_cmdBindingTranslateRotateResize;
    protected CommandBinding m_cmdBindingInteractionTechniqueRotateAndTranslate;

    /// <summary>
    /// Storyboard started by MoveTo that animates Center. m_dTargetX and m_dTargetY hold its end
    /// point, which OnMoveToAnimationCompleted writes as a local value.
    /// </summary>
    protected Storyboard m_stbMoveToAnimation;
    protected double m_dTargetX;
    protected double m_dTargetY;
    /// <summary>
    /// Inertia behavior cached on first use by CoerceCenterValueOverride. While none is found the
    /// field stays null, so the lookup is repeated on the next coercion.
    /// </summary>
    protected IFWScatterViewItemInertiaBehavior m_refInertiaBehavior;

    /// <summary>
    /// Size derived by MeasureOverride, or set by OnRenderSizeChanged when the item is enlarged to
    /// its minimum. It stays NaN until measured, and RequiredSize falls back to it for any unset
    /// Width or Height.
    /// </summary>
    protected Size m_refPreferredSize = new Size(double.NaN, double.NaN);
    /// <summary>
    /// Area, in parent coordinates, that CoerceCenterValueOverride clamps Center into.
    /// UpdateInternalMovingArea replaces it with MovingArea scaled by the parent size.
    /// </summary>
    protected Rect m_rctInternalMovingArea = new Rect(double.NegativeInfinity, double.NegativeInfinity, double.PositiveInfinity, double.PositiveInfinity);
    /// <summary>
    /// Last parent size given to UpdateInternalMovingArea. A change of MovingArea or CenterCoercer
    /// reuses it; before any call it is 0 by 0, which turns any MovingArea into an empty-sized
    /// rectangle at the origin.
    /// </summary>
    private Size m_refParentSize = new Size(0, 0);
    /// <summary>
    /// Center that the resize animation ends on. It is written as a local value together with the
    /// new Width and Height when the storyboard completes.
    /// </summary>
    private Point m_ptNewCenter = default(Point);

    #endregion Fields

    #region Scatter properties and events

    public static readonly RoutedEvent ActivatedEvent;
    public static readonly RoutedEvent DeactivatedEvent;
    public static readonly RoutedEvent ScatterManipulationCompletedEvent;
    public static readonly RoutedEvent ScatterManipulationDeltaEvent;
    public static readonly RoutedEvent ScatterManipulationStartedEvent;

    /// <summary>
    /// The read-only properties are registered in the static constructor, and only this class can
    /// write them through the private keys.
    /// </summary>
    public static readonly DependencyProperty ActualCenterProperty;
    private static readonly DependencyPropertyKey ActualCenterPropertyKey;
    public static readonly DependencyProperty ActualOrientationProperty;
    private static readonly DependencyPropertyKey ActualOrientationPropertyKey;
    public static readonly DependencyProperty ShadowVectorProperty;
    private static readonly DependencyPropertyKey ShadowVectorPropertyKey;
    public static readonly DependencyProperty AngularDecelerationRateProperty;
    public static readonly DependencyProperty CenterProperty;
    public static readonly DependencyProperty DecelerationRateProperty;
    public static readonly DependencyProperty IsActiveProperty;
    public static readonly DependencyProperty OrientationProperty;
    public static readonly DependencyProperty ShowsActivationEffectsProperty;
    public static readonly DependencyProperty StaysActiveProperty;
    public static readonly DependencyProperty ZIndexProperty;

    /// <summary>
    /// Raised by OnIsActiveChanged after every IsActive change outside design mode.
    /// </summary>
    public static readonly RoutedEvent IsActiveChangedEvent
      = EventManager.RegisterRoutedEvent(
        "IsActiveChanged", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

    /// <summary>
    /// Carries the old and new Center. OnCenterChanged raises it only once the item is loaded.
    /// </summary>
    public static readonly RoutedEvent CenterChangedEvent
      = EventManager.RegisterRoutedEvent(
        "CenterChanged", RoutingStrategy.Bubble,
        typeof(EventHandler<IFWGenericRoutedEventArgs<Point, Point>>),
        typeof(IFWScatterViewItem)
      );

    public static readonly RoutedEvent OrientationChangedEvent
      = EventManager.RegisterRoutedEvent(
        "OrientationChanged", RoutingStrategy.Bubble,
        typeof(EventHandler<IFWGenericRoutedEventArgs<double, double>>),
        typeof(IFWScatterViewItem)
      );

    #endregion Scatter properties and events

    #region Close

    #region IsOpening

    /// <summary>
    /// IsOpening, IsOpened, IsClosing and IsClosed mirror CloseState; ManageCloseState sets exactly
    /// one of them true for each state it handles.
    /// </summary>
    private static readonly DependencyPropertyKey IsOpeningPropertyKey
      = DependencyProperty.RegisterReadOnly(
        "IsOpening", typeof(bool), typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(false)
      );

    public static readonly DependencyProperty IsOpeningProperty
      = IsOpeningPropertyKey.DependencyProperty;

    public bool IsOpening
    {
      get
      {
        return (bool)GetValue(IsOpeningProperty);
      }
    }

    protected void SetIsOpening(bool value)
    {
      SetValue(IsOpeningPropertyKey, value);
    }

    #endregion IsOpening

    #region IsOpened

    /// <summary>
    /// The default of true agrees with the Opened default of CloseState, so the flags match before
    /// ManageCloseState first runs.
    /// </summary>
    private static readonly DependencyPropertyKey IsOpenedPropertyKey
      = DependencyProperty.RegisterReadOnly(
      "IsOpened", typeof(bool), typeof(IFWScatterViewItem),
      new FrameworkPropertyMetadata(true)
      );

    public static readonly DependencyProperty IsOpenedProperty
      = IsOpenedPropertyKey.DependencyProperty;

    public bool IsOpened
    {
      get
      {
        return (bool)GetValue(IsOpenedProperty);
      }
    }

    protected void SetIsOpened(bool value)
    {
      SetValue(IsOpenedPropertyKey, value);
    }

    #endregion IsOpened

    #region IsClosing

    private static readonly DependencyPropertyKey IsClosingPropertyKey
      = DependencyProperty.RegisterReadOnly(
        "IsClosing", typeof(bool), typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(false)
      );

    public static readonly DependencyProperty IsClosingProperty
      = IsClosingPropertyKey.DependencyProperty;

    public bool IsClosing
    {
      get
      {
        return (bool)GetValue(IsClosingProperty);
      }
    }

    protected void SetIsClosing(bool value)
    {
      SetValue(IsClosingPropertyKey, value);
    }

    #endregion IsClosing

    #region IsClosed

    private static readonly DependencyPropertyKey IsClosedPropertyKey
      = DependencyProperty.RegisterReadOnly(
      "IsClosed", typeof(bool), typeof(IFWScatterViewItem),
      new FrameworkPropertyMetadata(false)
      );

    public static readonly DependencyProperty IsClosedProperty
      = IsClosedPropertyKey.DependencyProperty;

    public bool IsClosed
    {
      get
      {
        return (bool)GetValue(IsClosedProperty);
      }
    }

    protected void SetIsClosed(bool value)
    {
      SetValue(IsClosedPropertyKey, value);
    }

    #endregion IsClosed

    #region IsClosable

    /// <summary>
    /// Coerced through the virtual CoerceIsClosable hook, and its change callback keeps the
    /// Closable and NotClosable visual states in step.
    /// </summary>
    public static readonly DependencyProperty IsClosableProperty
      = DependencyProperty.Register(
        "IsClosable", typeof(bool), typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(
          false,
          OnIsClosableChanged,
          CoerceIsClosable
        )
      );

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

    static private void OnIsClosableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var refIFWSV = (IFWScatterViewItem)d;

      refIFWSV.OnIsClosableChanged(e);
    }

    /// <summary>
    /// Passing IsLoaded as useTransitions makes changes before load jump straight to the state and
    /// animate only afterwards. The requery at the end makes the Open and Close commands
    /// re-evaluate CanExecute, since both depend on IsClosable.
    /// </summary>
    protected virtual void OnIsClosableChanged(DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue)
        VisualStateManager.GoToState(this, "Closable", IsLoaded);
      else
      {
        VisualStateManager.GoToState(this, "NotClosable", IsLoaded);

        // Writing Opened here passes coercion because the item is no longer closable, and
        // ManageCloseState then calls Open(false), so a closed item reappears at once when it
        // stops being closable.
        if (CloseState == IFWClosableState.Closed)
          CloseState = IFWClosableState.Opened;
      }

      CommandManager.InvalidateRequerySuggested();
    }

    static public object CoerceIsClosable(DependencyObject d, object baseValue)
    {
      var refIFWSV = (IFWScatterViewItem)d;

      return refIFWSV.CoerceIsClosable(baseValue);
    }

    /// <summary>
    /// Base implementation returns the value unchanged; subclasses may override it to veto or force
    /// IsClosable.
    /// </summary>
    public virtual object CoerceIsClosable(object baseValue)
    {
      return baseValue;
    }

    #endregion IsClosable

    #region CloseState

    /// <summary>
    /// Coerced by CoerceCloseStateValue, and each accepted change runs ManageCloseState before
    /// CloseStateChanged is raised.
    /// </summary>
    public static readonly DependencyProperty CloseStateProperty
      = DependencyProperty.Register(
        "CloseState", typeof(IFWClosableState), typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(
          IFWClosableState.Opened,
          OnCloseStateChanged,
          CoerceCloseStateValue
        )
      );

    public IFWClosableState CloseState
    {
      get
      {
        return (IFWClosableState)GetValue(CloseStateProperty);
      }

      set
      {
        SetValue(CloseStateProperty, value);
      }
    }

    static private void OnCloseStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var refIFWSV = (IFWScatterViewItem)d;

      refIFWSV.OnCloseStateChanged(e);
    }

    /// <summary>
    /// ManageCloseState runs first so the flags, visual state, state event and command are all in
    /// place before CloseStateChanged handlers see the transition; the requery refreshes Open and
    /// Close CanExecute, which read IsOpened and IsClosed.
    /// </summary>
    protected virtual void OnCloseStateChanged(DependencyPropertyChangedEventArgs e)
    {
      var oldCloseState = (IFWClosableState)e.OldValue;
      var newCloseState = (IFWClosableState)e.NewValue;

      ManageCloseState(newCloseState);
      RaiseCloseStateChangedEvent(oldCloseState, newCloseState);

      CommandManager.InvalidateRequerySuggested();
    }

    static private object CoerceCloseStateValue(DependencyObject d, object value)
    {
      var newValue = (IFWClosableState)value;
      var refIFWSV = d as IFWScatterViewItem;

      // An owner that is not an item gets the value back unchanged, since none of the checks below
      // can be made.
      if (refIFWSV == null)
        return newValue;

      // While the item is not closable, and no forced close is running, every requested value
      // becomes Opened. A Closed state can therefore be stored on a non-closable item only
      // through a forced close.
      if (!refIFWSV.IsClosable && !refIFWSV.m_bIsForcingClose)
        return IFWClosableState.Opened;
      else if ((newValue == IFWClosableState.Opening
             && refIFWSV.CloseState == IFWClosableState.Opened
             && refIFWSV.IsLoaded)
          || (newValue == IFWClosableState.Closing
             && refIFWSV.CloseState == IFWClosableState.Closed
             && refIFWSV.IsLoaded))
        return refIFWSV.CloseState;

      // Reaching here means none of the blocked cases matched. A loaded item already Opened keeps
      // Opened when asked for Opening, and one already Closed keeps Closed when asked for Closing,
      // so a transitional state is never written over a finished one; before load both requests
      // pass.
      return newValue;
    }

    #endregion CloseState

    #region OpenedCommand

    /// <summary>
    /// Raised from ManageCloseState when CloseState becomes Opened, through
    /// IFWCommandHelper.RaiseCommand together with this item and OpenedCommandTarget.
    /// </summary>
    public static readonly DependencyProperty OpenedCommandProperty = DependencyProperty.Register(
          "OpenedCommand",
          typeof(ICommand),
          typeof(IFWScatterViewItem),
          new FrameworkPropertyMetadata(null)
        );

    public ICommand OpenedCommand
    {
      get { return (ICommand)GetValue(OpenedCommandProperty); }
      set { SetValue(OpenedCommandProperty, value); }
    }

    #endregion OpenedCommand

    #region OpenedCommandTarget

    public static readonly DependencyProperty OpenedCommandTargetProperty = DependencyProperty.Register(
          "OpenedCommandTarget",
          typeof(IInputElement),
          typeof(IFWScatterViewItem),
          new FrameworkPropertyMetadata((IInputElement)null)
        );

    public IInputElement OpenedCommandTarget
    {
      get { return (IInputElement)GetValue(OpenedCommandTargetProperty); }
      set { SetValue(OpenedCommandTargetProperty, value); }
    }

    #endregion OpenedCommandTarget

    #region ClosedCommand

    /// <summary>
    /// Raised from ManageCloseState when CloseState becomes Closed, in the same way as
    /// OpenedCommand but with ClosedCommandTarget.
    /// </summary>
    public static readonly DependencyProperty ClosedCommandProperty = DependencyProperty.Register(
          "ClosedCommand",
          typeof(ICommand),
          typeof(IFWScatterViewItem),
          new UIPropertyMetadata(null)
        );

    public ICommand ClosedCommand
    {
      get { return (ICommand)GetValue(ClosedCommandProperty); }
      set { SetValue(ClosedCommandProperty, value); }
    }

    #endregion ClosedCommand

    #region ClosedCommandTarget

    public static readonly DependencyProperty ClosedCommandTargetProperty = DependencyProperty.Register(
          "ClosedCommandTarget",
          typeof(IInputElement),
          typeof(IFWScatterViewItem),
          new FrameworkPropertyMetadata((IInputElement)null)
        );

    public IInputElement ClosedCommandTarget
    {
      get { return (IInputElement)GetValue(ClosedCommandTargetProperty); }
      set { SetValue(ClosedCommandTargetProperty, value); }
    }

    #endregion ClosedCommandTarget

    #region Events

    public event RoutedEventHandler Opening
    {
      add { this.AddHandler(OpeningEvent, value); }
      remove { this.RemoveHandler(OpeningEvent, value); }
    }

    public static readonly RoutedEvent OpeningEvent
      = EventManager.RegisterRoutedEvent(
        "Opening", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

    /// <summary>
    /// Instance helpers raise on this item; the static overloads below do the work.
    /// </summary>
    protected RoutedEventArgs RaiseOpeningEvent()
    {
      return RaiseOpeningEvent(this);
    }

    public static void AddOpeningHandler(DependencyObject element, RoutedEventHandler handler)
    {
      IFWRoutedEventHelper.AddHandler(element, OpeningEvent, handler);
    }

    public static void RemoveOpeningHandler(DependencyObject element, RoutedEventHandler handler)
    {
      IFWRoutedEventHelper.RemoveHandler(element, OpeningEvent, handler);
    }

    /// <summary>
    /// A null target returns null without raising. Otherwise the arguments are returned after
    /// routing, so the caller can read Handled.
    /// </summary>
    internal static RoutedEventArgs RaiseOpeningEvent(DependencyObject target)
    {
      if (target == null)
        return null;

      var eventArgs = new RoutedEventArgs() { RoutedEvent = OpeningEvent };

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    public event RoutedEventHandler Opened
    {
      add { this.AddHandler(OpenedEvent, value); }
      remove { this.RemoveHandler(OpenedEvent, value); }
    }

    public static readonly RoutedEvent OpenedEvent
      = EventManager.RegisterRoutedEvent(
        "Opened", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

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

    internal static RoutedEventArgs RaiseOpenedEvent(DependencyObject target)
    {
      if (target == null)
        return null;

      var eventArgs = new RoutedEventArgs() { RoutedEvent = OpenedEvent };

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    public event RoutedEventHandler Closing
    {
      add { this.AddHandler(ClosingEvent, value); }
      remove { this.RemoveHandler(ClosingEvent, value); }
    }

    public static readonly RoutedEvent ClosingEvent
      = EventManager.RegisterRoutedEvent(
        "Closing", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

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

    internal static RoutedEventArgs RaiseClosingEvent(DependencyObject target)
    {
      if (target == null)
        return null;

      var eventArgs = new RoutedEventArgs() { RoutedEvent = ClosingEvent };

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    public event RoutedEventHandler Closed
    {
      add { this.AddHandler(ClosedEvent, value); }
      remove { this.RemoveHandler(ClosedEvent, value); }
    }

    public static readonly RoutedEvent ClosedEvent
      = EventManager.RegisterRoutedEvent(
        "Closed", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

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

    internal static RoutedEventArgs RaiseClosedEvent(DependencyObject target)
    {
      if (target == null)
        return null;

      var eventArgs = new RoutedEventArgs() { RoutedEvent = ClosedEvent };

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    public event IFWClosableStateChangedRoutedEventHandler CloseStateChanged
    {
      add { this.AddHandler(CloseStateChangedEvent, value); }
      remove { this.RemoveHandler(CloseStateChangedEvent, value); }
    }

    public static readonly RoutedEvent CloseStateChangedEvent
      = EventManager.RegisterRoutedEvent(
        "CloseStateChanged", RoutingStrategy.Bubble,
        typeof(IFWClosableStateChangedRoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

    public static void AddCloseStateChangedHandler(DependencyObject element, IFWClosableStateChangedRoutedEventHandler handler)
    {
      IFWRoutedEventHelper.AddHandler(element, CloseStateChangedEvent, handler);
    }

    public static void RemoveCloseStateChangedHandler(DependencyObject element, IFWClosableStateChangedRoutedEventHandler handler)
    {
      IFWRoutedEventHelper.RemoveHandler(element, CloseStateChangedEvent, handler);
    }

    /// <summary>
    /// Arguments carry the old and the new state, in that order, as passed by OnCloseStateChanged.
    /// </summary>
    protected IFWClosableStateChangedRoutedEventArgs RaiseCloseStateChangedEvent(IFWClosableState eOldState, IFWClosableState eNewState)
    {
      return RaiseCloseStateChangedEvent(this, eOldState, eNewState);
    }

    internal static IFWClosableStateChangedRoutedEventArgs RaiseCloseStateChangedEvent(DependencyObject target, IFWClosableState eOldState, IFWClosableState eNewState)
    {
      if (target == null)
        return null;

      var eventArgs = new IFWClosableStateChangedRoutedEventArgs(eOldState, eNewState)
      { RoutedEvent = CloseStateChangedEvent };

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    #endregion Events

    #region Commands

    /// <summary>
    /// Command handlers always ask for an animated transition; the CanExecute checks below gate
    /// them.
    /// </summary>
    private void ExecuteOpen(object sender, ExecutedRoutedEventArgs e)
    {
      Open(true);
    }

    private void ExecuteClose(object sender, ExecutedRoutedEventArgs e)
    {
      Close(true);
    }

    /// <summary>
    /// Open is offered only on a closable item that is fully Closed, so neither Closing nor Opening
    /// enables it.
    /// </summary>
    private void CanExecuteOpen(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsClosable && IsClosed;
    }

    /// <summary>
    /// Close is offered only on a closable item that is fully Opened.
    /// </summary>
    private void CanExecuteClose(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsClosable && IsOpened;
    }

    #endregion Commands

    #region Event handling

    /// <summary>
    /// With an animated change, the template reports the new state before the transition runs, and
    /// this writes Opening or Closing so the flags show the transition. The user-action flag stops
    /// ManageCloseState from calling Open or Close and restarting the transition it came from.
    /// </summary>
    protected virtual void OnCloseVisualStateChanging(object sender, VisualStateChangedEventArgs e)
    {
      m_bIsUserActionEnabled = true;

      if (m_bUseTransitions)
      {
        if (e.NewState.Name == "Opened")
          CloseState = IFWClosableState.Opening;
        else if (e.NewState.Name == "Closed")
          CloseState = IFWClosableState.Closing;
      }

      m_bIsUserActionEnabled = false;
    }

    /// <summary>
    /// Fires when the visual transition ends and writes the final Opened or Closed. For example,
    /// Close(true) on an opened closable item gives Closing here first, then Closed, which raises
    /// Closed and, by default, leads OnClosed to dispose and remove the item.
    /// </summary>
    protected virtual void OnCloseVisualStateChanged(object sender, VisualStateChangedEventArgs e)
    {
      m_bIsUserActionEnabled = true;

      if (e.NewState.Name == "Opened")
        CloseState = IFWClosableState.Opened;
      else if (e.NewState.Name == "Closed")
        CloseState = IFWClosableState.Closed;

      m_bIsUserActionEnabled = false;
    }

    /// <summary>
    /// Lets a template that changes the ClosableStatesGroup update IsClosable. Writing only when
    /// the value differs stops a loop with OnIsClosableChanged, which itself calls GoToState.
    /// </summary>
    protected virtual void OnClosableVisualStateChanged(object sender, VisualStateChangedEventArgs e)
    {
      if (e.NewState.Name == "Closable")
      {
        if (!IsClosable)
          IsClosable = true;
      }
      else if (e.NewState.Name == "NotClosable" && IsClosable)
        IsClosable = false;
    }

    #endregion Event handling

    #region Others

    /// <summary>
    /// Called from OnCloseStateChanged, OnLoaded and OnApplyTemplate, so the last two re-raise the
    /// event and command of the current state. A direct CloseState write drives the visual state
    /// through Open or Close here, while a write coming from a visual-state callback skips that
    /// step.
    /// </summary>
    private void ManageCloseState(IFWClosableState refCloseState)
    {
      var eNewState = refCloseState;

      switch (eNewState)
      {
        case IFWClosableState.Opened:
          SetIsClosed(false);
          SetIsOpened(true);
          SetIsClosing(false);
          SetIsOpening(false);

          // Opened set directly jumps to the visual state without animation, since the open part
          // is already finished.
          if (!m_bIsUserActionEnabled)
            Open(false);

          this.RaiseOpenedEvent();

          IFWCommandHelper.RaiseCommand(
            OpenedCommand, this,
            this, OpenedCommandTarget
            );

          break;

        case IFWClosableState.Opening:
          SetIsClosed(false);
          SetIsOpened(false);
          SetIsClosing(false);
          SetIsOpening(true);

          // Opening set directly starts the animated Open; the visual callbacks then report
          // Opening again, which coerces to no change, and finally Opened.
          if (!m_bIsUserActionEnabled)
            Open(true);

          this.RaiseOpeningEvent();

          break;

        case IFWClosableState.Closing:
          SetIsClosed(false);
          SetIsOpened(false);
          SetIsClosing(true);
          SetIsOpening(false);

          // Closing set directly starts the animated Close, which does nothing if the item is not
          // closable.
          if (!m_bIsUserActionEnabled)
            Close(true);

          this.RaiseClosingEvent();

          break;

        case IFWClosableState.Closed:
          SetIsClosed(true);
          SetIsOpened(false);
          SetIsClosing(false);
          SetIsOpening(false);

          // Closed set directly jumps to the Closed visual state without animation.
          if (!m_bIsUserActionEnabled)
            Close(false);

          this.RaiseClosedEvent();

          IFWCommandHelper.RaiseCommand(
            ClosedCommand, this,
            this, ClosedCommandTarget
            );

          break;
      }
    }

    /// <summary>
    /// Unlike Close, there is no IsClosable check, so the Opened visual state can always be
    /// requested. The stored flag decides whether OnCloseVisualStateChanging reports an
    /// intermediate Opening state.
    /// </summary>
    public virtual void Open(bool bUserTransition)
    {
      m_bUseTransitions = bUserTransition;

      VisualStateManager.GoToState(this, "Opened", bUserTransition);
    }

    /// <summary>
    /// Does nothing on a non-closable item; the ForceClose command reaches the Closed visual state
    /// by calling VisualStateManager directly instead.
    /// </summary>
    public virtual void Close(bool bUserTransition)
    {
      if (IsClosable)
      {
        m_bUseTransitions = bUserTransition;

        VisualStateManager.GoToState(this, "Closed", bUserTransition);
      }
    }

    #endregion Others

    #endregion Close

    #region RelativeZIndex

    /// <summary>
    /// Identifies the IFWScatterViewItem.RelativeZIndex dependency property
    /// </summary>
    public static readonly DependencyProperty RelativeZIndexProperty
      = DependencyProperty.Register(
          "RelativeZIndex", typeof(IFWRelativeZIndex), typeof(IFWScatterViewItem),
           new FrameworkPropertyMetadata(IFWRelativeZIndex.Static, OnRelativeZIndexChanged)
       );

    /// <summary>
    /// Gets or sets the RelativeZIndex property. This dependency property indicates the logic to arrange the ZIndex of the items.
    /// </summary>
    [Category("IFWScatterViewItem Properties")]
    [Description("Gets or sets the RelativeZIndex property. This dependency property indicates the logic to arrange the ZIndex of the items.")]
    public IFWRelativeZIndex RelativeZIndex
    {
      get
      {
        return (IFWRelativeZIndex)this.GetValue(RelativeZIndexProperty);
      }

      set
      {
        this.SetValue(RelativeZIndexProperty, value);
      }
    }

    /// <summary>
    /// The new value is read back from the property rather than from e.NewValue before the virtual
    /// method is called.
    /// </summary>
    private static void OnRelativeZIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var refIFWScatterViewItem = (IFWScatterViewItem)d;
      var eOldRelativeZIndex = (IFWRelativeZIndex)e.OldValue;
      var eNewRelativeZIndex = refIFWScatterViewItem.RelativeZIndex;

      refIFWScatterViewItem.OnRelativeZIndexChanged(eOldRelativeZIndex, eNewRelativeZIndex);
    }

    /// <summary>
    /// Virtual method called when #RelativeZIndexProperty value is changed
    /// </summary>
    /// <param name="oldRelativeZIndex">Old value</param>
    /// <param name="newRelativeZIndex">New value</param>
    protected virtual void OnRelativeZIndexChanged(IFWRelativeZIndex oldRelativeZIndex, IFWRelativeZIndex newRelativeZIndex)
    {
      // Only TopMost acts, by setting the Panel ZIndex to int.MaxValue. Other values leave ZIndex
      // as it is, so a previously raised ZIndex stays until something else writes it.
      var refCoercionValue = newRelativeZIndex;

      switch (refCoercionValue)
      {
        case IFWRelativeZIndex.TopMost:
          Panel.SetZIndex(this, int.MaxValue);
          break;
      }
    }

    #endregion RelativeZIndex

    #region IsActive

    /// <summary>
    /// Raised when the value of #IsActiveProperty has been changed
    /// </summary>
    public event RoutedEventHandler IsActiveChanged { add { AddHandler(IsActiveChangedEvent, value); } remove { RemoveHandler(IsActiveChangedEvent, value); } }

    /// <summary>
    /// Adding #IsActiveChangedEvent using an other element
    /// </summary>
    /// <param name="element">Element to associate #IsActiveChangedEvent</param>
    /// <param name="handler">Handler of event</param>
    public static void AddIsActiveChangedHandler(DependencyObject element, RoutedEventHandler handler) { IFWRoutedEventHelper.AddHandler(element, IsActiveChangedEvent, handler); }

    /// <summary>
    /// Removing #IsActiveChangedEvent using an other element
    /// </summary>
    /// <param name="element">Element to associate #IsActiveChangedEvent</param>
    /// <param name="handler">Handler of event</param>
    public static void RemoveIsActiveChangedHandler(DependencyObject element, RoutedEventHandler handler) { IFWRoutedEventHelper.RemoveHandler(element, IsActiveChangedEvent, handler); }

    /// <summary>
    /// Called when #IsActiveChanged event has fired
    /// </summary>
    /// <returns>Event data</returns>
    protected RoutedEventArgs RaiseIsActiveChangedEvent() { return RaiseIsActiveChangedEvent(this); }

    /// <summary>
    /// Called when #IsActiveChanged event has fired
    /// </summary>
    /// <param name="target"> Element that receive the event</param>
    /// <returns>Event data</returns>
    internal static RoutedEventArgs RaiseIsActiveChangedEvent(DependencyObject target)
    {
      // A null target returns null without raising; otherwise the arguments are returned after
      // routing.
      if (target == null)
        return null;

      var eventArgs = new RoutedEventArgs();
      eventArgs.RoutedEvent = IsActiveChangedEvent;

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    #endregion IsActive

    #region Center

    /// <summary>
    /// Event fired when #CenterProperty value is changed
    /// </summary>
    public event EventHandler<IFWGenericRoutedEventArgs<Point, Point>> CenterChanged { add { AddHandler(CenterChangedEvent, value); } remove { RemoveHandler(CenterChangedEvent, value); } }

    /// <summary>
    /// Adding #IIFWScatterView.CenterChangedEvent using an other element
    /// </summary>
    /// <param name="element">Element to associate #IIFWScatterView.CenterChangedEvent</param>
    /// <param name="handler">Handler of event</param>
    public static void AddCenterChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<Point, Point>> handler) { IFWRoutedEventHelper.AddHandler(element, CenterChangedEvent, handler); }

    /// <summary>
    /// Removing #IIFWScatterView.CenterChangedEvent using an other element
    /// </summary>
    /// <param name="element">Element to associate #IIFWScatterView.CenterChangedEvent</param>
    /// <param name="handler">Handler of event</param>
    public static void RemoveCenterChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<Point, Point>> handler) { IFWRoutedEventHelper.RemoveHandler(element, CenterChangedEvent, handler); }

    /// <summary>
    /// Called when #CenterChanged event has fired
    /// </summary>
    /// <param name="ptOldCenter">Old center position</param>
    /// <param name="ptNewCenter">New center position</param>
    /// <returns>Event data</returns>
    protected IFWGenericRoutedEventArgs<Point, Point> RaiseCenterChangedEvent(Point ptOldCenter, Point ptNewCenter) { return RaiseCenterChangedEvent(this, ptOldCenter, ptNewCenter); }

    /// <summary>
    /// Called when #CenterChanged event has fired
    /// </summary>
    /// <param name="target">Element that receive the event</param>
    /// <param name="ptOldCenter">Old center position</param>
    /// <param name="ptNewCenter">New center position</param>
    /// <returns>Event data</returns>
    internal static IFWGenericRoutedEventArgs<Point, Point> RaiseCenterChangedEvent(DependencyObject target, Point ptOldCenter, Point ptNewCenter)
    {
      // The event arguments carry the old point first and the new point second.
      if (target == null)
        return null;

      var eventArgs = new IFWGenericRoutedEventArgs<Point, Point>(ptOldCenter, ptNewCenter);
      eventArgs.RoutedEvent = CenterChangedEvent;

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    #endregion Center

    #region Orientation

    /// <summary>
    /// Event fired when #OrientationProperty value is changed
    /// </summary>
    public event EventHandler<IFWGenericRoutedEventArgs<double, double>> OrientationChanged { add { AddHandler(OrientationChangedEvent, value); } remove { RemoveHandler(OrientationChangedEvent, value); } }

    /// <summary>
    /// Adding #IIFWScatterView.OrientationChangedEvent using an other element
    /// </summary>
    /// <param name="element">Element to associate #IIFWScatterView.OrientationChangedEvent</param>
    /// <param name="handler">Handler of event</param>
    public static void AddOrientationChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler) { IFWRoutedEventHelper.AddHandler(element, OrientationChangedEvent, handler); }

    /// <summary>
    /// Removing #IIFWScatterView.OrientationChangedEvent using an other element
    /// </summary>
    /// <param name="element">Element to associate #IIFWScatterView.OrientationChangedEvent</param>
    /// <param name="handler">Handler of event</param>
    public static void RemoveOrientationChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler) { IFWRoutedEventHelper.RemoveHandler(element, OrientationChangedEvent, handler); }

    /// <summary>
    /// Called when #OrientationChanged event has fired
    /// </summary>
    /// <param name="dOldOrientation">Old orientation</param>
    /// <param name="dNewOrientation">New orientation</param>
    /// <returns>Event data</returns>
    protected IFWGenericRoutedEventArgs<double, double> RaiseOrientationChangedEvent(double dOldOrientation, double dNewOrientation) { return RaiseOrientationChangedEvent(this, dOldOrientation, dNewOrientation); }

    /// <summary>
    /// Called when #OrientationChanged event has fired
    /// </summary>
    /// <param name="target">Element that receive the event</param>
    /// <param name="dOldOrientation">Old orientation</param>
    /// <param name="dNewOrientation">New orientation</param>
    /// <returns>Event data</returns>
    internal static IFWGenericRoutedEventArgs<double, double> RaiseOrientationChangedEvent(DependencyObject target, double dOldOrientation, double dNewOrientation)
    {
      // The event arguments carry the old angle first and the new angle second.
      if (target == null)
        return null;

      var eventArgs = new IFWGenericRoutedEventArgs<double, double>(dOldOrientation, dNewOrientation);
      eventArgs.RoutedEvent = OrientationChangedEvent;

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    #endregion Orientation

    #region Inertia

    /// <summary>
    /// Occurs when the IFWScatterViewItem.Center or the IFWScatterViewItem.Orientation change after a user interaction.
    /// </summary>
    public event EventHandler InertiaStarted;

    /// <summary>
    /// Called when IFWScatterViewItem.InertiaStarted event has fired
    /// </summary>
    protected void RaiseInertiaStarted() { if (InertiaStarted != null) InertiaStarted(this, EventArgs.Empty); }

    /// <summary>
    /// Occurs when the IFWScatterViewItem.Center or the IFWScatterViewItem.Orientation changed after a user interaction.
    /// </summary>
    public event EventHandler InertiaStopped;

    /// <summary>
    /// Called when IFWScatterViewItem.InertiaStopped event has fired
    /// </summary>
    protected void RaiseInertiaStopped() { if (InertiaStopped != null) InertiaStopped(this, EventArgs.Empty); }

    #endregion Inertia

    #region MovingArea

    /// <summary>
    /// Identifies the IFWScatterViewItem.MovingArea dependency property
    /// </summary>
    public static readonly DependencyProperty MovingAreaProperty
      = DependencyProperty.Register("MovingArea", typeof(Rect), typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(new Rect(0, 0, 1, 1), OnMovingAreaChanged));

    /// <summary>
    /// Gets or sets the moving area where the center of the item must be kept. The moving area is relative to ScatterView visual size.
    /// </summary>
    public Rect MovingArea
    {
      get { return (Rect)GetValue(MovingAreaProperty); }
      set { SetValue(MovingAreaProperty, value); }
    }

    /// <summary>
    /// Any change rebuilds the internal moving area from the last parent size. For example, the
    /// default area (0, 0, 1, 1) on a 800 by 600 parent becomes (0, 0, 800, 600).
    /// </summary>
    private static void OnMovingAreaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((IFWScatterViewItem)d).OnMovingAreaChanged(e);
    }

    /// <summary>
    /// Virtual method called when #MovingAreaProperty value is changed
    /// </summary>
    /// <param name="e">Defines the property changed to update the internal moving area</param>
    protected virtual void OnMovingAreaChanged(DependencyPropertyChangedEventArgs e)
    {
      // This may also re-coerce the current Center into the new area, so changing MovingArea can
      // move an item.
      UpdateInternalMovingArea(m_refParentSize);
    }

    #endregion MovingArea

    #region CenterCoercer
    /// <summary>
    /// Identifies the IFWScatterViewItem.CenterCoercerProperty dependency
    /// </summary>
    public static readonly DependencyProperty CenterCoercerProperty
        = DependencyProperty.Register(
        "CenterCoercer",
        typeof(CoerceCenterDelegate),
        typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(
            null,
            OnCenterCoercerChanged
        ));

    /// <summary>
    /// Gets or sets Center Coercer property, to coerce the center coordinates
    /// when the IFWScatterViewItem.Center is set.
    /// </summary>
    public CoerceCenterDelegate CenterCoercer
    {
      get { return (CoerceCenterDelegate)GetValue(CenterCoercerProperty); }
      set { SetValue(CenterCoercerProperty, value); }
    }

    /// <summary>
    /// A coercer takes over center coercion, so the internal area is refreshed here, but
    /// UpdateInternalMovingArea re-coerces Center only when no coercer is set.
    /// </summary>
    private static void OnCenterCoercerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((IFWScatterViewItem)d).OnCenterCoercerChanged(e);
    }

    /// <summary>
    /// Virtual method called when #CenterCoercerProperty value is changed
    /// </summary>
    /// <param name="e">Defines the property changed to update the internal moving area</param>
    protected virtual void OnCenterCoercerChanged(DependencyPropertyChangedEventArgs e)
    {
      UpdateInternalMovingArea(m_refParentSize);
    }

    #endregion CenterCoercer

    #region HasOriginalWidth

    /// <summary>
    /// Identifies the IFWScatterViewItem.HasOriginalWidth dependency property
    /// </summary>
    public static readonly DependencyProperty HasOriginalWidthProperty
        = DependencyProperty.Register(
        "HasOriginalWidth",
        typeof(bool),
        typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(true));

    /// <summary>
    /// Gets or sets HasOriginalWidth property, to indicate if the IFWScatterView use the original
    /// width to compute a prefered size.
    /// </summary>
    public bool HasOriginalWidth
    {
      get { return (bool)GetValue(HasOriginalWidthProperty); }
      set { SetValue(HasOriginalWidthProperty, value); }
    }

    #endregion HasOriginalWidth

    #region HasOriginalHeight

    /// <summary>
    /// Identifies the IFWScatterViewItem.HasOriginalHeight dependency property
    /// </summary>
    public static readonly DependencyProperty HasOriginalHeightProperty
        = DependencyProperty.Register(
        "HasOriginalHeight",
        typeof(bool),
        typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(true));

    /// <summary>
    /// Gets or sets HasOriginalHeight property, to indicate if the IFWScatterView use the original
    /// height to compute a prefered size.
    /// </summary>
    public bool HasOriginalHeight
    {
      get { return (bool)GetValue(HasOriginalHeightProperty); }
      set { SetValue(HasOriginalHeightProperty, value); }
    }

    #endregion HasOriginalHeight

    #region IsDisposingOnClosedState

    /// <summary>
    /// Identifies the IFWScatterViewItem.IsDisposingOnClosedState dependency property
    /// </summary>
    public static readonly DependencyProperty IsDisposingOnClosedStateProperty
        = DependencyProperty.Register("IsDisposingOnClosedState", typeof(bool), typeof(IFWScatterViewItem),
          new FrameworkPropertyMetadata(true));

    /// <summary>
    /// Gets or sets IsDisposingOnClosedState property, to indicate if the item disposes itself 
    /// on Closed state. Thus, the item will be removed from the collection (if it's a binded container).
    /// </summary>
    public bool IsDisposingOnClosedState
    {
      get { return (bool)GetValue(IsDisposingOnClosedStateProperty); }
      set { SetValue(IsDisposingOnClosedStateProperty, value); }
    }

    #endregion IsDisposingOnClosedState

    #region IsDisposingContentOnDispose

    /// <summary>
    /// Identifies the IFWScatterViewItem.IsDisposingContentOnDispose dependency property
    /// </summary>
    public static readonly DependencyProperty IsDisposingContentOnDisposeProperty =
          DependencyProperty.Register("IsDisposingContentOnDispose", typeof(bool), typeof(IFWScatterViewItem),
          new FrameworkPropertyMetadata(true));


    /// <summary>
    /// Gets or sets IsDisposingContentOnDispose property, to indicate if a Content property value,
    /// implementing IDisposable interface has to be disposed when the item is disposed.
    /// </summary>
    public bool IsDisposingContentOnDispose
    {
      get { return (bool)GetValue(IsDisposingContentOnDisposeProperty); }
      set { SetValue(IsDisposingContentOnDisposeProperty, value); }
    }

    #endregion IsDisposingContentOnDispose

    #region IsContentEnabledOnManipulation

    /// <summary>
    /// Identifies IFWScatterViewItem.IsContentEnabledOnManipulation dependency property
    /// </summary>
    public static readonly DependencyProperty IsContentEnabledOnManipulationProperty
       = DependencyProperty.Register("IsContentEnabledOnManipulation", typeof(bool), typeof(IFWScatterViewItem),
         new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Gets or sets IsContentEnabledOnManipulation property, to indicate if the Content stays enabled 
    /// on manipulation operation (manipulation with touch for example).
    /// </summary>
    public bool IsContentEnabledOnManipulation
    {
      get { return (bool)GetValue(IsContentEnabledOnManipulationProperty); }
      set { SetValue(IsContentEnabledOnManipulationProperty, value); }
    }

    #endregion IsContentEnabledOnManipulation

    #region IsContentEnabled

    /// <summary>
    /// Identifies IFWScatterViewItem.IsContentEnabled dependency property key
    /// </summary>
    private static readonly DependencyPropertyKey IsContentEnabledPropertyKey
       = DependencyProperty.RegisterReadOnly("IsContentEnabled", typeof(bool), typeof(IFWScatterViewItem),
         new FrameworkPropertyMetadata(true));

    /// <summary>
    /// Identifies IFWScatterViewItem.IsContentEnabled dependency property
    /// </summary>
    public static readonly DependencyProperty IsContentEnabledProperty = IsContentEnabledPropertyKey.DependencyProperty;

    /// <summary>
    /// Gets IsContentEnabled property, indicating if the Content is currently enabled.
    /// </summary>
    public bool IsContentEnabled
    {
      get { return (bool)GetValue(IsContentEnabledProperty); }
    }

    /// <summary>
    /// Written by OnIsActiveChanged, so the content is switched off while the item is active unless
    /// IsContentEnabledOnManipulation is true.
    /// </summary>
    protected void SetIsContentEnabled(bool value)
    {
      SetValue(IsContentEnabledPropertyKey, value);
    }

    #endregion IsContentEnabled

    #region CanActive

    /// <summary>
    /// Identifies IFWScatterViewItem.CanActive dependency property
    /// </summary>
    public static readonly DependencyProperty CanActiveProperty
       = DependencyProperty.Register("CanActive", typeof(bool), typeof(IFWScatterViewItem),
         new FrameworkPropertyMetadata(true, OnCanActiveChanged));

    /// <summary>
    /// Gets or sets CanActive property, to indicate if the item can attain the active state.
    /// </summary>
    public bool CanActive
    {
      get { return (bool)GetValue(CanActiveProperty); }
      set { SetValue(CanActiveProperty, value); }
    }

    /// <summary>
    /// The new value is read from the property rather than from e.NewValue before the virtual
    /// method is called.
    /// </summary>
    static private void OnCanActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var refIFWSV = (IFWScatterViewItem)d;
      bool oldCanActive = (bool)e.OldValue;
      bool newCanActive = refIFWSV.CanActive;

      refIFWSV.OnCanActiveChanged(oldCanActive, newCanActive);
    }

    /// <summary>
    /// Virtual method called when #CanActiveProperty value is changed
    /// </summary>
    /// <param name="oldCanActive">Old value</param>
    /// <param name="newCanActive">New value</param>
    protected virtual void OnCanActiveChanged(bool oldCanActive, bool newCanActive)
    {
      // Runs IsActive through the same rule as its coercion, so turning CanActive off while the
      // item is active forces IsActive to false. Writing it as a local value also runs the
      // coercion callback again.
      this.IsActive = this.CoerceIsActiveValueOverride(IsActive);
    }

    #endregion CanActive

    #region Constructors

    /// <summary>
    /// Registers the dependency properties that are declared without an initializer. Center and
    /// Orientation default to NaN, which marks them as unset until something writes them.
    /// </summary>
    static IFWScatterViewItem()
    {
      var refType = typeof(IFWScatterViewItem);

      // Makes the theme style keyed on this type apply, which supplies the template and its visual
      // state groups.
      DefaultStyleKeyProperty.OverrideMetadata(refType, new FrameworkPropertyMetadata(refType));

      ActualCenterPropertyKey = DependencyProperty.RegisterReadOnly("ActualCenter", typeof(Point), refType,
        new FrameworkPropertyMetadata(new Point(0, 0)));
      ActualCenterProperty = ActualCenterPropertyKey.DependencyProperty;

      ActualOrientationPropertyKey = DependencyProperty.RegisterReadOnly("ActualOrientation", typeof(double), refType,
        new FrameworkPropertyMetadata(0.0));
      ActualOrientationProperty = ActualOrientationPropertyKey.DependencyProperty;

      AngularDecelerationRateProperty = DependencyProperty.Register("AngularDecelerationRate", typeof(double), refType,
        new FrameworkPropertyMetadata(270.0));

      // Every Center write passes OnCoerceCenterValue, which may clamp it to the moving area or
      // hand it to CenterCoercer.
      CenterProperty = DependencyProperty.Register("Center", typeof(Point), refType,
        new FrameworkPropertyMetadata(new Point(double.NaN, double.NaN), OnCenterChanged, OnCoerceCenterValue));

      DecelerationRateProperty = DependencyProperty.Register("DecelerationRate", typeof(double), refType,
        new FrameworkPropertyMetadata(1536.0));

      // IsActive is coerced through CoerceIsActiveValueOverride, so it cannot become true while
      // CanActive is false.
      IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), refType,
        new FrameworkPropertyMetadata(false, OnIsActiveChanged, OnCoerceIsActiveValue));

      OrientationProperty = DependencyProperty.Register("Orientation", typeof(double), refType,
        new FrameworkPropertyMetadata(double.NaN, OnOrientationChanged));

      ShowsActivationEffectsProperty = DependencyProperty.Register("ShowsActivationEffects", typeof(bool), refType,
        new FrameworkPropertyMetadata(false));

      StaysActiveProperty = DependencyProperty.Register("StaysActive", typeof(bool), refType,
        new FrameworkPropertyMetadata(false));

      ShadowVectorPropertyKey = DependencyProperty.RegisterReadOnly("ShadowVector", typeof(Vector), refType,
        new FrameworkPropertyMetadata(new Vector(0, 0)));
      ShadowVectorProperty = ShadowVectorPropertyKey.DependencyProperty;

      // Shares Panel.ZIndexProperty, so this property and the panel's z-order are the same value.
      ZIndexProperty = Panel.ZIndexProperty.AddOwner(refType);
    }

    /// <summary>
    /// In design mode nothing is wired, so the item behaves as a plain ContentControl there.
    /// </summary>
    public IFWScatterViewItem()
    {
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        // Gesture commands go through these bindings; all of them share the pin check in
        // CommandCanExecuteHandler.
        PrepareManipulationCommandBindings();

        var cmdBindingContainerResize = new CommandBinding(IFWContainerCommands.Resize, CommandContainerResizeHandler, CommandContainerResizeCanExecuteHandler);
        CommandBindings.Add(cmdBindingContainerResize);

        var cmdBindingDispose = new CommandBinding(IFWCommonCommands.Dispose, CommandDisposeHandler);
        CommandBindings.Add(cmdBindingDispose);

        var cmdBindingForceClose = new CommandBinding(IFWContainerCommands.ForceClose, CommandForceCloseHandler, CommandForceCloseCanExecuteHandler);
        CommandBindings.Add(cmdBindingForceClose);

        // Watches RenderTransform so that a transform set from outside updates Center and
        // Orientation through OnRenderTransformValueChanged.
        m_refRenderTransformNotifier = new IFWPropertyChangeNotifier(this, "RenderTransform");
        m_refRenderTransformNotifier.ValueChanged += OnRenderTransformValueChanged;

        CommandBindings.Add(new CommandBinding(IFWContainerCommands.Pin, ExecutePin, CanExecutePin));
        CommandBindings.Add(new CommandBinding(IFWContainerCommands.Unpin, ExecuteUnpin, CanExecuteUnpin));
        CommandBindings.Add(new CommandBinding(IFWContainerCommands.Open, ExecuteOpen, CanExecuteOpen));
        CommandBindings.Add(new CommandBinding(IFWContainerCommands.Close, ExecuteClose, CanExecuteClose));

        // Most setup waits for Loaded, because the change callbacks for Center and Orientation
        // ignore writes until the item is loaded.
        Loaded += OnLoaded;
      }
    }

    #endregion Constructors

    #region Loading and closing

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      // Both flags are set so the transform built next is not read back into Center and
      // Orientation by the RenderTransform notifier.
      m_bHasCenterBeenSet = true;
      m_bHasOrientationBeenSet = true;

      // Builds the first transform from the Center and Orientation already set before load, which
      // the change callbacks skipped.
      RecomputeRenderTransform();

      // The pin and close visual states are applied without transitions, and the current states
      // are managed again so flags, visual states and events match.
      if (IsPinnable)
      {
        VisualStateManager.GoToState(this, "Pinnable", false);
        ManagePinState(PinState);
      }
      else
        VisualStateManager.GoToState(this, "NotPinnable", false);

      if (IsClosable)
      {
        VisualStateManager.GoToState(this, "Closable", false);
        ManageCloseState(CloseState);
      }
      else
        VisualStateManager.GoToState(this, "NotClosable", false);

      // Listens to its own Closed routed event, which ManageCloseState raises once CloseState
      // reaches Closed.
      Closed += OnClosed;
    }

    /// <summary>
    /// By default a closed item raises Dispose and then RemoveItem with itself, ending in
    /// CommandDisposeHandler if the Dispose command reaches this item's binding.
    /// </summary>
    private void OnClosed(object sender, RoutedEventArgs e)
    {
      if (!DesignerProperties.GetIsInDesignMode(this) && IsDisposingOnClosedState)
      {
        IFWCommandHelper.RaiseCommand(IFWCommonCommands.Dispose, null, this, null);
        IFWCommandHelper.RaiseCommand(IFWItemContainerCommands.RemoveItem, this, this, null);
      }
    }

    /// <summary>
    /// The storyboard is stopped and removed first, because while it holds its end value the
    /// animated Center would hide the local value written next.
    /// </summary>
    protected void OnMoveToAnimationCompleted(object sender, EventArgs e)
    {
      StopMoveToAnimation();

      Center = new Point(m_dTargetX, m_dTargetY);
    }

    #endregion Loading and closing

    #region Scatter properties

    [Category("IFW ScatterViewItem Properties")]
    public Point Center
    {
      get { return (Point)GetValue(CenterProperty); }
      set { SetValue(CenterProperty, value); }
    }

    [Category("IFW ScatterViewItem Properties")]
    public bool IsActive
    {
      get { return (bool)GetValue(IsActiveProperty); }
      set { SetValue(IsActiveProperty, value); }
    }

    [Category("IFW ScatterViewItem Properties")]
    public double Orientation
    {
      get { return (double)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
    }

    private static void OnIsActiveChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((IFWScatterViewItem)sender).OnIsActiveChanged(e);
    }

    /// <summary>
    /// Raises IsActiveChanged first, then disables the content while the item is active, unless
    /// IsContentEnabledOnManipulation is true. For example, a touch capture makes IsActive true and
    /// IsContentEnabled false, and releasing the last capture restores it.
    /// </summary>
    protected virtual void OnIsActiveChanged(DependencyPropertyChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      this.RaiseIsActiveChangedEvent();

      if (!IsContentEnabledOnManipulation && e.NewValue is bool)
        SetIsContentEnabled(!(bool)e.NewValue);
    }

    private static void OnCenterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((IFWScatterViewItem)sender).OnCenterChanged(e);
    }

    /// <summary>
    /// Writes before load are ignored, so no CenterChanged event fires then. While active, the
    /// gesture path rebuilds the transform itself in ComputeCenterAndOrientation, and a value read
    /// out of the transform must not be written back into it.
    /// </summary>
    protected virtual void OnCenterChanged(DependencyPropertyChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(this) || !IsLoaded)
        return;

      if (!IsActive && !m_bHasRenderTransformBeenSetCenterFlag)
      {
        m_bHasCenterBeenSet = true;
        RecomputeRenderTransform();
      }

      // Cleared on every change, so the flag set by OnRenderTransformValueChanged covers just this
      // one change.
      m_bHasRenderTransformBeenSetCenterFlag = false;

      var ptOldCenter = (Point)e.OldValue;
      var ptNewCenter = (Point)e.NewValue;

      this.RaiseCenterChangedEvent(ptOldCenter, ptNewCenter);
    }

    private static void OnOrientationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((IFWScatterViewItem)sender).OnOrientationChanged(e);
    }

    /// <summary>
    /// Same rules as OnCenterChanged, applied to Orientation and its own flag.
    /// </summary>
    protected virtual void OnOrientationChanged(DependencyPropertyChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(this) || !IsLoaded)
        return;

      if (!IsActive && !m_bHasRenderTransformBeenSetOrientationFlag)
      {
        m_bHasOrientationBeenSet = true;
        RecomputeRenderTransform();
      }

      m_bHasRenderTransformBeenSetOrientationFlag = false;

      var dOldOrientation = (double)e.OldValue;
      var dNewOrientation = (double)e.NewValue;

      this.RaiseOrientationChangedEvent(dOldOrientation, dNewOrientation);
    }

    /// <summary>
    /// Reads Center and Orientation back from a RenderTransform set from outside. Center is the
    /// transform applied to the local middle point, and Orientation is the signed angle from
    /// straight up to the line from that center to the top-middle point. For a 100 by 50 item under
    /// a 90 degree rotation, center (50, 25) goes to (-25, 50), top (50, 0) goes to (0, 50), and
    /// the angle from (0, -1) to (25, 0) is 90.
    /// </summary>
    protected void OnRenderTransformValueChanged(object sender, IFWValueChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      var refItem = (IFWScatterViewItem)sender;

      // The sender is the item passed to the notifier; before load nothing is read, because
      // OnLoaded builds the transform itself.
      if (refItem == null || !refItem.IsLoaded)
        return;

      var refTransform = refItem.RenderTransform;

      if (refTransform == null)
        return;

      // If either flag is set, the change came from this class's own rebuild, and nothing is read
      // back.
      if (!m_bHasCenterBeenSet && !m_bHasOrientationBeenSet)
      {
        var ptLocalCenter = new Point(ActualWidth / 2, ActualHeight / 2);
        var ptCenter = refTransform.Transform(ptLocalCenter);

        // The flag is set only when the value really differs; an equal write raises no change
        // callback, so the flag would stay set and wrongly swallow the next genuine Center change.
        if (ptCenter != refItem.Center)
        {
          m_bHasRenderTransformBeenSetCenterFlag = true;
          refItem.Center = ptCenter;
        }

        var ptLocalTop = new Point(ActualWidth / 2, 0);
        var ptTop = refTransform.Transform(ptLocalTop);
        var vecReference = new Vector(0, -1);
        var vecDirection = new Vector(ptTop.X - ptCenter.X, ptTop.Y - ptCenter.Y);

        // A zero-length direction, for example when ActualHeight is 0 and the top point equals the
        // center, has no angle, so Orientation is left as it is.
        if (vecDirection.LengthSquared > 0)
        {
          double dAngle = Vector.AngleBetween(vecReference, vecDirection);

          if (!IFWMathHelper.Equal(dAngle, refItem.Orientation))
          {
            m_bHasRenderTransformBeenSetOrientationFlag = true;
            refItem.Orientation = dAngle;
          }
        }
      }

      // Both flags are cleared so only the single notification after an own rebuild is skipped.
      m_bHasCenterBeenSet = false;
      m_bHasOrientationBeenSet = false;
    }

    protected static object OnCoerceIsActiveValue(DependencyObject sender, object objCandidateValue)
    {
      var refItem = (IFWScatterViewItem)sender;
      var bCandidateValue = (bool)objCandidateValue;

      return refItem.CoerceIsActiveValueOverride(bCandidateValue);
    }

    /// <summary>
    /// CanActive false always gives false; otherwise the requested value stands.
    /// </summary>
    protected virtual bool CoerceIsActiveValueOverride(bool candidateValue)
    {
      if (!CanActive)
        return false;

      return candidateValue;
    }

    /// <summary>
    /// With a CenterCoercer set, it receives the candidate and the current center as tuples and its
    /// result is used as is, so the moving-area clamp is skipped. Without one,
    /// CoerceCenterValueOverride applies the clamp. In design mode the value passes untouched.
    /// </summary>
    protected static object OnCoerceCenterValue(DependencyObject sender, object objCandidateValue)
    {
      var refItem = (IFWScatterViewItem)sender;
      var ptCandidate = (Point)objCandidateValue;

      if (DesignerProperties.GetIsInDesignMode(refItem))
        return ptCandidate;

      if (refItem.CenterCoercer == null)
        ptCandidate = refItem.CoerceCenterValueOverride(ptCandidate);
      else
      {
        var ptCurrent = refItem.Center;
        var refCurrent = new Tuple<double, double>(ptCurrent.X, ptCurrent.Y);
        var refResult = refItem.CenterCoercer(new Tuple<double, double>(ptCandidate.X, ptCandidate.Y), refCurrent);

        ptCandidate = new Point(refResult.Item1, refResult.Item2);
      }

      return ptCandidate;
    }

    /// <summary>
    /// Programmatic writes pass freely while the item is neither active nor moving under inertia;
    /// otherwise the candidate is clamped into the moving area widened to include the current
    /// center. With area (0, 0, 800, 600) and center (900, 300), the widened area reaches X 900, so
    /// (950, 310) becomes (900, 310) while (850, 310) is allowed, letting an item outside only move
    /// back in.
    /// </summary>
    protected virtual Point CoerceCenterValueOverride(Point candidateValue)
    {
      if (!IsActive)
      {
        if (m_refInertiaBehavior == null)
        {
          // The behavior is found through the Interactivity behaviors attached to this item and
          // kept for later calls.
          var refBehaviors = Interaction.GetBehaviors(this);

          if (refBehaviors != null)
            m_refInertiaBehavior = refBehaviors.OfType<IFWScatterViewItemInertiaBehavior>().FirstOrDefault();
        }

        bool bIsInertiaActive = false;

        if (m_refInertiaBehavior != null)
          bIsInertiaActive = m_refInertiaBehavior.IsInertiaActive;

        if (!bIsInertiaActive)
          return candidateValue;
      }

      var rctArea = m_rctInternalMovingArea;
      rctArea.Union(Center);

      var ptResult = candidateValue;

      if (ptResult.X < rctArea.X)
        ptResult.X = rctArea.X;

      if (ptResult.Y < rctArea.Y)
        ptResult.Y = rctArea.Y;

      if (ptResult.X > rctArea.X + rctArea.Width)
        ptResult.X = rctArea.X + rctArea.Width;

      if (ptResult.Y > rctArea.Y + rctArea.Height)
        ptResult.Y = rctArea.Y + rctArea.Height;

      return ptResult;
    }

    #endregion Scatter properties

    #region Template and layout

    /// <summary>
    /// Handlers are detached from the old groups before base.OnApplyTemplate so a re-templated item
    /// does not keep callbacks on state groups it no longer uses. A missing group is allowed, and
    /// then the matching sync is skipped.
    /// </summary>
    public override void OnApplyTemplate()
    {
      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      if (m_refPinnableStatesGroup != null)
        m_refPinnableStatesGroup.CurrentStateChanged -= OnPinnableVisualStateChanged;

      if (m_refCloseStatesGroup != null)
      {
        m_refCloseStatesGroup.CurrentStateChanging -= OnCloseVisualStateChanging;
        m_refCloseStatesGroup.CurrentStateChanged -= OnCloseVisualStateChanged;
      }

      if (m_refClosableStatesGroup != null)
        m_refClosableStatesGroup.CurrentStateChanged -= OnClosableVisualStateChanged;

      base.OnApplyTemplate();

      m_refPinnableStatesGroup = (VisualStateGroup)GetTemplateChild("PinnableStatesGroup");

      if (m_refPinnableStatesGroup != null)
      {
        m_refPinnableStatesGroup.CurrentStateChanged += OnPinnableVisualStateChanged;

        if (IsPinnable)
        {
          VisualStateManager.GoToState(this, "Pinnable", false);
          // Re-running ManagePinState raises Pinned or Unpinned again for the current state.
          ManagePinState(PinState);
        }
        else
          VisualStateManager.GoToState(this, "NotPinnable", false);
      }

      m_refClosableStatesGroup = (VisualStateGroup)GetTemplateChild("ClosableStatesGroup");

      if (m_refClosableStatesGroup != null)
        m_refClosableStatesGroup.CurrentStateChanged += OnClosableVisualStateChanged;

      m_refCloseStatesGroup = (VisualStateGroup)GetTemplateChild("CloseStatesGroup");

      if (m_refCloseStatesGroup != null)
      {
        m_refCloseStatesGroup.CurrentStateChanging += OnCloseVisualStateChanging;
        m_refCloseStatesGroup.CurrentStateChanged += OnCloseVisualStateChanged;

        // Re-running ManageCloseState with the current state drives the new group to it and raises
        // the state's event and command again.
        ManageCloseState(CloseState);
      }

      // AreGesturesManaged is set to false on every template application.
      MultitouchGestureManager.SetAreGesturesManaged(this, false);
    }

    /// <summary>
    /// Custom sizing applies only inside an IFWScatterCanvas. Explicit Width and Height become the
    /// preferred size; the child is measured with the preferred size or, where unknown, the
    /// available size; unset dimensions are then derived from the child's desired size. The result
    /// is bound to min and max, and infinity becomes 0.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
      if (DesignerProperties.GetIsInDesignMode(this) || !(VisualParent is IFWScatterCanvas))
        return base.MeasureOverride(availableSize);

      if (!double.IsNaN(Width))
        m_refPreferredSize.Width = Width;

      if (!double.IsNaN(Height))
        m_refPreferredSize.Height = Height;

      if (VisualChildrenCount > 0)
      {
        var refChild = GetVisualChild(0) as UIElement;

        if (refChild != null)
        {
          // The constraint is bound to min and max before measuring, so the child is never asked
          // to fit outside the item's limits.
          var refConstraint = BindToMinMax(new Size(
            IFWMathHelper.IsPositiveNumeric(m_refPreferredSize.Width) ? m_refPreferredSize.Width : availableSize.Width,
            IFWMathHelper.IsPositiveNumeric(m_refPreferredSize.Height) ? m_refPreferredSize.Height : availableSize.Height));

          refChild.Measure(refConstraint);

          // With neither dimension set, both are taken from the child, scaled by the ratio
          // IFWVisualHelper.ComputeUniformRatio gives for the constraint, unless the other
          // dimension already matches within the tolerance passed to IFWMathHelper.Equal.
          if (double.IsNaN(Width) && double.IsNaN(Height))
          {
            var refRatio = IFWVisualHelper.ComputeUniformRatio(refChild.DesiredSize, refConstraint);

            if (!IFWMathHelper.Equal(refChild.DesiredSize.Height, m_refPreferredSize.Height, 1))
              m_refPreferredSize.Width = refChild.DesiredSize.Width * refRatio.Width;
            else
              m_refPreferredSize.Width = refChild.DesiredSize.Width;

            if (!IFWMathHelper.Equal(refChild.DesiredSize.Width, m_refPreferredSize.Width, 1))
              m_refPreferredSize.Height = refChild.DesiredSize.Height * refRatio.Height;
            else
              m_refPreferredSize.Height = refChild.DesiredSize.Height;
          }
          else if (!double.IsNaN(Width) && double.IsNaN(Height))
          {
            if (!IFWMathHelper.Equal(refChild.DesiredSize.Width, m_refPreferredSize.Width, 1))
            {
              var refRatio = IFWVisualHelper.ComputeUniformToFillRatio(refChild.DesiredSize, refConstraint);
              m_refPreferredSize.Height = refChild.DesiredSize.Height * refRatio.Height;
            }
            else
              m_refPreferredSize.Height = refChild.DesiredSize.Height;
          }
          else if (double.IsNaN(Width) && !double.IsNaN(Height))
          {
            if (!IFWMathHelper.Equal(refChild.DesiredSize.Height, m_refPreferredSize.Height, 1))
            {
              var refRatio = IFWVisualHelper.ComputeUniformToFillRatio(refChild.DesiredSize, refConstraint);
              m_refPreferredSize.Width = refChild.DesiredSize.Width * refRatio.Width;
            }
            else
              m_refPreferredSize.Width = refChild.DesiredSize.Width;
          }
        }
      }

      m_refPreferredSize = BindToMinMax(m_refPreferredSize);

      // A measure result cannot be infinite in WPF, so an unbounded preferred dimension falls back
      // to 0.
      if (double.IsInfinity(m_refPreferredSize.Width))
        m_refPreferredSize.Width = 0;

      if (double.IsInfinity(m_refPreferredSize.Height))
        m_refPreferredSize.Height = 0;

      // With no child to size from, the preferred size can still be NaN, and the item then asks
      // for nothing.
      if (double.IsNaN(m_refPreferredSize.Width) || double.IsNaN(m_refPreferredSize.Height))
        return new Size(0, 0);

      return m_refPreferredSize;
    }

    /// <summary>
    /// Inside an IFWScatterCanvas the single child fills the whole arranged rectangle, and the full
    /// bounds are returned unchanged.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeBounds)
    {
      if (DesignerProperties.GetIsInDesignMode(this) || !(VisualParent is IFWScatterCanvas))
        return base.ArrangeOverride(arrangeBounds);

      if (VisualChildrenCount > 0)
      {
        var refChild = GetVisualChild(0) as UIElement;

        if (refChild != null)
          refChild.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
      }

      return arrangeBounds;
    }

    /// <summary>
    /// Rebuilds the transform because its first step shifts by half the size; while active the
    /// gesture path does that instead. It then grows an item below its minimum, keeping the aspect
    /// ratio: 50 by 40 with MinWidth 100 scales by 2 to 100 by 80, and a MinHeight of 90 then
    /// scales by 1.125 to 112.5 by 90.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);

      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      if (!IsActive)
        RecomputeRenderTransform();

      bool bIsResized = false;
      double dWidth = ActualWidth;
      double dHeight = ActualHeight;

      // The check is skipped when MinWidth counts as zero under IFWMathHelper.Equal with 1; a
      // width that counts as zero gives a ratio of 0, which sets both dimensions to 0.
      if (!IFWMathHelper.Equal(MinWidth, 0, 1) && dWidth < MinWidth)
      {
        double dRatio = IFWMathHelper.Equal(dWidth, 0, 1) ? 0 : MinWidth / dWidth;
        dWidth *= dRatio;
        dHeight *= dRatio;
        bIsResized = true;
      }

      if (!IFWMathHelper.Equal(MinHeight, 0, 1) && dHeight < MinHeight)
      {
        double dRatio = IFWMathHelper.Equal(dHeight, 0, 1) ? 0 : MinHeight / dHeight;
        dWidth *= dRatio;
        dHeight *= dRatio;
        bIsResized = true;
      }

      // The enlarged size becomes the preferred size and is measured at once, and the method
      // returns so the RequiredSize step below does not also run.
      if (bIsResized)
      {
        m_refPreferredSize = new Size(dWidth, dHeight);
        Measure(m_refPreferredSize);
        return;
      }

      // Otherwise the item is measured at its explicit or preferred size bound to min and max,
      // when both dimensions are known.
      var refRequiredSize = RequiredSize;

      if (!double.IsNaN(refRequiredSize.Width) && !double.IsNaN(refRequiredSize.Height))
        Measure(RequiredSize);
    }

    #endregion Template and layout

    #region Input

    /// <summary>
    /// Touch events are forwarded to the shared device methods, which serve touch and mouse alike.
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

    /// <summary>
    /// Only a left-button press that is not a touch promoted to mouse starts input. The event is
    /// marked handled in every case, so mouse presses on the item do not bubble further.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);

      if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
        OnInputDeviceDown(e);

      e.Handled = true;
    }

    /// <summary>
    /// Capture handling runs only for real mouse input; the event is handled either way.
    /// </summary>
    protected override void OnGotMouseCapture(MouseEventArgs e)
    {
      base.OnGotMouseCapture(e);

      if (IFWInputHelpers.MouseEventIsNotATouch(e))
        OnGotInputDeviceCapture(e);

      e.Handled = true;
    }

    /// <summary>
    /// Moves count only while the left button is held and the input is a real mouse.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
        OnInputDeviceMove(e);

      e.Handled = true;
    }

    /// <summary>
    /// Lost capture is forwarded only for real mouse input; the event is handled either way.
    /// </summary>
    protected override void OnLostMouseCapture(MouseEventArgs e)
    {
      base.OnLostMouseCapture(e);

      if (IFWInputHelpers.MouseEventIsNotATouch(e))
        OnLostInputDeviceCapture(e);

      e.Handled = true;
    }

    /// <summary>
    /// Only the release of the left button from a real mouse ends input.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);

      if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
        OnInputDeviceUp(e);

      e.Handled = true;
    }

    /// <summary>
    /// Captures the device through the Surface TouchExtensions; becoming active and notifying the
    /// gesture manager happen when the capture is reported in OnGotInputDeviceCapture.
    /// </summary>
    protected virtual void OnInputDeviceDown(InputEventArgs e)
    {
      Microsoft.Surface.Presentation.Input.TouchExtensions.Capture(e.Device, this);
      e.Handled = true;
    }

    /// <summary>
    /// Acts only when this item holds the capture, so a capture taken by a child element does not
    /// activate the item.
    /// </summary>
    protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
    {
      if (Microsoft.Surface.Presentation.Input.TouchExtensions.GetCaptured(e.Device) == this)
      {
        IsActive = true;
        MultitouchGestureManager.ProcessTouchDown(this, e.Device);
        e.Handled = true;
      }
    }

    protected virtual void OnInputDeviceMove(InputEventArgs e)
    {
      if (Microsoft.Surface.Presentation.Input.TouchExtensions.GetCaptured(e.Device) == this)
      {
        MultitouchGestureManager.ProcessTouchMove(this, e.Device);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Acts only when this item itself lost the capture. IsActive stays true while any touch or the
    /// mouse is still captured: with two fingers down, lifting one leaves a count of 1 and the item
    /// active.
    /// </summary>
    protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
    {
      if (e.OriginalSource == this)
      {
        MultitouchGestureManager.ProcessTouchUp(this, e.Device);
        IsActive = TouchesCaptured.Count() != 0 || IsMouseCaptured;
        e.Handled = true;
      }
    }

    /// <summary>
    /// Releasing the capture here also leads to OnLostInputDeviceCapture; IsActive is recomputed
    /// from the remaining captures in both places.
    /// </summary>
    protected virtual void OnInputDeviceUp(InputEventArgs e)
    {
      Microsoft.Surface.Presentation.Input.TouchExtensions.Capture(e.Device, null);
      IsActive = TouchesCaptured.Count() != 0 || IsMouseCaptured;
      e.Handled = true;
    }

    #endregion Input

    #region Manipulation commands

    /// <summary>
    /// Shared by every gesture command binding, so a pinned item ignores translate, rotate, scale
    /// and resize gestures.
    /// </summary>
    protected virtual void CommandCanExecuteHandler(object sender, CanExecuteRoutedEventArgs eventArgs)
    {
      eventArgs.CanExecute = !IsPinned;
    }

    /// <summary>
    /// Each gesture handler gets the resulting matrix from MultitouchGestureCommands and turns it
    /// into Center and Orientation, which also rebuilds RenderTransform.
    /// </summary>
    protected virtual void CommandTranslateHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteTranslate(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandRotateHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteRotate(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandScaleHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteScale(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandResizeHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteResize(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandTranslateRotateHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteTranslateRotate(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandTranslateScaleHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteTranslateScale(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandTranslateResizeHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteTranslateResize(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandRotateScaleHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteRotateScale(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandRotateResizeHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteRotateResize(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandTranslateRotateScaleHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteTranslateRotateScale(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandTranslateRotateResizeHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteTranslateRotateResize(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    protected virtual void CommandInteractionTechniqueRotateAndTranslateHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      var refTransform = MultitouchGestureCommands.ExecuteInteractionTechniqueRotateAndTranslate(sender, eventArgs, false);
      ComputeCenterAndOrientation(refTransform);
      eventArgs.Handled = true;
    }

    /// <summary>
    /// Resize is always allowed, including on a pinned item, unlike the gesture commands.
    /// </summary>
    protected virtual void CommandContainerResizeCanExecuteHandler(object sender, CanExecuteRoutedEventArgs eventArgs)
    {
      eventArgs.CanExecute = true;
    }

    /// <summary>
    /// Accepts a Size or a Tuple&lt;Size, Action&gt;; any other parameter is ignored but still
    /// marked handled. The center shifts by half the size change along the screen axes: 200 by 100
    /// at (500, 400) resized to 300 by 150 gives a delta of (-100, -50) and a new center of (550,
    /// 425).
    /// </summary>
    protected virtual void CommandContainerResizeHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      Size? refNewSize = null;

      if (eventArgs.Parameter is Size)
        refNewSize = (Size)eventArgs.Parameter;
      else if (eventArgs.Parameter is Tuple<Size, Action>)
      {
        var refParameter = (Tuple<Size, Action>)eventArgs.Parameter;
        refNewSize = refParameter.Item1;
        m_refCallbackOnResizeCompleted = refParameter.Item2;
      }

      if (refNewSize.HasValue)
      {
        var ptDelta = new Point(ActualWidth - refNewSize.Value.Width, ActualHeight - refNewSize.Value.Height);

        m_dNewHeight = refNewSize.Value.Height;
        m_dNewWidth = refNewSize.Value.Width;
        m_ptNewCenter = new Point(Center.X - ptDelta.X / 2, Center.Y - ptDelta.Y / 2);

        // FillBehavior.Stop drops the animated values when the storyboard ends, and the completion
        // handler writes the final values as local values.
        m_refResizeStoryboard = new Storyboard() { FillBehavior = FillBehavior.Stop };
        m_refResizeStoryboard.Completed += OnResizeStoryboardCompleted;

        var refHeightAnimation = new DoubleAnimation();
        var refWidthAnimation = new DoubleAnimation();
        var refCenterAnimation = new PointAnimation();

        refHeightAnimation.Duration = TimeSpan.FromMilliseconds(500);
        refWidthAnimation.Duration = TimeSpan.FromMilliseconds(500);
        refCenterAnimation.Duration = TimeSpan.FromMilliseconds(500);

        Storyboard.SetTarget(refCenterAnimation, this);
        Storyboard.SetTargetProperty(refCenterAnimation, new PropertyPath(CenterProperty));
        Storyboard.SetTarget(refWidthAnimation, this);
        Storyboard.SetTargetProperty(refWidthAnimation, new PropertyPath(WidthProperty));
        Storyboard.SetTarget(refHeightAnimation, this);
        Storyboard.SetTargetProperty(refHeightAnimation, new PropertyPath(HeightProperty));

        refHeightAnimation.From = ActualHeight;
        refHeightAnimation.To = m_dNewHeight;
        refWidthAnimation.From = ActualWidth;
        refWidthAnimation.To = m_dNewWidth;
        refCenterAnimation.From = Center;
        refCenterAnimation.To = m_ptNewCenter;

        m_refResizeStoryboard.Children.Add(refHeightAnimation);
        m_refResizeStoryboard.Children.Add(refWidthAnimation);
        m_refResizeStoryboard.Children.Add(refCenterAnimation);

        // Started as controllable, so the completion handler can stop it explicitly.
        m_refResizeStoryboard.Begin(this, true);
      }

      eventArgs.Handled = true;
    }

    /// <summary>
    /// The storyboard is stopped, detached and released before the final values are written, and
    /// the optional callback runs once after that.
    /// </summary>
    private void OnResizeStoryboardCompleted(object sender, EventArgs e)
    {
      if (m_refResizeStoryboard == null)
        return;

      m_refResizeStoryboard.Stop();
      m_refResizeStoryboard.Completed -= OnResizeStoryboardCompleted;
      m_refResizeStoryboard = null;

      Width = m_dNewWidth;
      Height = m_dNewHeight;
      Center = m_ptNewCenter;

      if (m_refCallbackOnResizeCompleted != null)
      {
        m_refCallbackOnResizeCompleted();
        m_refCallbackOnResizeCompleted = null;
      }
    }

    /// <summary>
    /// Routed Dispose commands, including the one raised by OnClosed, dispose this item.
    /// </summary>
    protected virtual void CommandDisposeHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      Dispose();
    }

    protected virtual void CommandForceCloseCanExecuteHandler(object sender, CanExecuteRoutedEventArgs eventArgs)
    {
      eventArgs.CanExecute = true;
    }

    /// <summary>
    /// While the flag is set, CoerceCloseStateValue lets the requested value through even on a
    /// non-closable item. The visual Closed state is entered with animation regardless of
    /// IsClosable. The flag is never cleared in the code shown.
    /// </summary>
    protected virtual void CommandForceCloseHandler(object sender, ExecutedRoutedEventArgs eventArgs)
    {
      m_bIsForcingClose = true;

      VisualStateManager.GoToState(this, "Closed", true);
    }

    /// <summary>
    /// Adds bindings for all twelve gesture commands, each with its own handler and the shared pin
    /// check.
    /// </summary>
    protected void PrepareManipulationCommandBindings()
    {
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.Translate, CommandTranslateHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.Rotate, CommandRotateHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.Scale, CommandScaleHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.Resize, CommandResizeHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.TranslateRotate, CommandTranslateRotateHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.TranslateScale, CommandTranslateScaleHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.TranslateResize, CommandTranslateResizeHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.RotateScale, CommandRotateScaleHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.RotateResize, CommandRotateResizeHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.TranslateRotateScale, CommandTranslateRotateScaleHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.TranslateRotateResize, CommandTranslateRotateResizeHandler, CommandCanExecuteHandler));
      CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.InteractionTechniqueRotateAndTranslate, CommandInteractionTechniqueRotateAndTranslateHandler, CommandCanExecuteHandler));
    }

    #endregion Manipulation commands

    #region Transformation

    /// <summary>
    /// Builds the transform in three steps: shift so the item's middle is at the origin, rotate by
    /// Orientation, then move to Center. For a 100 by 50 item at Orientation 0 and Center (300,
    /// 200), the local corner (0, 0) goes to (-50, -25) and then to (250, 175). An existing
    /// MatrixTransform is updated in place, but Transform.Identity is a frozen shared instance and
    /// cannot be changed, so it is replaced.
    /// </summary>
    protected virtual void RecomputeRenderTransform()
    {
      var refTransformGroup = new TransformGroup();

      refTransformGroup.Children.Add(new TranslateTransform(-ActualWidth / 2, -ActualHeight / 2));
      refTransformGroup.Children.Add(new RotateTransform(Orientation));
      refTransformGroup.Children.Add(new TranslateTransform(Center.X, Center.Y));

      var refMatrixTransform = RenderTransform as MatrixTransform;

      if (refMatrixTransform == null || refMatrixTransform == Transform.Identity)
        RenderTransform = new MatrixTransform() { Matrix = refTransformGroup.Value };
      else
        refMatrixTransform.Matrix = refTransformGroup.Value;
    }

    /// <summary>
    /// The matrix is copied so the one returned by the gesture command is not changed. Both values
    /// are set while the item is active, so neither change callback rebuilds the transform, and it
    /// is rebuilt once at the end. Center passes coercion first, so the rebuilt transform uses the
    /// clamped center.
    /// </summary>
    private void ComputeCenterAndOrientation(MatrixTransform matrixTransform)
    {
      var refMatrix = matrixTransform.Matrix;
      var refTransform = new MatrixTransform(refMatrix.M11, refMatrix.M12, refMatrix.M21, refMatrix.M22, refMatrix.OffsetX, refMatrix.OffsetY);

      var ptLocalCenter = new Point(ActualWidth / 2, ActualHeight / 2);
      var ptCenter = refTransform.Matrix.Transform(ptLocalCenter);
      var vecReference = new Vector(1, 0);
      // Orientation is the angle of the transformed x axis; a matrix that only scales maps (1, 0)
      // to (s, 0) and gives 0.
      var vecDirection = refTransform.Matrix.Transform(vecReference);

      Orientation = Vector.AngleBetween(vecReference, vecDirection);
      Center = ptCenter;

      RecomputeRenderTransform();
    }

    /// <summary>
    /// Explicit Width and Height win, preferred values fill unset ones, and each dimension is
    /// clamped to its min and max. For example, Width NaN with a preferred 300 and MaxWidth 250
    /// gives 250.
    /// </summary>
    internal Size RequiredSize
    {
      get
      {
        var refSize = new Size(Width, Height);

        if (double.IsNaN(refSize.Width))
          refSize.Width = m_refPreferredSize.Width;

        if (double.IsNaN(refSize.Height))
          refSize.Height = m_refPreferredSize.Height;

        refSize.Width = Math.Max(MinWidth, Math.Min(MaxWidth, refSize.Width));
        refSize.Height = Math.Max(MinHeight, Math.Min(MaxHeight, refSize.Height));

        return refSize;
      }
    }

    /// <summary>
    /// First grows both dimensions by the IFWVisualHelper.ComputeUniformToFillRatio ratio against
    /// the minimum, then shrinks them by the ComputeUniformRatio ratio against the maximum. A size
    /// that breaks both bounds therefore ends with the maximum step applied last.
    /// </summary>
    private Size BindToMinMax(Size refDesiredSized)
    {
      var refSize = new Size(refDesiredSized.Width, refDesiredSized.Height);

      if (refSize.Width < MinWidth || refSize.Height < MinHeight)
      {
        var refRatio = IFWVisualHelper.ComputeUniformToFillRatio(refSize, new Size(MinWidth, MinHeight));
        refSize.Width = refSize.Width * refRatio.Width;
        refSize.Height = refSize.Height * refRatio.Height;
      }

      if (refSize.Width > MaxWidth || refSize.Height > MaxHeight)
      {
        var refRatio = IFWVisualHelper.ComputeUniformRatio(refSize, new Size(MaxWidth, MaxHeight));
        refSize.Width = refSize.Width * refRatio.Width;
        refSize.Height = refSize.Height * refRatio.Height;
      }

      return refSize;
    }

    internal virtual void UpdateInternalMovingArea(Size refParentSize)
    {
      m_refParentSize = refParentSize;
      // MovingArea is a fraction of the parent: X and Width scale by the parent width, Y and
      // Height by the parent height.
      m_rctInternalMovingArea = new Rect(
        MovingArea.X * refParentSize.Width,
        MovingArea.Y * refParentSize.Height,
        MovingArea.Width * refParentSize.Width,
        MovingArea.Height * refParentSize.Height);

      // An unset (NaN) center is left alone. Otherwise it is re-coerced only without a
      // CenterCoercer, and the clamp applies only while the item is active or under inertia.
      if (!double.IsNaN(Center.X) && !double.IsNaN(Center.Y) && CenterCoercer == null)
        Center = (Point)OnCoerceCenterValue(this, Center);
    }

    #endregion Transformation

    #region Animation and inertia

    /// <summary>
    /// Removing the storyboard clears its held Center value, so Center returns to its base value,
    /// and hit-testing turned off by MoveTo comes back on. It is also called when no animation ran,
    /// just to restore hit-testing.
    /// </summary>
    protected void StopMoveToAnimation()
    {
      if (m_stbMoveToAnimation != null)
      {
        m_stbMoveToAnimation.Completed -= OnMoveToAnimationCompleted;
        m_stbMoveToAnimation.Remove(this);
        m_stbMoveToAnimation.Stop(this);
      }

      IsHitTestVisible = true;
    }

    /// <summary>
    /// The inertia behavior is looked up again on each call; without one nothing happens.
    /// </summary>
    public void StopInertia()
    {
      var refBehaviors = Interaction.GetBehaviors(this);

      if (refBehaviors != null)
      {
        var refInertiaBehavior = refBehaviors.OfType<IFWScatterViewItemInertiaBehavior>().FirstOrDefault();

        if (refInertiaBehavior != null)
          refInertiaBehavior.StopInertia();
      }
    }

    /// <summary>
    /// Public so that code outside the class can report the start and end of inertia through the
    /// item's own events.
    /// </summary>
    public void NotifyStartInertia()
    {
      RaiseInertiaStarted();
    }

    public void NotifyStopInertia()
    {
      RaiseInertiaStopped();
    }

    /// <summary>
    /// Durations under 10 ms jump straight to the target and cancel any move in progress. A call
    /// for the current position does nothing and leaves a running animation alone. Otherwise Center
    /// eases in and out from its current value; for example, MoveTo(400, 300, 250) from (100, 100)
    /// takes 250 ms, and completion writes (400, 300) as a local value.
    /// </summary>
    public void MoveTo(double dTargetX, double dTargetY, double dDurationInMilliseconds)
    {
      if (dDurationInMilliseconds < 10)
      {
        StopMoveToAnimation();
        Center = new Point(dTargetX, dTargetY);
        return;
      }

      if (IFWMathHelper.Equal(Center.X, dTargetX) && IFWMathHelper.Equal(Center.Y, dTargetY))
        return;

      StopMoveToAnimation();

      // Hit-testing stays off during the move, so the item cannot be grabbed until
      // StopMoveToAnimation runs.
      IsHitTestVisible = false;

      m_stbMoveToAnimation = new Storyboard();
      m_stbMoveToAnimation.Completed += OnMoveToAnimationCompleted;

      m_dTargetX = dTargetX;
      m_dTargetY = dTargetY;

      var refAnimation = new PointAnimation()
      {
        From = new Point(Center.X, Center.Y),
        To = new Point(dTargetX, dTargetY),
        EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseInOut },
        Duration = new Duration(TimeSpan.FromMilliseconds(dDurationInMilliseconds))
      };

      Storyboard.SetTarget(refAnimation, this);
      Storyboard.SetTargetProperty(refAnimation, new PropertyPath(CenterProperty));

      m_stbMoveToAnimation.Children.Add(refAnimation);
      m_stbMoveToAnimation.Begin(this, true);
    }

    #endregion Animation and inertia

    #region Dispose

    /// <summary>
    /// DisposeGeneric runs first, then the move animation is stopped and the Loaded, Closed and
    /// RenderTransform notifier handlers are detached. RenderTransform and the resize callback are
    /// cleared, and the content is disposed and removed only when IsDisposingContentOnDispose is
    /// true and the content implements IDisposable.
    /// </summary>
    public virtual void Dispose()
    {
      this.DisposeGeneric();

      StopMoveToAnimation();

      Loaded -= OnLoaded;
      Closed -= OnClosed;

      if (m_refRenderTransformNotifier != null)
      {
        m_refRenderTransformNotifier.ValueChanged -= OnRenderTransformValueChanged;
        m_refRenderTransformNotifier.Dispose();
        m_refRenderTransformNotifier = null;
      }

      RenderTransform = null;
      m_refCallbackOnResizeCompleted = null;

      if (IsDisposingContentOnDispose && Content != null && Content is IDisposable)
      {
        (Content as IDisposable).Dispose();
        Content = null;
      }
    }

    #endregion Dispose

    #region Pin

    #region IsPinned

    /// <summary>
    /// Read-only so that only ManagePinState, through SetIsPinned, changes it.
    /// </summary>
    private static readonly DependencyPropertyKey IsPinnedPropertyKey
      = DependencyProperty.RegisterReadOnly(
      "IsPinned", typeof(bool), typeof(IFWScatterViewItem),
      new FrameworkPropertyMetadata(
          false,
          OnIsPinnedChanged
          )
      );

    public static readonly DependencyProperty IsPinnedProperty
      = IsPinnedPropertyKey.DependencyProperty;

    public bool IsPinned
    {
      get
      {
        return (bool)GetValue(IsPinnedProperty);
      }
    }

    protected void SetIsPinned(bool value)
    {
      SetValue(IsPinnedPropertyKey, value);
    }

    private static void OnIsPinnedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var refIFWSV = (IFWScatterViewItem)d;
      bool oldValue = (bool)e.OldValue;
      bool newValue = refIFWSV.IsPinned;

      refIFWSV.OnIsPinnedChanged(oldValue, newValue);
    }

    /// <summary>
    /// The requery makes the gesture, Pin and Unpin commands re-check CanExecute, since all of them
    /// read IsPinned.
    /// </summary>
    protected virtual void OnIsPinnedChanged(bool oldIsPinned, bool newIsPinned)
    {
      CommandManager.InvalidateRequerySuggested();
    }

    #endregion IsPinned

    #region PinState

    /// <summary>
    /// Coerced by CoercePinStateValue, so a non-pinnable item always reads Unpinned.
    /// </summary>
    public static readonly DependencyProperty PinStateProperty
      = DependencyProperty.Register(
        "PinState", typeof(IFWPinnableState), typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(
          IFWPinnableState.Unpinned,
          OnPinStateChanged,
          CoercePinStateValue
        )
      );

    public IFWPinnableState PinState
    {
      get
      {
        return (IFWPinnableState)GetValue(PinStateProperty);
      }

      set
      {
        SetValue(PinStateProperty, value);
      }
    }

    static private void OnPinStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var refIFWSV = (IFWScatterViewItem)d;

      refIFWSV.OnPinStateChanged(e);
    }

    /// <summary>
    /// ManagePinState runs before PinStateChanged, so IsPinned and the Pinned or Unpinned event are
    /// in place when its handlers run.
    /// </summary>
    protected virtual void OnPinStateChanged(DependencyPropertyChangedEventArgs e)
    {
      var newPinState = (IFWPinnableState)e.NewValue;
      var oldPinState = (IFWPinnableState)e.OldValue;

      ManagePinState(newPinState);
      RaisePinStateChangedEvent(oldPinState, newPinState);

      CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Any value on a non-pinnable item becomes Unpinned; for a pinnable item the value passes
    /// unchanged.
    /// </summary>
    static private object CoercePinStateValue(DependencyObject d, object value)
    {
      var newValue = (IFWPinnableState)value;

      if (!((IFWScatterViewItem)d).IsPinnable)
        return IFWPinnableState.Unpinned;

      return newValue;
    }

    #endregion PinState

    #region IsPinnable

    public static readonly DependencyProperty IsPinnableProperty
      = DependencyProperty.Register(
        "IsPinnable", typeof(bool), typeof(IFWScatterViewItem),
        new FrameworkPropertyMetadata(
          false,
          OnIsPinnableChanged
        )
      );

    public bool IsPinnable
    {
      get
      {
        return (bool)GetValue(IsPinnableProperty);
      }

      set
      {
        SetValue(IsPinnableProperty, value);
      }
    }

    static private void OnIsPinnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var refIFWSV = (IFWScatterViewItem)d;

      refIFWSV.OnIsPinnableChanged(e);
    }

    /// <summary>
    /// Turning pinnability off also unpins, which re-enables the gesture commands, since their
    /// CanExecute reads IsPinned.
    /// </summary>
    protected virtual void OnIsPinnableChanged(DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue)
        VisualStateManager.GoToState(this, "Pinnable", IsLoaded);
      else
      {
        VisualStateManager.GoToState(this, "NotPinnable", IsLoaded);

        if (PinState == IFWPinnableState.Pinned)
          PinState = IFWPinnableState.Unpinned;
      }

      CommandManager.InvalidateRequerySuggested();
    }

    #endregion IsPinnable

    #region Events

    public event RoutedEventHandler Pinned
    {
      add { this.AddHandler(PinnedEvent, value); }
      remove { this.RemoveHandler(PinnedEvent, value); }
    }

    public static readonly RoutedEvent PinnedEvent
      = EventManager.RegisterRoutedEvent(
        "Pinned", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

    protected RoutedEventArgs RaisePinnedEvent()
    {
      return RaisePinnedEvent(this);
    }

    internal static RoutedEventArgs RaisePinnedEvent(DependencyObject target)
    {
      if (target == null)
        return null;

      var eventArgs = new RoutedEventArgs();
      eventArgs.RoutedEvent = PinnedEvent;

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    public event RoutedEventHandler Unpinned
    {
      add { this.AddHandler(UnpinnedEvent, value); }
      remove { this.RemoveHandler(UnpinnedEvent, value); }
    }

    public static readonly RoutedEvent UnpinnedEvent
      = EventManager.RegisterRoutedEvent(
        "Unpinned", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

    protected RoutedEventArgs RaiseUnpinnedEvent()
    {
      return RaiseUnpinnedEvent(this);
    }

    internal static RoutedEventArgs RaiseUnpinnedEvent(DependencyObject target)
    {
      if (target == null)
        return null;

      var eventArgs = new RoutedEventArgs();
      eventArgs.RoutedEvent = UnpinnedEvent;

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    public event IFWPinnableStateChangedRoutedEventHandler PinStateChanged
    {
      add { this.AddHandler(PinStateChangedEvent, value); }
      remove { this.RemoveHandler(PinStateChangedEvent, value); }
    }

    public static readonly RoutedEvent PinStateChangedEvent
      = EventManager.RegisterRoutedEvent(
        "PinStateChanged", RoutingStrategy.Bubble,
        typeof(IFWPinnableStateChangedRoutedEventHandler),
        typeof(IFWScatterViewItem)
      );

    protected IFWPinnableStateChangedRoutedEventArgs RaisePinStateChangedEvent(IFWPinnableState oldState, IFWPinnableState newState)
    {
      return RaisePinStateChangedEvent(this, oldState, newState);
    }

    internal static IFWPinnableStateChangedRoutedEventArgs RaisePinStateChangedEvent(DependencyObject target, IFWPinnableState oldState, IFWPinnableState newState)
    {
      if (target == null)
        return null;

      var eventArgs = new IFWPinnableStateChangedRoutedEventArgs(oldState, newState);

      eventArgs.RoutedEvent = PinStateChangedEvent;

      IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

      return eventArgs;
    }

    #endregion Events

    #region Commands

    /// <summary>
    /// Sets Pinned only on a pinnable item not already pinned; the change callback does the rest.
    /// </summary>
    public void Pin()
    {
      if (IsPinnable && PinState != IFWPinnableState.Pinned)
        PinState = IFWPinnableState.Pinned;
    }

    /// <summary>
    /// Unpinning needs no IsPinnable check, because coercion already keeps a non-pinnable item
    /// Unpinned.
    /// </summary>
    public void Unpin()
    {
      if (PinState != IFWPinnableState.Unpinned)
        PinState = IFWPinnableState.Unpinned;
    }

    #endregion Commands

    #region Commands

    private void ExecutePin(object sender, ExecutedRoutedEventArgs e)
    {
      Pin();
    }

    private void ExecuteUnpin(object sender, ExecutedRoutedEventArgs e)
    {
      Unpin();
    }

    /// <summary>
    /// Offered only on a pinnable item that is not yet pinned.
    /// </summary>
    private void CanExecutePin(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsPinnable && !IsPinned;
    }

    /// <summary>
    /// Offered only on a pinnable item that is pinned.
    /// </summary>
    private void CanExecuteUnpin(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsPinnable && IsPinned;
    }

    #endregion Commands

    #region Event handling

    /// <summary>
    /// Lets the template's PinnableStatesGroup update IsPinnable; writing only on a difference
    /// avoids a loop with OnIsPinnableChanged, which calls GoToState.
    /// </summary>
    private void OnPinnableVisualStateChanged(object sender, VisualStateChangedEventArgs e)
    {
      if (e.NewState.Name == "Pinnable")
      {
        if (!IsPinnable)
          IsPinnable = true;
      }
      else if (e.NewState.Name == "NotPinnable" && IsPinnable)
        IsPinnable = false;
    }

    #endregion Event handling

    #region Others

    /// <summary>
    /// Called from OnPinStateChanged, OnLoaded and OnApplyTemplate, so the last two raise Pinned or
    /// Unpinned again for the current state. Pin and Unpin here find PinState already equal to the
    /// target when called from the change callback and do nothing.
    /// </summary>
    private void ManagePinState(IFWPinnableState refPinState)
    {
      var eNewState = refPinState;

      switch (eNewState)
      {
        case IFWPinnableState.Pinned:
          SetIsPinned(true);

          // Pinning sets AreGesturesManaged to false; the Unpinned case leaves it as it is.
          MultitouchGestureManager.SetAreGesturesManaged(this, false);

          Pin();

          this.RaisePinnedEvent();

          break;

        case IFWPinnableState.Unpinned:
          SetIsPinned(false);

          Unpin();

          this.RaiseUnpinnedEvent();

          break;
      }
    }

    #endregion Others

    #endregion Pin
  }
}
