using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Timers;
using SellaNex.Maths;
using SellaNex.Converters;

namespace SellaNex.Styles.Strato.Controls
{
	/// <summary>
	/// Represents an area that can display an artefact that is larger than itself and supports panning with inertia
	/// </summary>
	[TemplateVisualState(GroupName = "VerticalScrollBarStates", Name = "VerticalScrollBarVisible")]
	[TemplateVisualState(GroupName = "VerticalScrollBarStates", Name = "VerticalScrollBarHidden")]
	[TemplateVisualState(GroupName = "HorizontalScrollBarStates", Name = "HorizontalScrollBarHidden")]
	[TemplateVisualState(GroupName = "HorizontalScrollBarStates", Name = "HorizontalScrollBarVisible")]
	[TemplatePart(Name = "PART_ScrollIndicator", Type = typeof(IFWStratoScrollIndicator))]
	public class IFWStratoScrollViewer : SellaNex.Controls.Containers.IFWScrollViewer, SellaNex.Interfaces.IIFWAnimatingScrollViewer
	{
		#region Constructor

		/// <summary>
		/// Static constructor. Defines the Default Style Key.
		/// </summary>
		static IFWStratoScrollViewer()
		{
			// The control's default style is looked up under this type's key rather than the base
			// class's.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(typeof(IFWStratoScrollViewer)));
		}

		#endregion

		#region ResizeManagment

		/// <summary>
		/// Declare a boolean to know if the scrollViewer was resizing 
		/// </summary>
		private bool m_refIsResizing;

		/// <summary>
		/// Declare a read-only property
		/// </summary>
		public bool IsResizing
		{
			// This reflects the 50 ms resize window. It is true from a size change until the timer
			// elapses after the last one.
			get { return m_refIsResizing; }
		}

		#endregion

		#region Fields

		/// <summary>
		/// Declare a Timer to know if the scrollViewer was Resizing (param : determine the duration of the IsResizing boolean)
		/// </summary>
		protected Timer m_refTimer;

		/// <summary>
		/// Declare a PART that represents a scroll indicator
		/// </summary>
		protected IFWStratoScrollIndicator m_refPARTScrollIndicator;

		#endregion

		#region Dependency Properties Methods

		/// <summary>
		/// Identifies the HorizontalScrollBarMargin attached dependency property.
		/// </summary>
		public static readonly DependencyProperty HorizontalScrollBarMarginProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarMargin", typeof(Thickness), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(new Thickness(16, 8, 16, 8), OnHorizontalScrollBarMarginChanged));

		/// <summary>
		/// Gets the HorizontalScrollBarMargin attached dependency property.
		/// </summary>
		/// <param name="d"></param>
		public static Thickness GetHorizontalScrollBarMargin(DependencyObject d)
		{
			return (Thickness)d.GetValue(HorizontalScrollBarMarginProperty);
		}

		/// <summary>
		/// Sets the HorizontalScrollBarMargin attached dependency property.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="value"></param>
		public static void SetHorizontalScrollBarMargin(DependencyObject d, Thickness value)
		{
			d.SetValue(HorizontalScrollBarMarginProperty, value);
		}

		/// <summary>
		/// Called when the HorizontalScrollBarMargin attached dependency property has changed.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void OnHorizontalScrollBarMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}
		
		/// <summary>
		/// Identifies the VerticalScrollBarMargin attached dependency property.
		/// </summary>
		public static readonly DependencyProperty VerticalScrollBarMarginProperty = DependencyProperty.RegisterAttached("VerticalScrollBarMargin", typeof(Thickness), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(new Thickness(8, 16, 8, 16), OnVerticalScrollBarMarginChanged));

		/// <summary>
		/// Gets the VerticalScrollBarMargin attached dependency property.
		/// </summary>
		/// <param name="d"></param>
		public static Thickness GetVerticalScrollBarMargin(DependencyObject d)
		{
			return (Thickness)d.GetValue(VerticalScrollBarMarginProperty);
		}

		/// <summary>
		/// Sets the VerticalScrollBarMargin attached dependency property.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="value"></param>
		public static void SetVerticalScrollBarMargin(DependencyObject d, Thickness value)
		{
			d.SetValue(VerticalScrollBarMarginProperty, value);
		}

		/// <summary>
		/// Called when the VerticalScrollBarMargin attached dependency property has changed.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void OnVerticalScrollBarMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}
		
		/// <summary>
		/// Identifies the IsAnimating dependency property.
		/// </summary>
		public static readonly DependencyProperty IsAnimatingProperty = DependencyProperty.Register("IsAnimating", typeof(bool), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(false, OnIsAnimatingChanged));

		/// <summary>
		/// Gets or sets the IsAnimating property. This dependency property indicates if the IFWScrollViewer should display ScrollBar animations.
		/// </summary>
		public bool IsAnimating
		{
			get { return (bool)GetValue(IsAnimatingProperty); }
			set { SetValue(IsAnimatingProperty, value); }
		}

		/// <summary>
		/// IsAnimating property changed handler.
		/// </summary>
		/// <param name="d">IFWScrollViewer that changed its IsAnimating.</param>
		/// <param name="e">Event arguments.</param>
		private static void OnIsAnimatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (IFWStratoScrollViewer)d;
			var oldIsAnimating = (bool)e.OldValue;
			var newIsAnimating = c.IsAnimating;
			c.OnIsAnimatingChanged(oldIsAnimating, newIsAnimating);
		}
		
		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the IsAnimating property.
		/// </summary>
		/// <param name="oldIsAnimating">Old value.</param>
		/// <param name="newIsAnimating">New value.</param>
		protected virtual void OnIsAnimatingChanged(bool oldIsAnimating, bool newIsAnimating)
		{
			// IsAnimating is forwarded to SetIsFlicking. Setting it therefore feeds the IsFlicking
			// input of the visibility bindings.
			SetIsFlicking(newIsAnimating);
		}

		/// <summary>
		/// Identifies the HorizontalScrollBarAlignment dependency property.
		/// </summary>
		public static readonly DependencyProperty HorizontalScrollBarAlignmentProperty = DependencyProperty.Register("HorizontalScrollBarAlignment", typeof(VerticalAlignment), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(VerticalAlignment.Bottom, OnHorizontalScrollBarAlignmentChanged));

		/// <summary>
		/// Gets or sets the HorizontalScrollBarAlignment property. This dependency property indicates the location of horizontal ScrollBar.
		/// </summary>
		public VerticalAlignment HorizontalScrollBarAlignment
		{
			get { return (VerticalAlignment)GetValue(HorizontalScrollBarAlignmentProperty); }
			set { SetValue(HorizontalScrollBarAlignmentProperty, value); }
		}

		/// <summary>
		/// HorizontalScrollBarAlignment property changed handler.
		/// </summary>
		/// <param name="d">IFWScrollViewer that changed its HorizontalScrollBarAlignment.</param>
		/// <param name="e">Event arguments.</param>
		private static void OnHorizontalScrollBarAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (IFWStratoScrollViewer)d;
			var oldHorizontalScrollBarAlignment = (VerticalAlignment)e.OldValue;
			var newHorizontalScrollBarAlignment = c.HorizontalScrollBarAlignment;
			c.OnHorizontalScrollBarAlignmentChanged(oldHorizontalScrollBarAlignment, newHorizontalScrollBarAlignment);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the HorizontalScrollBarAlignment property.
		/// </summary>
		/// <param name="oldHorizontalScrollBarAlignment">Old value.</param>
		/// <param name="newHorizontalScrollBarAlignment">New value.</param>
		protected virtual void OnHorizontalScrollBarAlignmentChanged(VerticalAlignment oldHorizontalScrollBarAlignment, VerticalAlignment newHorizontalScrollBarAlignment)
		{
		}
	
		/// <summary>
		/// Identifies the VerticalScrollBarAlignment dependency property.
		/// </summary>
		public static readonly DependencyProperty VerticalScrollBarAlignmentProperty = DependencyProperty.Register("VerticalScrollBarAlignment", typeof(HorizontalAlignment), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(HorizontalAlignment.Right, OnVerticalScrollBarAlignmentChanged));

		/// <summary>
		/// Gets or sets the VerticalScrollBarAlignment property. This dependency property indicates the location of vertical ScrollBar.
		/// </summary>
		public HorizontalAlignment VerticalScrollBarAlignment
		{
			get { return (HorizontalAlignment)GetValue(VerticalScrollBarAlignmentProperty); }
			set { SetValue(VerticalScrollBarAlignmentProperty, value); }
		}

		/// <summary>
		/// VerticalScrollBarAlignment property changed handler.
		/// </summary>
		/// <param name="d">IFWScrollViewer that changed its VerticalScrollBarAlignment.</param>
		/// <param name="e">Event arguments.</param>
		private static void OnVerticalScrollBarAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (IFWStratoScrollViewer)d;
			var oldVerticalScrollBarAlignment = (HorizontalAlignment)e.OldValue;
			var newVerticalScrollBarAlignment = c.VerticalScrollBarAlignment;
			c.OnVerticalScrollBarAlignmentChanged(oldVerticalScrollBarAlignment, newVerticalScrollBarAlignment);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the VerticalScrollBarAlignment property.
		/// </summary>
		/// <param name="oldVerticalScrollBarAlignment">Old value.</param>
		/// <param name="newVerticalScrollBarAlignment">New value.</param>
		protected virtual void OnVerticalScrollBarAlignmentChanged(HorizontalAlignment oldVerticalScrollBarAlignment, HorizontalAlignment newVerticalScrollBarAlignment)
		{
		}

		/// <summary>
		/// Identifies the IsHorizontalScrollBarVisible dependency property.
		/// </summary>
		public static readonly DependencyProperty IsHorizontalScrollBarVisibleProperty = DependencyProperty.Register("IsHorizontalScrollBarVisible", typeof(bool), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(false, OnIsHorizontalScrollBarVisibleChanged));

		/// <summary>
		/// Gets or sets the IsHorizontalScrollBarVisible property. This dependency property indicates if the horizontal ScrollBar is visible.
		/// </summary>
		public bool IsHorizontalScrollBarVisible
		{
			get { return (bool)GetValue(IsHorizontalScrollBarVisibleProperty); }
			set { SetValue(IsHorizontalScrollBarVisibleProperty, value); }
		}

		/// <summary>
		/// IsHorizontalScrollBarVisible property changed handler.
		/// </summary>
		/// <param name="d">IFWScrollViewer that changed its IsHorizontalScrollBarVisible.</param>
		/// <param name="e">Event arguments.</param>
		private static void OnIsHorizontalScrollBarVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (IFWStratoScrollViewer)d;
			var oldIsHorizontalScrollBarVisible = (bool)e.OldValue;
			var newIsHorizontalScrollBarVisible = c.IsHorizontalScrollBarVisible;
			c.OnIsHorizontalScrollBarVisibleChanged(oldIsHorizontalScrollBarVisible, newIsHorizontalScrollBarVisible);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the IsHorizontalScrollBarVisible property.
		/// </summary>
		/// <param name="oldIsHorizontalScrollBarVisible">Old value.</param>
		/// <param name="newIsHorizontalScrollBarVisible">New value.</param>
		protected virtual void OnIsHorizontalScrollBarVisibleChanged(bool oldIsHorizontalScrollBarVisible, bool newIsHorizontalScrollBarVisible)
		{
			// The visual state follows every change of the bound value.
			UpdateHorizontalScrollBarStates();
		}

		/// <summary>
		/// Identifies the IsVerticalScrollBarVisible dependency property.
		/// </summary>
		public static readonly DependencyProperty IsVerticalScrollBarVisibleProperty = DependencyProperty.Register("IsVerticalScrollBarVisible", typeof(bool), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(false, OnIsVerticalScrollBarVisibleChanged));

		/// <summary>
		/// Gets or sets the IsVerticalScrollBarVisible property. This dependency property indicates if the vertical ScrollBar is visible.
		/// </summary>
		public bool IsVerticalScrollBarVisible
		{
			get { return (bool)GetValue(IsVerticalScrollBarVisibleProperty); }
			set { SetValue(IsVerticalScrollBarVisibleProperty, value); }
		}

		/// <summary>
		/// IsVerticalScrollBarVisible property changed handler.
		/// </summary>
		/// <param name="d">IFWScrollViewer that changed its IsVerticalScrollBarVisible.</param>
		/// <param name="e">Event arguments.</param>
		private static void OnIsVerticalScrollBarVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (IFWStratoScrollViewer)d;
			var oldIsVerticalScrollBarVisible = (bool)e.OldValue;
			var newIsVerticalScrollBarVisible = c.IsVerticalScrollBarVisible;
			c.OnIsVerticalScrollBarVisibleChanged(oldIsVerticalScrollBarVisible, newIsVerticalScrollBarVisible);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the IsVerticalScrollBarVisible property.
		/// </summary>
		/// <param name="oldIsVerticalScrollBarVisible">Old value.</param>
		/// <param name="newIsVerticalScrollBarVisible">New value.</param>
		protected virtual void OnIsVerticalScrollBarVisibleChanged(bool oldIsVerticalScrollBarVisible, bool newIsVerticalScrollBarVisible)
		{
			// The visual state follows every change of the bound value.
			UpdateVerticalScrollBarStates();
		}

		/// <summary>
		/// Identifies the HorizontalScrollBarPropertyKey read-only dependency property.
		/// </summary>
		private static readonly DependencyPropertyKey HorizontalScrollBarPropertyKey = DependencyProperty.RegisterReadOnly("HorizontalScrollBar", typeof(ScrollBar), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(null));
		
		/// <summary>
		/// Identifies the HorizontalScrollBar dependency property.
		/// </summary>
		public static readonly DependencyProperty HorizontalScrollBarProperty = HorizontalScrollBarPropertyKey.DependencyProperty;

		/// <summary>
		/// HorizontalScrollBar read-only dependency property accessor.
		/// </summary>
		public ScrollBar HorizontalScrollBar
		{
			get { return (ScrollBar)GetValue(HorizontalScrollBarProperty); }
		}

		/// <summary>
		/// HorizontalScrollBar template part setter.
		/// </summary>
		/// <param name="value">ScrollBar template part.</param>
		protected void SetHorizontalScrollBar(ScrollBar value)
		{
			// The HorizontalScrollBar property is read-only to callers. Only this class and
			// derived classes can set it, through the property key.
			SetValue(HorizontalScrollBarPropertyKey, value);
		}

		/// <summary>
		/// Identifies the VerticalScrollBarPropertyKey read-only dependency property.
		/// </summary>
		private static readonly DependencyPropertyKey VerticalScrollBarPropertyKey = DependencyProperty.RegisterReadOnly("VerticalScrollBar", typeof(ScrollBar), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(null));
		
		/// <summary>
		/// Identifies the VerticalScrollBar dependency property.
		/// </summary>
		public static readonly DependencyProperty VerticalScrollBarProperty = VerticalScrollBarPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets the VerticalScrollBar property. This dependency property indicates a reference to the vertical scroll bar.
		/// </summary>
		[Description("Gets the VerticalScrollBar property. This dependency property indicates a reference to the vertical scroll bar.")]
        [Category("IFWStratoScrollViewer Properties")]
		public ScrollBar VerticalScrollBar
		{
			get { return (ScrollBar)GetValue(VerticalScrollBarProperty); }
		}

		/// <summary>
		/// VerticalScrollBar template part setter.
		/// </summary>
		/// <param name="value">ScrollBar template part.</param>
		protected void SetVerticalScrollBar(ScrollBar value)
		{
			// The VerticalScrollBar property is read-only to callers. Only this class and derived
			// classes can set it, through the property key.
			SetValue(VerticalScrollBarPropertyKey, value);
		}

		/// <summary>
		/// The indicator is displayed by default. The change callback does nothing here and is left
		/// for derived classes.
		/// </summary>
		public static readonly DependencyProperty IsScrollIndicatorDisplayedProperty = DependencyProperty.Register("IsScrollIndicatorDisplayed", typeof(bool), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(true, OnIsScrollIndicatorDisplayedChanged));

		/// <summary>
		/// Gets or sets the IsScrollIndicatorDisplayed property. This dependency property indicates if the ScrollIndicator is displayed.
		/// </summary>
		public bool IsScrollIndicatorDisplayed
		{
			get { return (bool)GetValue(IsScrollIndicatorDisplayedProperty); }
			set { SetValue(IsScrollIndicatorDisplayedProperty, value); }
		}

		/// <summary>
		/// IsScrollIndicatorDisplayed property changed handler.
		/// </summary>
		/// <param name="d">IFWScrollViewer that changed its IsScrollIndicatorDisplayed.</param>
		/// <param name="e">Event arguments.</param>
		private static void OnIsScrollIndicatorDisplayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (IFWStratoScrollViewer)d;
			var oldIsScrollIndicatorDisplayed = (bool)e.OldValue;
			var newIsScrollIndicatorDisplayed = c.IsScrollIndicatorDisplayed;
			c.OnIsScrollIndicatorDisplayedChanged(oldIsScrollIndicatorDisplayed, newIsScrollIndicatorDisplayed);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the IsScrollIndicatorDisplayed property.
		/// </summary>
		/// <param name="oldIsScrollIndicatorDisplayed">Old value.</param>
		/// <param name="newIsScrollIndicatorDisplayed">New value.</param>
		protected virtual void OnIsScrollIndicatorDisplayedChanged(bool oldIsScrollIndicatorDisplayed, bool newIsScrollIndicatorDisplayed)
		{
		}

		/// <summary>
		/// The default is fully opaque. Every value passes through CoerceScrollIndicatorOpacity, so
		/// the effective value stays between 0 and 1.
		/// </summary>
		public static readonly DependencyProperty ScrollIndicatorOpacityProperty = DependencyProperty.Register("ScrollIndicatorOpacity", typeof(Double), typeof(IFWStratoScrollViewer), new FrameworkPropertyMetadata(1.0, OnScrollIndicatorOpacityChanged, CoerceScrollIndicatorOpacity));

		/// <summary>
		/// Gets or sets the ScrollIndicatorOpacity property. This dependency property indicates the opacity of the ScrollIndicator.
		/// </summary>
		public double ScrollIndicatorOpacity
		{
			get { return (double)GetValue(ScrollIndicatorOpacityProperty); }
			set { SetValue(ScrollIndicatorOpacityProperty, value); }
		}

		/// <summary>
		/// ScrollIndicatorOpacity property changed handler.
		/// </summary>
		/// <param name="d">IFWScrollViewer that changed its ScrollIndicatorOpacity.</param>
		/// <param name="e">Event arguments.</param>
		private static void OnScrollIndicatorOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (IFWStratoScrollViewer)d;
			var oldScrollIndicatorOpacity = (double)e.OldValue;
			var newScrollIndicatorOpacity = c.ScrollIndicatorOpacity;
			c.OnScrollIndicatorOpacityChanged(oldScrollIndicatorOpacity, newScrollIndicatorOpacity);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the ScrollIndicatorOpacity property.
		/// </summary>
		/// <param name="oldScrollIndicatorOpacity">Old value.</param>
		/// <param name="newScrollIndicatorOpacity">New value.</param>
		protected virtual void OnScrollIndicatorOpacityChanged(double oldScrollIndicatorOpacity, double newScrollIndicatorOpacity)
		{			
		}

		/// <summary>
		/// ScrollIndicatorOpacity property coercion handler.  Coerces the ScrollIndicatorOpacity value
		/// to make sure it is between 0 and 1, inclusive.
		/// </summary>
		/// <param name="d">IFWScrollViewer that changed its ScrollIndicatorOpacity.</param>
		/// <param name="value">Potential new ScrollIndicatorOpacity value.</param>
		private static object CoerceScrollIndicatorOpacity(DependencyObject d, object value)
		{
			double refScrollIndicatorOpacity = (double)value;
			// Out-of-range values are clamped rather than rejected. For example, 1.4 becomes 1.0,
			// -0.2 becomes 0.0, and 0.3 is kept.
			if (refScrollIndicatorOpacity > 1) { return 1.0; }
			if (refScrollIndicatorOpacity < 0) { return 0.0; }
			return refScrollIndicatorOpacity;
		}

		#endregion

		#region Events Methods

        /// <summary>
        /// IsVisibleChanged event handler.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility changes can make the IsVisible guard in the horizontal update pass, so
            // both groups are re-evaluated.
            UpdateHorizontalScrollBarStates();
            UpdateVerticalScrollBarStates();
        }

		/// <summary>
		/// Loaded event handler.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnLoaded(object sender, RoutedEventArgs e)
		{
			base.OnLoaded(sender, e);
			
			// This is a single-shot 50 ms timer, because AutoReset is false. It is created on
			// load, so before the first Loaded and after Unloaded it is null, and
			// OnRenderSizeChanged then never sets the resizing flag.
			m_refTimer = new Timer(50);
			m_refTimer.Elapsed += OnTimerElapsed;
			m_refTimer.AutoReset = false;
			
			// Updates made before load returned early or ran before the timer existed, so both
			// states are set once the control is loaded.
			UpdateHorizontalScrollBarStates();
			UpdateVerticalScrollBarStates();
		}

		/// <summary>
		/// Unloaded event handler.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnUnloaded(object sender, RoutedEventArgs e)
		{
			base.OnUnloaded(sender, e);
			
			if (m_refTimer != null)
			{
				// The handler is detached and the reference dropped. Later size changes do nothing
				// with the resizing flag until OnLoaded creates a new timer.
				m_refTimer.Elapsed -= OnTimerElapsed;
                m_refTimer = null; 
			}
		}

		/// <summary>
		/// This method is invoked whenever application code or internal processes (such as a rebuilding layout pass) call
		/// System.Windows.Controls.Control.ApplyTemplate(). In simplest terms, this means the method is called just before a UI element displays in an
		/// application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

            // The "as" cast yields null when the part is missing or of another type.
            // UpdateScrollIndicatorCanScrollProperties then does nothing.
            m_refPARTScrollIndicator = GetTemplateChild("PART_ScrollIndicator") as IFWStratoScrollIndicator;
            
            // The designer gets no bindings, no scroll bar parts and no state changes. Only the
            // scroll indicator part is looked up.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Each axis gets its own MultiBinding instance. Visibility is computed from
                // IsScrolling and IsFlicking by IFWMultipleBooleansToBooleanConverter.
                var refMultiBindingHorizontal = new MultiBinding();
                refMultiBindingHorizontal.Bindings.Add(new Binding("IsScrolling") { Source = this });
                refMultiBindingHorizontal.Bindings.Add(new Binding("IsFlicking") { Source = this });
                refMultiBindingHorizontal.Converter = new IFWMultipleBooleansToBooleanConverter();

                var refMultiBindingVertical = new MultiBinding();
                refMultiBindingVertical.Bindings.Add(new Binding("IsScrolling") { Source = this });
                refMultiBindingVertical.Bindings.Add(new Binding("IsFlicking") { Source = this });
                refMultiBindingVertical.Converter = new IFWMultipleBooleansToBooleanConverter();

                // Only the axes that the current panning mode can move get a binding. With
                // PanningMode.None, neither property is bound and both keep their current value.
                switch (base.PanningMode)
                {
                    case PanningMode.Both:
                        SetBinding(IsHorizontalScrollBarVisibleProperty, refMultiBindingHorizontal);
                        SetBinding(IsVerticalScrollBarVisibleProperty, refMultiBindingVertical);
                        break;

                    case PanningMode.HorizontalFirst:
                        SetBinding(IsHorizontalScrollBarVisibleProperty, refMultiBindingHorizontal);
                        SetBinding(IsVerticalScrollBarVisibleProperty, refMultiBindingVertical);
                        break;

                    case PanningMode.VerticalFirst:
                        SetBinding(IsHorizontalScrollBarVisibleProperty, refMultiBindingHorizontal);
                        SetBinding(IsVerticalScrollBarVisibleProperty, refMultiBindingVertical);
                        break;

                    case PanningMode.HorizontalOnly:
                        SetBinding(IsHorizontalScrollBarVisibleProperty, refMultiBindingHorizontal);
                        break;

                    case PanningMode.VerticalOnly:
                        SetBinding(IsVerticalScrollBarVisibleProperty, refMultiBindingVertical);
                        break;
                }

                // These are direct casts. A template child with this name that is not a ScrollBar
                // throws InvalidCastException, while a missing part stores null.
                SetHorizontalScrollBar((ScrollBar)GetTemplateChild("PART_HorizontalScrollBar"));
                SetVerticalScrollBar((ScrollBar)GetTemplateChild("PART_VerticalScrollBar"));

                // The states are refreshed after the bindings change, so the template immediately
                // reflects the new visibility values.
                UpdateHorizontalScrollBarStates();
                UpdateVerticalScrollBarStates();
            }
		}

		/// <summary>
		/// Is invoked whenever there is an effective change to one of the dependency properties of ScrollViewer
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

            // PanningMode changes are recognised by property name. Design mode is skipped,
            // matching OnApplyTemplate.
            if (!DesignerProperties.GetIsInDesignMode(this) && e.Property.Name == "PanningMode")
            {
                // First, the bindings that the old mode created are removed. Otherwise an axis the
                // new mode cannot pan would keep following IsScrolling and IsFlicking.
                if (e.OldValue is PanningMode)
                {
                    PanningMode refOldPanningMode = (PanningMode)e.OldValue;

                    switch (refOldPanningMode)
                    {
                        case PanningMode.Both:
                        case PanningMode.HorizontalFirst:
                        case PanningMode.VerticalFirst:
                            // ClearValue removes the binding along with any local value, so the
                            // property returns to its default of false.
                            base.ClearValue(IsHorizontalScrollBarVisibleProperty);
                            base.ClearValue(IsVerticalScrollBarVisibleProperty);
                            break;

                        case PanningMode.HorizontalOnly:
                            base.ClearValue(IsHorizontalScrollBarVisibleProperty);
                            break;

                        case PanningMode.VerticalOnly:
                            base.ClearValue(IsVerticalScrollBarVisibleProperty);
                            break;
                    }
                }

                // The bindings for the new mode are built the same way as in OnApplyTemplate. Axes
                // the new mode cannot pan stay cleared.
                if (e.NewValue is PanningMode)
                {
                    var refMultiBindingHorizontal = new MultiBinding();
                    refMultiBindingHorizontal.Bindings.Add(new Binding("IsScrolling") { Source = this });
                    refMultiBindingHorizontal.Bindings.Add(new Binding("IsFlicking") { Source = this });
                    refMultiBindingHorizontal.Converter = new IFWMultipleBooleansToBooleanConverter();

                    var refMultiBindingVertical = new MultiBinding();
                    refMultiBindingVertical.Bindings.Add(new Binding("IsScrolling") { Source = this });
                    refMultiBindingVertical.Bindings.Add(new Binding("IsFlicking") { Source = this });
                    refMultiBindingVertical.Converter = new IFWMultipleBooleansToBooleanConverter();

                    var refPanningMode = (PanningMode)e.NewValue;

                    //Change only right Bindings
                    switch (refPanningMode)
                    {
                        case PanningMode.Both:
                            SetBinding(IsHorizontalScrollBarVisibleProperty, refMultiBindingHorizontal);
                            SetBinding(IsVerticalScrollBarVisibleProperty, refMultiBindingVertical);
                            break;

                        case PanningMode.HorizontalFirst:
                            SetBinding(IsHorizontalScrollBarVisibleProperty, refMultiBindingHorizontal);
                            SetBinding(IsVerticalScrollBarVisibleProperty, refMultiBindingVertical);
                            break;

                        case PanningMode.VerticalFirst:
                            SetBinding(IsHorizontalScrollBarVisibleProperty, refMultiBindingHorizontal);
                            SetBinding(IsVerticalScrollBarVisibleProperty, refMultiBindingVertical);
                            break;

                        case PanningMode.HorizontalOnly:
                            SetBinding(IsHorizontalScrollBarVisibleProperty, refMultiBindingHorizontal);
                            break;

                        case PanningMode.VerticalOnly:
                            SetBinding(IsVerticalScrollBarVisibleProperty, refMultiBindingVertical);
                            break;
                    }
                }

                // The states are re-evaluated because both the bindings and the panning-mode
                // checks in the Update methods have changed.
                UpdateHorizontalScrollBarStates();
                UpdateVerticalScrollBarStates();
            }
		}

		/// <summary>
		/// Called when the UIElement.RenderSize property changes.
		/// </summary>
		/// <param name="sizeInfo">Size changed info.</param>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			//Set the IsResizing property to true, to calude voided AnimationScroll Setters Invocations
			if (m_refTimer != null)
			{
				// Each size change restarts the resize window. The timer is stopped here and
				// started again below, so IsResizing clears only 50 ms after the last change in a
				// run of resize events, not 50 ms after the first.
				m_refTimer.Stop();
				// While this flag is true, both Update*ScrollBarStates methods go to the Hidden
				// states even if IsScrolling or IsFlicking is true. This keeps scroll bars hidden
				// during a resize.
				m_refIsResizing = true;
			}
			
			//Method Invocation
			base.OnRenderSizeChanged(sizeInfo);
		   
			// If the SizeChangedInfo specifies that both height and width have changed and the previous size is not default
			if (sizeInfo.PreviousSize != new Size() && sizeInfo.HeightChanged && sizeInfo.WidthChanged)
			{
				// If the values of HorizontalOffset and VerticalOffset are not infinite or naN ( = are valid numbers )
				if (IFWMathHelper.IsValidNumeric(HorizontalOffset)) { ScrollToHorizontalOffset(HorizontalOffset); }
				// The offsets are re-applied only when both width and height changed from a
				// non-default previous size. This skips the first layout, where PreviousSize is
				// (0,0). Infinite or NaN offsets are not passed to the ScrollTo methods.
				if (IFWMathHelper.IsValidNumeric(VerticalOffset)) { ScrollToVerticalOffset(VerticalOffset); }
			}

			// The timer is started only after base.OnRenderSizeChanged and the offset
			// re-application have run. Any scrolling they trigger therefore still sees IsResizing
			// as true.
			if (m_refTimer != null) { m_refTimer.Start(); }

            // The edge flags depend on viewport size as well as offset, so they are refreshed
            // after every size change.
            UpdateScrollIndicatorCanScrollProperties();
		}

		/// <summary>
		/// Event raised when the Timer dedicated to animation is elapsed
		/// </summary>
		/// <param name="sender">Object that raised this event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// This only clears the flag. Scroll bar states are not updated here, so they are next
			// evaluated when IsHorizontalScrollBarVisible, IsVerticalScrollBarVisible,
			// PanningMode, visibility or the template changes.
			m_refIsResizing = false;
		}

		/// <summary>
		/// Called when the value of the ScrollOwner property changes.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnScrollChanged(ScrollChangedEventArgs e)
		{
			base.OnScrollChanged(e);

            // Every offset, viewport or extent change recomputes which directions can still
            // scroll.
            UpdateScrollIndicatorCanScrollProperties();
		}

		#endregion

		#region Methods

        /// <summary>
        /// Method used is to hide the visuals near viewport border, ...
        /// </summary>
        protected void UpdateScrollIndicatorCanScrollProperties()
        {
            // The template may not contain PART_ScrollIndicator, or OnApplyTemplate may not have
            // run yet. In both cases nothing is updated.
            if (m_refPARTScrollIndicator != null)
            {
                // A 1-pixel tolerance keeps tiny offsets from counting as scrollable. For example,
                // a HorizontalOffset of 0.5 gives CanScrollLeft = false, and 1.5 gives true.
                m_refPARTScrollIndicator.CanScrollLeft = HorizontalOffset > 1;
                m_refPARTScrollIndicator.CanScrollUp = VerticalOffset > 1;
                // This uses the same 1-pixel tolerance at the far edge. With offset 300, viewport
                // 200 and extent 501, 501 < 501 is false, so CanScrollRight is false. An extent of
                // 502 makes it true.
                m_refPARTScrollIndicator.CanScrollRight = HorizontalOffset + ViewportWidth + 1 < ExtentWidth;
                m_refPARTScrollIndicator.CanScrollDown = VerticalOffset + ViewportHeight + 1 < ExtentHeight;
            }
        }

		/// <summary>
		/// Wrapper around VisualStateManager.GoToState.
		/// </summary>
		protected void UpdateHorizontalScrollBarStates()
		{
			// Before load, or while hidden, the visual state is left unchanged. OnLoaded and
			// OnIsVisibleChanged call this again so the state catches up.
			if (!IsLoaded || !IsVisible) { return; }
			
			// The visible state needs both the bound visibility flag and no resize in progress.
			if (IsHorizontalScrollBarVisible && !m_refIsResizing)
			{
				// The horizontal bar is shown only for panning modes that allow horizontal
				// movement. None and VerticalOnly always fall through to the Hidden state.
				if (PanningMode == PanningMode.HorizontalFirst || PanningMode == PanningMode.HorizontalOnly || PanningMode == PanningMode.Both)
				{
					VisualStateManager.GoToState(this, "HorizontalScrollBarVisible", true);
					return;
				}
			}

			// This is reached for every case that did not return above, so the group always ends
			// in a defined state.
			VisualStateManager.GoToState(this, "HorizontalScrollBarHidden", true);
		}
		
		/// <summary>
		/// Wrapper around VisualStateManager.GoToState.
		/// </summary>
		protected void UpdateVerticalScrollBarStates()
		{
			// This is the vertical counterpart. It shows the bar only when the flag is set, no
			// resize is in progress, and the panning mode allows vertical movement. Otherwise it
			// goes to VerticalScrollBarHidden.
			if (IsVerticalScrollBarVisible && !m_refIsResizing)
			{
				// None and HorizontalOnly always end in the Hidden state.
				if (PanningMode == PanningMode.VerticalFirst || PanningMode == PanningMode.VerticalOnly || PanningMode == PanningMode.Both)
				{
					VisualStateManager.GoToState(this, "VerticalScrollBarVisible", true);
					return;
				}
			}

			VisualStateManager.GoToState(this, "VerticalScrollBarHidden", true);
		}
		
		#endregion
    }
}
