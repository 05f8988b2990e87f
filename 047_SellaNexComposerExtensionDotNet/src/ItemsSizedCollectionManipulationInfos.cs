/*
 * Manipulation infos that keep no property snapshot. Initialising and
 * UpdateInitialPropertiesValues only reset InitialBoundingBox and refresh the forbidden
 * manipulations, while recall and release do nothing.
 */
using Scene.Plugin.Composer.Manipulation;


namespace SellaNex.Composer.Extension.DotNet
{
    public class ItemsSizedCollectionManipulationInfos : ManipulationInfos
    {
        public ItemsSizedCollectionManipulationInfos( VisualManipulator refVisualManipulator ) : base( refVisualManipulator, true )
        {
        }

        protected override void InitializeProperties()
        {
            UpdateInitialPropertiesValues();
        }

        public override void UpdateInitialPropertiesValues()
        {
            // new Rect() is the zero-size rectangle at the origin, not Rect.Empty.
            InitialBoundingBox = new System.Windows.Rect();
            UpdateManipulatorForbiddenManipulations();
        }

        public override void RecallPropertiesValues()
        {
        }

        protected override void ReleaseProperties()
        {
        }
    }
}
