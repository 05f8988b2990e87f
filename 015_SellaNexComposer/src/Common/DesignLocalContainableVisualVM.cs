/*
 * Picks the container style definition for a containable visual in the designer. Candidate styles
 * come from the presentation definition for the view named by an ancestor collection; without such
 * an ancestor the list is empty and nothing can match. GetDesignContainerStyleDefinition tries an
 * exact container-and-style match, then a container-only match. It then tries a per-asset or
 * per-collection lookup in the player perspective's design library, and finally takes the first
 * candidate. The out flag reports when a definition other than the exact match was returned.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Services;
using SellaNex.Composer.Contracts.Services;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Reads Model as a ContainableVisualModel when resolving styles, so derived view models are
    /// expected to carry such a model.
    /// </summary>
    public abstract class DesignLocalContainableVisualVM : DesignLocalVisualVM
    {
        public DesignLocalContainableVisualVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Get AbstractDesignContainerStyleDefinition of target Visual
        /// In practice, ContainerName and ContainerStyle of target  visual are mandatory
        /// However, we ll proceed to some fallback mechanism based on expected configuration :
        /// > define already a fallback mechanism only based on expected ContainerName
        /// > define specific fallback mechanism for asset
        /// > define specific fallback mechanism for collection
        /// </summary>
        /// <returns></returns>
        public virtual AbstractDesignContainerStyleDefinition GetDesignContainerStyleDefinition(out bool bIsFallback)
        {
            // Built once and shared by every matching step below, including the default lookup.
            List<AbstractDesignContainerStyleDefinition> lstContainerStylesDefinition
                = GetAvailableContainerStyleDefinitions();
            string strContainerName = ((this.Model) as ContainableVisualModel).Container;
            string strStyleName = ((this.Model) as ContainableVisualModel).ContainerStyle;

            bIsFallback = false;

            // filtering precedure, based on expected container style name
            AbstractDesignContainerStyleDefinition styleDefinition
                = lstContainerStylesDefinition.Where(item => 
                    (string.IsNullOrEmpty(item.ContainerName) && string.IsNullOrEmpty(strContainerName) || item.ContainerName == strContainerName)
                    && (string.IsNullOrEmpty(item.StyleName) && string.IsNullOrEmpty(strStyleName) || item.StyleName == strStyleName))
                    .FirstOrDefault();
            // Reached when no candidate matches both names. In each clause, && binds tighter than
            // ||, so a name matches if both sides are null or empty, or if they are equal; a
            // candidate ContainerName of null thus matches a model Container of "". The next step
            // drops the style name and matches on the container alone.
            if (styleDefinition == null)
            {
                // should not happen
                styleDefinition = lstContainerStylesDefinition.Where(item => (string.IsNullOrEmpty(item.ContainerName) && string.IsNullOrEmpty(strContainerName)) || (item.ContainerName == strContainerName)).FirstOrDefault();
                // No candidate shares the container name, so the expected container is looked up
                // from design information instead.
                if (styleDefinition == null)
                {
                    // fallback procedure with predefined lookup configuration
                    styleDefinition = GetDefaultContainerStyleDefinition(lstContainerStylesDefinition);
                }

                // The default lookup ends with the first candidate, so a null here means the
                // candidate list was empty; the flag then stays false even though nothing was
                // found.
                bIsFallback = styleDefinition != null;
            }
            
            return styleDefinition;
        }

        /// <summary>
        /// Returns the styles offered for the ancestor collection's view, or a new empty list when
        /// there is no ancestor collection.
        /// </summary>
        public List<AbstractDesignContainerStyleDefinition> GetAvailableContainerStyleDefinitions()
        {
            string strParentCollectionViewName = GetParentCollectionViewName();
            
            return strParentCollectionViewName != null
                ? (ServicesLocator.Resolve<IPresentationService>().Presentation.Definition as DesignLocalPresentationDefinitionVM)
                        .GetAvailableContainerStylesForCollection(strParentCollectionViewName)
                : new List<AbstractDesignContainerStyleDefinition>();
        }

        public string GetParentCollectionViewName()
        {
            // The ancestor collection's Visual is used as the view name; null means no
            // CollectionModel ancestor was found.
            CollectionModel collection = Model.FindAncestor<CollectionModel>(false);
            return collection != null ? collection.Visual : null;
        }
        
        /// <summary>
        /// Asks the design library which container the asset or collection should use in its parent
        /// view and matches that name. It returns the first candidate when any service, library,
        /// domain, parent view or property set is missing, or when nothing matches.
        /// </summary>
        private AbstractDesignContainerStyleDefinition GetDefaultContainerStyleDefinition(List<AbstractDesignContainerStyleDefinition> lstContainerStylesDefinition)
        {
            if (Model is AssetModel)
            {
                // Get from asset Design Information Properties
                var perspectiveProvider = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider;

                if (perspectiveProvider != null)
                {
                    if (perspectiveProvider.DesignLibrary != null)
                    {
                        // The asset's domain data is passed on as a string key, together with the
                        // asset's Visual and the parent view name.
                        if ((Model as AssetModel).Domain != null)
                        {
                            string strParentCollectionViewName = GetParentCollectionViewName();
                            if (strParentCollectionViewName != null)
                            {
                                Infos.IContainerInitializerDesignInfo propertiesSet =
                                    perspectiveProvider.DesignLibrary.GetAssetDesignInfoProperties<Infos.IContainerInitializerDesignInfo>((Model as AssetModel).Domain.Data as string,
                                        (Model as AssetModel).Visual, strParentCollectionViewName);

                                if (propertiesSet != null
                                    && propertiesSet.PropertiesSet != null)
                                {
                                    // This branch accepts an empty or null Container, which then
                                    // matches a candidate whose ContainerName is also empty or
                                    // null.
                                    string strContainerName = propertiesSet.PropertiesSet.Container;
                                    AbstractDesignContainerStyleDefinition styleDefinition = lstContainerStylesDefinition
                                        .Where(item => string.IsNullOrEmpty(item.ContainerName)
                                        && string.IsNullOrEmpty(strContainerName) || item.ContainerName == strContainerName).FirstOrDefault();
                                    if (styleDefinition != null)
                                    {
                                        return styleDefinition;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (Model is CollectionModel)
            {
                // Get from collection Design Information Properties
                var perspectiveProvider = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider;

                if (perspectiveProvider != null)
                {
                    if (perspectiveProvider.DesignLibrary != null)
                    {
                        string strParentCollectionViewName = GetParentCollectionViewName();
                        if (strParentCollectionViewName != null)
                        {
                            Infos.IContainerInitializerDesignInfo propertiesSet =
                                perspectiveProvider.DesignLibrary.GetCollectionDesignInfoProperties<Infos.IContainerInitializerDesignInfo>(
                                    (Model as CollectionModel).Visual, strParentCollectionViewName);

                            // Unlike the asset branch, an empty Container is skipped here, so only
                            // a named container can match below.
                            if (propertiesSet != null
                                        && propertiesSet.PropertiesSet != null
                                        && !string.IsNullOrEmpty(propertiesSet.PropertiesSet.Container))
                            {
                                string strContainerName = propertiesSet.PropertiesSet.Container;

                                AbstractDesignContainerStyleDefinition styleDefinition = lstContainerStylesDefinition
                                    .Where(item => string.IsNullOrEmpty(item.ContainerName) &&
                                    string.IsNullOrEmpty(strContainerName) || item.ContainerName == strContainerName).FirstOrDefault();
                                if (styleDefinition != null)
                                {
                                    return styleDefinition;
                                }
                            }
                        }
                    }
                }
            }

            // Every unmatched path ends here: the first available style, or null when the list is
            // empty.
            return lstContainerStylesDefinition.FirstOrDefault();
        }
    }
}
