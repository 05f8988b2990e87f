/*
 * Specialises the items-sized collection manipulation manager by changing one thing: it reports
 * that items do not support resizing, and all other behaviour is inherited.
 */
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.ServicesLocator.Interfaces;
using Scene.Plugin.Composer;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using System.Windows;
using Point = System.Windows.Point;

namespace SellaNex.Composer.Extension.DotNet
{
    public class WheelListCollectionManipulationManager : ItemsSizedCollectionManipulationManager
    {
        /// <summary>
        /// Hard-coded to false with no state involved, so every instance gives the same answer on
        /// every read.
        /// </summary>
        public override bool ItemsSupportResize
        {
            get { return false; }
        }
    }
}
