/*
 * Manipulation rules for a flip slide-show collection: items can be moved but not resized or
 * rotated, and drops are accepted. Every placement hook returns an empty property set, so adding,
 * dropping or offsetting an item sets no properties from here. Sizing an item added with a source
 * is left to the base manager.
 */
using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.Model.Visuals;
using System.Windows;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Composer.Common;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;

namespace SellaNex.Composer.Extension.DotNet
{
    public class FlipSlideShowCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// Move is allowed while resize and rotate below are not.
        /// </summary>
        public override bool ItemsSupportMove
        {
            get
            {
                return true;
            }
        }

        public override bool ItemsSupportResize
        {
            get
            {
                return false;
            }
        }

        public override bool ItemsSupportRotate
        {
            get
            {
                return false;
            }
        }

        public FlipSlideShowCollectionManipulationManager() { }

        public override bool SupportsDrop()
        {
            return true;
        }

        public override DesignPropertiesSet ConfigureScreenRectangleToCollection(Rect rctScreenRectangle)
        {
            // An empty set means a screen rectangle maps to no collection properties.
            return new DesignPropertiesSet();
        }

        public override DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(CollectionVM refPreviousCollectionParent, ContainableVisualModel refItemBeingAdded)
        {
            // The add-at-default and add-at-position hooks both return empty sets, so an item's
            // placement is not adjusted when it enters the collection.
            return new DesignPropertiesSet();
        }

        public override DesignPropertiesSet ConfigureItemAddedAtPosition(ContainableVisualModel refItemBeingAdded, Point ptAddingPosition)
        {
            return new DesignPropertiesSet();
        }

        public override DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(ContainableVisualModel refItemBeingAdded)
        {
            return base.ConfigureSizeOfItemAddedWithSource(refItemBeingAdded);
        }

        public override DesignPropertiesSet ConfigureItemWithOffset(ContainableVisualModel refItem, Point ptOffset)
        {
            // Offsets applied to an item produce no property changes either.
            return new DesignPropertiesSet();
        }

        public override ManipulationManagerAdornerController GetAdornerController()
        {
            // Uses the shared collection adorner controller bound to this manager.
            return new CollectionManipulationManagerAdornerController(this, null, true);
        }

    }
}
