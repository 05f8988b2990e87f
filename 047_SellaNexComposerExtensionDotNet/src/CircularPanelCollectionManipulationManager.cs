using System;
using System.Collections.Generic;
using System.Linq;
using Scene.Plugin.Composer;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using Scene.Plugin.Composer.Controls;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// CollectionManipulationManager adapted for CircularPanel collection
    /// </summary>
    public class CircularPanelCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// CircularPanel items support MOVE which is translation only
        /// </summary>
        public override bool ItemsSupportResize
        {
            get { return false; }
        }

        /// <summary>
        /// CircularPanel items do not support ROTATE
        /// </summary>
        public override bool ItemsSupportRotate
        {
            get { return false; }
        }

        #region Member declarations

        private string[] m_strContainerArray = { "Default", "Fill" };

        #endregion

        #region Constructors

        public CircularPanelCollectionManipulationManager() : base() { }

        #endregion

        #region Overridden methods

        /// <summary>
        /// All items of this collection support drop
        /// </summary>
        /// <returns></returns>
        public override bool SupportsDrop()
        {
            return true;
        }

        /// <summary>
        /// Returns an empty set, so a screen rectangle never changes an item's design properties in
        /// this collection.
        /// </summary>
        public override DesignPropertiesSet ConfigureScreenRectangleToCollection(System.Windows.Rect rctScreenRectangle)
        {
            return new DesignPropertiesSet();
        }

        /// <summary>
        /// Performance operations, after an item with CircularPanel as container was added,
        /// Container DesignProperty value is 'Default' by default and it must be setted to 'Fill'.
        /// </summary>
        /// <param name="refPreviousCollectionParent"></param>
        /// <param name="refItemBeingAdded"></param>
        public override SellaNex.Composer.Common.DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(CollectionVM refPreviousCollectionParent, ContainableVisualModel refItemBeingAdded)
        {
            DesignPropertiesSet propertiesSet = new DesignPropertiesSet();

            // update DesignProperties if:
            // 1. container is defined and it is not one of the known constants
            // 2. item is 'Default' and its previous collection is not a 'CircularPanel'
            // 3. item is 'Default' and it does not have a previous collection
            try
            {
                // The first branch applies whenever Container is set to any value other than
                // "Default" or "Fill", including an empty string; a null Container skips it. A
                // "Fill" item never matches any branch, so it gets an empty set and keeps its
                // value.
                if((m_strContainerArray != null && refItemBeingAdded.Container != null
                     && !m_strContainerArray.Contains(refItemBeingAdded.Container))
                    || (refItemBeingAdded.Container == "Default"
                     && refPreviousCollectionParent != null
                     && !(refPreviousCollectionParent.CollectionView is IFWCircularPanelCollectionViewVM))
                    || (refItemBeingAdded.Container == "Default"
                    && refPreviousCollectionParent == null))
                {
                    // Container and ContainerStyle are always set together, so a style left over
                    // from the old container does not survive the switch to "Fill".
                    propertiesSet.Container = "Fill";
                    propertiesSet.ContainerStyle = "";
                }
            }
            catch(Exception ex)
            {
                // On any failure the item is logged and still forced to "Fill", so an add never
                // ends with no container setting.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to init item in CircularPanel.", ex, IFWLogPriority.High);
                propertiesSet.Container = "Fill";
                propertiesSet.ContainerStyle = "";
            }

            return propertiesSet;
        }

        /// <summary>
        /// Performance operations, after an item with CircularPanel as container was added,
        /// Container DesignProperty value is 'Default' by default and it must be setted to 'Fill'.
        /// </summary>
        /// <param name="refItemBeingAdded"></param>
        /// <param name="ptAddingPosition"></param>
        public override SellaNex.Composer.Common.DesignPropertiesSet ConfigureItemAddedAtPosition(ContainableVisualModel refItemBeingAdded, System.Windows.Point ptAddingPosition)
        {
            DesignPropertiesSet propertiesSet = new DesignPropertiesSet();

            // Update DesignProperties if:
            // 1. Container defined and it is not one of the known constants
            if (m_strContainerArray != null && refItemBeingAdded.Container != null
                && !m_strContainerArray.Contains(refItemBeingAdded.Container))
            {
                propertiesSet.Container = "Fill";
                propertiesSet.ContainerStyle = "";
            }

            return propertiesSet;
        }

        /// <summary>
        /// CircularPanel resize should be disabled
        /// </summary>
        /// <param name="refItemBeingAdded"></param>
        public override SellaNex.Composer.Common.DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(ContainableVisualModel refItemBeingAdded)
        {
            return base.ConfigureSizeOfItemAddedWithSource(refItemBeingAdded);
        }

        /// <summary>
        /// In CircularPanel cases the absoluteTranslation corresponding to ptOffset is NOT used
        /// </summary>
        /// <param name="refItem"></param>
        /// <param name="ptOffset"></param>
        public override SellaNex.Composer.Common.DesignPropertiesSet ConfigureItemWithOffset(ContainableVisualModel refItem, System.Windows.Point ptOffset)
        {
            // An empty set means the offset is ignored and no translation is recorded for the
            // item.
            return new DesignPropertiesSet();
        }

        /// <summary>
        /// Override base method and return null (disable manipulation for the managed item(s))
        /// </summary>
        protected override ManipulationProcessor PrepareManipulationProcessor(List<VisualManipulator> lstManipulators)
        {
            // Returning null leaves the managed items with no manipulation processor.
            return null;
        }

        /// <summary>
        /// {@inheritDoc}
        /// Override for the type <see cref="CollectionManipulationManagerAdornerController"/> which holds a list of relevant filters
        /// that determine whether to obtain FrameworkElement's of adorner, so they would not be shown on drag-and-drop, for instance
        /// </summary>
        /// <returns></returns>
        public override ManipulationManagerAdornerController GetAdornerController()
        {
            // The same adorner controller setup is used by DefaultCollectionManipulationManager.
            return new CollectionManipulationManagerAdornerController(this, null, true);
        }
        #endregion
    }
}
