/*
 * Implements a drawer control that sorts its items into the header, subheader and content sections
 * of its template and slides those sections in or out along one of four orientations.
 * OnApplyTemplate and OnItemsChanged send every item, wrapped in an IFWDrawerItem when needed, to
 * the section ItemsControl named by its Position. Mouse and touch handlers record a start point,
 * keep a displacement flag and a tap timer, move the section grid during a drag, and on release
 * pass control to AnalyzeInteraction, which calls Open or Close. Open and Close either set the
 * final RenderTransform at once or run a storyboard whose completion handler applies the final
 * layout. The read-only flags IsOpening, IsOpened, IsClosing and IsClosed hold the state, and each
 * raises its routed event when it turns true.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SellaNex.Common;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Events;
using SellaNex.Input;
using SellaNex.Interfaces;
using SellaNex.Interfaces.Closable;

namespace SellaNex.Controls.ItemsCollections
{
	/// <summary>
	/// The template supplies these parts by name; OnApplyTemplate also looks up
	/// PART_ContentClippedContainer, which the anchored mode moves instead of the section grid.
	/// </summary>
	[TemplatePart(Name = "PART_SubHeaderItemsControl", Type = typeof(ItemsControl))]
	[TemplatePart(Name = "PART_SubHeaderBorder", Type = typeof(Border))]
	[TemplatePart(Name = "PART_GridForSections", Type = typeof(Grid))]
	[TemplatePart(Name = "PART_HeaderBorder", Type = typeof(Border))]
	[TemplatePart(Name = "PART_HeaderItemsControl", Type = typeof(ItemsControl))]
	[TemplatePart(Name = "PART_ContentItemsControl", Type = typeof(ItemsControl))]
	[TemplatePart(Name = "PART_ContentBorder", Type = typeof(Border))]

	public class IFWDrawer : ItemsControl, IIFWClosable
	{
		/// <summary>
		/// Grid that holds all sections; when IsHeaderAnchored is false, drags and animations move
		/// this element through its RenderTransform.
		/// </summary>
		protected Grid m_refGridForSections;
		protected Border m_refHeaderBorder;
		protected Border m_refSubHeaderBorder;
		/// <summary>
		/// Its ActualWidth or ActualHeight is the distance the section grid travels between the
		/// opened and closed positions in the non-anchored mode.
		/// </summary>
		protected Border m_refContentBorder;
		/// <summary>
		/// Element moved instead of the section grid when IsHeaderAnchored is true; it travels the
		/// full ActualWidth or ActualHeight of the section grid.
		/// </summary>
		protected FrameworkElement m_refContentClippedContainer;
		/// <summary>
		/// The three section ItemsControls hold the IFWDrawerItem objects; they are emptied and set
		/// to null whenever a template is applied, then replaced by the new template's parts.
		/// </summary>
		protected ItemsControl m_refHeaderItemsControl;
		protected ItemsControl m_refSubHeaderItemsControl;
		protected ItemsControl m_refContentItemsControl;
		/// <summary>
		/// Non-null only while an open or close animation runs; Open and Close with a transition do
		/// nothing while it is set, and OnCompleted_OpenCloseStoryboard clears it.
		/// </summary>
		protected Storyboard m_refOpenCloseStoryboard;
		/// <summary>
		/// Started on each press in the Tap modes; its first tick marks the current press as too
		/// long to count as a tap.
		/// </summary>
		protected DispatcherTimer m_refTapTimer;

		/// <summary>
		/// HeaderMargin is computed by UpdateHeaderMargin from HeaderOffset and Orientation; only
		/// this class can write it, through the private key.
		/// </summary>
		private static readonly DependencyPropertyKey HeaderMarginPropertyKey = 
			DependencyProperty.RegisterReadOnly("HeaderMargin", typeof(Thickness), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(new Thickness(0)));
		public static readonly DependencyProperty HeaderMarginProperty = HeaderMarginPropertyKey.DependencyProperty;

		/// <summary>
		/// IconColumn and IconRow place the icon in grid cells numbered 0 to 2; both start at 1
		/// until UpdateIconPosition runs.
		/// </summary>
		private static readonly DependencyPropertyKey IconColumnPropertyKey =
			DependencyProperty.RegisterReadOnly("IconColumn", typeof(int), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(1));
		public static readonly DependencyProperty IconColumnProperty = IconColumnPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey IconRowPropertyKey =
			DependencyProperty.RegisterReadOnly("IconRow", typeof(int), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(1));
		public static readonly DependencyProperty IconRowProperty = IconRowPropertyKey.DependencyProperty;

		/// <summary>
		/// IconMargin and HeaderContentMargin are computed from IconPosition and the three distance
		/// properties by UpdateIconMargin and UpdateHeaderContentMargin.
		/// </summary>
		private static readonly DependencyPropertyKey IconMarginPropertyKey =
			DependencyProperty.RegisterReadOnly("IconMargin", typeof(Thickness), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0)));
		public static readonly DependencyProperty IconMarginProperty = IconMarginPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey HeaderContentMarginPropertyKey =
			DependencyProperty.RegisterReadOnly("HeaderContentMargin", typeof(Thickness), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0)));
		public static readonly DependencyProperty HeaderContentMarginProperty = HeaderContentMarginPropertyKey.DependencyProperty;

		/// <summary>
		/// True from a press that the drawer accepts until the matching release.
		/// </summary>
		private static readonly DependencyPropertyKey IsPressedPropertyKey =
			DependencyProperty.RegisterReadOnly("IsPressed", typeof(bool), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty IsPressedProperty = IsPressedPropertyKey.DependencyProperty;

		/// <summary>
		/// Changing this switches which element the drawer moves, so the change callback lays out a
		/// closed, loaded drawer again.
		/// </summary>
		public static readonly DependencyProperty IsHeaderAnchoredProperty =
			DependencyProperty.Register("IsHeaderAnchored", typeof(bool), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(false, OnIsHeaderAnchoredChanged));

		/// <summary>
		/// Default UpToDown; the orientation decides the axis and the sign of every offset used for
		/// dragging, closing and the header margin.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty = 
			DependencyProperty.Register("Orientation", typeof(IFWDrawerOrientations), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(IFWDrawerOrientations.UpToDown, OnOrientationChanged));

		/// <summary>
		/// Applied as the left margin for the vertical orientations and as the top margin for the
		/// horizontal ones.
		/// </summary>
		public static readonly DependencyProperty HeaderOffsetProperty =
			DependencyProperty.Register("HeaderOffset", typeof(double), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(0.0, OnHeaderOffsetChanged));

		/// <summary>
		/// Default PressReleaseAndDrag. The Tap modes need the release inside the duration
		/// threshold, the PressRelease modes don't, and the modes that include Drag let the grid
		/// follow the pointer.
		/// </summary>
		public static readonly DependencyProperty OpeningModeProperty =
			DependencyProperty.Register("OpeningMode", typeof(IFWDrawerOpeningModes), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(IFWDrawerOpeningModes.PressReleaseAndDrag));

		/// <summary>
		/// Length of each open or close animation in milliseconds, read whenever
		/// StartOpenCloseAnimation builds a storyboard.
		/// </summary>
		public static readonly DependencyProperty OpenCloseDurationProperty = 
			DependencyProperty.Register("OpenCloseDuration", typeof(double), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(500.0));

		/// <summary>
		/// Milliseconds a press may last and still count as a tap in the Tap modes; the constructor
		/// copies it into the tap timer's interval.
		/// </summary>
		public static readonly DependencyProperty TapDurationThresholdProperty =
			DependencyProperty.Register("TapDurationThreshold", typeof(double), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(500.0));

		/// <summary>
		/// Distance in device-independent pixels from the start point, measured as a straight line,
		/// at or beyond which a press stops counting as a tap and becomes a drag.
		/// </summary>
		public static readonly DependencyProperty TapDisplacementThresholdProperty =
			DependencyProperty.Register("TapDisplacementThreshold", typeof(double), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(50.0));

		/// <summary>
		/// The header, subheader and content image Uris are plain stored values with no change
		/// callback; no method in this class reads them.
		/// </summary>
		public static readonly DependencyProperty HeaderBackground_ClosedIdleProperty = 
			DependencyProperty.Register("HeaderBackground_ClosedIdle", typeof(Uri), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty HeaderBackground_ClosedPressedProperty = 
			DependencyProperty.Register("HeaderBackground_ClosedPressed", typeof(Uri), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty HeaderBackground_OpenedIdleProperty = 
			DependencyProperty.Register("HeaderBackground_OpenedIdle", typeof(Uri), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty HeaderBackground_OpenedPressedProperty = 
			DependencyProperty.Register("HeaderBackground_OpenedPressed", typeof(Uri), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty SubHeaderBackground_ClosedIdleProperty = 
			DependencyProperty.Register("SubHeaderBackground_ClosedIdle", typeof(Uri), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty SubHeaderBackground_ClosedPressedProperty = 
			DependencyProperty.Register("SubHeaderBackground_ClosedPressed", typeof(Uri), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty SubHeaderBackground_OpenedIdleProperty = 
			DependencyProperty.Register("SubHeaderBackground_OpenedIdle", typeof(Uri), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty SubHeaderBackground_OpenedPressedProperty = 
			DependencyProperty.Register("SubHeaderBackground_OpenedPressed", typeof(Uri), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty ContentBackground_IdleProperty = 
			DependencyProperty.Register("ContentBackground_Idle", typeof(Uri), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty ContentBackground_PressedProperty = 
			DependencyProperty.Register("ContentBackground_Pressed", typeof(Uri), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(null));

		/// <summary>
		/// The icon image; its cell comes from IconPosition through IconColumn and IconRow, and its
		/// spacing through IconMargin.
		/// </summary>
		public static readonly DependencyProperty IconProperty =
			DependencyProperty.Register("Icon", typeof(ImageSource), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Default Right; a change moves the icon to another cell through UpdateIconPosition.
		/// </summary>
		public static readonly DependencyProperty IconPositionProperty =
			DependencyProperty.Register("IconPosition", typeof(IFWDrawerIconPositions), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(IFWDrawerIconPositions.Right, OnIconPositionChanged));

		/// <summary>
		/// The three distance properties default to 0, so all computed margins are zero until they
		/// are set.
		/// </summary>
		public static readonly DependencyProperty DistanceBetweenIconAndBorderProperty =
			DependencyProperty.Register("DistanceBetweenIconAndBorder", typeof(double), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(0.0, OnDistanceBetweenIconAndBorderChanged));

		public static readonly DependencyProperty DistanceBetweenHeaderContentAndBorderProperty =
			DependencyProperty.Register("DistanceBetweenHeaderContentAndBorder", typeof(double), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(0.0, OnDistanceBetweenHeaderContentAndBorderChanged));

		public static readonly DependencyProperty DistanceBetweenIconAndHeaderContentProperty =
			DependencyProperty.Register("DistanceBetweenIconAndHeaderContent", typeof(double), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(0.0, OnDistanceBetweenIconAndHeaderContentChanged));

		/// <summary>
		/// The drawer starts with IsClosed true and the other three flags false; each change
		/// callback raises its routed event only when its flag turns true.
		/// </summary>
		private static readonly DependencyPropertyKey IsOpeningPropertyKey =
			DependencyProperty.RegisterReadOnly("IsOpening", typeof(bool), typeof(IFWDrawer), 
			new FrameworkPropertyMetadata(false, OnIsOpeningChanged));
		public static readonly DependencyProperty IsOpeningProperty = IsOpeningPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey IsOpenedPropertyKey =
			DependencyProperty.RegisterReadOnly("IsOpened", typeof(bool), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(false, OnIsOpenedChanged));
		public static readonly DependencyProperty IsOpenedProperty = IsOpenedPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey IsClosingPropertyKey =
			DependencyProperty.RegisterReadOnly("IsClosing", typeof(bool), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(false, OnIsClosingChanged));
		public static readonly DependencyProperty IsClosingProperty = IsClosingPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey IsClosedPropertyKey =
			DependencyProperty.RegisterReadOnly("IsClosed", typeof(bool), typeof(IFWDrawer),
			new FrameworkPropertyMetadata(true, OnIsClosedChanged));
		public static readonly DependencyProperty IsClosedProperty = IsClosedPropertyKey.DependencyProperty;

		/// <summary>
		/// Bubbling events, raised from the state flag callbacks below.
		/// </summary>
		public static readonly RoutedEvent OpenedEvent =
			EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWDrawer));
		public static readonly RoutedEvent ClosedEvent =
			EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWDrawer));
		public static readonly RoutedEvent OpeningEvent =
			EventManager.RegisterRoutedEvent("Opening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWDrawer));
		public static readonly RoutedEvent ClosingEvent =
			EventManager.RegisterRoutedEvent("Closing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWDrawer));
		/// <summary>
		/// CloseStateChanged is registered with the IFWClosableStateChangedRoutedEventHandler type,
		/// unlike the four events above, which use RoutedEventHandler.
		/// </summary>
		public static readonly RoutedEvent CloseStateChangedEvent =
			EventManager.RegisterRoutedEvent("CloseStateChanged", RoutingStrategy.Bubble, typeof(IFWClosableStateChangedRoutedEventHandler), typeof(IFWDrawer));

		static IFWDrawer()
		{
			// Overrides the default style key so the style keyed on IFWDrawer, which supplies the
			// template and its PART elements, applies to this class.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDrawer), new FrameworkPropertyMetadata(typeof(IFWDrawer)));
		}

		/// <summary>
		/// Press point relative to the drawer, set on each accepted press and used by both
		/// AnalyzeDisplacement and AnalyzeInteraction.
		/// </summary>
		protected Point m_ptStartPosition = new Point();
		/// <summary>
		/// Stays true until the pointer gets TapDisplacementThreshold or farther from the start
		/// point; it is set back to true only by the next accepted press.
		/// </summary>
		protected bool m_bIsUnderDisplacementThreshold = true;
		/// <summary>
		/// Cleared by the tap timer's tick; each press resets it only in the Tap and TapAndDrag
		/// modes, the only modes whose analysis reads it.
		/// </summary>
		protected bool m_bIsUnderDurationThreshold = true;

		public Thickness HeaderMargin
		{
			get { return (Thickness)GetValue(HeaderMarginProperty); }
		}
		/// <summary>
		/// Read-only dependency properties can only be written through their key, so each one gets
		/// a protected setter like this one.
		/// </summary>
		protected void SetHeaderMargin(Thickness value)
		{
			SetValue(HeaderMarginPropertyKey, value);
		}

		public int IconColumn
		{
			get { return (int)GetValue(IconColumnProperty); }
		}
		protected void SetIconColumn(int value)
		{
			SetValue(IconColumnPropertyKey, value);
		}

		public int IconRow
		{
			get { return (int)GetValue(IconRowProperty); }
		}
		protected void SetIconRow(int value)
		{
			SetValue(IconRowPropertyKey, value);
		}

		public Thickness IconMargin
		{
			get { return (Thickness)GetValue(IconMarginProperty); }
		}
		protected void SetIconMargin(Thickness value)
		{
			SetValue(IconMarginPropertyKey, value);
		}

		public Thickness HeaderContentMargin
		{
			get { return (Thickness)GetValue(HeaderContentMarginProperty); }
		}
		protected void SetHeaderContentMargin(Thickness value)
		{
			SetValue(HeaderContentMarginPropertyKey, value);
		}

		public bool IsPressed
		{
			get { return (bool)GetValue(IsPressedProperty); }
		}
		protected void SetIsPressed(bool value)
		{
			SetValue(IsPressedPropertyKey, value);
		}

		public bool IsHeaderAnchored
		{
			get { return (bool)GetValue(IsHeaderAnchoredProperty); }
			set { SetValue(IsHeaderAnchoredProperty, value); }
		}
		private static void OnIsHeaderAnchoredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Forwards to the virtual instance overload, which subclasses can override; every
			// change callback in this class follows this pattern.
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (bool)e.OldValue;
			var newValue = refIFWDrawer.IsHeaderAnchored;
			refIFWDrawer.OnIsHeaderAnchoredChanged(oldValue, newValue);
		}
		protected virtual void OnIsHeaderAnchoredChanged(bool oldIsHeaderAnchored, bool newIsHeaderAnchored)
		{
			// Nothing happens before Loaded, because OnLoaded and OnApplyTemplate apply the closed
			// layout themselves; an opened drawer keeps its current transforms.
			if (IsClosed && this.IsLoaded)
			{
				Close(false);
			}
		}

		public IFWDrawerOrientations Orientation
		{
			get { return (IFWDrawerOrientations)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}
		private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (IFWDrawerOrientations)e.OldValue;
			var newValue = refIFWDrawer.Orientation;
			refIFWDrawer.OnOrientationChanged(oldValue, newValue);
		}
		protected virtual void OnOrientationChanged(IFWDrawerOrientations oldOrientation, IFWDrawerOrientations newOrientation)
		{
			// Orientation decides which margin side carries HeaderOffset; the icon cell is
			// recomputed as well, from the unchanged IconPosition.
			UpdateHeaderMargin();
			UpdateIconPosition();
		}

		public double HeaderOffset
		{
			get { return (double)GetValue(HeaderOffsetProperty); }
			set { SetValue(HeaderOffsetProperty, value); }
		}
		private static void OnHeaderOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (double)e.OldValue;
			var newValue = refIFWDrawer.HeaderOffset;
			refIFWDrawer.OnHeaderOffsetChanged(oldValue, newValue);
		}
		protected virtual void OnHeaderOffsetChanged(double oldHeaderOffset, double newHeaderOffset)
		{
			UpdateHeaderMargin();
		}

		public IFWDrawerOpeningModes OpeningMode
		{
			get { return (IFWDrawerOpeningModes)GetValue(OpeningModeProperty); }
			set { SetValue(OpeningModeProperty, value); }
		}

		public double OpenCloseDuration
		{
			get { return (double)GetValue(OpenCloseDurationProperty); }
			set { SetValue(OpenCloseDurationProperty, value); }
		}

		public double TapDurationThreshold
		{
			get { return (double)GetValue(TapDurationThresholdProperty); }
			set { SetValue(TapDurationThresholdProperty, value); }
		}

		public double TapDisplacementThreshold
		{
			get { return (double)GetValue(TapDisplacementThresholdProperty); }
			set { SetValue(TapDisplacementThresholdProperty, value); }
		}

		public Uri HeaderBackground_ClosedIdle
		{
			get { return (Uri)GetValue(HeaderBackground_ClosedIdleProperty); }
			set { SetValue(HeaderBackground_ClosedIdleProperty, value); }
		}

		public Uri HeaderBackground_ClosedPressed
		{
			get { return (Uri)GetValue(HeaderBackground_ClosedPressedProperty); }
			set { SetValue(HeaderBackground_ClosedPressedProperty, value); }
		}

		public Uri HeaderBackground_OpenedIdle
		{
			get { return (Uri)GetValue(HeaderBackground_OpenedIdleProperty); }
			set { SetValue(HeaderBackground_OpenedIdleProperty, value); }
		}

		public Uri HeaderBackground_OpenedPressed
		{
			get { return (Uri)GetValue(HeaderBackground_OpenedPressedProperty); }
			set { SetValue(HeaderBackground_OpenedPressedProperty, value); }
		}

		public Uri SubHeaderBackground_ClosedIdle
		{
			get { return (Uri)GetValue(SubHeaderBackground_ClosedIdleProperty); }
			set { SetValue(SubHeaderBackground_ClosedIdleProperty, value); }
		}

		public Uri SubHeaderBackground_ClosedPressed
		{
			get { return (Uri)GetValue(SubHeaderBackground_ClosedPressedProperty); }
			set { SetValue(SubHeaderBackground_ClosedPressedProperty, value); }
		}

		public Uri SubHeaderBackground_OpenedIdle
		{
			get { return (Uri)GetValue(SubHeaderBackground_OpenedIdleProperty); }
			set { SetValue(SubHeaderBackground_OpenedIdleProperty, value); }
		}

		public Uri SubHeaderBackground_OpenedPressed
		{
			get { return (Uri)GetValue(SubHeaderBackground_OpenedPressedProperty); }
			set { SetValue(SubHeaderBackground_OpenedPressedProperty, value); }
		}

		public Uri ContentBackground_Idle
		{
			get { return (Uri)GetValue(ContentBackground_IdleProperty); }
			set  { SetValue(ContentBackground_IdleProperty, value); }
		}

		public Uri ContentBackground_Pressed
		{
			get { return (Uri)GetValue(ContentBackground_PressedProperty); }
			set { SetValue(ContentBackground_PressedProperty, value); }
		}

		public ImageSource Icon
		{
			get { return (ImageSource)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		public IFWDrawerIconPositions IconPosition
		{
			get { return (IFWDrawerIconPositions)GetValue(IconPositionProperty); }
			set { SetValue(IconPositionProperty, value); }
		}
		private static void OnIconPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (IFWDrawerIconPositions)e.OldValue;
			var newValue = refIFWDrawer.IconPosition;
			refIFWDrawer.OnIconPositionChanged(oldValue, newValue);
		}
		protected virtual void OnIconPositionChanged(IFWDrawerIconPositions oldIconPosition, IFWDrawerIconPositions newIconPosition)
		{
			UpdateIconPosition();
		}

		public double DistanceBetweenIconAndBorder
		{
			get { return (double)GetValue(DistanceBetweenIconAndBorderProperty); }
			set { SetValue(DistanceBetweenIconAndBorderProperty, value); }
		}
		private static void OnDistanceBetweenIconAndBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (double)e.OldValue;
			var newValue = refIFWDrawer.DistanceBetweenIconAndBorder;
			refIFWDrawer.OnDistanceBetweenIconAndBorderChanged(oldValue, newValue);
		}
		protected virtual void OnDistanceBetweenIconAndBorderChanged(double oldDistanceBetweenIconAndBorder, double newDistanceBetweenIconAndBorder)
		{
			UpdateIconMargin();
		}

		public double DistanceBetweenHeaderContentAndBorder
		{
			get { return (double)GetValue(DistanceBetweenHeaderContentAndBorderProperty); }
			set { SetValue(DistanceBetweenHeaderContentAndBorderProperty, value); }
		}
		private static void OnDistanceBetweenHeaderContentAndBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (double)e.OldValue;
			var newValue = refIFWDrawer.DistanceBetweenHeaderContentAndBorder;
			refIFWDrawer.OnDistanceBetweenHeaderContentAndBorderChanged(oldValue, newValue);
		}
		protected virtual void OnDistanceBetweenHeaderContentAndBorderChanged(double oldDistanceBetweenHeaderContentAndBorder, double newDistanceBetweenHeaderContentAndBorder)
		{
			UpdateHeaderContentMargin();
		}

		public double DistanceBetweenIconAndHeaderContent
		{
			get { return (double)GetValue(DistanceBetweenIconAndHeaderContentProperty); }
			set { SetValue(DistanceBetweenIconAndHeaderContentProperty, value); }
		}
		private static void OnDistanceBetweenIconAndHeaderContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (double)e.OldValue;
			var newValue = refIFWDrawer.DistanceBetweenIconAndHeaderContent;
			refIFWDrawer.OnDistanceBetweenIconAndHeaderContentChanged(oldValue, newValue);
		}
		protected virtual void OnDistanceBetweenIconAndHeaderContentChanged(double oldDistanceBetweenIconAndHeaderContent, double newDistanceBetweenIconAndHeaderContent)
		{
			UpdateIconMargin();
		}

		public IFWDrawer()
		{
			// The interval takes the value of TapDurationThreshold at construction time; changing
			// the property later does not change the timer.
			m_refTapTimer = new DispatcherTimer();
			m_refTapTimer.Interval = TimeSpan.FromMilliseconds(TapDurationThreshold);
			m_refTapTimer.Tick += OnTick_TapTimer;

			// Layout work that needs measured sizes and the final property values waits for
			// Loaded.
			Loaded += OnLoaded;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			// Items that are not IFWDrawerItem get an IFWDrawerItem as their container from the
			// drawer's own generator.
			return new IFWDrawerItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is IFWDrawerItem;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Empties the section controls of the previous template, so their items lose that
			// parent and can be added to the new template's controls.
			if (m_refHeaderItemsControl != null)
			{
				m_refHeaderItemsControl.Items.Clear();
				m_refHeaderItemsControl = null;
			}

			if (m_refSubHeaderItemsControl != null)
			{
				m_refSubHeaderItemsControl.Items.Clear();
				m_refSubHeaderItemsControl = null;
			}

			if (m_refContentItemsControl != null)
			{
				m_refContentItemsControl.Items.Clear();
				m_refContentItemsControl = null;
			}

			// In the designer no parts are fetched, so the section fields stay null and
			// OnItemsChanged does not sort items.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				m_refGridForSections = GetTemplateChild("PART_GridForSections") as Grid;
				// Without PART_GridForSections no other part is fetched, no items are sorted and
				// no size handlers are attached.
				if (m_refGridForSections != null)
				{
					m_refHeaderBorder = GetTemplateChild("PART_HeaderBorder") as Border;
					m_refSubHeaderBorder = GetTemplateChild("PART_SubHeaderBorder") as Border;
					m_refContentBorder = GetTemplateChild("PART_ContentBorder") as Border;

					m_refContentClippedContainer = GetTemplateChild("PART_ContentClippedContainer") as FrameworkElement;

					m_refHeaderItemsControl = GetTemplateChild("PART_HeaderItemsControl") as ItemsControl;
					m_refSubHeaderItemsControl = GetTemplateChild("PART_SubHeaderItemsControl") as ItemsControl;
					m_refContentItemsControl = GetTemplateChild("PART_ContentItemsControl") as ItemsControl;

					// Sends the items already in Items, such as those declared in XAML before the
					// template existed, to their sections; plain objects get a new IFWDrawerItem
					// wrapper.
					if (Items.Count > 0)
					{
						IFWDrawerItem refIFWDrawerItem = null;
						foreach (var item in Items)
						{
							if (item is IFWDrawerItem)
							{
								refIFWDrawerItem = item as IFWDrawerItem;
							}
							else
							{
								refIFWDrawerItem = new IFWDrawerItem();
								refIFWDrawerItem.Content = item;
							}

							AddIFWDrawerItem(refIFWDrawerItem);
						}
					}

					// Every closed offset is an ActualWidth or ActualHeight, so these handlers set
					// the resting transform again whenever the measured sizes change.
					m_refContentBorder.SizeChanged += OnSizeChanged_ContentBorder;
					m_refGridForSections.SizeChanged += OnSizeChanged_GridForSections;

					// Runs at Background priority, below layout and render, so the grid has its
					// measured size when the anchored closed offset is taken from its ActualWidth
					// or ActualHeight.
					if (IsClosed && IsHeaderAnchored)
					{
						Dispatcher.BeginInvoke(new Action(() =>
							{
								Close(false);
							}), DispatcherPriority.Background);
					}
				}
			}
		}

		/// <summary>
		/// Reset, Add, Remove and Replace move items into or out of their sections once the
		/// template has provided the section controls.
		/// </summary>
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);

			// Does nothing until OnApplyTemplate has found the content section control; Move
			// actions are not handled.
			if (m_refContentItemsControl != null && (e.Action == NotifyCollectionChangedAction.Reset ||
				e.Action == NotifyCollectionChangedAction.Add ||
				e.Action == NotifyCollectionChangedAction.Remove ||
				e.Action == NotifyCollectionChangedAction.Replace))
			{
				if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					// Reset rebuilds all three sections from Items; the header and subheader
					// borders are collapsed first, and AddIFWDrawerItem shows each again when its
					// first item arrives.
					m_refHeaderItemsControl.Items.Clear();
					m_refSubHeaderItemsControl.Items.Clear();
					m_refContentItemsControl.Items.Clear();
					m_refHeaderBorder.Visibility = Visibility.Collapsed;
					m_refSubHeaderBorder.Visibility = Visibility.Collapsed;
					foreach (var item in Items)
					{
						AddIFWDrawerItem(item as IFWDrawerItem ?? new IFWDrawerItem { Content = item });
					}
				}
				// When no wrapper is found the lookup returns null, which RemoveIFWDrawerItem
				// ignores.
				if (e.OldItems != null)
				{
					// Plain objects are looked up through the IFWDrawerItem that wraps them.
					foreach (var oldItem in e.OldItems)
					{
						RemoveIFWDrawerItem(oldItem as IFWDrawerItem ?? FindIFWDrawerItemWrapper(oldItem));
					}
				}
				// A Replace carries both OldItems and NewItems, so the old entries are removed
				// above before the new ones are added here.
				if (e.NewItems != null)
				{
					IFWDrawerItem refIFWDrawerItem = null;
					foreach (var newItem in e.NewItems)
					{
						if (newItem is IFWDrawerItem)
						{
							refIFWDrawerItem = newItem as IFWDrawerItem;
						}
						else
						{
							refIFWDrawerItem = new IFWDrawerItem();
							refIFWDrawerItem.Content = newItem;
						}

						AddIFWDrawerItem(refIFWDrawerItem);
					}
				}
			}
		}

		#region ManipulationEvents
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// A press starts only when MouseEventIsNotATouch passes and the drawer holds no mouse
			// capture, so a second press during an active one is ignored; Handled is set in every
			// case.
			if (e.MouseEventIsNotATouch() && !IsMouseCaptured)
			{
				SetIsPressed(true);

				m_bIsUnderDisplacementThreshold = true;
				// The duration flag and the timer are armed only in the Tap modes, the only modes
				// whose analysis reads the flag.
				if (OpeningMode == IFWDrawerOpeningModes.Tap || OpeningMode == IFWDrawerOpeningModes.TapAndDrag)
				{
					m_bIsUnderDurationThreshold = true;
					m_refTapTimer.Start();
				}

				m_ptStartPosition = Mouse.GetPosition(this);

				// With the capture held, move and release events keep coming to the drawer after
				// the pointer leaves it during a drag.
				CaptureMouse();
			}
			e.Handled = true;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			// Acts only while this drawer holds the capture, which ties the release to a press it
			// accepted.
			if (e.MouseEventIsNotATouch() && Mouse.Captured == this)
			{
				SetIsPressed(false);
				if (OpeningMode == IFWDrawerOpeningModes.Tap || OpeningMode == IFWDrawerOpeningModes.TapAndDrag)
				{
					m_refTapTimer.Stop();
				}

				// The analysis uses the release point relative to the drawer and runs before the
				// capture is released.
				AnalyzeInteraction(Mouse.GetPosition(this));

				Mouse.Capture(null);
			}
			e.Handled = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.MouseEventIsNotATouch() && Mouse.Captured == this)
			{
				// Each move updates the displacement flag and, in the drag modes, the grid's live
				// offset.
				AnalyzeDisplacement(Mouse.GetPosition(this));
			}
			e.Handled = true;
		}

		protected override void OnGotMouseCapture(MouseEventArgs e)
		{
			// Capture changes are marked handled so they stop at the drawer.
			base.OnGotMouseCapture(e);
			e.Handled = true;
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			e.Handled = true;
		}

		protected override void OnTouchDown(TouchEventArgs e)
		{
			base.OnTouchDown(e);
			// Only the first touch device starts tracking; further fingers that go down while one
			// is captured are marked handled and ignored.
			if (!AreAnyTouchesCaptured)
			{
				SetIsPressed(true);

				m_bIsUnderDisplacementThreshold = true;
				if (OpeningMode == IFWDrawerOpeningModes.Tap || OpeningMode == IFWDrawerOpeningModes.TapAndDrag)
				{
					m_bIsUnderDurationThreshold = true;
					m_refTapTimer.Start();
				}

				TouchPoint refTouchPoint = e.GetTouchPoint(this);
				m_ptStartPosition = refTouchPoint.Position;

				CaptureTouch(e.TouchDevice);
			}
			e.Handled = true;
		}

		protected override void OnTouchUp(TouchEventArgs e)
		{
			base.OnTouchUp(e);
			// Only the captured device ends the interaction; the release of other fingers changes
			// nothing.
			if (TouchesCaptured.Contains(e.TouchDevice))
			{
				SetIsPressed(false);
				if (OpeningMode == IFWDrawerOpeningModes.Tap || OpeningMode == IFWDrawerOpeningModes.TapAndDrag)
				{
					m_refTapTimer.Stop();
				}

				TouchPoint refTouchPoint = e.GetTouchPoint(this);
				AnalyzeInteraction(refTouchPoint.Position);

				ReleaseTouchCapture(e.TouchDevice);
			}
			e.Handled = true;
		}

		protected override void OnTouchMove(TouchEventArgs e)
		{
			base.OnTouchMove(e);
			if (TouchesCaptured.Contains(e.TouchDevice))
			{
				TouchPoint refTouchPoint = e.GetTouchPoint(this);
				AnalyzeDisplacement(refTouchPoint.Position);
			}
			e.Handled = true;
		}

		protected override void OnGotTouchCapture(TouchEventArgs e)
		{
			base.OnGotTouchCapture(e);
			e.Handled = true;
		}

		protected override void OnLostTouchCapture(TouchEventArgs e)
		{
			base.OnLostTouchCapture(e);
			e.Handled = true;
		}
		#endregion

		#region EventHandlers
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				// IsClosed starts true, so a new drawer is placed in the closed position; the flag
				// is already true, so SetIsClosed raises no Closed event here.
				if (IsClosed)
				{
					Close(false);
				}

				// The margin and icon properties change only in their callbacks, so they are
				// computed once here to cover values that never changed from their defaults.
				UpdateHeaderMargin();
				UpdateIconPosition();
				UpdateIconMargin();
				UpdateHeaderContentMargin();
			}
		}

		private void OnSizeChanged_ContentBorder(object sender, SizeChangedEventArgs e)
		{
			// Before Loaded, OnLoaded does this work; a drawer in the middle of a transition, with
			// neither flag true, is left alone.
			if (IsLoaded)
			{
				if (IsClosed)
				{
					SetDrawerInClosedConfiguration();
				}
				else if (IsOpened)
				{
					SetDrawerInOpenedConfiguration();
				}
			}
		}

		protected void OnSizeChanged_GridForSections(object sender, SizeChangedEventArgs e)
		{
			// Same rule as for the content border: only a resting drawer gets its transform set
			// again from the new sizes.
			if (IsLoaded)
			{
				if (IsClosed)
				{
					SetDrawerInClosedConfiguration();
				}
				else if (IsOpened)
				{
					SetDrawerInOpenedConfiguration();
				}
			}
		}

		private void OnTick_TapTimer(object sender, EventArgs e)
		{
			// The timer fires once per press: it stops itself and marks the press as past the tap
			// duration.
			m_refTapTimer.Stop();
			m_bIsUnderDurationThreshold = false;
		}

		private void OnCompleted_OpenCloseStoryboard(object sender, EventArgs e)
		{
			// Unsubscribes and clears the storyboard before the final state is applied, so a later
			// Open or Close can start a new animation.
			if (m_refOpenCloseStoryboard != null)
			{				
				m_refOpenCloseStoryboard.Completed -= OnCompleted_OpenCloseStoryboard;
				m_refOpenCloseStoryboard = null;

				// FillBehavior.Stop drops the animated value at the end, so the final
				// TranslateTransform is set here before the flags change, and the element does not
				// jump back.
				if (IsOpening)
				{
					SetDrawerInOpenedConfiguration();
					SetIsOpening(false);
					SetIsOpened(true);
				}
				else if (IsClosing)
				{
					SetDrawerInClosedConfiguration();
					SetIsClosing(false);
					SetIsClosed(true);
				}
			}
		}
		#endregion

		#region Methods
		protected void UpdateHeaderMargin()
		{
			// Example: HeaderOffset 20 with UpToDown gives Thickness(20, 0, 0, 0); with
			// LeftToRight it gives Thickness(0, 20, 0, 0).
			if (Orientation == IFWDrawerOrientations.DownToUp || Orientation == IFWDrawerOrientations.UpToDown)
			{
				SetHeaderMargin(new Thickness(HeaderOffset, 0, 0, 0));
			}
			else
			{
				SetHeaderMargin(new Thickness(0, HeaderOffset, 0, 0));
			}
		}

		private void UpdateIconMargin()
		{
			// The side facing the header content gets DistanceBetweenIconAndHeaderContent and the
			// outer side gets DistanceBetweenIconAndBorder. Example: Right with 8 and 4 gives
			// Thickness(8, 0, 4, 0).
			switch (IconPosition)
			{
				case IFWDrawerIconPositions.Right:
					SetIconMargin(new Thickness(DistanceBetweenIconAndHeaderContent, 0,
						DistanceBetweenIconAndBorder, 0));
					break;
				case IFWDrawerIconPositions.Left:
					SetIconMargin(new Thickness(DistanceBetweenIconAndBorder, 0,
						DistanceBetweenIconAndHeaderContent, 0));
					break;
				case IFWDrawerIconPositions.Top:
					SetIconMargin(new Thickness(0, DistanceBetweenIconAndBorder,
						0, DistanceBetweenIconAndHeaderContent));
					break;
				case IFWDrawerIconPositions.Bottom:
					SetIconMargin(new Thickness(0, DistanceBetweenIconAndHeaderContent, 0,
						DistanceBetweenIconAndBorder));
					break;
				default:
					SetIconMargin(new Thickness(0, 0, 0, 0));
					break;
			}
		}

		private void UpdateHeaderContentMargin()
		{
			// The header content's border distance goes on the side opposite the icon: with the
			// icon on the Right, the content gets it as its left margin.
			switch (IconPosition)
			{
				case IFWDrawerIconPositions.Right:
					SetHeaderContentMargin(new Thickness(DistanceBetweenHeaderContentAndBorder, 0, 0, 0));
					break;
				case IFWDrawerIconPositions.Left:
					SetHeaderContentMargin(new Thickness(0, 0, DistanceBetweenHeaderContentAndBorder, 0));
					break;
				case IFWDrawerIconPositions.Top:
					SetHeaderContentMargin(new Thickness(0, 0, 0, DistanceBetweenHeaderContentAndBorder));
					break;
				case IFWDrawerIconPositions.Bottom:
					SetHeaderContentMargin(new Thickness(0, DistanceBetweenHeaderContentAndBorder, 0, 0));
					break;
				default:
					SetHeaderContentMargin(new Thickness(0, 0, 0, 0));
					break;
			}
		}

		private void UpdateIconPosition()
		{
			// Right and Left use columns 2 and 0 in row 1; Top and Bottom use rows 0 and 2 in
			// column 1; any other value uses cell (1, 1).
			switch (IconPosition)
			{
				case IFWDrawerIconPositions.Right:
					SetIconColumn(2);
					SetIconRow(1);
					break;
				case IFWDrawerIconPositions.Left:
					SetIconColumn(0);
					SetIconRow(1);
					break;
				case IFWDrawerIconPositions.Top:
					SetIconColumn(1);
					SetIconRow(0);
					break;
				case IFWDrawerIconPositions.Bottom:
					SetIconColumn(1);
					SetIconRow(2);
					break;
				default:
					SetIconColumn(1);
					SetIconRow(1);
					break;
			}
		}

		private void AddIFWDrawerItem(IFWDrawerItem refIFWDrawerItem)
		{
			// A null item is ignored.
			if (refIFWDrawerItem != null)
			{
				// An element can have only one logical parent: an item declared directly in the
				// drawer is detached from it with RemoveLogicalChild, while an item held by
				// another ItemsControl is removed from that control's Items.
				if (refIFWDrawerItem.Parent != null && refIFWDrawerItem.Parent is ItemsControl)
				{
					ItemsControl refItemsControl = refIFWDrawerItem.Parent as ItemsControl;
					if (refItemsControl == this)
					{
						RemoveLogicalChild(refIFWDrawerItem);
					}
					else
					{
						refItemsControl.Items.Remove(refIFWDrawerItem);
					}
				}

				// An item whose Position names none of the three sections is not placed anywhere.
				if (refIFWDrawerItem.Position == IFWDrawerSections.Header)
				{
					m_refHeaderItemsControl.Items.Add(refIFWDrawerItem);
					// A count of 1 means the section was empty until now, so its border becomes
					// visible; the content border's visibility is never changed here.
					if (m_refHeaderItemsControl.Items.Count == 1)
					{
						m_refHeaderBorder.Visibility = Visibility.Visible;
					}
				}
				else if (refIFWDrawerItem.Position == IFWDrawerSections.SubHeader)
				{
					m_refSubHeaderItemsControl.Items.Add(refIFWDrawerItem);
					if (m_refSubHeaderItemsControl.Items.Count == 1)
					{
						m_refSubHeaderBorder.Visibility = Visibility.Visible;
					}
				}
				else if (refIFWDrawerItem.Position == IFWDrawerSections.Content)
				{
					m_refContentItemsControl.Items.Add(refIFWDrawerItem);
				}
			}
		}

		private IFWDrawerItem FindIFWDrawerItemWrapper(object item)
		{
			// Searches the header, subheader and content sections in that order and returns the
			// first wrapper whose Content equals the item by object.Equals, or null; when several
			// wrappers hold equal content, the first one found is removed.
			return m_refHeaderItemsControl.Items.OfType<IFWDrawerItem>()
				.Concat(m_refSubHeaderItemsControl.Items.OfType<IFWDrawerItem>())
				.Concat(m_refContentItemsControl.Items.OfType<IFWDrawerItem>())
				.FirstOrDefault(x => object.Equals(x.Content, item));
		}

		private void RemoveIFWDrawerItem(IFWDrawerItem refIFWDrawerItem)
		{
			if (refIFWDrawerItem != null)
			{
				// Removal uses the item's current Position, which must still name the section the
				// item was added to.
				if (refIFWDrawerItem.Position == IFWDrawerSections.Header)
				{
					m_refHeaderItemsControl.Items.Remove(refIFWDrawerItem);
					// Collapses the section border once its last item is gone, the reverse of
					// AddIFWDrawerItem.
					if (m_refHeaderItemsControl.Items.Count == 0)
					{
						m_refHeaderBorder.Visibility = Visibility.Collapsed;
					}					
				}
				else if (refIFWDrawerItem.Position == IFWDrawerSections.SubHeader)
				{
					m_refSubHeaderItemsControl.Items.Remove(refIFWDrawerItem);
					if (m_refSubHeaderItemsControl.Items.Count == 0)
					{
						m_refSubHeaderBorder.Visibility = Visibility.Collapsed;
					}
				}
				else if (refIFWDrawerItem.Position == IFWDrawerSections.Content)
				{
					m_refContentItemsControl.Items.Remove(refIFWDrawerItem);
				}
			}
		}

		private void AnalyzeDisplacement(Point ptCurrentPosition)
		{
			//Modification du seuil de sensibilité au mouvement.
			double fX = ptCurrentPosition.X - m_ptStartPosition.X;
			double fY = ptCurrentPosition.Y - m_ptStartPosition.Y;
			// Example: a move of (30, 40) gives a length of 50, which reaches the default
			// threshold of 50 and turns the press into a drag for the rest of that press.
			double fLength = Math.Sqrt(fX * fX + fY * fY);
			if (Math.Abs(fLength) >= TapDisplacementThreshold)
			{
				m_bIsUnderDisplacementThreshold = false;
			}

			// Only the modes that include Drag move the grid, and only after the threshold is
			// crossed, so small movements leave it in place; an anchored drawer is never dragged.
			if (OpeningMode == IFWDrawerOpeningModes.Drag ||
				OpeningMode == IFWDrawerOpeningModes.TapAndDrag || OpeningMode == IFWDrawerOpeningModes.PressReleaseAndDrag)
			{
				if (!IsHeaderAnchored && !m_bIsUnderDisplacementThreshold)
				{
					double translation = 0;

					switch (Orientation)
					{
						case IFWDrawerOrientations.UpToDown:
							// The offset is counted from the resting position, and a closed drawer
							// rests at minus the content height. Example: height 200, closed,
							// pointer 80 down gives 80 - 200 = -120, inside [-200, 0].
							translation = fY;
							if (IsClosed)
							{
								translation -= m_refContentBorder.ActualHeight;
							}
							translation = CheckMinMaxLimits(translation, -m_refContentBorder.ActualHeight, 0);
							m_refGridForSections.RenderTransform = new TranslateTransform(0, translation);
							break;
						case IFWDrawerOrientations.DownToUp:
							// Mirror of UpToDown: a closed drawer rests at plus the content height
							// and the range is [0, height], so moving the pointer up, a negative
							// fY, opens the drawer.
							translation = fY;
							if (IsClosed)
							{
								translation += m_refContentBorder.ActualHeight;
							}
							translation = CheckMinMaxLimits(translation, 0, m_refContentBorder.ActualHeight);
							m_refGridForSections.RenderTransform = new TranslateTransform(0, translation);
							break;
						case IFWDrawerOrientations.LeftToRight:
							// Same rule as UpToDown on the X axis, using the content border's
							// width.
							translation = fX;
							if (IsClosed)
							{
								translation -= m_refContentBorder.ActualWidth;
							}
							translation = CheckMinMaxLimits(translation, -m_refContentBorder.ActualWidth, 0);
							m_refGridForSections.RenderTransform = new TranslateTransform(translation, 0);
							break;
						case IFWDrawerOrientations.RightToLeft:
							// Same rule as DownToUp on the X axis: closed rests at plus the width.
							translation = fX;
							if (IsClosed)
							{
								translation += m_refContentBorder.ActualWidth;
							}
							translation = CheckMinMaxLimits(translation, 0, m_refContentBorder.ActualWidth);
							m_refGridForSections.RenderTransform = new TranslateTransform(translation, 0);
							break;
					}
				}
			}
		}

		private void AnalyzeInteraction(Point ptStopPosition)
		{
			// The tap and press-release branch needs the pointer to have stayed under the
			// displacement threshold and the drag branch below needs it crossed, so one release
			// takes at most one of the two paths.
			if (OpeningMode == IFWDrawerOpeningModes.Tap || OpeningMode == IFWDrawerOpeningModes.TapAndDrag ||
				OpeningMode == IFWDrawerOpeningModes.PressRelease || OpeningMode == IFWDrawerOpeningModes.PressReleaseAndDrag)
			{
				if (m_bIsUnderDisplacementThreshold)
				{
					// The duration check applies only to Tap and TapAndDrag; the PressRelease
					// modes toggle however long the press lasted. A drawer that is opening or
					// closing is not toggled.
					if ((OpeningMode != IFWDrawerOpeningModes.Tap && OpeningMode != IFWDrawerOpeningModes.TapAndDrag) || m_bIsUnderDurationThreshold)
					{
						if (IsClosed)
						{
							Open(true);
						}
						else if (IsOpened)
						{
							Close(true);
						}
					}
				}
			}

			if (OpeningMode == IFWDrawerOpeningModes.Drag ||
				OpeningMode == IFWDrawerOpeningModes.TapAndDrag || OpeningMode == IFWDrawerOpeningModes.PressReleaseAndDrag)
			{
				if (!IsHeaderAnchored && !m_bIsUnderDisplacementThreshold)
				{
					double translation = 0;
					switch (Orientation)
					{
						case IFWDrawerOrientations.UpToDown:
							// Computes the final offset as AnalyzeDisplacement does and moves to
							// the nearer end. Example: height 200, closed, released 120 down gives
							// -80, not below -100, so it opens; released 60 down gives -140 and it
							// closes.
							translation = ptStopPosition.Y - m_ptStartPosition.Y;
							if (IsClosed)
							{
								translation -= m_refContentBorder.ActualHeight;
							}
							translation = CheckMinMaxLimits(translation, -m_refContentBorder.ActualHeight, 0);
							if (translation < -m_refContentBorder.ActualHeight / 2)
							{
								Close(true);
							}
							else
							{
								Open(true);
							}
							break;
						case IFWDrawerOrientations.DownToUp:
							// The range is [0, height], so an offset below half the height is
							// nearer the opened position at 0.
							translation = ptStopPosition.Y - m_ptStartPosition.Y;
							if (IsClosed)
							{
								translation += m_refContentBorder.ActualHeight;
							}
							translation = CheckMinMaxLimits(translation, 0, m_refContentBorder.ActualHeight);
							if (translation < m_refContentBorder.ActualHeight / 2)
							{
								Open(true);
							}
							else
							{
								Close(true);
							}
							break;
						case IFWDrawerOrientations.LeftToRight:
							// Same half-way rule as UpToDown on the X axis.
							translation = ptStopPosition.X - m_ptStartPosition.X;
							if (IsClosed)
							{
								translation -= m_refContentBorder.ActualWidth;
							}
							translation = CheckMinMaxLimits(translation, -m_refContentBorder.ActualWidth, 0);
							if (translation < -m_refContentBorder.ActualWidth / 2)
							{
								Close(true);
							}
							else
							{
								Open(true);
							}
							break;
						case IFWDrawerOrientations.RightToLeft:
							// Same half-way rule as DownToUp on the X axis.
							translation = ptStopPosition.X - m_ptStartPosition.X;
							if (IsClosed)
							{
								translation += m_refContentBorder.ActualWidth;
							}
							translation = CheckMinMaxLimits(translation, 0, m_refContentBorder.ActualWidth);
							if (translation < m_refContentBorder.ActualWidth / 2)
							{
								Open(true);
							}
							else
							{
								Close(true);
							}
							break;
					}
				}
			}
		}

		private double CheckMinMaxLimits(double dPosition, double dMin, double dMax)
		{
			// Clamps the position into [dMin, dMax]. Example: -250 with [-200, 0] gives -200, and
			// 30 gives 0.
			if (dPosition < dMin)
			{
				return dMin;
			}
			else if (dPosition > dMax)
			{
				return dMax;
			}
			else
			{

				return dPosition;
			}
		}

		private void StartOpenCloseAnimation(UIElement refUIElement, double dTo, string strAxis)
		{
			// Sets the storyboard field at once, which blocks further transitions until the
			// completion handler clears it.
			m_refOpenCloseStoryboard = new Storyboard();

			// A PowerEase with power 5 and EaseOut covers most of the distance early and slows
			// down near the end.
			PowerEase refPowerEase = new PowerEase();
			refPowerEase.Power = 5;
			refPowerEase.EasingMode = EasingMode.EaseOut;

			DoubleAnimation refDoubleAnimation = new DoubleAnimation();
			refDoubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(OpenCloseDuration));
			refDoubleAnimation.To = dTo; //From est inutile, grâce au RenderTransform qui fait autorité.
			refDoubleAnimation.EasingFunction = refPowerEase; //Changement de la loi de transition.

			// The property path needs the target's RenderTransform to be a TranslateTransform; the
			// configuration methods and the drag code assign one.
			Storyboard.SetTarget(refDoubleAnimation, refUIElement);
			Storyboard.SetTargetProperty(refDoubleAnimation, new PropertyPath("(UIElement.RenderTransform)." +
				"(TranslateTransform." + strAxis + ")"));

			m_refOpenCloseStoryboard.Children.Add(refDoubleAnimation);

			// FillBehavior.Stop releases the animated value when the storyboard ends; the
			// completion handler then sets the final transform.
			m_refOpenCloseStoryboard.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
			m_refOpenCloseStoryboard.Completed += OnCompleted_OpenCloseStoryboard;
			// Starts the storyboard on this drawer as controllable with HandoffBehavior.Compose;
			// its Completed event ends the transition in OnCompleted_OpenCloseStoryboard.
			m_refOpenCloseStoryboard.Begin(this, HandoffBehavior.Compose, true);
		}

		private void SetDrawerInOpenedConfiguration()
		{
			// Opened means a zero offset on whichever element the anchor mode moves.
			if (!IsHeaderAnchored)
			{
				m_refGridForSections.RenderTransform = new TranslateTransform(0, 0);
			}
			else
			{
				m_refContentClippedContainer.RenderTransform = new TranslateTransform(0, 0);
			}
		}

		private void SetDrawerInClosedConfiguration()
		{
			// Closed offsets point toward the side the orientation starts from: UpToDown uses
			// negative Y, DownToUp positive Y, LeftToRight negative X and RightToLeft positive X;
			// the non-anchored mode moves the grid by the content border's size, the anchored mode
			// moves the clipped container by the grid's full size.
			switch (Orientation)
			{
				case IFWDrawerOrientations.UpToDown:
					if (!IsHeaderAnchored)
					{
						m_refGridForSections.RenderTransform = new TranslateTransform(0,
							-m_refContentBorder.ActualHeight);
					}
					else
					{
						m_refContentClippedContainer.RenderTransform = new TranslateTransform(0,
							-m_refGridForSections.ActualHeight);
					}
					break;
				case IFWDrawerOrientations.DownToUp:
					if (!IsHeaderAnchored)
					{
						m_refGridForSections.RenderTransform = new TranslateTransform(0,
							m_refContentBorder.ActualHeight);
					}
					else
					{
						m_refContentClippedContainer.RenderTransform = new TranslateTransform(0,
							m_refGridForSections.ActualHeight);
					}
					break;
				case IFWDrawerOrientations.LeftToRight:
					if (!IsHeaderAnchored)
					{
						m_refGridForSections.RenderTransform = new TranslateTransform(-m_refContentBorder.ActualWidth,
							0);
					}
					else
					{
						m_refContentClippedContainer.RenderTransform =
							new TranslateTransform(-m_refGridForSections.ActualWidth, 0);
					}
					break;
				case IFWDrawerOrientations.RightToLeft:
					if (!IsHeaderAnchored)
					{
						m_refGridForSections.RenderTransform = new TranslateTransform(m_refContentBorder.ActualWidth,
							0);
					}
					else
					{
						m_refContentClippedContainer.RenderTransform = new TranslateTransform(
							m_refGridForSections.ActualWidth, 0);
					}
					break;
			}
		}
		#endregion

		#region IIFWClosable
		public void Close(bool bUseTransition)
		{
			if (bUseTransition)
			{
				// With a transition, the call is ignored while another animation is running.
				if (m_refOpenCloseStoryboard == null)
				{
					UIElement refUIElement = null;
					double dGridForSectionsWidth = 0;
					double dGridForSectionsHeight = 0;
					// Picks the element and the distance the same way
					// SetDrawerInClosedConfiguration does, so the animation ends at the closed
					// resting offset that the completion handler then sets.
					if (!IsHeaderAnchored)
					{
						refUIElement = m_refGridForSections;
						dGridForSectionsWidth = m_refContentBorder.ActualWidth;
						dGridForSectionsHeight = m_refContentBorder.ActualHeight;
					}
					else
					{
						refUIElement = m_refContentClippedContainer;
						dGridForSectionsWidth = m_refGridForSections.ActualWidth;
						dGridForSectionsHeight = m_refGridForSections.ActualHeight;
					}

					switch (Orientation)
					{
						case IFWDrawerOrientations.UpToDown:
							StartOpenCloseAnimation(refUIElement, -dGridForSectionsHeight, "Y");
							break;
						case IFWDrawerOrientations.DownToUp:
							StartOpenCloseAnimation(refUIElement, dGridForSectionsHeight, "Y");
							break;
						case IFWDrawerOrientations.LeftToRight:
							StartOpenCloseAnimation(refUIElement, -dGridForSectionsWidth, "X");
							break;
						case IFWDrawerOrientations.RightToLeft:
							StartOpenCloseAnimation(refUIElement, dGridForSectionsWidth, "X");
							break;
					}

					// IsOpened is cleared before IsClosing is set, so Closing handlers see
					// IsOpened false; IsClosed turns true only in the completion handler.
					SetIsOpened(false);
					SetIsClosing(true);
				}
			}
			else
			{
				// Without a transition the closed layout is applied at once; a flag already at its
				// new value raises no event.
				SetDrawerInClosedConfiguration();

				SetIsOpened(false);
				SetIsClosed(true);
			}
		}

		public void Open(bool bUseTransition)
		{
			if (bUseTransition)
			{
				if (m_refOpenCloseStoryboard == null)
				{
					UIElement refUIElement = null;
					// Same element choice as Close; the opened offset is 0 in both modes, so no
					// distance is needed.
					if (!IsHeaderAnchored)
					{
						refUIElement = m_refGridForSections;
					}
					else
					{
						refUIElement = m_refContentClippedContainer;
					}

					// Every orientation animates to 0, the opened offset; only the axis differs.
					switch (Orientation)
					{
						case IFWDrawerOrientations.UpToDown:
							StartOpenCloseAnimation(refUIElement, 0, "Y");
							break;
						case IFWDrawerOrientations.DownToUp:
							StartOpenCloseAnimation(refUIElement, 0, "Y");
							break;
						case IFWDrawerOrientations.LeftToRight:
							StartOpenCloseAnimation(refUIElement, 0, "X");
							break;
						case IFWDrawerOrientations.RightToLeft:
							StartOpenCloseAnimation(refUIElement, 0, "X");
							break;
					}

					// When Open(true) starts from an opened drawer, as a drag release can do,
					// IsOpened is already true, so the completion raises no second Opened event.
					SetIsClosed(false);
					SetIsOpening(true);
				}
			}
			else
			{
				SetDrawerInOpenedConfiguration();

				SetIsClosed(false);
				SetIsOpened(true);
			}
		}

		public IFWClosableState CloseState
		{
			get
			{
				// Checked in this order, so Closed wins over Opened, and a drawer with none of the
				// first three flags set reports Closing.
				if(IsClosed)
					return IFWClosableState.Closed;
				else if(IsOpened)
					return IFWClosableState.Opened;
				else if(IsOpening)
					return IFWClosableState.Opening;
				else
					return IFWClosableState.Closing;
			}
			// The state comes only from the four flags; assigned values are ignored.
			set
			{
				// Nothing
			}
		}

		public bool IsClosable
		{
			get
			{
				// Always true; assigned values are ignored.
				return true;
			}
			set
			{
				// Nothing
			}
		}

		public bool IsOpening
		{
			get { return (bool)GetValue(IsOpeningProperty); }
		}
		protected void SetIsOpening(bool value)
		{
			SetValue(IsOpeningPropertyKey, value);
		}
		private static void OnIsOpeningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (bool)e.OldValue;
			var newValue = refIFWDrawer.IsOpening;
			refIFWDrawer.OnIsOpeningChanged(oldValue, newValue);
		}
		protected virtual void OnIsOpeningChanged(bool oldIsOpening, bool newIsOpening)
		{
			// Only the change to true raises the event; turning the flag off raises nothing.
			if (newIsOpening)
			{
				RaiseOpeningEvent();
			}
		}

		public bool IsOpened
		{
			get { return (bool)GetValue(IsOpenedProperty); }
		}
		protected void SetIsOpened(bool value)
		{
			SetValue(IsOpenedPropertyKey, value);
		}
		private static void OnIsOpenedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (bool)e.OldValue;
			var newValue = refIFWDrawer.IsOpened;
			refIFWDrawer.OnIsOpenedChanged(oldValue, newValue);
		}
		protected virtual void OnIsOpenedChanged(bool oldIsOpened, bool newIsOpened)
		{
			// Raised from the completion handler after a transition, or from Open(false) when the
			// flag changes.
			if (newIsOpened)
			{
				RaiseOpenedEvent();
			}
		}

		public bool IsClosing
		{
			get { return (bool)GetValue(IsClosingProperty); }
		}
		protected void SetIsClosing(bool value)
		{
			SetValue(IsClosingPropertyKey, value);
		}
		private static void OnIsClosingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (bool)e.OldValue;
			var newValue = refIFWDrawer.IsClosing;
			refIFWDrawer.OnIsClosingChanged(oldValue, newValue);
		}
		protected virtual void OnIsClosingChanged(bool oldIsClosing, bool newIsClosing)
		{
			// Raised by Close(true) as the animation starts.
			if (newIsClosing)
			{
				RaiseClosingEvent();
			}
		}

		public bool IsClosed
		{
			get { return (bool)GetValue(IsClosedProperty); }
		}
		protected void SetIsClosed(bool value)
		{
			SetValue(IsClosedPropertyKey, value);
		}
		private static void OnIsClosedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refIFWDrawer = d as IFWDrawer;
			var oldValue = (bool)e.OldValue;
			var newValue = refIFWDrawer.IsClosed;

			refIFWDrawer.OnIsClosedChanged(oldValue, newValue);
		}
		protected virtual void OnIsClosedChanged(bool oldIsClosed, bool newIsClosed)
		{
			// Raised from the completion handler after a transition, or from Close(false) when the
			// flag changes.
			if (newIsClosed)
			{
				RaiseClosedEvent();
			}
		}

		public event RoutedEventHandler Opened
		{
			add
			{
				AddHandler(OpenedEvent, value);
			}
			remove
			{
				RemoveHandler(OpenedEvent, value);
			}
		}
		protected RoutedEventArgs RaiseOpenedEvent()
		{
			// Raises the event on this drawer and returns the args object passed to the handlers.
			return RaiseOpenedEvent(this);
		}
		public static void AddOpenedHandler(DependencyObject element, RoutedEventHandler handler)
		{
			// These static helpers attach or detach Opened handlers on any DependencyObject
			// through IFWRoutedEventHelper, not only on a drawer.
			IFWRoutedEventHelper.AddHandler(element, OpenedEvent, handler);
		}
		public static void RemoveOpenedHandler(DependencyObject element, RoutedEventHandler handler)
		{
			IFWRoutedEventHelper.RemoveHandler(element, OpenedEvent, handler);
		}
		internal static RoutedEventArgs RaiseOpenedEvent(DependencyObject target)
		{
			// A null target returns null and raises nothing; otherwise the args are built for
			// OpenedEvent and raised through IFWRoutedEventHelper.
			if (target == null) return null;
			RoutedEventArgs args = new RoutedEventArgs();
			args.RoutedEvent = OpenedEvent;
			IFWRoutedEventHelper.RaiseEvent(target, args);
			return args;
		}

		public event RoutedEventHandler Closed
		{
			add
			{
				AddHandler(ClosedEvent, value);
			}
			remove
			{
				RemoveHandler(ClosedEvent, value);
			}
		}
		protected RoutedEventArgs RaiseClosedEvent()
		{
			return RaiseClosedEvent(this);
		}
		/// <summary>
		/// Static helpers for Closed on any DependencyObject, in the same pattern as the Opened
		/// helpers.
		/// </summary>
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
			// Same pattern as RaiseOpenedEvent, with ClosedEvent.
			if (target == null) return null;
			RoutedEventArgs args = new RoutedEventArgs();
			args.RoutedEvent = ClosedEvent;
			IFWRoutedEventHelper.RaiseEvent(target, args);
			return args;
		}

		public event RoutedEventHandler Opening
		{
			add
			{
				AddHandler(OpeningEvent, value);
			}
			remove
			{
				RemoveHandler(OpeningEvent, value);
			}
		}
		protected RoutedEventArgs RaiseOpeningEvent()
		{
			return RaiseOpeningEvent(this);
		}
		internal static RoutedEventArgs RaiseOpeningEvent(DependencyObject target)
		{
			// Same pattern as RaiseOpenedEvent, with OpeningEvent.
			if (target == null) return null;
			RoutedEventArgs args = new RoutedEventArgs();
			args.RoutedEvent = OpeningEvent;
			IFWRoutedEventHelper.RaiseEvent(target, args);
			return args;
		}

		public event RoutedEventHandler Closing
		{
			add
			{
				AddHandler(ClosingEvent, value);
			}
			remove
			{
				RemoveHandler(ClosingEvent, value);
			}
		}
		protected RoutedEventArgs RaiseClosingEvent()
		{
			return RaiseClosingEvent(this);
		}
		internal static RoutedEventArgs RaiseClosingEvent(DependencyObject target)
		{
			// Same pattern as RaiseOpenedEvent, with ClosingEvent.
			if (target == null) return null;
			RoutedEventArgs args = new RoutedEventArgs();
			args.RoutedEvent = ClosingEvent;
			IFWRoutedEventHelper.RaiseEvent(target, args);
			return args;
		}

		public event IFWClosableStateChangedRoutedEventHandler CloseStateChanged
		{
			add
			{
				// Handlers are stored on this element under CloseStateChangedEvent, like the other
				// four events.
				AddHandler(CloseStateChangedEvent, value);
			}
			remove
			{
				RemoveHandler(CloseStateChangedEvent, value);
			}
		}
		protected RoutedEventArgs RaiseCloseStateChangedEvent()
		{
			return RaiseCloseStateChangedEvent(this);
		}
		internal static RoutedEventArgs RaiseCloseStateChangedEvent(DependencyObject target)
		{
			// Same pattern as the other raise helpers: a null target gives null, otherwise plain
			// RoutedEventArgs carrying CloseStateChangedEvent are raised and returned.
			if (target == null)
				return null;
			RoutedEventArgs args = new RoutedEventArgs();
			args.RoutedEvent = CloseStateChangedEvent;
			IFWRoutedEventHelper.RaiseEvent(target, args);
			return args;
		}
		#endregion
	}
}
