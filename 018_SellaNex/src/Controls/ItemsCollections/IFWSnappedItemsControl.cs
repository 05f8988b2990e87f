/*
 * Snaps an items control's scroll position to item boundaries along Orientation. When the
 * templated IFWScrollViewer's IsScrolling turns false, RecalibrateView measures the StackPanel
 * host's children and animates the viewer to the summed size of the items that come before the
 * first item whose middle lies inside the viewer past WingSpan. OnApplyTemplate fetches both
 * template parts and builds an IsScrolling notifier and an animation helper on the viewer. The
 * viewer's ScrollChanged is copied into the read-only ScrollOffset, and any change to that value
 * raises the bubbling ScrollOffsetChanged event. WingSpan becomes a margin at both ends of the
 * host, and changing it or Orientation snaps the view again.
 */
using SellaNex.Controls.Containers;
using SellaNex.Controls.Helpers;
using SellaNex.Events;
using SellaNex.Notifiers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace SellaNex.Controls.ItemsCollections
{
	public class IFWSnappedItemsControl : ItemsControl
	{
		/// <summary>
		/// Defaults to Horizontal and picks the axis used for the margin, the offset that is read
		/// back and the snap.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(IFWSnappedItemsControl), new FrameworkPropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

		/// <summary>
		/// Set from PART_ScrollViewer in OnApplyTemplate and null until a template supplies it;
		/// each method here that uses it checks for null first.
		/// </summary>
		protected IFWScrollViewer m_refPARTScrollViewer;

		protected StackPanel m_refPARTItemsHost;

		/// <summary>
		/// This field and the animation helper are created in OnApplyTemplate together with a
		/// non-null viewer and disposed there when the template is replaced, so in this class they
		/// are non-null exactly when m_refPARTScrollViewer is.
		/// </summary>
		protected IFWPropertyChangeNotifier m_refIsScrollingChangedNotifier;

		protected IFWScrollViewerAnimationHelper m_refScrollViewerAnimationHelper;

		/// <summary>
		/// Read-only to outside code; only SetScrollOffset, which holds the key, can write it.
		/// </summary>
		private static readonly DependencyPropertyKey ScrollOffsetPropertyKey = DependencyProperty.RegisterReadOnly("ScrollOffset", typeof(double), typeof(IFWSnappedItemsControl), new FrameworkPropertyMetadata(0.0, OnScrollOffsetChanged));

		public static readonly DependencyProperty ScrollOffsetProperty = ScrollOffsetPropertyKey.DependencyProperty;

		/// <summary>
		/// Defaults to 0, which gives the items host no margin.
		/// </summary>
		public static readonly DependencyProperty WingSpanProperty = DependencyProperty.Register("WingSpan", typeof(double), typeof(IFWSnappedItemsControl), new FrameworkPropertyMetadata(0.0, OnWingSpanChanged));

		public static readonly RoutedEvent ScrollOffsetChangedEvent = EventManager.RegisterRoutedEvent("ScrollOffsetChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWSnappedItemsControl));

		[Category("IFWSnappedItemsControl Properties")]
		[Description("Gets or sets the Orientation property. This dependency property indicates the orientation of the ItemsControl.")]
		public Orientation Orientation
		{
			get
			{
				return (Orientation)GetValue(OrientationProperty);
			}
			set
			{
				SetValue(OrientationProperty, value);
			}
		}

		/// <summary>
		/// Static callbacks like this one only forward to virtual instance methods, so that
		/// subclasses can react by overriding those methods.
		/// </summary>
		private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWSnappedItemsControl control = (IFWSnappedItemsControl)d;
			Orientation oldOrientation = (Orientation)e.OldValue;
			Orientation newOrientation = control.Orientation;
			control.OnOrientationChanged(oldOrientation, newOrientation);
		}

		[Description("Gets the ScrollOffset property. This dependency property indicates the scrolling offset of this itemscontrol.")]
		[Category("IFWSnappedItemsControl Properties")]
		public double ScrollOffset
		{
			get
			{
				return (double)GetValue(ScrollOffsetProperty);
			}
		}

		protected void SetScrollOffset(double value)
		{
			SetValue(ScrollOffsetPropertyKey, value);
		}

		/// <summary>
		/// WPF calls this only when the stored value actually changes, so setting an offset equal
		/// to the current one raises no event.
		/// </summary>
		private static void OnScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWSnappedItemsControl control = (IFWSnappedItemsControl)d;
			double oldScrollOffset = (double)e.OldValue;
			double scrollOffset = control.ScrollOffset;
			control.OnScrollOffsetChanged(oldScrollOffset, scrollOffset);
		}

		[Description("Gets or sets the WingSpan property. This dependency property indicates the wing spacing of the items control (left/right or top/bottom, depending on the orientation)")]
		[Category("IFWSnappedItemsControl Properties")]
		public double WingSpan
		{
			get
			{
				return (double)GetValue(WingSpanProperty);
			}
			set
			{
				SetValue(WingSpanProperty, value);
			}
		}

		private static void OnWingSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWSnappedItemsControl control = (IFWSnappedItemsControl)d;
			double oldWingSpan = (double)e.OldValue;
			double wingSpan = control.WingSpan;
			control.OnWingSpanChanged(oldWingSpan, wingSpan);
		}

		public event RoutedEventHandler ScrollOffsetChanged
		{
			add
			{
				AddHandler(IFWSnappedItemsControl.ScrollOffsetChangedEvent, value);
			}
			remove
			{
				RemoveHandler(IFWSnappedItemsControl.ScrollOffsetChangedEvent, value);
			}
		}

		protected RoutedEventArgs RaiseScrollOffsetChangedEvent()
		{
			return RaiseScrollOffsetChangedEvent(this);
		}

		/// <summary>
		/// Returns null for a null target. Otherwise it returns the raised args, so a caller can
		/// check Handled afterwards.
		/// </summary>
		protected static RoutedEventArgs RaiseScrollOffsetChangedEvent(DependencyObject target)
		{
			if (target == null)
			{
				return null;
			}
			RoutedEventArgs routedEventArgs = new RoutedEventArgs();
			routedEventArgs.RoutedEvent = IFWSnappedItemsControl.ScrollOffsetChangedEvent;
			IFWRoutedEventHelper.RaiseEvent(target, routedEventArgs);
			return routedEventArgs;
		}

		/// <summary>
		/// Snapping happens only on the change to not scrolling. The start of a scroll does nothing
		/// here.
		/// </summary>
		protected void OnScrollViewerIsScrollingValueChanged(object sender, IFWValueChangedEventArgs e)
		{
			bool wasScrolling = (bool)e.OldValue;
			bool isScrolling = (bool)e.NewValue;
			if (!isScrolling)
			{
				RecalibrateView();
			}
		}

		/// <summary>
		/// Each viewer scroll keeps ScrollOffset equal to the viewer's offset on the Orientation
		/// axis.
		/// </summary>
		protected void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			UpdateScrollOffset();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Detaches the previous template's viewer and disposes its helpers before new parts
			// are fetched, so the old viewer no longer updates this control.
			if (m_refPARTScrollViewer != null)
			{
				m_refPARTScrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
				m_refIsScrollingChangedNotifier.Dispose();
				m_refIsScrollingChangedNotifier = null;
				m_refScrollViewerAnimationHelper.Dispose();
				m_refScrollViewerAnimationHelper = null;
			}
			m_refPARTScrollViewer = (GetTemplateChild("PART_ScrollViewer") as IFWScrollViewer);
			m_refPARTItemsHost = (GetTemplateChild("PART_ItemsHost") as StackPanel);
			if (m_refPARTScrollViewer != null)
			{
				m_refPARTScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
				m_refIsScrollingChangedNotifier = new IFWPropertyChangeNotifier(m_refPARTScrollViewer, "IsScrolling");
				m_refIsScrollingChangedNotifier.ValueChanged += OnScrollViewerIsScrollingValueChanged;
				m_refScrollViewerAnimationHelper = new IFWScrollViewerAnimationHelper();
				m_refScrollViewerAnimationHelper.ScrollViewerToAnimate = m_refPARTScrollViewer;
			}
			// UpdateWingSpan also calls RecalibrateView, so the new parts get their margin and a
			// snap before the offset is read back.
			UpdateWingSpan();
			UpdateScrollOffset();
		}

		protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
		{
			UpdateWingSpan();
			RecalibrateView();
		}

		protected virtual void OnScrollOffsetChanged(double oldScrollOffset, double newScrollOffset)
		{
			RaiseScrollOffsetChangedEvent();
		}

		protected virtual void OnWingSpanChanged(double oldWingSpan, double newWingSpan)
		{
			UpdateWingSpan();
		}

		/// <summary>
		/// Orientation has only the two values tested here, so exactly one branch runs when a
		/// viewer is present.
		/// </summary>
		protected void UpdateScrollOffset()
		{
			if (m_refPARTScrollViewer != null)
			{
				if (Orientation == Orientation.Horizontal)
				{
					SetScrollOffset(m_refPARTScrollViewer.HorizontalScrollOffset);
				}
				else if (Orientation == Orientation.Vertical)
				{
					SetScrollOffset(m_refPARTScrollViewer.VerticalScrollOffset);
				}
			}
		}

		/// <summary>
		/// Example: Horizontal with WingSpan 50 gives the host Thickness(50, 0, 50, 0); Vertical
		/// gives Thickness(0, 50, 0, 50).
		/// </summary>
		private void UpdateWingSpan()
		{
			if (Orientation == Orientation.Horizontal)
			{
				if (m_refPARTItemsHost != null)
				{
					m_refPARTItemsHost.Margin = new Thickness((double)WingSpan, 0.0, (double)WingSpan, 0.0);
				}
			}
			else if (Orientation == Orientation.Vertical && m_refPARTItemsHost != null)
			{
				m_refPARTItemsHost.Margin = new Thickness(0.0, (double)WingSpan, 0.0, (double)WingSpan);
			}
			RecalibrateView();
		}

		protected void RecalibrateView()
		{
			// Does nothing until both template parts exist, for example when called before any
			// template has been applied.
			if (m_refPARTItemsHost != null && m_refPARTScrollViewer != null)
			{
				int childrenCount = VisualTreeHelper.GetChildrenCount(m_refPARTItemsHost);
				double actualWidth = m_refPARTScrollViewer.ActualWidth;
				double actualHeight = m_refPARTScrollViewer.ActualHeight;
				double offset = 0.0;
				// offset adds up the sizes, along Orientation, of the items skipped before the
				// loop breaks.
				for (int i = 0; i != childrenCount; i++)
				{
					FrameworkElement child = VisualTreeHelper.GetChild(m_refPARTItemsHost, i) as FrameworkElement;
					Point startPoint = default(Point);
					Point endPoint = default(Point);
					if (child != null)
					{
						if (Orientation == Orientation.Horizontal)
						{
							// The start point is half a width before the child's left edge and the
							// end point is half a width after it. Their distance is the child's
							// width, and the test below therefore passes once the child's middle
							// is past WingSpan. Example: width 400, WingSpan 50, 100-wide items,
							// viewer scrolled by 180. Child 0 has its left edge at -130, so its
							// end is -80 and it adds 100. Child 1 has its left edge at -30, so its
							// end is 20 and it adds 100. Child 2 has its left edge at 70, giving
							// start 20 and end 120, so the loop breaks at offset 200.
							startPoint = child.TranslatePoint(new Point((0.0 - child.ActualWidth) / 2.0, 0.0), m_refPARTScrollViewer);
							endPoint = child.TranslatePoint(new Point(child.ActualWidth / 2.0, child.ActualHeight), m_refPARTScrollViewer);
						}
						else if (Orientation == Orientation.Vertical)
						{
							// The vertical case uses the same half-size shift, applied to height.
							startPoint = child.TranslatePoint(new Point(0.0, (0.0 - child.ActualHeight) / 2.0), m_refPARTScrollViewer);
							endPoint = child.TranslatePoint(new Point(child.ActualWidth, child.ActualHeight / 2.0), m_refPARTScrollViewer);
						}
					}
					// Stops at the first item overlapping the region between WingSpan and the
					// viewer size minus twice WingSpan along the Orientation, and the whole viewer
					// across it; if none does, the offset is the total size of all items.
					double wingX = (Orientation == Orientation.Horizontal) ? WingSpan : 0.0;
					double wingY = (Orientation == Orientation.Vertical) ? WingSpan : 0.0;
					if (startPoint.X < actualWidth - 2.0 * wingX && endPoint.X > wingX && startPoint.Y < actualHeight - 2.0 * wingY && endPoint.Y > wingY)
					{
						break;
					}
					if (Orientation == Orientation.Horizontal)
					{
						offset += endPoint.X - startPoint.X;
						continue;
					}
					if (Orientation == Orientation.Vertical)
					{
						offset += endPoint.Y - startPoint.Y;
					}
				}
				// Assumes the animation helper exists, which holds whenever the viewer check above
				// passes.
				if (Orientation == Orientation.Horizontal)
				{
					m_refScrollViewerAnimationHelper.AnimateToHorizontalOffset(offset);
				}
				else if (Orientation == Orientation.Vertical)
				{
					m_refScrollViewerAnimationHelper.AnimateToVerticalOffset(offset);
				}
			}
		}
	}
}
