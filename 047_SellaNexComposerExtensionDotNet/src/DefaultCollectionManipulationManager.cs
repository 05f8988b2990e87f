/*
 * Acts as the collection manipulation manager for a designer, telling the host that collection
 * items can be moved and dropped but not resized or rotated. Each configure call returns a design
 * property set: a fresh set with nothing assigned here for screen rectangles and offsets, the
 * container "Default" with an empty style for added items, and the base result for sizing.
 */
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Visuals;
using System.Windows;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using Scene.Plugin.Composer.Manipulation.Managers;
using Scene.Plugin.Composer.Controls;

namespace SellaNex.Composer.Extension.DotNet
{
    public class DefaultCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// Move is the only manipulation this manager allows for items.
        /// </summary>
        public override bool ItemsSupportMove
        {
            get { return true; }
        }

        public override bool ItemsSupportResize
        {
            get { return false; }
        }

        public override bool ItemsSupportRotate
        {
            get { return false; }
        }

        public DefaultCollectionManipulationManager() : base() { }
        
        public override bool SupportsDrop()
        {
            return true;
        }

        /// <summary>
        /// The rectangle is ignored, so every call returns a new set with no properties assigned.
        /// </summary>
        public override DesignPropertiesSet ConfigureScreenRectangleToCollection(Rect rctScreenRectangle)
        {
            return new DesignPropertiesSet();
        }

        /// <summary>
        /// The previous parent and the item are ignored, so every added item gets the same
        /// container and empty style.
        /// </summary>
        public override DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(CollectionVM refPreviousCollectionParent, ContainableVisualModel refItemBeingAdded)
        {
            return new DesignPropertiesSet() { Container = "Default", ContainerStyle = "" };
        }
        
        /// <summary>
        /// The position is not used, so this returns the same container values as adding at the
        /// default position.
        /// </summary>
        public override DesignPropertiesSet ConfigureItemAddedAtPosition(ContainableVisualModel refItemBeingAdded, Point ptAddingPosition)
        {
            return new DesignPropertiesSet() { Container = "Default", ContainerStyle = "" };
        }

        /// <summary>
        /// Sizing is left entirely to the base manager.
        /// </summary>
        public override DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(SellaNex.Presentation.Model.Visuals.ContainableVisualModel refItemBeingAdded)
        {
            return base.ConfigureSizeOfItemAddedWithSource(refItemBeingAdded);
        }  

        /// <summary>
        /// The offset is ignored, so the returned set assigns no position change.
        /// </summary>
        public override DesignPropertiesSet ConfigureItemWithOffset(ContainableVisualModel refItem, Point ptOffset)
        {
            return new DesignPropertiesSet();
        }

        /// <summary>
        /// {@inheritDoc}
        /// Override for the type <see cref="CollectionManipulationManagerAdornerController"/> which holds a list of relevant filters
        /// that determine whether to obtain FrameworkElement's of adorner, so they would not be shown on drag-and-drop, for instance
        /// </summary>
        /// <returns></returns>
        public override ManipulationManagerAdornerController GetAdornerController()
        {
            // A new controller is built on each call, with this manager as its first argument.
            return new CollectionManipulationManagerAdornerController(this, null, true);
        }
    }
}
