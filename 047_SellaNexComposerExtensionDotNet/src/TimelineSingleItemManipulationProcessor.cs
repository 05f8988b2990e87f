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


        protected override Point ComputeCenterOffset(ResizeDirections eResizeDirections, double dAngleRad, double dOffsetX, double dOffsetY, bool bInhibateCenterMove)
        {
            if (!bInhibateCenterMove)
            {
                if (eResizeDirections == ResizeDirections.TopLeft) { return new Point(-dOffsetX, -dOffsetY); }
                if (eResizeDirections == ResizeDirections.Top) { return new Point(0, -dOffsetY); }
                if (eResizeDirections == ResizeDirections.TopRight) { return new Point(0, -dOffsetY); }


                if (eResizeDirections == ResizeDirections.Right) { return new Point(0, 0); }
                if (eResizeDirections == ResizeDirections.BottomRight) { return new Point(0, 0); }
                if (eResizeDirections == ResizeDirections.Bottom) { return new Point(0, 0); }

                if (eResizeDirections == ResizeDirections.BottomLeft) { return new Point(-dOffsetX, 0); }
                if (eResizeDirections == ResizeDirections.Left) { return new Point(-dOffsetX, 0); }

                throw new Exception();
            }

            return new Point();
        }
    }
}
