/*
 * Serves as the base view model for a visual being designed. It finds a child visual by a path of
 * names inside a template's visual tree, and passes scene double-clicks to its definition. It also
 * pushes context-path changes into its properties and triggers, deletes its visual from the parent
 * collection while choosing what to select next, and picks the style definition that best fits the
 * model's visual and style names. Related view models are fetched from IDesignCompositeManager
 * under a string tag, and lookups used only inside a method release that tag with RemoveReference
 * once done. Subclasses supply the candidate style definitions.
 */
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace SellaNex.Composer.Common
{
    public abstract class DesignLocalVisualVM : DesignLocalCompositeVM
    {
        /// <summary>
        /// Supplies the candidate style definitions that GetDesignVisualStyleDefinition ranks; the
        /// flag is passed through from that method's bAcceptNonBrowsable.
        /// </summary>
        public abstract List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStyleDefinitions(bool bIncludeNonBrowsable = false);

        public DesignLocalVisualVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        { }

        /// <summary>
        /// Matches a path of names recursively: the first segment must equal this visual's name,
        /// and the remaining segments are looked up in the visuals held by a CollectionModel's
        /// visual providers. For example, ["Root","Panel","Button"] matches Root and then tries
        /// each child with ["Panel","Button"]. The result is null on a name mismatch, or when the
        /// path goes on past an asset or any visual that is not a collection. The list must hold at
        /// least one segment, since index 0 is read.
        /// </summary>
        protected VisualModel FindChildFromName(VisualModel refVisualModel, List<string> lstVisualsPath)
        {
            if (refVisualModel.Name == lstVisualsPath[0])
            {
                if (lstVisualsPath.Count() == 1)
                {
                    return refVisualModel;
                }

                // Copies the path so the caller's list is left intact; each recursive call makes
                // its own copy, so this same tail can be reused for every sibling.
                var queue = lstVisualsPath.ToList();
                queue.RemoveAt(0);

                // An asset has no children, so a longer path cannot match below it.
                if (refVisualModel is AssetModel)
                {
                    return null;
                }
                else if (refVisualModel is CollectionModel)
                {
                    // Searches depth-first in provider order, and the first match wins.
                    foreach (var collectionItem in (refVisualModel as CollectionModel).Providers)
                    {
                        if (collectionItem is VisualCollectionItemProviderModel)
                        {
                            var found = FindChildFromName((collectionItem as VisualCollectionItemProviderModel).Visual, queue);
                            if (found != null)
                            {
                                return found;
                            }
                        }
                    }

                    return null;
                }
            }

            // Reached on a name mismatch, and for a matching visual that is neither an asset nor a
            // collection while segments remain.
            return null;
        }

        /// <summary>
        /// Forwards the double-click to the definition; returns false when there is no definition.
        /// </summary>
        public virtual bool HandleDoubleClickedOnScene()
        {
            if (this.Definition != null)
            {
                return (this.Definition as DesignLocalVisualDefinitionVM).HandleDoubleClickedOnScene();
            }

            return false;
        }

        /// <summary>
        /// Resolves a binding path written relative to the template root. Only paths starting with
        /// "view/rootvisual" in any case are handled; anything else returns null. For example, with
        /// root "Root", "View/RootVisual/Panel/Button" becomes "/Panel/Button", then
        /// "Root/Panel/Button", which is searched as ["Root","Panel","Button"].
        /// </summary>
        public VisualModel GetVisualInContext(string strContextBindingPath)
        {
            if (this.Model is VisualModel && (this.Model as VisualModel).VisualContext is TemplateContext)
            {
                var templateContext = (this.Model as VisualModel).VisualContext as TemplateContext;
                string strPathStart = @"view/rootvisual";
                if (strContextBindingPath.ToLower(CultureInfo.InvariantCulture).StartsWith(strPathStart))
                {
                    strContextBindingPath = strContextBindingPath.Substring(strPathStart.Length);
                    strContextBindingPath = templateContext.RootVisual.Name + strContextBindingPath;

                    // Accepts both slash kinds; the empty segments produced by leading or doubled
                    // separators are dropped on the next line.
                    var lstStrContextBindingPath = strContextBindingPath.Split(new char[] { '/', '\\' });
                    var lstValidRelPath = lstStrContextBindingPath.Where(item => !string.IsNullOrWhiteSpace(item)).ToList();

                    return FindChildFromName(templateContext.RootVisual, lstValidRelPath);
                }
            }

            return null;
        }

        /// <summary>
        /// Passes the source and target context paths to every property and trigger, skipping
        /// either collection when it is null.
        /// </summary>
        public virtual void ChangeVisualContext(string strSourceContextPath, string strTargetContextPath)
        {
            if (this.Properties != null)
            {
                foreach (var property in this.Properties)
                {
                    property.ChangeValueContext(strSourceContextPath, strTargetContextPath);
                }
            }

            if (this.Triggers != null)
            {
                foreach (var trigger in this.Triggers)
                {
                    trigger.ChangeVisualContext(strSourceContextPath, strTargetContextPath);
                }
            }
        }

        /// <summary>
        /// Acts only on containable visuals; otherwise it returns null. It first chooses the next
        /// selection, fetched under the caller's tag so that the returned object holds that
        /// reference, and then asks the parent design collection to delete this child.
        /// </summary>
        public override ISelectableObject Delete(string strNewSelectableReferenceTag, bool isPopupAllowed = true)
        {
            ISelectableObject refSelectableToSelectAfterDeletion = null;

            if (this.Model != null && this.Model is ContainableVisualModel)
            {
                var visualToDelete = this.Model as ContainableVisualModel;

                if (visualToDelete.ParentNode != null)
                {
                    // Find next object to select
                    CompositeModel previousObject = null;
                    var parentCollection = visualToDelete.ParentNode as CollectionModel;

                    if (parentCollection != null && parentCollection.Providers != null)
                    {
                        var q = parentCollection.Providers.OfType<VisualCollectionItemProviderModel>().Where(item => item.Visual == this.Model as ContainableVisualModel);
                        var currentChildProvider = q.FirstOrDefault();
                        if (currentChildProvider != null)
                        {
                            var index = parentCollection.Providers.IndexOf(currentChildProvider);

                            // For providers [A,B,C], deleting B selects A and deleting A selects
                            // B. If the previous provider is not a visual provider, no sibling is
                            // chosen.
                            if (index > 0 && parentCollection.Providers[index - 1] is VisualCollectionItemProviderModel)
                            {
                                previousObject = (parentCollection.Providers[index - 1] as VisualCollectionItemProviderModel).Visual;
                            }
                            else if (index == 0 && parentCollection.Providers.Count() > 1 && parentCollection.Providers[1] is VisualCollectionItemProviderModel)
                            {
                                previousObject = (parentCollection.Providers[1] as VisualCollectionItemProviderModel).Visual;
                            }
                        }
                    }

                    if (previousObject == null)
                    {
                        // A layer is never selected after a deletion; the selected space from
                        // ISelectionService is used instead, and also when there is no parent
                        // collection.
                        if (parentCollection != null && !(parentCollection is LayerModel))
                        {
                            previousObject = parentCollection;
                        }
                        else
                        {
                            previousObject = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                        }
                    }

                    if (previousObject != null)
                    {
                        refSelectableToSelectAfterDeletion = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(previousObject, strNewSelectableReferenceTag);
                    }

                    // The temporary "DLVi_Del" reference is released only after DeleteChild has
                    // run.
                    var designParentCollection = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(parentCollection, "DLVi_Del") as DesignLocalCollectionVM;
                    if (designParentCollection != null)
                    {
                        designParentCollection.DeleteChild(this);
                        designParentCollection.RemoveReference("DLVi_Del");
                    }
                }
                // if it is a view
                else if (visualToDelete.VisualContext != null && visualToDelete.VisualContext is TemplateContext &&
                    (visualToDelete.VisualContext as TemplateContext).RootVisual == visualToDelete)
                {
                    // A template's root visual has no parent node, so the nearest CollectionModel
                    // ancestor owns it and becomes the next selection.
                    var collectionParent = visualToDelete.FindAncestor<CollectionModel>();
                    if (collectionParent != null)
                    {
                        var designCollectionParent = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(collectionParent, "DLVi_Del_2") as DesignLocalCollectionVM;

                        if (designCollectionParent != null)
                        {
                            refSelectableToSelectAfterDeletion = designCollectionParent;
                            // Adds the caller's tag, because the collection was obtained under the
                            // temporary tag that is released below.
                            refSelectableToSelectAfterDeletion.AddReference(strNewSelectableReferenceTag);
                            designCollectionParent.DeleteChild(this);
                            designCollectionParent.RemoveReference("DLVi_Del_2");
                        }
                    }
                }
            }

            return refSelectableToSelectAfterDeletion;
        }

        /// <summary>
        /// Returns true only when the parent collection's definition allows spreading or alignment.
        /// It returns false for a non-containable model, when there is no parent collection, or
        /// when no definition is found. The definition's temporary tag is released after reading.
        /// </summary>
        public bool CanBeAlignedOrSpreaded()
        {
            var bCanBeAlignedOrSpreaded = false;

            if (this.Model != null && this.Model is ContainableVisualModel)
            {
                var visualToDelete = this.Model as ContainableVisualModel;

                var parentCollection = visualToDelete.ParentNode as CollectionModel;
                if (parentCollection != null)
                {
                    var designCollection = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(parentCollection, "DLVi_CBAOS") as DesignLocalCollectionDefinitionVM;
                    if (designCollection != null)
                    {
                        bCanBeAlignedOrSpreaded = designCollection.CanApplySpreadingOrAlignment;
                        designCollection.RemoveReference("DLVi_CBAOS");
                    }
                }
            }

            return bCanBeAlignedOrSpreaded;
        }

        /// <summary>
        /// Ranks the candidates in three stages, treating null and empty names as equal. First it
        /// looks for an exact visual-and-style match, then a match on the visual only, then any
        /// definition; each stage takes the highest Priority. For visual "Button" and style "Red",
        /// a Button/Red entry wins, else the best Button entry, else the best overall. Because
        /// OrderByDescending is stable, list order breaks ties.
        /// </summary>
        public virtual AbstractDesignVisualStyleDefinition GetDesignVisualStyleDefinition(out bool bIsFallback, bool bAcceptNonBrowsable = false)
        {
            var lstAvailableStyleDefinition = this.GetAvailableVisualStyleDefinitions(bAcceptNonBrowsable);

            var strVisualName = (this.Model as SellaNex.Presentation.Model.Visuals.VisualModel).Visual;
            var strStyleName = (this.Model as SellaNex.Presentation.Model.Visuals.VisualModel).Style;

            bIsFallback = false;

            //Find exact match
            var exceptedView = lstAvailableStyleDefinition.Where(item => ((string.IsNullOrEmpty(item.ViewName) && string.IsNullOrEmpty(strVisualName)) || item.ViewName == strVisualName)
                                                                      && ((string.IsNullOrEmpty(item.StyleName) && string.IsNullOrEmpty(strStyleName)) || item.StyleName == strStyleName))
                                                             .OrderByDescending(item => item.Priority);
            var definition = exceptedView.FirstOrDefault();

            if (definition == null)
            {
                //Find match on view if existing or empty one
                definition = lstAvailableStyleDefinition.Where(item => (string.IsNullOrEmpty(item.ViewName) && string.IsNullOrEmpty(strVisualName)) || item.ViewName == strVisualName)
                                                        .OrderByDescending(item => item.Priority).FirstOrDefault();

                if (definition == null)
                {
                    definition = lstAvailableStyleDefinition.OrderByDescending(item => item.Priority).FirstOrDefault();
                }

                // Set to true when stage two or three supplied the result; an empty candidate list
                // gives null with false.
                bIsFallback = definition != null;
            }

            return definition;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
