/*
 * Base for timeline manipulation processors, turning the moves and resizes computed by the
 * position processor into timeline item properties. It finds the timeline panel among the view
 * control's descendants and builds per-item infos only when one was found. Each move or resize
 * converts the new point into a date through the panel and writes it with rounded Y, width and
 * height.
 */
using System;
using System.Collections.Generic;

using Scene.Plugin.Composer.Manipulation.Managers;

using SellaNex.Controls.ItemsCollections.Timeline;
using SellaNex.Helpers;
using System.Windows;
using SellaNex.Composer.Common;
using Scene.Plugin.Composer.Manipulation;

namespace SellaNex.Composer.Extension.DotNet
{
    public abstract class TimelineManipulationProcessor : PositionManipulationProcessor
    {
        protected const int c_dDefaultStep = 1;
        protected const int c_dShiftStep = 10;


        protected IFWTimelinePanel m_refTimeline;


        public TimelineManipulationProcessor(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators)
            : base(refManipulationManager, lstManipulators, false)
        {
            // The panel must be found before UpdateManipulationInfos runs, because
            // PrepareManipulationInfo returns null without it.
            m_refTimeline = IFWVisualHelper.FindDescendants<IFWTimelinePanel>(refManipulationManager.ViewControl as FrameworkElement);

            UpdateManipulationInfos();
        }


        protected override ManipulationInfos PrepareManipulationInfo(VisualManipulator refVisualManipulator)
        {
            if (m_refTimeline != null) { return new TimelineManipulationInfos(refVisualManipulator, m_refTimeline); }
            return null;
        }

        protected override void ConfigureVisual(IPositionManipulationInfos refManipulationInfos, double dX, double dY, double dWidth, double dHeight, bool bKeepContentUnchanged, ResizeDirections eResizeDirection)
        {
            TimelineManipulationInfos refTimeLineItemManipulationInfos = refManipulationInfos as TimelineManipulationInfos;

            // GetDateFromPoint maps the point to a date; the date is written as-is while the sizes
            // are rounded.
            DateTime refDate = m_refTimeline.GetDateFromPoint(new Point(dX, dY));
            refTimeLineItemManipulationInfos.SetProperties(refDate, Math.Round(dY), Math.Round(dWidth), Math.Round(dHeight));
        }

        /// <summary>
        /// For a move, width and height come from the infos' stored values, so only the date and Y
        /// take new values.
        /// </summary>
        protected override void ConfigureVisual(IPositionManipulationInfos refManipulationInfos, double dX, double dY, double dOrientation)
        {
            TimelineManipulationInfos refTimeLineItemManipulationInfos = refManipulationInfos as TimelineManipulationInfos;

            DateTime refDate = m_refTimeline.GetDateFromPoint(new Point(dX, dY));
            refTimeLineItemManipulationInfos.SetProperties(refDate, Math.Round(dY), Math.Round(refTimeLineItemManipulationInfos.Width), Math.Round(refTimeLineItemManipulationInfos.Height));
        }
    }
}
