/*
 * Lets a user resize the items of a designed collection by dragging a handle, turning the drag
 * into explicit "Item width" and "Item height" values on the collection of the first manipulation
 * manager. Starting a resize records the initial sizes and opens a continuous change on both
 * properties. Each drag step recomputes and writes rounded sizes, and stopping closes the
 * continuous change. Reset, recall and force hooks save, remove and restore these two explicit
 * values around a manipulation, and a property whose value is a binding is never overwritten or
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Scene.Plugin.Composer.Manipulation.Managers;

using SellaNex.Composer.Common;
using Scene.Plugin.Composer.Manipulation;
using System.Windows;


namespace SellaNex.Composer.Extension.DotNet
{
    public class ItemsSizedCollectionManipulationProcessor : ManipulationProcessor
    {
        /// <summary>
        /// Values saved by ResetPropertyModels and written back by RecallPropertiesToBeforeReset;
        /// they start as a boxed 0.0, so a recall without a prior reset writes 0.0 to both sizes.
        /// </summary>
        protected object m_refLastItemWidth = 0.0;
        protected object m_refLastItemHeight = 0.0;

        /// <summary>
        /// Item sizes read when a resize starts; each drag step adds the scaled cumulative offset
        /// to these rather than to the current size, so successive steps do not compound.
        /// </summary>
        protected double m_dResizeInitialWidth;
        protected double m_dResizeInitialHeight;


        public override bool SupportsMultiselectionAdorner { get { return false; } }

        public ItemsSizedCollectionManipulationProcessor(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators)
            : base(refManipulationManager, lstManipulators, true)
        { }


        protected override ManipulationInfos PrepareManipulationInfo(VisualManipulator refVisualManipulator)
        { return new ItemsSizedCollectionManipulationInfos(refVisualManipulator); }


        /// <summary>
        /// Writes the current effective item sizes back as explicit values, so whatever the
        /// collection currently shows becomes set; does nothing when there is no manager.
        /// </summary>
        protected override void ForcePropertiesIntoModel()
        {
            if (ManipulationManagers.Count() > 0)
            {
                KeyValuePair<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> kvpManipulationManager = ManipulationManagers.First();
                DesignPropertyVM refItemWidth = kvpManipulationManager.Key.DesignCollection.GetProperty("Item width");
                DesignPropertyVM refItemHeight = ManipulationManagers.First().Key.DesignCollection.GetProperty("Item height");

                SetProperties(refItemWidth.CurrentValue, refItemHeight.CurrentValue);
            }
        }

        /// <summary>
        /// Saves the current sizes before removing them, since RecallPropertiesToBeforeReset writes
        /// back exactly this saved pair; only values that are not bindings are removed.
        /// </summary>
        protected override void ResetPropertyModels()
        {
            if (ManipulationManagers.Count() > 0)
            {
                KeyValuePair<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> kvpManipulationManager = ManipulationManagers.First();
                DesignPropertyVM refItemWidth = kvpManipulationManager.Key.DesignCollection.GetProperty("Item width");
                DesignPropertyVM refItemHeight = ManipulationManagers.First().Key.DesignCollection.GetProperty("Item height");
                m_refLastItemWidth = refItemWidth.CurrentValue;
                m_refLastItemHeight = refItemHeight.CurrentValue;

                if ((refItemWidth.Value as DesignBindingValueVM) == null) { refItemWidth.PerformPropertyRemoving(); }
                if ((refItemHeight.Value as DesignBindingValueVM) == null) { refItemHeight.PerformPropertyRemoving(); }
            }
        }

        protected override void RecallPropertiesToBeforeReset()
        {
            SetProperties(m_refLastItemWidth, m_refLastItemHeight);
        }

        /// <summary>
        /// Writes both sizes as explicit values on the first manager's collection, skipping any
        /// property whose value is a binding so bound sizes keep following their source.
        /// </summary>
        protected void SetProperties(object refItemWidth, object refItemHeight)
        {
            if (ManipulationManagers.Count() > 0)
            {
                KeyValuePair<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> kvpManipulationManager = ManipulationManagers.First();
                DesignPropertyVM refItemWidthProperty = kvpManipulationManager.Key.DesignCollection.GetProperty("Item width");
                DesignPropertyVM refItemHeightProperty = ManipulationManagers.First().Key.DesignCollection.GetProperty("Item height");

                if ((refItemWidthProperty.Value as DesignBindingValueVM) == null) { refItemWidthProperty.SetValue(new DesignExplicityValueVM(refItemWidth)); }
                if ((refItemHeightProperty.Value as DesignBindingValueVM) == null) { refItemHeightProperty.SetValue(new DesignExplicityValueVM(refItemHeight)); }

            }
        }

        public override void StartManipulation(IManipulationIntent refIntent)
        {
            base.StartManipulation(refIntent);
        }

        public override void StartManipulation(ResizeManipulationIntent refResizeManipulationIntent)
        {
            base.StartManipulation(refResizeManipulationIntent);

            DesignLocalCollectionVM refDesignLocalCollectionVM = ManipulationManagers.First().Key.DesignCollection;
            
            // The starting sizes are read as doubles after the base start;
            // ExecuteManipulationIntent offsets these.
            m_dResizeInitialWidth = (double)refDesignLocalCollectionVM.GetProperty("Item width").CurrentValue;
            m_dResizeInitialHeight = (double)refDesignLocalCollectionVM.GetProperty("Item height").CurrentValue;


            bool bDoNotUpdateProperty = refResizeManipulationIntent.KeepContentUnchanged;

            // The width flag is set only for the left-side handles (left, top-left, bottom-left),
            // the height flag only for the top-side handles (top, top-left, top-right); each is
            // passed with the keep-content flag to its property's continuous change.
            bool bModifyItemsWidthPropertyValue = refResizeManipulationIntent.Direction == ResizeDirections.eLeft
                                               || refResizeManipulationIntent.Direction == ResizeDirections.eBottomLeft
                                               || refResizeManipulationIntent.Direction == ResizeDirections.eTopLeft;

            bool bModifyItemsHeightPropertyValue = refResizeManipulationIntent.Direction == ResizeDirections.eTopLeft
                                                || refResizeManipulationIntent.Direction == ResizeDirections.eTop
                                                || refResizeManipulationIntent.Direction == ResizeDirections.eTopRight;


            (refDesignLocalCollectionVM.GetProperty("Item width") as DesignItemsWidthPropertyVM).InitializeContinueousPropertyChange(bDoNotUpdateProperty, bModifyItemsWidthPropertyValue);

            (refDesignLocalCollectionVM.GetProperty("Item height") as DesignItemsHeightPropertyVM).InitializeContinueousPropertyChange(bDoNotUpdateProperty, bModifyItemsHeightPropertyValue);

        }


        /// <summary>
        /// Clamps each axis of the cumulative offset with ClampValue, scales it by the per-axis
        /// factor the base derives from the direction, adds it to the initial size and rounds. For
        /// example, initial width 100, a clamped X offset of 12.6 and an X factor of 1 give
        /// Math.Round(112.6) = 113; Math.Round rounds halves to even, so 112.5 gives 112.
        /// </summary>
        public override void ExecuteManipulationIntent(ResizeManipulationIntent refResizeManipulationIntent)
        {
            Point refOffset = refResizeManipulationIntent.CumulatedOffset;

            refOffset.X = ClampValue(m_dResizeInitialWidth, refOffset.X, refResizeManipulationIntent.Direction, true);
            refOffset.Y = ClampValue(m_dResizeInitialHeight, refOffset.Y, refResizeManipulationIntent.Direction, false);

            Point refOffsetFactor = base.ComputeWidthAndHeightOffsetFactorFromResizeDirection(refResizeManipulationIntent.Direction);

            double dWidthOffset = refOffset.X * refOffsetFactor.X;
            double dHeightOffset = refOffset.Y * refOffsetFactor.Y;

            SetProperties(Math.Round(m_dResizeInitialWidth + dWidthOffset), Math.Round(m_dResizeInitialHeight + dHeightOffset));
        }

        /// <summary>
        /// Closes the continuous change opened in StartManipulation on both size properties once
        /// the base has stopped the manipulation.
        /// </summary>
        public override void StopManipulation(ResizeManipulationIntent refResizeManipulationIntent)
        {
            base.StopManipulation(refResizeManipulationIntent);


            DesignLocalCollectionVM refDesignLocalCollectionVM = ManipulationManagers.First().Key.DesignCollection;
            refDesignLocalCollectionVM.GetProperty("Item width").EndContinueousPropertyChange();
            refDesignLocalCollectionVM.GetProperty("Item height").EndContinueousPropertyChange();
        }
    }
}
