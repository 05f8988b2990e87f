/*
 * Turns move, resize and rotate gestures on collection items into model property values. It builds
 * a CartesianCollectionManipulationInfos for each manipulator, passing along the ratios it holds.
 * The ConfigureVisual overloads divide manipulation-space coordinates back by those ratios, round
 * them and write them through SetProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scene.Plugin.Composer.Manipulation;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using Scene.Plugin.Composer.Manipulation.Managers;

namespace SellaNex.Composer.Extension.DotNet
{
    public class CartesianCollectionManipulationProcessor : PositionManipulationProcessor
    {
        public CartesianCollectionManipulationProcessor(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, double dHorizontalRatio = 1.0, double dVerticalRatio = 1.0)
            : base(refServicesLocator)
        {
        }

        public CartesianCollectionManipulationProcessor(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators, double dHorizontalRatio = 1.0, double dVerticalRatio = 1.0)
            : base(refManipulationManager, lstManipulators, false)
        {
            // A zero ratio is replaced by 1.0, which keeps the later divisions in ConfigureVisual
            // from dividing by zero.
            dHorizontalRatio = dHorizontalRatio != 0.0 ? dHorizontalRatio : 1.0;
            dVerticalRatio = dVerticalRatio != 0.0 ? dVerticalRatio : 1.0;

            // Both axes take the smaller ratio, so scaling stays uniform; for example 0.5 and 0.8
            // both become 0.5. PrepareManipulationInfo reads these values, so they are set before
            // UpdateManipulationInfos.
            m_dHorizontalRatio = Math.Min(dHorizontalRatio, dVerticalRatio);
            m_dVerticalRatio = Math.Min(dHorizontalRatio, dVerticalRatio);
            UpdateManipulationInfos();
        }

        protected override ManipulationInfos PrepareManipulationInfo(VisualManipulator refVisualManipulator)
        {
            return new CartesianCollectionManipulationInfos(refVisualManipulator, m_dHorizontalRatio, m_dVerticalRatio);
        }

        protected override void ConfigureVisual(IPositionManipulationInfos refManipulationInfos, double dX, double dY, double dWidth, double dHeight, bool bKeepContentUnchanged, ResizeDirections eResizeDirection)
        {
            // The infos must be a CartesianCollectionManipulationInfos, as PrepareManipulationInfo
            // creates; any other type gives null here.
            CartesianCollectionManipulationInfos refCartesianCollectionManipulationInfos = refManipulationInfos as CartesianCollectionManipulationInfos;

            // Values are converted back to model units and rounded; for example dX 101 at ratio
            // 0.5 gives 202, and dWidth 40.3 gives 80.6, which rounds to 81. Orientation keeps its
            // original value.
            refCartesianCollectionManipulationInfos.SetProperties(Math.Round(dX / m_dHorizontalRatio), Math.Round(dY / m_dVerticalRatio), Math.Round(dWidth / m_dHorizontalRatio), Math.Round(dHeight / m_dVerticalRatio), refCartesianCollectionManipulationInfos.OriginalOrientation);
        }

        protected override void ConfigureVisual(IPositionManipulationInfos refManipulationInfos, double dX, double dY, double dOrientation)
        {
            CartesianCollectionManipulationInfos refCartesianCollectionManipulationInfos = refManipulationInfos as CartesianCollectionManipulationInfos;

            // During a move or rotate, width and height keep their original model values, and the
            // orientation is rounded to whole degrees, so 44.6 becomes 45.
            refCartesianCollectionManipulationInfos.SetProperties(Math.Round(dX / m_dHorizontalRatio), Math.Round(dY / m_dVerticalRatio), refCartesianCollectionManipulationInfos.OriginalWidth, refCartesianCollectionManipulationInfos.OriginalHeight, Math.Round(dOrientation));
        }
    }
}
