/*
 * Draws short tick lines on a ruler strip at the whole ruler units where the edges or centre of
 * each selected item's bounding box fall. The services locator supplies a visual guides service,
 * whose containables are read on every render, and a selection service. Their add, remove and
 * selection-change events only invalidate the visual, so the marks are rebuilt in OnRender rather
 * than kept between renders. An associated ruler pushes its scroll offset into CountShift, which
 * together with Zoom maps ruler units to pixels. The control ignores hit testing, so it can sit
 * over the ruler without taking its input.
 */
using SellaNex.Events;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Scene.Plugin.Composer.Manipulation;


namespace Scene.Plugin.Composer.Controls
{
	public partial class SelectionMarksControl : FrameworkElement
	{
		/// <summary>
		/// Kept so its containables can be read on each render and its events unhooked when another
		/// locator brings a new instance; while it is null, no marks are drawn.
		/// </summary>
		private IVisualGuidesManagementService m_refIVisualGuidesManagementService;

		#region DependencyProperties

		public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator",
																										typeof(IIFWServicesLocator),
																										typeof(SelectionMarksControl),
																										new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

		public IIFWServicesLocator ServicesLocator
		{
			get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
			set { SetValue(ServicesLocatorProperty, value); }
		}

		/// <summary>
		/// Static change callback that forwards the old and new locator to the overridable instance
		/// method.
		/// </summary>
		private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SelectionMarksControl refSelectionMarks = (SelectionMarksControl)d;
			IIFWServicesLocator refOldServicesLocator = (IIFWServicesLocator)e.OldValue;
			IIFWServicesLocator refNewServicesLocator = refSelectionMarks.ServicesLocator;

			refSelectionMarks.OnServicesLocatorChanged(refOldServicesLocator, refNewServicesLocator);
		}

		/// <summary>
		/// Pixels per ruler unit: OnRender divides the control's length by it to get the visible
		/// unit count, and multiplies unit offsets by it to get pixel positions.
		/// </summary>
		public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(Double),
																							 typeof(SelectionMarksControl),
																							 new FrameworkPropertyMetadata((double)1));

		/// <summary>
		/// Defines the current ruler zoom.
		/// </summary>
		public double Zoom
		{
			get { return (double)GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}

		public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register("Viewport", typeof(Double),
																							 typeof(SelectionMarksControl),
																							 new FrameworkPropertyMetadata((double)1, OnViewportChanged));

		public double Viewport
		{
			get { return (double)GetValue(ViewportProperty); }
			set { SetValue(ViewportProperty, value); }
		}

		private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SelectionMarksControl refSelectionMarks = (SelectionMarksControl)d;
			double dOldViewport = (double)e.OldValue;
			double dNewViewport = refSelectionMarks.Viewport;

			refSelectionMarks.OnViewportChanged(dOldViewport, dNewViewport);
		}

		/// <summary>
		/// The base implementation does nothing; the viewport value plays no part in drawing here.
		/// </summary>
		protected virtual void OnViewportChanged(double dOldViewport, double dNewViewport)
		{
		}

        /// <summary>
        /// Ruler unit shown at the control's leading edge; it is registered to affect rendering,
        /// and its change callback also invalidates the visual.
        /// </summary>
        public static readonly DependencyProperty CountShiftProperty = DependencyProperty.Register("CountShift", typeof(Double),
                                                                                             typeof(SelectionMarksControl),
                                                                                             new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender, OnCountShiftChanged));

        public double CountShift
		{
            get { return (double)GetValue(CountShiftProperty); }
            set { SetValue(CountShiftProperty, value); }
		}

        private static void OnCountShiftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SelectionMarksControl refSelectionMarks = (SelectionMarksControl)d;
			double dOldCountShift = (double)e.OldValue;
            double dNewCountShift = refSelectionMarks.CountShift;

            refSelectionMarks.OnCountShiftChanged(dOldCountShift, dNewCountShift);
		}

        protected virtual void OnCountShiftChanged(double dOldCountShift, double dNewCountShift)
		{
			InvalidateVisual();
		}

		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
																									typeof(RulerOrientation),
																									typeof(SelectionMarksControl),
																									new FrameworkPropertyMetadata(RulerOrientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender));

		public RulerOrientation Orientation
		{
			get { return (RulerOrientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		/// <summary>
		/// Ruler whose CountShiftChanged event keeps CountShift in step; assigning another ruler
		/// moves the subscription to it.
		/// </summary>
		public static readonly DependencyProperty AssociatedRulerControlProperty = DependencyProperty.Register("AssociatedRulerControl",
																												typeof(RulerControl),
																												typeof(SelectionMarksControl),
																												new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                                                OnAssociatedRulerControlChanged));

		public RulerControl AssociatedRulerControl
		{
			get { return (RulerControl)GetValue(AssociatedRulerControlProperty); }
			set { SetValue(AssociatedRulerControlProperty, value); }
		}

		private static void OnAssociatedRulerControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SelectionMarksControl refSelectionMarks = (SelectionMarksControl)d;
			RulerControl refOldRulerControl = (RulerControl)e.OldValue;
			RulerControl refNewRulerControl = refSelectionMarks.AssociatedRulerControl;

			refSelectionMarks.OnRulerControlChanged(refOldRulerControl, refNewRulerControl);
		}

		static SelectionMarksControl()
		{
		}

		#endregion

        /// <summary>
        /// One-pixel pen with a solid brush parsed from the hex colour string, created once per
        /// control instance.
        /// </summary>
        private readonly Pen SelectionMarksPen = new Pen((SolidColorBrush)new BrushConverter().ConvertFrom("#FF83D3F6"), 1);
        /// <summary>
        /// Rebuilt from scratch at the start of each render; each entry holds the lower edge,
        /// centre and upper edge along the current orientation.
        /// </summary>
        private List<SelectionMarks> Marks = new List<SelectionMarks>();

        public SelectionMarksControl()
        {
            // Lets mouse input pass through to whatever lies beneath this control.
            IsHitTestVisible = false;
        }

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

            // Marks are recomputed here, so every render reflects the current selection even if no
            // event fired.
            UpdateMarks();

            if (Marks != null && Marks.Any())
            {
                double dElementSideSize;

                //select proper dimension
                if (this.Orientation == RulerOrientation.Horizontal)
                {
                    // Visible length in ruler units; for example, 100 pixels wide at Zoom 2 gives
                    // 50 units.
                    dElementSideSize = ActualWidth / Zoom;
                }
                else
                {
                    dElementSideSize = ActualHeight / Zoom;
                }

                // Rounds CountShift up to the first whole unit inside the view: 2.3 truncates to
                // 2, which is below 2.3, so the loop starts at 3, while an exact 2.0 stays 2.
                var minValue = Math.Truncate(CountShift);

                if (minValue < CountShift)
                {
                    minValue++;
                }

                // Walks each whole unit up to the far edge; with CountShift 2.3 and 50 visible
                // units that is 3 to 52, and unit 3 lands at (3 - 2.3) * 2 = 1.4 pixels.
                for (double dUnit = minValue; dUnit < dElementSideSize + CountShift; dUnit++)
                {
                    var dist = (dUnit - CountShift) * Zoom;

                    // A mark matches when any of its three positions, truncated to int, equals the
                    // unit, so a left edge at 10.8 draws at unit 10; only the first match is used,
                    // so several items sharing a unit still give a single line.
                    var mark = Marks
                                .Where(item => (int) item.LowerMark == dUnit ||
                                               (int) item.CenterMark == dUnit ||
                                               (int) item.UpperMark == dUnit).FirstOrDefault();

                    if (mark != null)
                    {
                        if (Orientation == RulerOrientation.Horizontal)
                        {
                            // Lines fill only the half of the strip farther from its start: the
                            // lower half for a horizontal ruler, the right half for a vertical
                            // one.
                            drawingContext.DrawLine(SelectionMarksPen, new Point(dist, ActualHeight / 2), new Point(dist, ActualHeight));
                        }
                        else
                        {
                            drawingContext.DrawLine(SelectionMarksPen, new Point(ActualWidth / 2, dist), new Point(ActualWidth, dist));
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Rebuilds the marks from the bounding boxes of the selected containables known by the
        /// visual guides service: edges and center along the ruler's orientation.
        /// </summary>
        private void UpdateMarks()
        {
            // Cleared before the service check, so that with no service nothing stale is drawn.
            Marks.Clear();

            if (m_refIVisualGuidesManagementService == null)
                return;

            // Only containables of this info type whose manipulator is selectable and currently
            // selected contribute marks; all others are skipped.
            foreach (ContainableVisualManipulationInfos refInfos in m_refIVisualGuidesManagementService.Containables.OfType<ContainableVisualManipulationInfos>())
            {
                ISelectableManipulator refManipulator = refInfos.Manipulator as ISelectableManipulator;
                if (refManipulator != null && refManipulator.IsSelected)
                {
                    Rect rctBoundingBox = refInfos.BoundingBox;

                    if (Orientation == RulerOrientation.Horizontal)
                    {
                        // The centre is the midpoint, e.g. Left 10 and Width 6 give marks 10, 13
                        // and 16.
                        Marks.Add(new SelectionMarks(rctBoundingBox.Left, rctBoundingBox.Left + rctBoundingBox.Width / 2, rctBoundingBox.Right));
                    }
                    else
                    {
                        Marks.Add(new SelectionMarks(rctBoundingBox.Top, rctBoundingBox.Top + rctBoundingBox.Height / 2, rctBoundingBox.Bottom));
                    }
                }
            }
        }

		/// <summary>
		/// Moves the CountShiftChanged subscription from the old ruler to the new one, so only the
		/// current ruler drives this control.
		/// </summary>
		protected virtual void OnRulerControlChanged(RulerControl refOldRulerControl, RulerControl refNewRulerControl)
		{
			if (refOldRulerControl != null)
                refOldRulerControl.CountShiftChanged -= OnRulerCountShiftChanged;

			if (refNewRulerControl != null)
                refNewRulerControl.CountShiftChanged += OnRulerCountShiftChanged;
		}

        private void OnRulerCountShiftChanged(object sender, IFWPropertyChangedEventArgs<double> args)
		{
            // Compared first, so an unchanged value does not set the property again.
            if (CountShift != args.NewValue)
                CountShift = args.NewValue;
		}

		/// <summary>
		/// Method invoked when the services locator has changed
		/// </summary>
		protected virtual void OnServicesLocatorChanged(IIFWServicesLocator refOldServicesLocator, IIFWServicesLocator refNewServicesLocator)
		{
			// A null locator is ignored: the existing service and its subscriptions stay in place.
			if (refNewServicesLocator != null)
			{
                if (refNewServicesLocator.HasService<IVisualGuidesManagementService>())
                {
                    // Unhooks the previous service before replacing it, so its events no longer
                    // invalidate this control.
                    if (m_refIVisualGuidesManagementService != null)
                    {
                        m_refIVisualGuidesManagementService.Containables.ItemAdded -= OnContainableItemAdded;
                        m_refIVisualGuidesManagementService.Containables.ItemRemoved -= OnContainableItemRemoved;
                    }

                    m_refIVisualGuidesManagementService = refNewServicesLocator.Resolve<IVisualGuidesManagementService>();

                    m_refIVisualGuidesManagementService.Containables.ItemAdded += OnContainableItemAdded;
                    m_refIVisualGuidesManagementService.Containables.ItemRemoved += OnContainableItemRemoved;
                }

                if (refNewServicesLocator.HasService<ISelectionService>())
                {
                    // Selection changes only invalidate the visual; the selected set is read again
                    // in UpdateMarks.
                    refNewServicesLocator.Resolve<ISelectionService>().SelectionChanged += OnSelectionChanged;
                }
			}
		}

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

		/// <summary>
		/// Adding or removing a containable changes what UpdateMarks finds, so a redraw is
		/// requested.
		/// </summary>
		private void OnContainableItemAdded(object sender, IFWGenericEventArgs<object> e)
		{
			InvalidateVisual();
		}

		private void OnContainableItemRemoved(object sender, IFWGenericEventArgs<object> e)
		{
			InvalidateVisual();
		}
	}

    /// <summary>
    /// Three positions in ruler units, along one axis, for one selected item's bounding box.
    /// </summary>
    public class SelectionMarks
    {
        public double LowerMark { get; set; }
        public double CenterMark { get; set; }
        public double UpperMark { get; set; }

        public SelectionMarks(double dLowerMark, double dCenterMark, double dUpperMark)
        {
            LowerMark = dLowerMark;
            CenterMark = dCenterMark;
            UpperMark = dUpperMark;
        }
    }
}
