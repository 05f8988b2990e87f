/*
 * A templated WPF toolbar that drives a shared annotation configuration for ink: mode commands set
 * its EditingMode, and two template list boxes exchange the selected stroke and color indexes with
 * it. The visual states follow the configuration's editing mode. Assigning AnnotationConfiguration
 * takes a reference on it and subscribes to its change events, and replacing it undoes both.
 * Unload detaches the configuration while leaving the property set, and the next Load reattaches
 * it or replaces it if it was disposed; m_bIsDetachedOnUnload keeps the reference count balanced.
 * An erase-all button toggles a confirmation popup state, which a mouse or touch release elsewhere
 * in the toolbar closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using SellaNex.Common;
using SellaNex.Commands;
using SellaNex.MVVM.ViewModel;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Helpers;
using SellaNex.Events;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// Each part is looked up by name and may be absent, which leaves its field null; every use of
    /// the part fields checks for null first.
    /// </summary>
    [TemplatePart(Name = "PART_AvailableColors", Type = typeof(ListBox))]
    [TemplatePart(Name = "PART_AvailableStrokes", Type = typeof(ListBox))]
    [TemplatePart(Name = "PART_EraseAllAskingButton", Type = typeof(Button))]
    [TemplateVisualState(GroupName = "EditingModeStates", Name = "InkModeState")]
    [TemplateVisualState(GroupName = "EditingModeStates", Name = "EraseByPointModeState")]
    [TemplateVisualState(GroupName = "EditingModeStates", Name = "NoneModeState")]
    [TemplateVisualState(GroupName = "EditingModeStates", Name = "EraseByStrokeModeState")]
    [TemplateVisualState(GroupName = "EraseAllPopupStates", Name = "PopupState")]
    [TemplateVisualState(GroupName = "EraseAllPopupStates", Name = "NoPopupState")]
    public class IFWInkCanvasToolBar : Control, IDisposable
    {
        #region Run-Time Default Values

        /// <summary>
        /// Static and not readonly, so a single value is shared by every toolbar and can be
        /// reassigned at run time.
        /// </summary>
        public static Color DEFAULT_STROKE_COLOR = Colors.Black;

        #endregion

        #region Dependency properties

        #region AnnotationConfiguration

        /// <summary>
        /// Defaults to null; subscribing to the configuration and taking a reference on it happen
        /// in the change callback, not in the setter.
        /// </summary>
        public static readonly DependencyProperty AnnotationConfigurationProperty = DependencyProperty.Register("AnnotationConfiguration",
                                                                                                                   typeof(IFWAnnotationConfiguration),
                                                                                                                   typeof(IFWInkCanvasToolBar),
                                                                                                                   new FrameworkPropertyMetadata(null,
                                                                                                                       OnAnnotationConfigurationChanged));

        public IFWAnnotationConfiguration AnnotationConfiguration
        {
            get { return (IFWAnnotationConfiguration)this.GetValue(AnnotationConfigurationProperty); }
            set { this.SetValue(AnnotationConfigurationProperty, value); }
        }

        /// <summary>
        /// When the toolbar was detached on unload, the old configuration has already lost its
        /// handlers and had its reference released. Passing null as the old value prevents a second
        /// RemoveReference, and the flag is cleared because the new value is attached normally.
        /// </summary>
        private static void OnAnnotationConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (IFWInkCanvasToolBar)d;
            var oldAnnotationConfiguration = (IFWAnnotationConfiguration)e.OldValue;
            var newAnnotationConfiguration = ctrl.AnnotationConfiguration;
            if (ctrl.m_bIsDetachedOnUnload)
            {
                // The old configuration was already detached when the toolbar was unloaded.
                oldAnnotationConfiguration = null;
                ctrl.m_bIsDetachedOnUnload = false;
            }
            ctrl.OnAnnotationConfigurationChanged(oldAnnotationConfiguration, newAnnotationConfiguration);
        }

        /// <summary>
        /// OnLoaded and OnUnloaded also call this directly with one side null, so an override must
        /// keep the AddReference/RemoveReference pairing. After attaching, it pushes the
        /// configuration's indexes into the lists: a SelectedStrokeIndex of 2 selects item 2 of
        /// PART_AvailableStrokes. A changed SelectedIndex raises the list's SelectionChanged, whose
        /// handler writes the list indexes back.
        /// </summary>
        protected virtual void OnAnnotationConfigurationChanged(IFWAnnotationConfiguration oldAnnotationConfiguration,
                                                                IFWAnnotationConfiguration newAnnotationConfiguration)
        {
            if (oldAnnotationConfiguration != null)
            {
                oldAnnotationConfiguration.EditingModeChanged -= OnAnnotationConfigurationEditingModeChanged;
                oldAnnotationConfiguration.SelectedStrokeIndexChanged -= OnAnnotationConfigurationSelectedStrokeIndexChanged;
                oldAnnotationConfiguration.SelectedStrokeColorIndexChanged -= OnAnnotationConfigurationSelectedStrokeColorIndexChanged;
                oldAnnotationConfiguration.IsToolActivatedChanged -= OnAnnotationConfigurationIsToolActivatedChanged;
                // The reference is released only after every handler is removed.
                oldAnnotationConfiguration.RemoveReference();
            }

            if (newAnnotationConfiguration != null)
            {
                // The reference is taken before subscribing, so the configuration is counted as
                // used before any of its events can reach this toolbar.
                newAnnotationConfiguration.AddReference();
                newAnnotationConfiguration.EditingModeChanged += OnAnnotationConfigurationEditingModeChanged;
                newAnnotationConfiguration.SelectedStrokeIndexChanged += OnAnnotationConfigurationSelectedStrokeIndexChanged;
                newAnnotationConfiguration.SelectedStrokeColorIndexChanged += OnAnnotationConfigurationSelectedStrokeColorIndexChanged;
                newAnnotationConfiguration.IsToolActivatedChanged += OnAnnotationConfigurationIsToolActivatedChanged;
                // Returns early unless the toolbar is loaded and visible and the tool is
                // activated.
                SelectPenAndColorByDefault();
                UpdateSelectedStrokeIndex();
                UpdateSelectedStrokeColorIndex();
                this.UpdateVisualStates();
            }
        }

        #endregion

        #region IsEraseAllPopupVisible

        /// <summary>
        /// Defaults to false, so the popup starts in the hidden state.
        /// </summary>
        public static readonly DependencyProperty IsEraseAllPopupVisibleProperty = DependencyProperty.Register("IsEraseAllPopupVisible",
                                                                                                                typeof(bool),
                                                                                                                typeof(IFWInkCanvasToolBar),
                                                                                                                new FrameworkPropertyMetadata(false,
                                                                                                                    OnIsEraseAllPopupVisibleChanged));

        public bool IsEraseAllPopupVisible
        {
            get { return (bool)this.GetValue(IsEraseAllPopupVisibleProperty); }
            set { this.SetValue(IsEraseAllPopupVisibleProperty, value); }
        }

        private static void OnIsEraseAllPopupVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (IFWInkCanvasToolBar)d;
            var oldIsEraseAllPopupVisible = (bool)e.OldValue;
            var newIsEraseAllPopupVisible = ctrl.IsEraseAllPopupVisible;
            ctrl.OnIsEraseAllPopupVisibleChanged(oldIsEraseAllPopupVisible, newIsEraseAllPopupVisible);
        }

        /// <summary>
        /// WPF skips this callback when the value does not change, so each call is a real switch
        /// between PopupState and NoPopupState.
        /// </summary>
        protected virtual void OnIsEraseAllPopupVisibleChanged(bool oldIsEraseAllPopupVisible,
                                                               bool newIsEraseAllPopupVisible)
        {
            if (newIsEraseAllPopupVisible)
                this.ShowConfirmationPopup();
            else
                this.HideConfirmationPopup();
        }

        #endregion

        /// <summary>
        /// Fires after all shapes were erased.
        /// </summary>
        public static readonly RoutedEvent EraseAllRequestedEvent = EventManager.RegisterRoutedEvent("EraseAllRequested",
                                                                                                     RoutingStrategy.Bubble,
                                                                                                     typeof(RoutedEventHandler),
                                                                                                     typeof(IFWInkCanvasToolBar));

        /// <summary>
        /// Fires after all shapes were erased.
        /// </summary>
        public event RoutedEventHandler EraseAllRequested
        {
            add { AddHandler(EraseAllRequestedEvent, value); }
            remove { RemoveHandler(EraseAllRequestedEvent, value); }
        }

        #endregion

        #region Routed event raisers

        /// <summary>
        /// Raises the EraseAllRequested event.
        /// </summary>
        protected RoutedEventArgs RaiseEraseAllRequestedEvent()
        {
            // Returns the args so the caller can inspect them after the handlers have run.
            return IFWInkCanvasToolBar.RaiseEraseAllRequestedEvent(this);
        }

        #endregion

        #region Routed events

        /// <summary>
        /// Raises the EraseAllRequested event on the specified target.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns></returns>
        internal static RoutedEventArgs RaiseEraseAllRequestedEvent(DependencyObject target)
        {
            // A null target raises nothing and returns null.
            if (target == null)
                return null;
            // The same args instance handed to the helper is returned to the caller.
            var eventArgs = new RoutedEventArgs { RoutedEvent = IFWInkCanvasToolBar.EraseAllRequestedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, eventArgs);
            return eventArgs;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Makes WPF look up the default style keyed by this type, which supplies the template that
        /// holds the PART_ elements.
        /// </summary>
        static IFWInkCanvasToolBar()
        {
            var defaultStyle = typeof(IFWInkCanvasToolBar);
            DefaultStyleKeyProperty.OverrideMetadata(defaultStyle, new FrameworkPropertyMetadata(defaultStyle));
        }

        /// <summary>
        /// Bindings on the control handle these routed commands when they come from the toolbar or
        /// from elements inside its template. The three lifecycle handlers attached here are
        /// removed again in Dispose.
        /// </summary>
        public IFWInkCanvasToolBar()
        {
            // Toolbar commands
            var gotoEraseByPointModeCommandBinding = new CommandBinding(IFWInkCanvasCommands.GoToEraseByPointMode,
                                                                        new ExecutedRoutedEventHandler(GoToEraseByPointModeExecuted),
                                                                        new CanExecuteRoutedEventHandler(CanGoToEraseByPointMode));
            this.CommandBindings.Add(gotoEraseByPointModeCommandBinding);

            var gotoEraseByStrokeModeCommandBinding = new CommandBinding(IFWInkCanvasCommands.GoToEraseByStrokeMode,
                                                                         new ExecutedRoutedEventHandler(GoToEraseByStrokeModeExecuted),
                                                                         new CanExecuteRoutedEventHandler(CanGoToEraseByStrokeMode));
            this.CommandBindings.Add(gotoEraseByStrokeModeCommandBinding);

            var gotoInkModeCommandBinding = new CommandBinding(IFWInkCanvasCommands.GoToInkMode,
                                                               new ExecutedRoutedEventHandler(GoToInkModeExecuted),
                                                               new CanExecuteRoutedEventHandler(CanGoToInkMode));
            this.CommandBindings.Add(gotoInkModeCommandBinding);

            var gotoNoneModeCommandBinding = new CommandBinding(IFWInkCanvasCommands.GoToNoneMode,
                                                                new ExecutedRoutedEventHandler(GoToNoneModeExecuted),
                                                                new CanExecuteRoutedEventHandler(CanGoToNoneMode));
            this.CommandBindings.Add(gotoNoneModeCommandBinding);

            var clearAllShapesCommandBinding = new CommandBinding(IFWInkCanvasCommands.ClearAllShapes,
                                                                  new ExecutedRoutedEventHandler(ClearAllShapesExecuted),
                                                                  new CanExecuteRoutedEventHandler(CanClearAllShapes));
            this.CommandBindings.Add(clearAllShapesCommandBinding);

            // Snapshot is a container command, not an ink command, but it is handled here in the
            // same way.
            var takeSnapshotCommandBinding = new CommandBinding(IFWContainerCommands.TakeSnapshot,
                                                                new ExecutedRoutedEventHandler(TakeSnapshotExecuted),
                                                                new CanExecuteRoutedEventHandler(CanTakeSnapshot));
            this.CommandBindings.Add(takeSnapshotCommandBinding);

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion

        #region Commands

        private void GoToInkModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.GoToInkMode();
        }

        /// <summary>
        /// Every CanExecute handler here reports true, so the commands stay enabled even without a
        /// configuration; the mode methods then do nothing.
        /// </summary>
        private void CanGoToInkMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void GoToEraseByPointModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.GoToEraseByPointMode();
        }

        private void CanGoToEraseByPointMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void GoToEraseByStrokeModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.GoToEraseByStrokeMode();
        }

        private void CanGoToEraseByStrokeMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void GoToNoneModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.GoToNoneMode();
        }

        private void CanGoToNoneMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ClearAllShapesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ClearAllShapes();
        }

        private void CanClearAllShapes(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Without a configuration the command does nothing.
        /// </summary>
        private void TakeSnapshotExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TakeSnapshot();
            }
        }

        private void CanTakeSnapshot(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region Control overrides

        /// <summary>
        /// The old parts are unbound before they are fetched again; otherwise their handlers would
        /// stay attached to elements of the replaced template. Configuration-to-list sync runs
        /// before list-to-configuration, so the lists first show the configuration's indexes, for
        /// example stroke 2 and color 1, and the write-back then carries those same values.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.UnbindFromTemplateParts();
            this.ClearTemplateParts();
            this.GetTemplateParts();
            this.BindToTemplateParts();
            this.SelectPenAndColorByDefault();
            this.UpdateSelectedStrokeIndex();
            this.UpdateSelectedStrokeColorIndex();
            this.UpdateStrokeColor();
            this.UpdateStroke();
            this.UpdateVisualStates();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// First load: the property is null, so a new configuration is assigned and the change
        /// callback attaches it. Reload: if the configuration was disposed, assigning a new one
        /// fires the callback, which clears the flag. If it was not disposed, the property is
        /// unchanged and no callback would fire, so the flag is cleared and it is attached
        /// directly.
        /// </summary>
        protected virtual void OnLoaded(object sender,
                                        RoutedEventArgs e)
        {
            // A configuration detached on unload is attached again. One whose last reference was
            // released there has been disposed, so a new one takes its place as at a first load.
            if (m_bIsDetachedOnUnload)
            {
                if (AnnotationConfiguration.HasBeenDisposed)
                {
                    AnnotationConfiguration = new IFWAnnotationConfiguration();
                }
                else
                {
                    m_bIsDetachedOnUnload = false;
                    this.OnAnnotationConfigurationChanged(null, AnnotationConfiguration);
                }
            }

            // Covers a first load and a property that is still null after the branch above.
            if (AnnotationConfiguration == null)
                AnnotationConfiguration = new IFWAnnotationConfiguration();

            this.SelectPenAndColorByDefault();
        }

        /// <summary>
        /// The flag check keeps a repeated Unloaded from releasing the same reference twice.
        /// </summary>
        protected virtual void OnUnloaded(object sender,
                                          RoutedEventArgs routedEventArgs)
        {
            // Detaching runs the change logic without clearing the property. That unsubscribes from
            // the configuration and releases the reference taken when it was assigned.
            if (AnnotationConfiguration != null && !m_bIsDetachedOnUnload)
            {
                this.OnAnnotationConfigurationChanged(AnnotationConfiguration, null);
                m_bIsDetachedOnUnload = true;
            }
        }

        /// <summary>
        /// UpdateVisualStates and SelectPenAndColorByDefault both return early while the toolbar is
        /// hidden, so a change made while hidden is applied here once it shows again.
        /// </summary>
        protected virtual void OnIsVisibleChanged(object sender,
                                                  DependencyPropertyChangedEventArgs e)
        {
            this.SelectPenAndColorByDefault();
            this.UpdateVisualStates();
        }

        /// <summary>
        /// Both selection handlers push both lists' indexes, so a change in either list writes the
        /// stroke and the color to the configuration.
        /// </summary>
        protected virtual void OnPARTAvailableColorsSelectionChanged(object sender,
                                                                     SelectionChangedEventArgs e)
        {
            this.UpdateStrokeColor();
            this.UpdateStroke();
        }

        protected virtual void OnPARTAvailableStrokesSelectionChanged(object sender,
                                                                      SelectionChangedEventArgs e)
        {
            this.UpdateStrokeColor();
            this.UpdateStroke();
        }

        /// <summary>
        /// Toggling the property runs its change callback, which moves to PopupState or
        /// NoPopupState.
        /// </summary>
        protected void OnPARTEraseAllAskingButtonClick(object sender,
                                                       RoutedEventArgs e)
        {
            this.IsEraseAllPopupVisible = !this.IsEraseAllPopupVisible;
        }

        /// <summary>
        /// The four configuration handlers carry configuration changes to the UI, each refreshing
        /// only the part it concerns.
        /// </summary>
        protected void OnAnnotationConfigurationEditingModeChanged(object sender,
                                                                   IFWPropertyChangedEventArgs<IFWInkEditingMode> args)
        {
            this.UpdateVisualStates();
        }

        protected void OnAnnotationConfigurationSelectedStrokeColorIndexChanged(object sender,
                                                                                IFWPropertyChangedEventArgs<int> args)
        {
            this.UpdateSelectedStrokeColorIndex();
        }

        protected void OnAnnotationConfigurationSelectedStrokeIndexChanged(object sender,
                                                                           IFWPropertyChangedEventArgs<int> args)
        {
            this.UpdateSelectedStrokeIndex();
        }

        /// <summary>
        /// Activating the tool applies the default pen and color; deactivating it closes the
        /// confirmation popup.
        /// </summary>
        protected void OnAnnotationConfigurationIsToolActivatedChanged(object sender,
                                                                       IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
                this.SelectPenAndColorByDefault();
            else
                IsEraseAllPopupVisible = false;
        }

        #endregion

        #region State

        /// <summary>
        /// Set first in Dispose; UpdateVisualStates checks it so that no state transition runs
        /// during teardown.
        /// </summary>
        protected bool m_bIsDisposing;
        /// <summary>
        /// True from the time Unloaded detaches the configuration until the next Load or property
        /// change; it tells the change callback that the old value has already been released.
        /// </summary>
        private bool m_bIsDetachedOnUnload;

        #endregion

        #region Template parts

        /// <summary>
        /// Null while the template lacks the part or has not been applied yet.
        /// </summary>
        protected ListBox m_refPARTAvailableColors;
        protected ListBox m_refPARTAvailableStrokes;
        protected Button m_refPARTEraseAllAskingButton;

        #endregion

        #region Template parts methods

        /// <summary>
        /// The `as` casts give a part of the wrong type the same null as a missing part.
        /// </summary>
        protected virtual void GetTemplateParts()
        {
            m_refPARTAvailableColors = this.GetTemplateChild("PART_AvailableColors") as ListBox;
            m_refPARTAvailableStrokes = this.GetTemplateChild("PART_AvailableStrokes") as ListBox;
            m_refPARTEraseAllAskingButton = this.GetTemplateChild("PART_EraseAllAskingButton") as Button;
        }

        /// <summary>
        /// Each handler is attached only to a part that was found; UnbindFromTemplateParts mirrors
        /// this.
        /// </summary>
        protected virtual void BindToTemplateParts()
        {
            if (m_refPARTAvailableColors != null)
                m_refPARTAvailableColors.SelectionChanged += OnPARTAvailableColorsSelectionChanged;
            if (m_refPARTAvailableStrokes != null)
                m_refPARTAvailableStrokes.SelectionChanged += OnPARTAvailableStrokesSelectionChanged;
            if (m_refPARTEraseAllAskingButton != null)
                m_refPARTEraseAllAskingButton.Click += OnPARTEraseAllAskingButtonClick;
        }

        protected virtual void UnbindFromTemplateParts()
        {
            if (m_refPARTAvailableColors != null)
                m_refPARTAvailableColors.SelectionChanged -= OnPARTAvailableColorsSelectionChanged;
            if (m_refPARTAvailableStrokes != null)
                m_refPARTAvailableStrokes.SelectionChanged -= OnPARTAvailableStrokesSelectionChanged;
            if (m_refPARTEraseAllAskingButton != null)
                m_refPARTEraseAllAskingButton.Click -= OnPARTEraseAllAskingButtonClick;
        }

        /// <summary>
        /// Only the two list fields are cleared here; GetTemplateParts reassigns all three fields
        /// afterwards.
        /// </summary>
        protected virtual void ClearTemplateParts()
        {
            m_refPARTAvailableColors = null;
            m_refPARTAvailableStrokes = null;
        }

        #endregion

        #region Dependency properties update methods

        /// <summary>
        /// Copies the list's index as it is; a list with nothing selected reports -1, and that
        /// value is written unchanged.
        /// </summary>
        protected virtual void UpdateStrokeColor()
        {
            if (AnnotationConfiguration == null)
                return;
            if (m_refPARTAvailableColors != null)
                AnnotationConfiguration.SelectedStrokeColorIndex = m_refPARTAvailableColors.SelectedIndex;
        }

        /// <summary>
        /// Same rule as UpdateStrokeColor, for the stroke list and SelectedStrokeIndex.
        /// </summary>
        protected virtual void UpdateStroke()
        {
            if (AnnotationConfiguration == null)
                return;
            if (m_refPARTAvailableStrokes != null)
                AnnotationConfiguration.SelectedStrokeIndex = m_refPARTAvailableStrokes.SelectedIndex;
        }

        #endregion

        #region Visual states methods

        /// <summary>
        /// Each of the four editing modes maps to one state in EditingModeStates, and transitions
        /// are animated. Any other mode value leaves the current state in place.
        /// </summary>
        protected void UpdateVisualStates()
        {
            if (AnnotationConfiguration == null || !this.IsVisible || m_bIsDisposing)
                return;
            switch (AnnotationConfiguration.EditingMode)
            {
                case IFWInkEditingMode.None:
                    VisualStateManager.GoToState(this, "NoneModeState", true);
                    break;
                case IFWInkEditingMode.EraseByPoint:
                    VisualStateManager.GoToState(this, "EraseByPointModeState", true);
                    break;
                case IFWInkEditingMode.EraseByStroke:
                    VisualStateManager.GoToState(this, "EraseByStrokeModeState", true);
                    break;
                case IFWInkEditingMode.Ink:
                    VisualStateManager.GoToState(this, "InkModeState", true);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Configuration-to-list direction, the reverse of UpdateStrokeColor; it needs both the
        /// part and the configuration.
        /// </summary>
        protected void UpdateSelectedStrokeColorIndex()
        {
            if (m_refPARTAvailableColors != null && AnnotationConfiguration != null)
                m_refPARTAvailableColors.SelectedIndex = AnnotationConfiguration.SelectedStrokeColorIndex;
        }

        /// <summary>
        /// Configuration-to-list direction for the stroke index, the reverse of UpdateStroke.
        /// </summary>
        protected void UpdateSelectedStrokeIndex()
        {
            if (m_refPARTAvailableStrokes != null && AnnotationConfiguration != null)
                m_refPARTAvailableStrokes.SelectedIndex = AnnotationConfiguration.SelectedStrokeIndex;
        }

        /// <summary>
        /// All four conditions must hold. The IsLoaded and IsVisible checks let the lifecycle
        /// handlers call this freely, at every load, visibility change and activation.
        /// </summary>
        protected void SelectPenAndColorByDefault()
        {
            if (!this.IsLoaded ||
                !this.IsVisible ||
                AnnotationConfiguration == null ||
                !AnnotationConfiguration.IsToolActivated)
                return;
            AnnotationConfiguration.SelectPenAndColorByDefault();
        }

        /// <summary>
        /// Popup visibility is held in a separate state group, so it combines with any editing-mode
        /// state.
        /// </summary>
        protected void ShowConfirmationPopup()
        {
            VisualStateManager.GoToState(this, "PopupState", true);
        }

        protected void HideConfirmationPopup()
        {
            VisualStateManager.GoToState(this, "NoPopupState", true);
        }

        #region Preview input methods

        /// <summary>
        /// Mouse and touch releases take one shared path, and as preview events they reach this
        /// control before its children handle them.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            this.OnPreviewInputUp(e);
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);
            this.OnPreviewInputUp(e);
        }

        /// <summary>
        /// A release on the button itself returns early, leaving the toggle to its Click; without
        /// this the preview would close the popup and Click would reopen it. A release elsewhere
        /// inside the toolbar closes it, and one outside the toolbar's bounds leaves it as it is.
        /// </summary>
        protected virtual void OnPreviewInputUp(InputEventArgs e)
        {
            if (m_refPARTEraseAllAskingButton == null)
                return;
            try
            {
                // The position is taken relative to the button, so the bounds test uses the
                // button's own coordinates.
                Point buttonDevicePosition = e.Device.GetPosition(m_refPARTEraseAllAskingButton);
                if (m_refPARTEraseAllAskingButton.IsWithinElementBounds(buttonDevicePosition))
                    return;

                Point scDevicePosition = e.Device.GetPosition(this);
                if (!this.IsWithinElementBounds(scDevicePosition))
                    return;

                IsEraseAllPopupVisible = false;
            }
            catch (Exception)
            {
                // Getting the position could fail if the device does not have the correct input type.
                // We just let it go if it happens.
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Like the other three mode methods, this does nothing without a configuration; otherwise
        /// it sets only EditingMode.
        /// </summary>
        public void GoToNoneMode()
        {
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.EditingMode = IFWInkEditingMode.None;
        }

        public void GoToInkMode()
        {
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.EditingMode = IFWInkEditingMode.Ink;
        }

        public void GoToEraseByPointMode()
        {
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.EditingMode = IFWInkEditingMode.EraseByPoint;
        }

        public void GoToEraseByStrokeMode()
        {
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.EditingMode = IFWInkEditingMode.EraseByStroke;
        }

        /// <summary>
        /// The routed event is raised even when there is no configuration to erase.
        /// </summary>
        public void ClearAllShapes()
        {
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.EraseAll();
            this.RaiseEraseAllRequestedEvent();
        }

        /// <summary>
        /// The flag is set first so that no state changes run during teardown. Setting the property
        /// to null runs the change callback, which unsubscribes and releases the configuration
        /// unless it was already detached on unload.
        /// </summary>
        public virtual void Dispose()
        {
            m_bIsDisposing = true;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;
            this.IsVisibleChanged -= OnIsVisibleChanged;
            this.DisposeGeneric();
            this.UnbindFromTemplateParts();
            this.ClearTemplateParts();
            AnnotationConfiguration = null;
        }

        #endregion
    }
}
