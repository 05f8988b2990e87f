/*
 * Lets the user resize an action on a timeline by dragging one of its horizontal edges. A mouse
 * press first snapshots the adorned item's start date, the view model's duration, its size and its
 * host panel. Each drag step then turns the horizontal pixel delta into whole 100 ms columns and
 * applies them to that snapshot. The thumb's HorizontalAlignment chooses the edge. A right-aligned
 * thumb changes only the duration. A left-aligned thumb moves the start date and changes the
 * duration by the opposite amount, so the end time stays put.
 */
using InteractivityPanel.Plugin.Composer.Controls;
using SellaNex.Controls;
using SellaNex.Controls.ItemsCollections.Timeline;
using SellaNex.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace InteractivityPanel.Plugin.Composer.Controls
{
  /// <summary>
  /// Adorner content class
  /// </summary>
  public class TimelineActionResizeThumb : TimelineActionThumb
  {
    #region Fields
    private const int m_nSecondThreshold = 2;
    private const int m_nMinuteThreshold = 20;

    /// <summary>verifies if one of the MaxWidth or MaxHeigth has been crossed</summary>
    private bool minMaxWidthCrossed;
    private bool minMaxHeightCrossed;

    /// <summary>
    /// Start date and duration captured by InitializeResize; PerformResize measures every drag from
    /// these values rather than from the item's current ones.
    /// </summary>
    private DateTime m_datOriginalStartDate;
    private TimeSpan m_timeOriginalDuration;
    private double m_dOriginalY;
    /// <summary>
    /// Stays null unless the adorned item's direct visual parent is a timeline horizontal panel;
    /// while it is null, PerformResize changes nothing.
    /// </summary>
    private IFWTimelineHorizontalPanel m_refTimelinePanel = null;
    private IFWTimeline m_refTimeline = null;

    #region Migration
    protected double m_dOrigineAngle;
    protected Size m_sizOriginalSize;
    protected Point m_ptOriginalPosition;
    protected double m_dRatio;
    #endregion Migration
    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether resizing of 2DItem is
    /// constrained to a rectangle
    /// </summary>
    public bool AllowNonProportionalResize
    {
      // Defaults to true, as set in the registration metadata below.
      get { return (bool)GetValue(AllowNonProportionalResizeProperty); }
      set { SetValue(AllowNonProportionalResizeProperty, value); }
    }

    /// <summary>Identifies the AllowNonProportionalResize dependency property</summary>
    /// <value>Identifier for the AllowNonProportionalResize dependency property</value>
    public static readonly DependencyProperty AllowNonProportionalResizeProperty =
      DependencyProperty.Register("AllowNonProportionalResize", typeof(bool), typeof(TimelineActionThumb),
        new FrameworkPropertyMetadata(true));
    #endregion Properties

    #region PublicMethods
    /// <summary>
    /// The base handler runs first, then the resize state is captured, so every later drag step has
    /// a snapshot to measure against.
    /// </summary>
    protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
    {
      base.OnMouseDownEvent(sender, e);

      InitializeResize();
    }

    /// <summary>
    /// Only the local delta is used; the other delta is ignored by this thumb.
    /// </summary>
    protected override void ManageDrag(System.Windows.Point deltaPoint, System.Windows.Point localDeltaPoint)
    {
      PerformResize(localDeltaPoint.X, localDeltaPoint.Y);
    }

    #endregion PublicMethods

    #region PrivateMethods

    /// <summary>
    /// Save Adorned element to perform resize
    /// </summary>
    protected void InitializeResize()
    {
      if (AdornedItem != null)
      {
        IFWTimelineItem refTimelineItem = AdornedItem;

        #region Migration
        // A height of zero makes this double division give Infinity, or NaN when the width is also
        // zero, rather than throw.
        m_dRatio = refTimelineItem.ActualWidth / refTimelineItem.ActualHeight;

        m_datOriginalStartDate = refTimelineItem.StartDate;
        m_timeOriginalDuration = this.ViewModel.Duration;

        // Only the direct parent is checked, not any ancestor as is done for the timeline on the
        // next statement.
        m_refTimelinePanel = VisualTreeHelper.GetParent(AdornedItem) as IFWTimelineHorizontalPanel;

        m_refTimeline = IFWVisualHelper.FindAncestor<IFWTimeline>(AdornedItem);

        if (m_refTimelinePanel != null)
        {
          // Read only when the parent is a timeline panel; otherwise the value from an earlier
          // press is kept.
          m_dOriginalY = IFWTimelineHorizontalPanel.GetVerticalOffset(AdornedItem);
        }
        m_sizOriginalSize = new Size(refTimelineItem.ActualWidth, refTimelineItem.ActualHeight);
        #endregion Migration
      }
    }

    /// <summary>
    /// Resize the adorned timeline item
    /// </summary>
    /// <param name="dDeltaX"></param>
    /// <param name="dDeltaY"></param>
    protected void PerformResize(double dDeltaX, double dDeltaY)
    {
      // Cleared on every drag step.
      minMaxWidthCrossed = false;
      minMaxHeightCrossed = false;
      FrameworkElement refAdornedElement = AdornedItem;
      if (refAdornedElement == null)
      {
        return;
      }
      IFWTimelineItem refTimelineItem = AdornedItem;
      var refHorizontalAlignment = HorizontalAlignment;

      // Only Left and Right alignments resize; any other alignment falls through and leaves the
      // item unchanged.
      switch (refHorizontalAlignment)
      {
        case HorizontalAlignment.Right:
          {

            TimeSpan timeSpanIncrement;
            if (refAdornedElement != null && m_refTimelinePanel != null)
            {
              // This is pixels per 100 ms column, so a drag snaps to whole 100
              // ms steps. Example: a 1000 px panel spanning 10 s gives 1000 / 100 = 10 px per
              // column.
              var dPixelsPer100Ms = m_refTimelinePanel.ActualWidth / (m_refTimelinePanel.Duration.TotalMilliseconds / 100.0);

              // The cast truncates toward zero: at 10 px per column, 25 px gives 2 columns and -15
              // px gives -1, so partial columns never count.
              int iColumnsIncrement = (int)(dDeltaX / dPixelsPer100Ms);

              // Example: an original duration of 1 s plus 2 columns gives 1.2 s.
              timeSpanIncrement = m_timeOriginalDuration.Add(TimeSpan.FromMilliseconds(iColumnsIncrement * 100));

              // A drag that would make the duration zero or negative leaves the last applied
              // duration in place.
              if (timeSpanIncrement > TimeSpan.Zero)
                ViewModel.Duration = timeSpanIncrement;
            }         
            break;
          }
        case HorizontalAlignment.Left:
          {
            if (refAdornedElement != null && m_refTimelinePanel != null)
            {
              var dPixelsPer100Ms = m_refTimelinePanel.ActualWidth / (m_refTimelinePanel.Duration.TotalMilliseconds / 100.0);

              int iColumnsIncrement = (int)(dDeltaX / dPixelsPer100Ms);

              // Example: an original start of 10.0 s and -3 columns gives 9.7 s; +3 columns gives
              // 10.3 s.
              DateTime datTimeIncrement = m_datOriginalStartDate.AddMilliseconds(iColumnsIncrement * 100);

              // The new start may not fall before the start of the enclosing timeline.
              if (datTimeIncrement >= m_refTimeline.StartDate)
              {
                // The change is measured against the item's current start, not the snapshot, so
                // repeating the same delta on a later step adds nothing. A later start shrinks the
                // duration by the gap, keeping the end time fixed.
                if (refTimelineItem.StartDate < datTimeIncrement)
                {
                  TimeSpan timeSpanIncrement = datTimeIncrement.Subtract(refTimelineItem.StartDate);

                  // This guard checks the duration after the subtraction, so a step that would
                  // leave less than one column is ignored.
                  if (ViewModel.Duration.Subtract(timeSpanIncrement) >= TimeSpan.FromMilliseconds(100))
                  {
                    ViewModel.Duration = ViewModel.Duration.Subtract(timeSpanIncrement);
                    refTimelineItem.StartDate = datTimeIncrement;
                  }
                }
                else
                {
                  // Moving the start earlier, or leaving it equal, grows the duration by the gap;
                  // example: current start 10.0 s, new start 9.7 s, so the duration grows by 0.3
                  // s.
                  TimeSpan timeSpanIncrement = refTimelineItem.StartDate.Subtract(datTimeIncrement);
                  if (ViewModel.Duration >= TimeSpan.FromMilliseconds(100))
                  {
                    ViewModel.Duration = ViewModel.Duration.Add(timeSpanIncrement);
                    refTimelineItem.StartDate = datTimeIncrement;
                  }
                }
              }
            }            
            break;
          }
      }
    }
    #endregion PrivateMethods
  }
}
