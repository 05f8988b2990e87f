using SellaNex.Events;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// The IFWStratoPushpinControl represents a Unified Style pushpin control, with a pushpin button and a label.
    /// </summary>
    [TemplateVisualState(Name = "LabelDisplayed", GroupName = "LabelStatesGroup")]
    [TemplateVisualState(Name = "LabelHidden", GroupName = "LabelStatesGroup")]
    [TemplatePart(Name = "PART_PushpinButton", Type = typeof(IFWStratoPushpinButton))]    
    [TemplatePart(Name = "PART_LabelContent", Type = typeof(Panel))]
    public class IFWStratoPushpinControl : Control, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Static constructor function.
        /// </summary>
        static IFWStratoPushpinControl()
        {            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStratoPushpinControl), new FrameworkPropertyMetadata(typeof(IFWStratoPushpinControl)));
        }

        /// <summary>
        /// Public constructor function.
        /// </summary>
        public IFWStratoPushpinControl()
        {
            // Loaded re-applies the visual states, because GoToState before the template exists
            // has no effect.
            Loaded += this.OnLoaded;

            // The Select and Unselect bindings live on the control, so the commands only reach
            // this pushpin when they are routed from it or from its children.
            CommandBindings.Add(new CommandBinding(IFWSelectionCommands.Select, ExecuteSelectCommand, CanExecuteSelectCommand));
            CommandBindings.Add(new CommandBinding(IFWSelectionCommands.Unselect, ExecuteUnselectCommand, CanExecuteUnselectCommand));
        }

        #endregion



        #region AnchorPoint

        /// <summary>
        /// Identifies the AnchorPoint dependency property.
        /// </summary>
        public static readonly DependencyProperty AnchorPointProperty = DependencyProperty.Register(
            "AnchorPoint",
            typeof(Point),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(new Point(0, 1), OnAnchorPointChanged));

        /// <description>Gets or sets the AnchorPoint property. This dependency property indicates the coordinates of the anchor point of the callout.</description>
        [Description("Gets or sets the AnchorPoint property. This dependency property indicates the coordinates of the anchor point of the callout.")]
        public Point AnchorPoint
        {
            get { return (Point)GetValue(AnchorPointProperty); }
            set { SetValue(AnchorPointProperty, value); }
        }

        /// <summary>
        /// AnchorPointProperty property changed handler.
        /// </summary>
        /// <param name="d">IFWStratoPushpinControl that changed its AnchorPoint.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnAnchorPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStratoPushpinControl source = (IFWStratoPushpinControl)d;
            Point oldAnchorPoint = (Point)e.OldValue;
            // The new value is read back from the property rather than from e.NewValue. The same
            // pattern appears in every callback below.
            Point newAnchorPoint = source.AnchorPoint;
            source.OnAnchorPointChanged(oldAnchorPoint, newAnchorPoint);
        }

        /// <summary>
        /// AnchorPoint property changed handler.
        /// </summary>
        /// <param name="oldAnchorPoint">Old value of the AnchorPoint property.</param>
        /// <param name="newAnchorPoint">New value of the AnchorPoint property.</param>
        protected virtual void OnAnchorPointChanged(Point oldAnchorPoint, Point newAnchorPoint)
        {
            // A change of anchor only moves the control through its margin, and the change is
            // applied immediately.
            this.UpdateOffset();
        }
        #endregion

        #region State

        /// <summary>
        /// Identifies the State dependency property.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(IFWStratoPushpinVisualState),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(IFWStratoPushpinVisualState.Idle, OnStateChanged));

        /// <description>Gets or sets the State property. This dependency property indicates the visual state of the pushpin.</description>
        public IFWStratoPushpinVisualState State
        {
            get { return (IFWStratoPushpinVisualState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// StateProperty property changed handler.
        /// </summary>
        /// <param name="d">IFWStratoPushpinControl that changed its State.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStratoPushpinControl source = (IFWStratoPushpinControl)d;
            IFWStratoPushpinVisualState oldState = (IFWStratoPushpinVisualState)e.OldValue;
            IFWStratoPushpinVisualState newState = source.State;
            source.OnStateChanged(oldState, newState);
        }

        /// <summary>
        /// StateProperty property changed handler.
        /// </summary>
        /// <param name="oldState">Old value of the State property.</param>
        /// <param name="newState">New value of the State property.</param>
        protected virtual void OnStateChanged(IFWStratoPushpinVisualState oldState, IFWStratoPushpinVisualState newState)
        {
            // The State value is mapped onto the label visual state group at once.
            this.UpdateVisualStates();
        }
        #endregion

        #region LabelImageUri

        /// <summary>
        /// Identifies the LabelImageUri dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelImageUriProperty = DependencyProperty.Register(
            "LabelImageUri",
            typeof(Uri),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(null, OnLabelImageUriChanged));

        /// <description>Gets or sets the LabelImageUri property. This dependency property indicates the URI of the label image.</description>
        public Uri LabelImageUri
        {
            get { return (Uri)GetValue(LabelImageUriProperty); }
            set { SetValue(LabelImageUriProperty, value); }
        }

        /// <summary>
        /// LabelImageUriProperty property changed handler.
        /// </summary>
        /// <param name="d">IFWStratoPushpinControl that changed its LabelImageUri.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnLabelImageUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStratoPushpinControl source = (IFWStratoPushpinControl)d;
            Uri oldLabelImageUri = (Uri)e.OldValue;
            Uri newLabelImageUri = source.LabelImageUri;
            source.OnLabelImageUriChanged(oldLabelImageUri, newLabelImageUri);
        }

        /// <summary>
        /// LabelImageUriProperty property changed handler.
        /// </summary>
        /// <param name="oldLabelImageUri">Old value of the LabelImageUri property.</param>
        /// <param name="newLabelImageUri">New value of the LabelImageUri property.</param>
        protected virtual void OnLabelImageUriChanged(Uri oldLabelImageUri, Uri newLabelImageUri)
        {
        }
        #endregion

        #region LabelText

        /// <summary>
        /// Identifies the LabelText dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(
            "LabelText",
            typeof(String),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(null, OnLabelTextChanged));

        /// <description>Gets or sets the LabelText property. This dependency property indicates the the text of the pushpin's label.</description>
        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        /// <summary>
        /// LabelTextProperty property changed handler.
        /// </summary>
        /// <param name="d">IFWStratoPushpinControl that changed its LabelText.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnLabelTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStratoPushpinControl source = (IFWStratoPushpinControl)d;
            string oldLabelText = (string)e.OldValue;
            string newLabelText = source.LabelText;
            source.OnLabelTextChanged(oldLabelText, newLabelText);
        }

        /// <summary>
        /// LabelTextProperty property changed handler.
        /// </summary>
        /// <param name="oldLabelText">Old value of the LabelText property.</param>
        /// <param name="newLabelText">New value of the LabelText property.</param>
        protected virtual void OnLabelTextChanged(string oldLabelText, string newLabelText)
        { 
        }
        #endregion

        #region IsPushpinSelected

        /// <summary>
        /// Identifies the IsPushpinSelected dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPushpinSelectedProperty = DependencyProperty.Register(
            "IsPushpinSelected",
            typeof(Boolean),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(false, OnIsPushpinSelectedChanged));

        /// <description>Gets or sets the IsPushpinSelected property. This dependency property indicates whether the pushpin is selected or not.</description>
        public bool IsPushpinSelected
        {
            get { return (bool)GetValue(IsPushpinSelectedProperty); }
            set { SetValue(IsPushpinSelectedProperty, value); }
        }

        /// <summary>
        /// IsPushpinSelectedProperty property changed handler.
        /// </summary>
        /// <param name="d">IFWStratoPushpinControl that changed its IsPushpinSelected.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnIsPushpinSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStratoPushpinControl source = (IFWStratoPushpinControl)d;
            bool oldIsPushpinSelected = (bool)e.OldValue;
            bool newIsPushpinSelected = source.IsPushpinSelected;
            source.OnIsPushpinSelectedChanged(oldIsPushpinSelected, newIsPushpinSelected);
        }

        /// <summary>
        /// IsPushpinSelectedProperty property changed handler.
        /// </summary>
        /// <param name="oldIsPushpinSelected">Old value of the IsPushpinSelected property.</param>
        /// <param name="newIsPushpinSelected">New value of the IsPushpinSelected property.</param>
        protected virtual void OnIsPushpinSelectedChanged(bool oldIsPushpinSelected, bool newIsPushpinSelected)
        {
            // Both Select and Unselect commands arrive here through IsPushpinSelected.
            this.UpdateSelectionStates();
        }
        #endregion

        #region PushpinFillColor

        /// <summary>
        /// Identifies the PushpinFillColor dependency property.
        /// </summary>
        public static readonly DependencyProperty PushpinFillColorProperty = DependencyProperty.Register(
            "PushpinFillColor",
            typeof(Color),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(Color.FromArgb(255, 202, 0, 244)));

        /// <description>
        /// Gets or sets the PushpinFillColor dependency property.
        /// </description>
        public Color PushpinFillColor
        {
            get { return (Color)GetValue(PushpinFillColorProperty); }
            set { SetValue(PushpinFillColorProperty, value); }
        }
        #endregion

        #region PushpinStrokeColor

        /// <summary>
        /// Identifies the PushpinStrokeColor dependency property.
        /// </summary>
        public static readonly DependencyProperty PushpinStrokeColorProperty = DependencyProperty.Register(
            "PushpinStrokeColor",
            typeof(Color),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(Color.FromArgb(255, 106, 0, 128)));

        /// <description>
        /// Gets or sets the PushpinStrokeColor dependency property.
        /// </description>
        public Color PushpinStrokeColor
        {
            get { return (Color)GetValue(PushpinStrokeColorProperty); }
            set { SetValue(PushpinStrokeColorProperty, value); }
        }
        #endregion

        #region PushpinStrokeThickness

        /// <summary>
        /// Identifies the PushpinStrokeThickness dependency property.
        /// </summary>
        public static readonly DependencyProperty PushpinStrokeThicknessProperty = DependencyProperty.Register(
            "PushpinStrokeThickness",
            typeof(double),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(1.0));

        /// <description>
        /// Gets or sets the PushpinStrokeThickness dependency property.
        /// </description>
        public double PushpinStrokeThickness
        {
            get { return (double)GetValue(PushpinStrokeThicknessProperty); }
            set { SetValue(PushpinStrokeThicknessProperty, value); }
        }
        #endregion

        #region PushpinPressedFillColor

        /// <summary>
        /// Identifies the PushpinPressedFillColor dependency property.
        /// </summary>
        public static readonly DependencyProperty PushpinPressedFillColorProperty = DependencyProperty.Register(
            "PushpinPressedFillColor",
            typeof(Color),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(Color.FromArgb(128, 26, 23, 27)));

        /// <description>
        /// Gets or sets the PushpinPressedFillColor dependency property.
        /// </description>
        public Color PushpinPressedFillColor
        {
            get { return (Color)GetValue(PushpinPressedFillColorProperty); }
            set { SetValue(PushpinPressedFillColorProperty, value); }
        }
        #endregion

        #region PushpinSelectedFillColor

        /// <summary>
        /// Identifies the PushpinSelectedFillColor dependency property.
        /// </summary>
        public static readonly DependencyProperty PushpinSelectedFillColorProperty = DependencyProperty.Register(
            "PushpinSelectedFillColor",
            typeof(Color),
            typeof(IFWStratoPushpinControl),
            new FrameworkPropertyMetadata(Color.FromArgb(255, 255, 255, 255)));

        /// <description>
        /// Gets or sets the PushpinSelectedFillColor dependency property.
        /// </description>
        public Color PushpinSelectedFillColor
        {
            get { return (Color)GetValue(PushpinSelectedFillColorProperty); }
            set { SetValue(PushpinSelectedFillColorProperty, value); }
        }
        #endregion

        #region PushpinTouched

        /// <description>This routed event is fired when the pushpin or its label receives a touch event. It is the primary point handling this tool's events.</description>
        public static readonly RoutedEvent PushpinTouchedEvent = EventManager.RegisterRoutedEvent(
            "PushpinTouched",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(IFWStratoPushpinControl));

        /// <description>Occurs when touch input from a user's hand or fingers occurs on the pushpin or its label.</description>
        public event RoutedEventHandler PushpinTouched
        {
            add { AddHandler(PushpinTouchedEvent, value); }
            remove { RemoveHandler(PushpinTouchedEvent, value); }
        }

        /// <description>Raises the PushpinTouchedEvent routed event.</description>
        protected RoutedEventArgs RaisePushpinTouchedEvent()
        {
            return RaisePushpinTouchedEvent(this);
        }

        /// <description>Raises the PushpinTouchedEvent routed event.</description>
        /// <param name="target">The object that should be used as the source of the event.</param>
        protected static RoutedEventArgs RaisePushpinTouchedEvent(DependencyObject target)
        {
            // A null target raises nothing and returns null, so callers must be prepared for a
            // null result.
            if (target == null)
                return null;

            RoutedEventArgs eventArgs = new RoutedEventArgs(PushpinTouchedEvent, target);
            // The raise goes through the helper rather than UIElement.RaiseEvent, so target can be
            // any DependencyObject and not only a UIElement.
            IFWRoutedEventHelper.RaiseEvent(target, eventArgs);

            return eventArgs;
        }
        #endregion

        #region Select Command

        /// <description>
        /// Executes logic for the <see cref="IFWSelectionCommands.Select"/> command.
        /// </description> 
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        protected virtual void ExecuteSelectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting the same value again does not fire the change callback, so repeating Select
            // has no visual effect.
            this.IsPushpinSelected = true;
        }

        /// <summary>
        /// Evaluates the state of the command and sets the CanExecute property of the 
        /// provided <see cref="CanExecuteRoutedEventArgs"/> to reflect the command's state.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> containing the event data.</param>
        protected virtual void CanExecuteSelectCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always available
            e.CanExecute = true;
        }
        #endregion

        #region Unselect Command

        /// <description>
        /// Executes logic for the <see cref="IFWSelectionCommands.Unselect"/> command.
        /// </description> 
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        protected virtual void ExecuteUnselectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.IsPushpinSelected = false;
        }

        /// <summary>
        /// Evaluates the state of the command and sets the CanExecute property of the 
        /// provided <see cref="CanExecuteRoutedEventArgs"/> to reflect the command's state.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> containing the event data.</param>
        protected virtual void CanExecuteUnselectCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always available
            e.CanExecute = true;
        }
        #endregion

        #region FrameworkElement Implementation

        /// <summary>
        /// Called when the size of the control changes.
        /// </summary>
        /// <param name="sizeInfo">Contain information about the pane size changes.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The offset depends on ActualWidth and ActualHeight, so it has to be recomputed
            // whenever the rendered size changes and not only when AnchorPoint does.
            this.UpdateOffset();
        }
        #endregion

        #region Control Implementation

        /// <summary>
        /// Called when the visual tree of the control is created.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // In design mode no parts are bound and no states are set, so the designer shows the
            // template as it is.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Order matters here: handlers are detached from the old parts while their references
            // still exist, then the references are cleared, the new parts are fetched and handlers
            // are attached. Swapping the first two steps would leave the old parts holding
            // handlers to this control.
            this.UnbindFromTemplateParts();
            this.ClearTemplateParts();
            this.GetTemplateParts();
            this.BindToTemplateParts();

            // The template can be applied after the properties were set, so the margin and both
            // visual state groups are pushed again to match the current values.
            this.UpdateOffset();
            this.UpdateVisualStates();
            this.UpdateSelectionStates();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when the <see cref="IFWStratoPushpinControl"/> raised the loaded event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnLoaded  (object sender, RoutedEventArgs e)
        {
            this.UpdateVisualStates();
            this.UpdateSelectionStates();
        }

        #region PART Template Events Handlers

        /// <summary>
        /// Called when the content of PART_PushpinButton raised the PreviewTouchDown event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnPARTPreviewTouchDown(object sender, TouchEventArgs e)
        {
            this.OnPARTPreviewInputDown(sender, e);
        }

        /// <summary>
        /// Called when the content of PART_PushpinButton raised the PreviewMouseDown event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnPARTPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OnPARTPreviewInputDown(sender, e);
        }

        /// <summary>
        /// Called when the content of PART_PushpinButton raised the PreviewTouchDown or PreviewMouseDown events.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnPARTPreviewInputDown(object sender, InputEventArgs e)
        {
            // This is raised on the preview phase, before the pushpin button processes the press.
            // Touch that is promoted to mouse input can raise it a second time.
            this.RaisePushpinTouchedEvent();
        }

        #endregion
        #endregion

        #region Methods

        #region Template Parts
        /// <summary>
        /// Unsubscribes from the events of the template parts.
        /// </summary>
        protected virtual void UnbindFromTemplateParts()
        {
            // Each part is optional. A template without one of them still works, and only the
            // touch notification from that part is lost.
            if (m_refPARTLabelContent != null)
            {
                m_refPARTLabelContent.PreviewTouchDown -= OnPARTPreviewTouchDown;
                m_refPARTLabelContent.PreviewMouseDown -= OnPARTPreviewMouseDown;
            }
            if (m_refPARTPushpinButton != null)
            {
                m_refPARTPushpinButton.PreviewTouchDown -= OnPARTPreviewTouchDown;
                m_refPARTPushpinButton.PreviewMouseDown -= OnPARTPreviewMouseDown;
            }
        }

        /// <summary>
        /// Clears the references of the template parts.
        /// </summary>
        protected virtual void ClearTemplateParts()
        {
            // The label panel's handlers are expected to be gone already, so
            // UnbindFromTemplateParts must run before this.
            m_refPARTLabelContent = null;
            if (m_refPARTPushpinButton != null)
            {
                // The pushpin button is disposed here because this control created the link to it
                // through the template. The label panel only has its reference dropped because a
                // Panel is not disposable.
                m_refPARTPushpinButton.Dispose();
                m_refPARTPushpinButton = null;
            }
        }

        /// <summary>
        /// Gets the references of the template parts.
        /// </summary>
        protected virtual void GetTemplateParts()
        {
            m_refPARTLabelContent = GetTemplateChild("PART_LabelContent") as Panel;
            m_refPARTPushpinButton = GetTemplateChild("PART_PushpinButton") as IFWStratoPushpinButton;
        }

        /// <summary>
        /// Subscribes to the events of the template parts.
        /// </summary>
        protected virtual void BindToTemplateParts()
        {
            if (m_refPARTLabelContent != null)
            {
                // Touch and mouse preview events are both handled, so the click or touch is seen
                // before the child button can mark it handled. Both lead to one PushpinTouched
                // raise.
                m_refPARTLabelContent.PreviewTouchDown += OnPARTPreviewTouchDown;
                m_refPARTLabelContent.PreviewMouseDown += OnPARTPreviewMouseDown;
            }
            if (m_refPARTPushpinButton != null)
            {
                m_refPARTPushpinButton.PreviewTouchDown += OnPARTPreviewTouchDown;
                m_refPARTPushpinButton.PreviewMouseDown += OnPARTPreviewMouseDown;
            }
        }

        #region References to the template parts

        /// <summary>
        /// PART_LabelContent
        /// </summary>
        protected Panel m_refPARTLabelContent;

        /// <summary>
        /// PART_PushPinButton
        /// </summary>
        protected IFWStratoPushpinButton m_refPARTPushpinButton;

        /// <summary>
        /// PART_MoreInfoButton
        /// </summary>
        protected IFWStratoButton m_refPARTMoreInfoButton;
        #endregion
        #endregion

        #region Visual State

        /// <summary>
        /// Updates the visual states of the control.
        /// </summary>
        protected virtual void UpdateVisualStates()
        {
            // Any state other than Idle or LabelDisplayed leaves the label group unchanged.
            switch (this.State)
            {
                case IFWStratoPushpinVisualState.Idle:
                    // Idle maps to the LabelHidden visual state, since the template declares no
                    // state named Idle.
                    VisualStateManager.GoToState(this, "LabelHidden", true);
                    break;
                case IFWStratoPushpinVisualState.LabelDisplayed:
                    VisualStateManager.GoToState(this, "LabelDisplayed", true);
                    break;
            }
        }

        /// <summary>
        /// Updates the offset of the control in order to match its AnchorPoint.
        /// </summary>
        protected virtual void UpdateOffset()
        {
            // Design mode keeps the designer surface from being shifted by the negative margin.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // The margin shifts the control up and left by the anchor's fraction of its size, so
            // the anchor point lands on the layout position. For example, AnchorPoint (0.5, 1) on
            // a 40 by 60 control gives a margin of (-20, -60, 0, 0), which puts the bottom centre
            // on the spot.
            double offsetWidth = -this.ActualWidth * this.AnchorPoint.X;
            double offsetHeight = -this.ActualHeight * this.AnchorPoint.Y;
            this.Margin = new Thickness(offsetWidth, offsetHeight, 0, 0);
        }

        /// <summary>
        /// Updates the selection states of the control.
        /// </summary>
        protected virtual void UpdateSelectionStates()
        {
            // The Selected and NotSelected states are not declared in the TemplateVisualState
            // attributes, so a template that lacks them silently ignores selection.
            VisualStateManager.GoToState(this, this.IsPushpinSelected ? "Selected" : "NotSelected", true);
        }
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Dispose the <see cref="IFWStratoPushpinControl"/>.
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose detaches the Loaded handler and the template parts, and it disposes the
            // pushpin button. Using the control after this leaves it without its part handlers
            // until the template is applied again.
            Loaded -= this.OnLoaded;
            this.UnbindFromTemplateParts();
            this.ClearTemplateParts();
        }
        #endregion
        #endregion  
    }   
}
