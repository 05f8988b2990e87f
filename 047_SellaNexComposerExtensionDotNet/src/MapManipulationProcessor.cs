/*
 * Adapts position manipulation to visuals placed on a map by converting between map-local pixels
 * and latitude/longitude. The constructor finds the map control among the view's descendants, and
 * PrepareManipulationInfo then creates one MapManipulationInfos per manipulator, or returns null
 * when no map was found. The two ConfigureVisual overloads convert the manipulated center to
 * latitude/longitude and write it through SetProperties: one handles move and resize and keeps the
 * orientation, the other handles rotation and keeps the size.
 */
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using System;
using System.Collections.Generic;
using SellaNex.Maps.Controls.GreatMaps;
using SellaNex.Helpers;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class MapManipulationProcessor : PositionManipulationProcessor
    {
        #region Properties

        protected IFWGreatMaps m_refMap;

        #endregion


        #region Constructor

        public MapManipulationProcessor(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators)
            : base(refManipulationManager, lstManipulators, false)
        {
            // The map must be found before UpdateManipulationInfos runs, because
            // PrepareManipulationInfo returns null while m_refMap is unset.
            m_refMap = IFWVisualHelper.FindDescendants<IFWGreatMaps>(refManipulationManager.ViewControl as FrameworkElement);
            UpdateManipulationInfos();
        }
        #endregion


        #region Process

        protected override ManipulationInfos PrepareManipulationInfo(VisualManipulator refVisualManipulator)
        {
            if (m_refMap != null)
            {
                return new MapManipulationInfos(refVisualManipulator, m_refMap);
            }

            return null;
        }

        protected override void ConfigureVisual(IPositionManipulationInfos refManipulationInfos, double dX, double dY, double dWidth, double dHeight, bool bKeepContentUnchanged, ResizeDirections eResizeDirection)
        {
            MapManipulationInfos refMapManipulationInfos = refManipulationInfos as MapManipulationInfos;

            // The coordinates are truncated to whole pixels before conversion, so 120.9 becomes
            // 120. Width and height go through Math.Round, which rounds halves to even, so 10.5
            // becomes 10 and 11.5 becomes 12.
            GMap.NET.PointLatLng newPosition = m_refMap.FromLocalToLatLng((int)dX, (int)dY);
            refMapManipulationInfos.SetProperties(newPosition.Lat, newPosition.Lng, Math.Round(dWidth), Math.Round(dHeight), refMapManipulationInfos.OrientationProperty.CurrentValue);
        }

        protected override void ConfigureVisual(IPositionManipulationInfos refManipulationInfos, double dX, double dY, double dOrientation)
        {
            MapManipulationInfos refMapManipulationInfos = refManipulationInfos as MapManipulationInfos;

            GMap.NET.PointLatLng newPosition = m_refMap.FromLocalToLatLng((int)dX, (int)dY);
            // Width and height keep their current values, and only the orientation is rounded to a
            // whole number.
            refMapManipulationInfos.SetProperties(newPosition.Lat, newPosition.Lng, refManipulationInfos.WidthProperty.CurrentValue, refManipulationInfos.HeightProperty.CurrentValue, Math.Round(dOrientation));
        }
        #endregion
    }
}
