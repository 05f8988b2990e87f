/*
 * Timeline processor that overrides how far the item's origin shifts while a resize handle is
 * dragged.
 */
using System;
using System.Collections.Generic;

using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Composer.Common;

using Scene.Plugin.Composer.Manipulation;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class TimelineSingleItemManipulationProcessor : TimelineManipulationProcessor
    {
        public TimelineSingleItemManipulationProcessor(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators)
            : base(refManipulationManager, lstManipulators)
        { }


        /// <summary>
        /// Top handles negate the Y offset and left handles negate the X offset, while right,
        /// bottom and bottom-right return (0, 0); eTopLeft with offsets (15, -8) returns (-15, 8).
        /// Any other direction throws, and when center movement is inhibited the result is (0, 0).
        /// </summary>
        protected override Point ComputeCenterOffset(ResizeDirections eResizeDirections, double dAngleRad, double dOffsetX, double dOffsetY, bool bInhibateCenterMove)
        {
            if (!bInhibateCenterMove)
            {
                if (eResizeDirections == ResizeDirections.eTopLeft) { return new Point(-dOffsetX, -dOffsetY); }
                if (eResizeDirections == ResizeDirections.eTop) { return new Point(0, -dOffsetY); }
                if (eResizeDirections == ResizeDirections.eTopRight) { return new Point(0, -dOffsetY); }


                if (eResizeDirections == ResizeDirections.eRight) { return new Point(0, 0); }
                if (eResizeDirections == ResizeDirections.eBottomRight) { return new Point(0, 0); }
                if (eResizeDirections == ResizeDirections.eBottom) { return new Point(0, 0); }

                if (eResizeDirections == ResizeDirections.eBottomLeft) { return new Point(-dOffsetX, 0); }
                if (eResizeDirections == ResizeDirections.eLeft) { return new Point(-dOffsetX, 0); }

                throw new Exception();
            }

            return new Point();
        }
    }
}
