/*
 * Passes its manager and manipulator list to TimelineManipulationProcessor and adds no behaviour
 * of its own, so it handles manipulations exactly as that base does.
 */
using Scene.Plugin.Composer.Manipulation;
using System.Collections.Generic;

using Scene.Plugin.Composer.Manipulation.Managers;

namespace SellaNex.Composer.Extension.DotNet
{
    public class TimelineMultipleItemsManipulationProcessor : TimelineManipulationProcessor
    {
        public TimelineMultipleItemsManipulationProcessor(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators)
            : base(refManipulationManager, lstManipulators)
        { }
    }
}
