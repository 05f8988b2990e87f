/*
 * Sets up the adorner controller for a map collection manipulation manager. The constructor hands
 * the manager and the alignment control type to the base class. When AlignmentControlType is
 * non-null, it builds a viewport manipulator tied to the same manager, wraps it in a rect
 * component anchored on the inherited anchor descriptions, and registers it. It then refreshes
 * component status.
 */
using SellaNex.Composer.Extension.DotNet.Controls;
using Scene.Plugin.Composer.Controls;

namespace SellaNex.Composer.Extension.DotNet
{
    public class MapManipulationManagerAdornerController : CollectionManipulationManagerAdornerController
    {
        #region Properties


        /// <summary>
        /// Stays null when the constructor skips the viewport component.
        /// </summary>
        protected RectDescription m_refMapViewportRectDescription;


        #endregion


        #region Constructors


        public MapManipulationManagerAdornerController(MapCollectionManipulationManager refManipulationManager)
            : base(refManipulationManager, typeof(CollectionAlignementControl), true)
        {
            // Without this guard no viewport component is created or added.
            if (AlignmentControlType != null)
            {
                MapViewportManipulatorControl refMapViewportManipulatorControl;
                refMapViewportManipulatorControl = new MapViewportManipulatorControl();
                refMapViewportManipulatorControl.ManipulationManager = refManipulationManager;
                m_refMapViewportRectDescription = new RectDescription(refMapViewportManipulatorControl, m_refCenterAnchorPositionDescription, m_refTopCenterAnchorPositionDescription, m_refLeftCenterAnchorPositionDescription, true);
                m_refMapViewportRectDescription.IsActive = true;
                // Uses the bottom depth offset constant for this component.
                m_refMapViewportRectDescription.DepthOffset = c_nManipulationManagerBottomDepthOffset;
                Components.Add(m_refMapViewportRectDescription);
            }
            // Runs whether or not the viewport component was added.
            UpdateComponentsStatus();
        }


        #endregion


        #region Methodes


        /// <summary>
        /// Only defers to the base behaviour.
        /// </summary>
        protected override void UpdateComponentsStatus()
        {
            base.UpdateComponentsStatus();
        }

        public override void Dispose()
        {
            base.Dispose();
        }


        #endregion
    }
}
