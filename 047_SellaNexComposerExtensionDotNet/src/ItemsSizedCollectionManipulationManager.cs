/*
 * Manipulation rules for a collection whose items can carry a size taken from the collection
 * itself. Rotation is turned off, while move and resize keep their base behaviour. The move-in and
 * add hooks all build the same property set: the default container, an empty container style and,
 * for group items under certain providers, a rounded width and height copied from the collection's
 * item size. Gestures are handled by an ItemsSizedCollectionManipulationProcessor built for this
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.CollectionItemProviders;
using System.Windows;
using Scene.Plugin.Composer.Manipulation;
using SellaNex.Composer.Common;
using Scene.Plugin.Composer.Controls;

namespace SellaNex.Composer.Extension.DotNet
{
    public class ItemsSizedCollectionManipulationManager : CollectionManipulationManager
    {
        public override bool ItemsSupportRotate
        {
            get
            {
                return false;
            }
        }

        public ItemsSizedCollectionManipulationManager() { }

        /// <summary>
        /// Adds Width and Height to the set only when the collection, its model and its providers
        /// are present, the providers qualify and the item is a group; otherwise the set is left
        /// unchanged.
        /// </summary>
        protected void FullfillChildGroupWidthAndHeightProperties(DesignPropertiesSet refPropertiesSet, ContainableVisualModel refItemBeingAdded)
        {
            if (DesignCollection != null && Model != null && Model.Providers != null)
            {
                // True when there is at least one visual item provider, or at least one
                // data-source provider whose Master is non-null.
                bool bSizeSourceWithMasterProperties = Model.Providers.OfType<VisualCollectionItemProviderModel>().Count() > 0 ||
                                                       Model.Providers.OfType<DataSourceCollectionItemProviderModel>().Count(item => item.Master != null) > 0;

                // The item must be a CollectionModel whose Visual is exactly "Group".
                if (bSizeSourceWithMasterProperties && refItemBeingAdded is CollectionModel && (refItemBeingAdded as CollectionModel).Visual == "Group")
                {
                    DesignPropertyVM refWidthProperty = DesignCollection.GetProperty("Item width");
                    DesignPropertyVM refHeightProperty = DesignCollection.GetProperty("Item height");

                    // Both size properties must exist, or nothing is written.
                    if (refWidthProperty != null && refHeightProperty != null)
                    {
                        // Current values are unboxed to double, so they must hold boxed doubles.
                        double dWidth  = (double)refWidthProperty.CurrentValue;
                        double dHeight = (double)refHeightProperty.CurrentValue;

                        // Math.Round rounds halves to even, so 120.4 and 120.5 both give 120 while
                        // 121.5 gives 122.
                        refPropertiesSet.SetExplicitPropertyValue("Width",  Math.Round(dWidth));
                        refPropertiesSet.SetExplicitPropertyValue("Height", Math.Round(dHeight));
                    }
                }
            }
        }

        public override bool SupportsDrop()
        {
            return true;
        }

        public override DesignPropertiesSet ConfigureScreenRectangleToCollection(Rect rctScreenRectangle)
        {
            return new DesignPropertiesSet();
        }

        public override DesignPropertiesSet ConfigureItemMovedFromCollection(CollectionVM refSourceCollection, ContainableVisualModel refItemBeingAdded)
        {
            DesignPropertiesSet refDesignPropertiesSet = new DesignPropertiesSet();

            // Moving an item in and both add hooks produce the same set, so a change to one of
            // them usually belongs in all three.
            refDesignPropertiesSet.Container = "Default";
            refDesignPropertiesSet.ContainerStyle = "";

            FullfillChildGroupWidthAndHeightProperties(refDesignPropertiesSet, refItemBeingAdded);

            return refDesignPropertiesSet;
        }

        public override DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(CollectionVM refPreviousCollectionParent, ContainableVisualModel refItemBeingAdded)
        {
            DesignPropertiesSet refDesignPropertiesSet = new DesignPropertiesSet();

            refDesignPropertiesSet.Container = "Default";
            refDesignPropertiesSet.ContainerStyle = "";

            FullfillChildGroupWidthAndHeightProperties(refDesignPropertiesSet, refItemBeingAdded);

            return refDesignPropertiesSet;
        }

        public override DesignPropertiesSet ConfigureItemAddedAtPosition(ContainableVisualModel refItemBeingAdded, Point ptAddingPosition)
        {
            DesignPropertiesSet refDesignPropertiesSet = new DesignPropertiesSet();

            refDesignPropertiesSet.Container = "Default";
            refDesignPropertiesSet.ContainerStyle = "";

            FullfillChildGroupWidthAndHeightProperties(refDesignPropertiesSet, refItemBeingAdded);

            return refDesignPropertiesSet;
        }

        public override DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(ContainableVisualModel refItemBeingAdded)
        {
            // Sizing for items added with a source is left to the base manager.
            return base.ConfigureSizeOfItemAddedWithSource(refItemBeingAdded);
        }

        public override DesignPropertiesSet ConfigureItemWithOffset(ContainableVisualModel refItem, Point ptOffset)
        {
            // Offsets produce no property changes.
            return new DesignPropertiesSet();
        }

        protected override ManipulationProcessor PrepareManipulationProcessor(List<VisualManipulator> lstManipulators)
        {
            // Each manipulation gets a fresh processor holding this manager and the given
            // manipulators.
            return new ItemsSizedCollectionManipulationProcessor(this, lstManipulators);
        }

        public override ManipulationManagerAdornerController GetAdornerController()
        {
            return new CollectionManipulationManagerAdornerController(this, null, true);
        }
    }
}
