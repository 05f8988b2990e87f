/*
 * A base WPF control that ties a view model of type T to a templated control. Setting Interface
 * checks that the value is a T, copies it into the read-only TypedInterface, and that change moves
 * the reference count, the style-driven template, the gesture bindings and the snapshot
 * subscription from the old view model to the new one. Each gesture name the view model listens
 * for becomes a multitouch input binding paired with its own routed command. Executing that
 * command goes to ManageGestureDetected and then to the view model. Mouse and touch preview events
 * feed one tap state machine that tells single taps from double taps. Derived classes supply the
 * template-part hooks that OnApplyTemplate and Dispose call in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Commands;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MGRE.Gestures;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Input;
using InputDevice = System.Windows.Input.InputDevice;

namespace SellaNex.Assets.ViewControls
{
    /// <summary>
    /// T must derive from IFWAbstractViewVM, and the Interface property accepts only null or an
    /// instance of T, so every non-null TypedInterface is a valid T.
    /// </summary>
    public abstract class IFWAbstractViewControl<T> : Control, IIFWViewControl, IIFWServicesClient, IDisposable where T : IFWAbstractViewVM
    {
        /// <summary>
        /// Tap timer interval in milliseconds. A press counts as a tap only if it is released
        /// before the timer ticks. While waiting for a second tap, the window is halved to 375 ms.
        /// </summary>
        public const double TAP_DURATION_THRESHOLD = 750;
        /// <summary>
        /// Maximum movement in this control's coordinates between press and release, compared as a
        /// squared distance. It is doubled to 20 when measuring how far a second press lands from
        /// the first tap.
        /// </summary>
        public const double TAP_DISPLACEMENT_THRESHOLD = 10;

        #region Protected fields

        /// <summary>
        /// The device whose press is being tracked. Only that device's move and up events count,
        /// and a second device pressing meanwhile is ignored. It is reset to null on release and on
        /// each timer tick.
        /// </summary>
        protected InputDevice m_refInputDevice;

        /// <summary>
        /// A new timer is created on each StartTapTimer call. StopTapTimer detaches the tick
        /// handler and stops the timer but keeps the reference.
        /// </summary>
        protected DispatcherTimer m_refTapTimer;

        /// <summary>
        /// True from StartTapTimer until StopTapTimer, which the tick also calls. It is therefore
        /// false once the press has lasted longer than the threshold.
        /// </summary>
        protected bool m_bTapDurationOK;
        /// <summary>
        /// Set to true on each accepted press, and cleared for good once movement exceeds the
        /// threshold or the device position cannot be read.
        /// </summary>
        protected bool m_bTapDisplacementOK;

        /// <summary>
        /// Where the current press started, in this control's coordinates. This is the reference
        /// point for the displacement checks.
        /// </summary>
        protected Point m_ptStartupTapPosition;

        /// <summary>
        /// True after a valid first tap while the half-length timer runs. It is cleared by the
        /// tick, by a second tap, or by a next press that lands too far away.
        /// </summary>
        protected bool m_bWaitingDoubleTap;

        /// <summary>
        /// The element captured by the device when the first tap was released. It is passed to
        /// ManageTapRecognition if no second tap follows.
        /// </summary>
        protected IInputElement m_refLastCapturedElement;

        /// <summary>
        /// The start position of the first tap, used as the local position for both single and
        /// double tap recognition.
        /// </summary>
        protected Point m_ptLastDetectedTapPosition;

        #endregion

        #region Private fields

        /// <summary>
        /// Maps each gesture name to the input binding and command binding created for it, so they
        /// can be taken off the control later. It is created the first time AddGestureDetection
        /// adds a binding.
        /// </summary>
        private Dictionary<string, Tuple<MultitouchGestureBinding, CommandBinding>> m_mapGestureToBindings;

        #endregion

        #region Public properties

        // Make getter public for control to be accessed from VM
        private static readonly DependencyPropertyKey TypedInterfacePropertyKey =
            DependencyProperty.RegisterReadOnly("TypedInterface", typeof(T), typeof(IFWAbstractViewControl<T>),
                new FrameworkPropertyMetadata(null, OnTypedInterfaceChanged));
        /// <summary>
        /// Only SetTypedInterface can write this property, through the private key. Each change
        /// runs the instance OnTypedInterfaceChanged.
        /// </summary>
        public static readonly DependencyProperty TypedInterfaceProperty = TypedInterfacePropertyKey.DependencyProperty;

        /// <summary>
        /// Holds the same object as Interface, typed as T.
        /// </summary>
        public T TypedInterface
        {
            get { return (T)GetValue(TypedInterfaceProperty); }
        }

        /// <summary>
        /// Called from OnInterfaceChanged, so TypedInterface follows Interface on every change.
        /// </summary>
        protected void SetTypedInterface(T value)
        {
            SetValue(TypedInterfacePropertyKey, value);
        }

        private static void OnTypedInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWAbstractViewControl<T>) d).OnTypedInterfaceChanged((T) e.OldValue, (T) e.NewValue);
        }

        /// <summary>
        /// Because of the IsInterfaceValid callback, WPF rejects any value that is neither null nor
        /// a T with an ArgumentException before the change callback runs.
        /// </summary>
        public static readonly DependencyProperty InterfaceProperty = DependencyProperty.Register("Interface", typeof(IFWAbstractViewVM), typeof(IFWAbstractViewControl<T>), new FrameworkPropertyMetadata(null, OnInterfaceChanged), IsInterfaceValid);
        public IFWAbstractViewVM Interface
        {
            get
            {
                return (IFWAbstractViewVM)GetValue(InterfaceProperty);
            }
            set
            {
                SetValue(InterfaceProperty, value);
            }
        }
        private static void OnInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractViewControl<T> owner = (IFWAbstractViewControl<T>) d;
            IFWAbstractViewVM refOldValue = (IFWAbstractViewVM) e.OldValue;
            // Reads the new value back from the property, which holds the value that just passed
            // validation.
            IFWAbstractViewVM refNewValue = owner.Interface;

            owner.OnInterfaceChanged(refOldValue, refNewValue);
        }
        /// <summary>
        /// Null is accepted so the view model can be detached, as Dispose does by setting Interface
        /// to null.
        /// </summary>
        public static bool IsInterfaceValid(object value)
        {
            return (value == null) || (value is T);
        }


        // Services Locator

        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWAbstractViewControl<T>), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return (IIFWServicesLocator)GetValue(ServicesLocatorProperty);
            }
            set
            {
                SetValue(ServicesLocatorProperty, value);
            }
        }
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractViewControl<T> owner = (IFWAbstractViewControl<T>) d;
            IIFWServicesLocator refOldValue = (IIFWServicesLocator) e.OldValue;
            IIFWServicesLocator refNewValue = owner.ServicesLocator;

            owner.OnServicesLocatorChanged(refOldValue, refNewValue);
        }
        /// <summary>
        /// An empty hook for derived controls that need services when the locator is set or
        /// replaced.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {    
        }

        // Snapshot

        public static readonly DependencyProperty SnapshotStretchModeProperty = DependencyProperty.Register("SnapshotStretchMode", typeof(Stretch), typeof(IFWAbstractViewControl<T>), new FrameworkPropertyMetadata(Stretch.Uniform));
        /// <summary>
        /// Passed to IFWScreenshotMaker by TakeSnapshotOverride. The default is Uniform.
        /// </summary>
        public Stretch SnapshotStretchMode
        {
            get
            {
                return (Stretch)GetValue(SnapshotStretchModeProperty);
            }
            set
            {
                SetValue(SnapshotStretchModeProperty, value);
            }
        }
        public static readonly DependencyProperty SnapshotAlignmentXProperty = DependencyProperty.Register("SnapshotAlignmentX", typeof(AlignmentX), typeof(IFWAbstractViewControl<T>), new FrameworkPropertyMetadata(AlignmentX.Center));
        /// <summary>
        /// Horizontal and vertical alignment used for the snapshot render. Both default to Center.
        /// </summary>
        public AlignmentX SnapshotAlignmentX
        {
            get
            {
                return (AlignmentX)GetValue(SnapshotAlignmentXProperty);
            }
            set
            {
                SetValue(SnapshotAlignmentXProperty, value);
            }
        }
        public static readonly DependencyProperty SnapshotAlignmentYProperty = DependencyProperty.Register("SnapshotAlignmentY", typeof(AlignmentY), typeof(IFWAbstractViewControl<T>), new FrameworkPropertyMetadata(AlignmentY.Center));
        public AlignmentY SnapshotAlignmentY
        {
            get
            {
                return (AlignmentY)GetValue(SnapshotAlignmentYProperty);
            }
            set
            {
                SetValue(SnapshotAlignmentYProperty, value);
            }
        }

        // Disposing

        private event EventHandler m_evDisposing;
        /// <summary>
        /// Explicit accessors over a private field, so only this class can raise the event, through
        /// RaiseDisposing.
        /// </summary>
        public event EventHandler Disposing
        {
            add { m_evDisposing += value; }
            remove { m_evDisposing -= value; }
        }

        /// <summary>
        /// Copies the delegate into a local before the null check, so a handler removed between the
        /// check and the call cannot leave a null to invoke. Dispose raises this first, while the
        /// control is still intact.
        /// </summary>
        protected void RaiseDisposing()
        {
            EventHandler pLocalHandler = null;
            
            pLocalHandler = m_evDisposing;
            if (pLocalHandler != null)
                pLocalHandler(this, new EventArgs());
        }

        /// <summary>
        /// Set to true in OnApplyTemplate once GetTemplateParts has run, so derived code can tell
        /// whether its part fields have been fetched.
        /// </summary>
        protected bool AreTemplatePartsResolved { get; set; }

        #endregion
        #region Protected methods

        /// <summary>
        /// OnApplyTemplate calls these hooks in the order unbind, clear, get, bind, and Dispose
        /// calls unbind then clear. The first unbind and clear can therefore run before any part
        /// was fetched, and implementations must tolerate that.
        /// </summary>
        protected abstract void UnbindFromTemplateParts();
        protected abstract void ClearTemplateParts();
        protected abstract void GetTemplateParts();
        protected abstract void BindToTemplateParts();

        /// <summary>
        /// Fills the template parts from the view model once they are resolved. Views whose parts
        /// take nothing from the view model keep this empty default.
        /// </summary>
        protected virtual void InitializeTemplatePartsFromAssetViewVM(T refAssetViewVM)
        {
        }

        /// <summary>
        /// Reports the view's loading state to its view model. By default the view is ready as
        /// soon as its controls are prepared; views that fill in their items later override it.
        /// </summary>
        protected virtual void UpdateLoadingState()
        {
            // UpdateLoadingState may run with no view model attached, in which case nothing is
            // reported.
            if (TypedInterface != null)
            {
                TypedInterface.SwitchStateToNominal();
            }
        }

        /// <summary>
        /// The cast to T cannot fail, because IsInterfaceValid already limited the value to null or
        /// a T.
        /// </summary>
        protected virtual void OnInterfaceChanged(IFWAbstractViewVM oldInterface, IFWAbstractViewVM newInterface)
        {
            SetTypedInterface((T)newInterface);
        }
        /// <summary>
        /// The old view model is torn down before the new one is set up. Its collection handlers
        /// are detached before any removal, all bindings and the template are dropped, and its
        /// reference is released last.
        /// </summary>
        protected virtual void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            // Unmanage old interface
            if (refOldValue != null)
            {
                if (refOldValue.ListenedGestures != null)
                {
                    refOldValue.ListenedGestures.ItemAdded -= OnListenedGesturesItemAdded;
                    refOldValue.ListenedGestures.ItemRemoved -= OnListenedGesturesItemRemoved;
                    
                    foreach (var gesture in refOldValue.ListenedGestures)
                    {
                        RemoveGestureDetection(refOldValue, gesture);
                    }
                }
                refOldValue.ListenedGesturesChanged -= OnListenedGesturesChanged;
                // Clears every input and command binding on this control, gesture bindings
                // included.
                InputBindings.Clear();
                CommandBindings.Clear();

                // Dropping the template removes the visual tree that was built from the old view
                // model's style.
                Template = null;

                refOldValue.StyleChanged -= OnInterfaceStyleChanged;
                refOldValue.SnapshotRequested -= OnSnapshotRequested;
                refOldValue.RemoveReference();
            }
            // Manage new interface

            if (refNewValue != null)
            {
                // Taking the reference first pairs with RemoveReference above, so each attached
                // view model holds exactly one reference from this control.
                refNewValue.AddReference();

                // UpdateStyle reads TypedInterface, which already returns refNewValue at this
                // point.
                UpdateStyle();

                if (refNewValue.ListenedGestures != null)
                {                    
                    // Existing gestures get bindings before the handlers are attached, so only
                    // later additions arrive through ItemAdded.
                    foreach (var gesture in refNewValue.ListenedGestures)
                    {
                        AddGestureDetection(refNewValue, gesture);
                    }                   
                    refNewValue.ListenedGestures.ItemAdded += OnListenedGesturesItemAdded;
                    refNewValue.ListenedGestures.ItemRemoved += OnListenedGesturesItemRemoved;
                }

                refNewValue.ListenedGesturesChanged += OnListenedGesturesChanged;

                refNewValue.StyleChanged += OnInterfaceStyleChanged;

                refNewValue.SnapshotRequested += OnSnapshotRequested;
            }
        }

        /// <summary>
        /// The view model asks for a snapshot through this event, and the control renders itself.
        /// </summary>
        private void OnSnapshotRequested(object sender, EventArgs eventArgs)
        {
            TakeSnapshot();
        }

        protected void OnInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateStyle();
        }

        /// <summary>
        /// Runs when the view model replaces its whole gesture collection. Bindings for each old
        /// name are taken off through the map directly, because TypedInterface.ListenedGestures now
        /// returns the new collection. RemoveGestureDetection may then switch gesture management
        /// off if the new collection is null or empty.
        /// </summary>
        private void OnListenedGesturesChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<string>> args)
        {
            if (args.OldValue != null)
            {
                args.OldValue.ItemAdded -= OnListenedGesturesItemAdded;
                args.OldValue.ItemRemoved -= OnListenedGesturesItemRemoved;

                foreach (var gesture in args.OldValue)
                {
                    Tuple<MultitouchGestureBinding, CommandBinding> refOldBinding;
                    if (m_mapGestureToBindings != null && m_mapGestureToBindings.TryGetValue(gesture, out refOldBinding))
                    {
                        InputBindings.Remove(refOldBinding.Item1);
                        CommandBindings.Remove(refOldBinding.Item2);
                        m_mapGestureToBindings.Remove(gesture);
                    }
                    RemoveGestureDetection(TypedInterface, gesture);
                }
            }

            if (args.NewValue != null)
            {
                foreach (var gesture in args.NewValue)
                {
                    AddGestureDetection(TypedInterface, gesture);
                }
                args.NewValue.ItemAdded += OnListenedGesturesItemAdded;
                args.NewValue.ItemRemoved += OnListenedGesturesItemRemoved;
            }
        }

        private void OnListenedGesturesItemAdded(object sender, IFWGenericEventArgs<object> args)
        {
            // The item is turned into the gesture name with ToString. AddGestureDetection creates
            // a binding only when exactly one entry matches that name.
            AddGestureDetection(TypedInterface, args.Param.ToString());
        }

        private void OnListenedGesturesItemRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            // A binding is dropped only when no remaining entry matches the name, compared without
            // regard to case.
            RemoveGestureDetection(TypedInterface, args.Param.ToString());
        }

        /// <summary>
        /// TypedInterface must be non-null here. If Style is null the current template stays. If
        /// Style.Data is not a ControlTemplate, Template becomes null.
        /// </summary>
        protected void UpdateStyle()
        {
            var refInterface = TypedInterface;
            if (refInterface.Style != null)
                Template = TypedInterface.Style.Data as ControlTemplate;
        }

        #endregion

        #region Taking Snapshot


        /// <summary>
        /// Applies only to view models that implement IIFWAnnotateConfigurableAssetView and have a
        /// configuration. Snapshot mode stays on only for the render and is turned off by
        /// RestoreAfterSnapshot.
        /// </summary>
        protected virtual void PrepareForSnapshot()
        {
            var refAssetViewVM = TypedInterface as IIFWAnnotateConfigurableAssetView;
            if (refAssetViewVM != null && refAssetViewVM.AnnotationConfiguration != null)
            {
                refAssetViewVM.AnnotationConfiguration.IsInSnapshotMode = true;
            }
        }

        /// <summary>
        /// Renders this control with the snapshot stretch and alignment. An override that returns
        /// null stops TakeSnapshot from saving or reporting anything.
        /// </summary>
        protected virtual BitmapFrame TakeSnapshotOverride()
        {
            return IFWScreenshotMaker.GetBitmapFrameFromUIElement(this, SnapshotStretchMode, SnapshotAlignmentX, SnapshotAlignmentY);
        }

        protected virtual void RestoreAfterSnapshot()
        {
            var refAssetViewVM = TypedInterface as IIFWAnnotateConfigurableAssetView;
            if (refAssetViewVM != null && refAssetViewVM.AnnotationConfiguration != null)
            {
                refAssetViewVM.AnnotationConfiguration.IsInSnapshotMode = false;
            }
        }

        public void TakeSnapshot()
        {
            // An unloaded or hidden control produces no snapshot at all.
            if (IsLoaded && IsVisible)
            {
                PrepareForSnapshot();

                BitmapFrame refSnapshot = TakeSnapshotOverride();

                // Restores the annotation state right after rendering, before any file work, so
                // the view only briefly stays in snapshot mode.
                RestoreAfterSnapshot();

                if (refSnapshot != null && TypedInterface != null)
                {
                    string sExpName = TypedInterface.ParentVisual != null ? TypedInterface.ParentVisual.Name : "";
                    string fileName = "";
                    if (!string.IsNullOrWhiteSpace(sExpName))
                    {
                        fileName += sExpName + "_";
                    }
                    // For a parent named Exp1 this gives "Exp1_snapshot_" plus a timestamp down to
                    // milliseconds, followed by ".png". The invariant culture keeps the format
                    // independent of the system locale, and an unnamed parent drops the prefix.
                    fileName += "snapshot_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff", CultureInfo.InvariantCulture);

                    fileName += ".png";

                    // The directory is created if missing, so the save below has a folder to write
                    // to.
                    string refSnapshotDirectory = IFWFileHelper.GetSessionTempDirectory("Snapshots");
                    if (!Directory.Exists(refSnapshotDirectory))
                    {
                        Directory.CreateDirectory(refSnapshotDirectory);
                    }

                    string sSavePath = Path.Combine(refSnapshotDirectory, fileName);

                    IFWScreenshotMaker.SaveBitmapFrameAsPNG(refSnapshot, sSavePath);

                    // The control's centre is converted to screen coordinates and moved 20 right
                    // and 20 up, and the orientation in degrees gets 5 added. For a centre at
                    // screen (1000, 600) the reported point is (1020, 580). These values go to the
                    // view model with the image and its size.
                    Point ptScreen = PointToScreen(new Point(ActualWidth / 2, ActualHeight / 2));
                    double dOrientation = IFWVisualHelper.GetOrientation(this, this.GetWindow());
                    dOrientation += 5;
                    ptScreen.X += 20;
                    ptScreen.Y -= 20;
                    TypedInterface.RaiseSnapshotTaken(refSnapshot, new Uri(sSavePath), sExpName, refSnapshot.Width,
                        refSnapshot.Height, ptScreen.X, ptScreen.Y, dOrientation);
                }
            }
        }

        #endregion

        /// <summary>
        /// Raises Disposing first so listeners see the control intact. It then releases template
        /// parts and clears every Interactivity behavior and trigger. Setting Interface to null
        /// last runs the teardown in OnTypedInterfaceChanged, which releases the view model
        /// reference and unsubscribes from it.
        /// </summary>
        public virtual void Dispose()
        {
            RaiseDisposing();

            this.DisposeGeneric();

            UnbindFromTemplateParts();
            ClearTemplateParts();

            var eBehaviors = Interaction.GetBehaviors(this);
            if (eBehaviors != null)
                eBehaviors.Clear();

            var eTriggers = Interaction.GetTriggers(this);
            if (eTriggers != null)
                eTriggers.Clear();

            Interface = null;
        }


        #region OnXXX

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Derived controls can set m_bHasToUpdateViewVMSizeWhenResizeControl to false to stop
            // size changes from reaching the view model.
            if (TypedInterface != null && m_bHasToUpdateViewVMSizeWhenResizeControl)
            {
                //Update size (width/height) in the TypedInterface instance.
                TypedInterface.UpdateSize(ActualWidth, ActualHeight);
            }
        }

        /// <summary>
        /// In the designer the method returns before any hook runs, so part handling happens only
        /// at run time.
        /// </summary>
        public override void OnApplyTemplate()
        { 
            base.OnApplyTemplate();

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Let the derived interface manage the unbinding, the destruction and recreation of the control's elements, and the rebinding
            UnbindFromTemplateParts();
            // Clearing before fetching means a template applied again replaces the old parts
            // instead of binding twice.
            ClearTemplateParts();
            GetTemplateParts();

            AreTemplatePartsResolved = true;

            BindToTemplateParts();

            // TypedInterface may still be null here if the template was applied before a view
            // model was attached.
            InitializeTemplatePartsFromAssetViewVM(TypedInterface);
        }

        #region Gestures managements

        /// <summary>
        /// Turns on gesture management on every call, even when no binding is added. A binding is
        /// created only when exactly one entry matches case-insensitively. With ["Tap"], adding
        /// "tap" makes the count 2, so no second binding appears. refInterface.ListenedGestures
        /// must be non-null.
        /// </summary>
        protected virtual void AddGestureDetection(T refInterface, string gestureName)
        {
            // Define the multitouch gestures         
            MultitouchGestureManager.SetAreGesturesManaged(this, true);

            // Declare bindings
            if (refInterface.ListenedGestures.Count(s => s.Equals(gestureName, StringComparison.InvariantCultureIgnoreCase)) == 1)
            {
                // Create the multitouch gesture binding
                MultitouchGestureBinding refCurrentBinding = new MultitouchGestureBinding
                {
                    Gesture = CreateMultitouchGesture(gestureName)
                };
                // Each gesture gets its own command, so its command binding reacts only to that
                // gesture's input binding and routes it to ExecuteGestureCommand.
                RoutedUICommand refCurrentCommand = new RoutedUICommand();
                refCurrentBinding.Command = refCurrentCommand;
                InputBindings.Add(refCurrentBinding);

                // Create the command binding
                CommandBinding refCommandBinding = new CommandBinding(refCurrentCommand, ExecuteGestureCommand);
                CommandBindings.Add(refCommandBinding);

                if (m_mapGestureToBindings == null)
                {
                    m_mapGestureToBindings = new Dictionary<string, Tuple<MultitouchGestureBinding, CommandBinding>>();
                }
                // The indexer replaces any earlier entry under the same name instead of throwing.
                m_mapGestureToBindings[gestureName] = new Tuple<MultitouchGestureBinding, CommandBinding>(refCurrentBinding, refCommandBinding);
            }
        }

        /// <summary>
        /// Two separate steps. Bindings are removed only when no entry still matches the name.
        /// Management is switched off only when the list is null or empty. With ["Tap","Grab"]
        /// becoming ["Grab"], the Tap binding goes and management stays on.
        /// </summary>
        protected virtual void RemoveGestureDetection(T refInterface, string gestureName)
        {
            // Remove bindings
            if (refInterface.ListenedGestures == null || !refInterface.ListenedGestures.Any(s => s.Equals(gestureName, StringComparison.InvariantCultureIgnoreCase)))
            {
                Tuple<MultitouchGestureBinding, CommandBinding> refCurrentBinding;
                if (m_mapGestureToBindings.TryGetValue(gestureName,out refCurrentBinding))
                {
                    InputBindings.Remove(refCurrentBinding.Item1);
                    CommandBindings.Remove(refCurrentBinding.Item2);
                    m_mapGestureToBindings.Remove(gestureName);
                }
            }

            // Remove the multitouch gestures
            if (refInterface.ListenedGestures == null || refInterface.ListenedGestures.Count == 0)
            {
                MultitouchGestureManager.SetAreGesturesManaged(this, false);
            }
        }

        /// <summary>
        /// Only MultitouchGestureEventArgs parameters are handled, and they are marked handled. A
        /// derived class returns true from ManageGestureDetected to keep the gesture from reaching
        /// the view model.
        /// </summary>
        protected virtual void ExecuteGestureCommand(object sender, ExecutedRoutedEventArgs e)
        {
            MultitouchGestureEventArgs refGestureArgs = e.Parameter as MultitouchGestureEventArgs;
            if (refGestureArgs != null)
            {     
                e.Handled = true;
                if (!ManageGestureDetected(refGestureArgs.GestureName))
                {
                    TypedInterface.RaiseGestureDetected(refGestureArgs.GestureName);
                }
            }
        }

        /// <summary>
        /// By default every detected gesture is forwarded to the view model.
        /// </summary>
        protected virtual bool ManageGestureDetected(string gestureName)
        {
            return false;
        }

        private MultitouchGesture CreateMultitouchGesture(string gestureName)
        {
            MultitouchGestureName enumValue;
            // Parsing ignores case. A name that fails to parse but contains "Tap" (a
            // case-sensitive match), such as "MyTapGesture", becomes Tap. Any other failure leaves
            // the enum's default value, and the switch picks the gesture for that value.
            if (!Enum.TryParse(gestureName, true, out enumValue) && gestureName.Contains("Tap"))
            {
                enumValue = MultitouchGestureName.Tap;
            }
            switch (enumValue)
            {
                case MultitouchGestureName.Grab:
                    return new MultitouchGestureGrab { GestureName = enumValue };
                case MultitouchGestureName.StaticPosture:
                    return new MultitouchGestureStaticPosture { GestureName = enumValue };
                case MultitouchGestureName.Tap:
                    return new MultitouchGestureTap { GestureName = enumValue };
                case MultitouchGestureName.Ungrab:
                    return new MultitouchGestureUngrab { GestureName = enumValue };
                case MultitouchGestureName.Translate:
                case MultitouchGestureName.TranslateRotateScale:
                case MultitouchGestureName.Scale:
                case MultitouchGestureName.Rotate:
                    // The four manipulation kinds share one gesture class and differ only by
                    // GestureName.
                    return new MultitouchGestureManipulation { GestureName = enumValue };
                default:
                    //Standard
                    return new MultitouchGestureSymbol { GestureName = enumValue };
            }
        }

        #endregion
        #endregion


        #region Tap
        /// <summary>
        /// Replaces any running timer and marks the duration as still valid. The interval is 750 ms
        /// for a press, and 375 ms when waiting for a second tap.
        /// </summary>
        protected void StartTapTimer(bool isWaitingDoubleTapTimer = false)
        {
            StopTapTimer();

            m_bTapDurationOK = true;
            double dThreshold = TAP_DURATION_THRESHOLD;
            if (isWaitingDoubleTapTimer)
            {
                dThreshold /= 2;
            }
            
            m_refTapTimer =
                new DispatcherTimer()
                {
                    Interval = TimeSpan.FromMilliseconds(dThreshold)
                };
            m_refTapTimer.Tick += OnTapTimerTick;
            m_refTapTimer.Start();
        }
        /// <summary>
        /// Detaching the tick handler before stopping means a tick already queued from this timer
        /// does nothing.
        /// </summary>
        protected void StopTapTimer()
        {
            m_bTapDurationOK = false;
            if (m_refTapTimer != null)
            {
                m_refTapTimer.Tick -= OnTapTimerTick;
                m_refTapTimer.Stop();
            }
        }
        /// <summary>
        /// When a press timer ticks, the press is too long. The duration flag is cleared and the
        /// device released, so the matching up event is ignored. When a double-tap timer ticks, no
        /// second tap came within 375 ms, and the pending single tap is recognized.
        /// </summary>
        protected void OnTapTimerTick(object sender, EventArgs e)
        {
            StopTapTimer();
            m_refInputDevice = null;

            if (m_bWaitingDoubleTap)
            {
                m_bWaitingDoubleTap = false;
                // PointToScreen throws when the control is not attached to a presentation source,
                // so the pending tap is dropped in that case.
                if (PresentationSource.FromVisual(this) == null)
                {
                    return;
                }
                // Starts at the origin. PointToScreen overwrites it, or the method returns.
                Point ptScreenPosition = Point.Add(new Point(0, 0), new Vector(0, 0));
                try
                {
                    ptScreenPosition = this.PointToScreen(m_ptLastDetectedTapPosition);
                }
                catch (Exception)
                {
                    //Ignore exception
                    return; //Use return since source is not visual
                }
                ManageTapRecognition(m_refLastCapturedElement, m_ptLastDetectedTapPosition, ptScreenPosition);
                m_refLastCapturedElement = null;
}
        }
        /// <summary>
        /// Compares squared distances, so no square root is needed. From (10,10) to (16,18) gives
        /// 36+64=100, which is not above 100, so the flag holds. To (17,18) gives 113 and the flag
        /// clears, unless the doubled threshold of 400 applies. The method only ever clears the
        /// flag, and callers set it back to true.
        /// </summary>
        protected void UpdateTapDisplacementFlag(Point ptCurrentPosition, bool isWaitingDoubleTapCheck = false)
        {
            double dDeltaSquare = (ptCurrentPosition.X - m_ptStartupTapPosition.X)*(ptCurrentPosition.X - m_ptStartupTapPosition.X) + (ptCurrentPosition.Y - m_ptStartupTapPosition.Y)*(ptCurrentPosition.Y - m_ptStartupTapPosition.Y);
            double dThreshold = TAP_DISPLACEMENT_THRESHOLD;
            if (isWaitingDoubleTapCheck)
            {
                dThreshold *= 2;
            }
            if (dDeltaSquare > dThreshold * dThreshold)
                m_bTapDisplacementOK = false;
        }
        /// <summary>
        /// Does nothing unless a view model is attached with tap behavior active, and only the
        /// first device down is tracked.
        /// </summary>
        protected virtual void OnPreviewInputDown(InputEventArgs e)
        {
            if (TypedInterface == null || !TypedInterface.IsTapBehaviorActive)
                return;

            if (m_refInputDevice == null)  // No input device currently captured
            {
                m_refInputDevice = e.Device;
                Point ptPosition;
                try
                {
                    ptPosition = e.Device.GetPosition(this);
                }
                catch
                {
                    //Ignore exception
                    return;
                }
                // m_ptStartupTapPosition still holds the first tap's start here, so this measures
                // how far the new press lands from the first tap. If it is too far, the pending
                // single tap is recognized at once.
                if (m_bWaitingDoubleTap)
                {
                    UpdateTapDisplacementFlag(ptPosition, true);
                    if (!m_bTapDisplacementOK)
                    {
                        m_bWaitingDoubleTap = false;
                        Point ptScreenPosition;
                        try
                        {
                            ptScreenPosition = this.PointToScreen(m_ptLastDetectedTapPosition);
                        }
                        catch (Exception)
                        {

                            //Ignore exception
                            return; //Use return since source is not visual
                        }
                        ManageTapRecognition(m_refLastCapturedElement, m_ptLastDetectedTapPosition, ptScreenPosition);
                        m_refLastCapturedElement = null;
                    }
                }
                // Tracking is reset for the new press. StartTapTimer also stops a running
                // double-tap timer, so a nearby second press is decided at its release.
                m_bTapDisplacementOK = true;
                m_ptStartupTapPosition = ptPosition;
                StartTapTimer();
            }
        }
        protected virtual void OnPreviewInputMove(InputEventArgs e)
        {
            if (TypedInterface == null || !TypedInterface.IsTapBehaviorActive)
                return;

            // Once either flag has failed, no further checks are made, because the press can no
            // longer be a tap.
            if (m_refInputDevice == e.Device && m_bTapDurationOK && m_bTapDisplacementOK)
            {
                try
                {
                    UpdateTapDisplacementFlag(e.Device.GetPosition(this));
                }
                catch (Exception)
                {
                    //Ignore exception
                    m_bTapDisplacementOK = false;
                }
            }
        }
        protected virtual void OnPreviewInputUp(InputEventArgs e)
        {
            if (TypedInterface == null || !TypedInterface.IsTapBehaviorActive)
                return;
            try
            {
                // Displacement is updated for every device, but only the tracked device's release
                // is evaluated below.
                UpdateTapDisplacementFlag(e.Device.GetPosition(this));
            }
            catch (Exception)
            {
                //Ignore exception
                m_bTapDisplacementOK = false;
            }
            if (m_refInputDevice == e.Device)
            {
                // A valid tap was released before 750 ms and within 10 units. Pressing, then
                // releasing 200 ms later, starts the 375 ms wait. A second valid tap released
                // before that press's timer ends becomes a double tap.
                if (m_bTapDurationOK && m_bTapDisplacementOK)
                {
                    StopTapTimer();
                    if (m_bWaitingDoubleTap)
                    {
                        m_bWaitingDoubleTap = false;
                        Point ptScreenPosition;
                        try
                        {
                            ptScreenPosition = this.PointToScreen(m_ptLastDetectedTapPosition);
                        }
                        catch (Exception)
                        {
                            //Ignore exception
                            return; //Use return since source is not visual
                        }
                        ManageDoubleTapRecognition(e.Device.GetCaptured(), m_ptLastDetectedTapPosition, ptScreenPosition);
                        m_refLastCapturedElement = null;
                    }
                    else
                    {//Wait to see a potential double tap
                        m_bWaitingDoubleTap = true;
                        m_refLastCapturedElement = e.Device.GetCaptured();
                        m_ptLastDetectedTapPosition = m_ptStartupTapPosition;
                        StartTapTimer(true);
                    }
                }
                // The device is released whether or not the press was a tap, so the next press can
                // be tracked.
                m_refInputDevice = null;
            }
        }
        /// <summary>
        /// Taps on Button-derived elements are ignored. Taps are also ignored when the nearest
        /// IIFWVisualControl ancestor is another control whose view has tap behavior active, so
        /// only that inner view handles them. localPosition is not read.
        /// </summary>
        protected virtual void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            if (TypedInterface == null)
                return;

            //First check if the tap was performed on another tappable element
            if (refCapturedElement != null && ((IFWTypeHelper.IsInheritingType(refCapturedElement.GetType(), typeof(Button)))))
            {
                //Tap was performed on a button therefore ignore tap
                return;
            }
            FrameworkElement refElement = refCapturedElement as FrameworkElement;
            if (refElement != null)
            {
                IIFWVisualControl refVisualAncestor = refElement.FindAncestor<IIFWVisualControl>();
                if (refVisualAncestor != null && refVisualAncestor != this && refVisualAncestor.ViewModel != null && refVisualAncestor.ViewModel.View != null &&
                    refVisualAncestor.ViewModel.View.IsTapBehaviorActive && refVisualAncestor.ViewModel.View != TypedInterface)
                {
                    return;
                }
            }

            if (TypedInterface.CanRaiseOpenItemCommand)
            {
                Window refWindow = this.GetWindow();
                if (refWindow != null)
                {
                    Point refLocalTapPos = refWindow.PointFromScreen(screenPosition);
                    double offsetY;
                    // The open point lies 100 units from the tap, away from the window's top edge,
                    // along the control's orientation. At 0 degrees with the tap at window Y 500,
                    // it is 100 above the tap. At 90 degrees, (0,-100) rotates to (100,0).
                    if (refLocalTapPos.Y > 100) //Tap on the bottom part of the window.
                        offsetY = -100;
                    else //Tap on the top part of the window.
                        offsetY = 100;

                    double dOrientation = IFWVisualHelper.GetOrientation(this, refWindow);
                    RotateTransform rotationTransform = new RotateTransform(dOrientation);
                    Point offset = new Point(0, offsetY);
                    Point transformedOffset = rotationTransform.Transform(offset);

                    Point refTopCenter = new Point(screenPosition.X + transformedOffset.X, screenPosition.Y + transformedOffset.Y);

                    // The view model's actual size and orientation travel with the position in the
                    // OpenItem command arguments.
                    var eventArgs = new IFWItemDroppedEventArgs(TypedInterface, refTopCenter.X, refTopCenter.Y, dOrientation, TypedInterface.ActualWidth, TypedInterface.ActualHeight, false);
                    IFWCommandHelper.RaiseCommand(IFWItemContainerCommands.OpenItem, eventArgs, this, null);
                }
            }

            // Tap event is raised through standard routed event mechanism thanks to the behavior
            TypedInterface.ManageTapRecognition(screenPosition.X, screenPosition.Y);
        }

        /// <summary>
        /// Uses the same Button and nested-view filters as ManageTapRecognition, but never raises
        /// OpenItem.
        /// </summary>
        protected virtual void ManageDoubleTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            if (TypedInterface == null)
                return;

            //First check if the tap was performed on another tappable element
            if (refCapturedElement != null && ((IFWTypeHelper.IsInheritingType(refCapturedElement.GetType(), typeof(Button)))))
            {
                //Tap was performed on a button therefore ignore tap
                return;
            }
            FrameworkElement refElement = refCapturedElement as FrameworkElement;
            if (refElement != null)
            {
                IIFWVisualControl refVisualAncestor = refElement.FindAncestor<IIFWVisualControl>();
                if (refVisualAncestor != null && refVisualAncestor != this && refVisualAncestor.ViewModel != null && refVisualAncestor.ViewModel.View != null &&
                    refVisualAncestor.ViewModel.View.IsTapBehaviorActive && refVisualAncestor.ViewModel.View != TypedInterface)
                {
                    return;
                }
            }


            // Tap event is raised through standard routed event mechanism thanks to the behavior
            TypedInterface.ManageDoubleTapRecognition(screenPosition.X, screenPosition.Y);
        }
        #endregion Tap

        /// <summary>
        /// Mouse and touch preview overrides call the base first, then feed the same shared tap
        /// handlers.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            OnPreviewInputDown(e);
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            OnPreviewInputMove(e);
        }
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            OnPreviewInputUp(e);
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);

            OnPreviewInputDown(e);
        }
        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);

            OnPreviewInputMove(e);
        }
        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);

            OnPreviewInputUp(e);
        }

        /// <summary>
        /// Defaults to true, so OnRenderSizeChanged keeps the view model's size in step unless a
        /// derived control turns it off.
        /// </summary>
        protected bool m_bHasToUpdateViewVMSizeWhenResizeControl = true;  // Need to be true to not break existing code
    }
}
