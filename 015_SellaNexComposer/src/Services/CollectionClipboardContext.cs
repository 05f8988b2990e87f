/*
 * Holds a copied collection model for pasting and places it into a target container. The
 * constructor records the layer the original came from and the full visual context path of the
 * original. InternalPaste picks the container, reads the paste position from the X and Y attached
 * properties, and adds the model through the presentation service. It then remaps the new design
 * composite from the recorded context path to the pasted one. Reclone refreshes the recorded path
 * from the held model before swapping that model for a clone.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace SellaNex.Composer.Services
{
    public class CollectionClipboardContext : ClipboardContext
    {
        #region Fields

        /// <summary>
        /// The model exposed through Model and pasted by InternalPaste; Reclone replaces it with a
        /// clone of itself.
        /// </summary>
        private CollectionModel m_refPastedGroup;
        /// <summary>
        /// Source path handed to ChangeVisualContext during paste; set from the original in the
        /// constructor and from the held model in Reclone.
        /// </summary>
        protected string m_strOriginalContextPath;

        #endregion //Fields

        #region Properties

        public LayerModel OriginalLayer { get; protected set; }

        public override AbstractModel Model
        {
            get { return m_refPastedGroup; }
        }

        #endregion //Properties

        #region Constructors

        public CollectionClipboardContext(IIFWServicesLocator refServicesLocator, CollectionModel refOriginalModel, CollectionModel refModel) : base(refServicesLocator)
        {
            m_refPastedGroup = refModel;
            // When the original sits inside a visual or data source item provider, the layer is
            // the provider's parent instead; if neither is a LayerModel, OriginalLayer stays null.
            OriginalLayer = refOriginalModel.Parent as LayerModel;

            if (refOriginalModel.Parent is VisualCollectionItemProviderModel || refOriginalModel.Parent is DataSourceCollectionItemProviderModel)
            {
                OriginalLayer = refOriginalModel.Parent.Parent as LayerModel;
            }

            m_strOriginalContextPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refOriginalModel.VisualContext);
        }

        #endregion //Constructors

        #region ClipboardContext

        protected override void InternalPaste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer)
        {
            // Outside strict mode the nearest CollectionModel ancestor replaces the given
            // container when one exists. If the container is a space, the layer whose name equals
            // the original layer's name is chosen, so a copy pasted onto a space returns to a
            // layer named like its source.
            if (!bUseStrictContainer && refContainer != null)
            {
                var refCollection = PresentationModelHelper.GetAncestor<CollectionModel>(refContainer);
                refContainer = refCollection ?? refContainer;

                if (refContainer is SpaceModel && OriginalLayer != null)
                {
                    foreach (LayerModel layer in ((SpaceModel)refContainer).Layers)
                    {
                        if (layer.Name.Equals(OriginalLayer.Name))
                        {
                            refContainer = layer;
                            break;
                        }
                    }
                }
            }

            var position = new Point();
            // Only a plain value is read, parsed with invariant culture so "12.5" gives 12.5 under
            // any locale; a missing X leaves 0.
            var xProp = m_refPastedGroup.Properties.Where(p => p.Type == PartEnumType.AttachedProperty && p.Name == "X").FirstOrDefault();
            if (xProp != null && xProp.Value is ValuePropertyValueModel)
            {
                position.X = double.Parse(xProp.RuntimeData.ToString(), CultureInfo.InvariantCulture);
            }

            var yProp = m_refPastedGroup.Properties.Where(p => p.Type == PartEnumType.AttachedProperty && p.Name == "Y").FirstOrDefault();
            if (yProp != null && yProp.Value is ValuePropertyValueModel)
            {
                position.Y = double.Parse(yProp.RuntimeData.ToString(), CultureInfo.InvariantCulture);
            }

            // Reference comparison: pasting back into the very same layer shifts the copy, so an
            // original at (100, 40) yields a copy at (115, 55) instead of stacking exactly on top.
            if (refContainer == OriginalLayer)
            {
                position.X += 15;
                position.Y += 15;
            }

            if (ServicesLocator.HasService<IPresentationService>())
            {
                // If the container is not a CompositeModel, the cast passes null to the service.
                ServicesLocator.Resolve<IPresentationService>().AddCollectionModelToINamedModelWithPosition(m_refPastedGroup, refContainer as CompositeModel, position, 0, 0);
                //then link eventual inner VisualModels to their appropriate visual parents
                var childVC = m_refPastedGroup.VisualContext;
                if (ServicesLocator.HasService<IDesignCompositeManager>())
                {
                    // The key passed here takes a reference that the finally block releases with
                    // the same key, even if changing the visual context throws.
                    var refNewComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refPastedGroup, "ColClCx_InP");
                    if (refNewComposite != null && refNewComposite is DesignLocalVisualVM)
                    {
                        // The pasted model is selected only when its composite is a
                        // DesignLocalVisualVM.
                        lstNewSelection.Add(refNewComposite.Model);
                        try
                        {
                            // This path belongs to the pasted group after insertion and is the
                            // target of the remap from the original's path.
                            var strFullPastedVCPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(childVC);

                            //Change VC of the copied visual with the right one
                            (refNewComposite as DesignLocalVisualVM).ChangeVisualContext(m_strOriginalContextPath, strFullPastedVCPath);
                        }
                        catch (Exception)
                        { }
                        finally
                        {
                            RegisterPasteComposite(refNewComposite);
                            refNewComposite.RemoveReference("ColClCx_InP");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the named model that acts as visual parent. For an item provider parent it
        /// returns the provider's parent when that is named. For a VisualPropertyValueModel parent
        /// it climbs to the enclosing CollectionModel and recurses from there. Otherwise it casts
        /// the direct parent, and a model without a parent gives null.
        /// </summary>
        private INamedModel FindINamedParent(AbstractModel refAssetModel)
        {
            if (refAssetModel.Parent != null)
            {
                //In this case the parent model will not be the good visual parent. We need to find the good one...
                if (refAssetModel.Parent is VisualCollectionItemProviderModel || refAssetModel.Parent is DataSourceCollectionItemProviderModel)
                {
                    var refParentModel = refAssetModel.Parent;
                    if (refParentModel.Parent is INamedModel)
                    {
                        return (INamedModel)refParentModel.Parent;
                    }
                }
                //Search the visualParent from the parent of a VisualPropertyValueModel
                else if (refAssetModel.Parent is VisualPropertyValueModel)
                {
                    var refParentModel = refAssetModel.Parent as AbstractModel;
                    // Stops at the first CollectionModel above, or at null when the chain ends
                    // without one.
                    while (!((refParentModel is CollectionModel) || (refParentModel == null)))
                    {
                        refParentModel = refParentModel.Parent as AbstractModel;
                    }
                    if (refParentModel != null)
                    {
                        return FindINamedParent(refParentModel);
                    }
                }
                else
                {
                    return (INamedModel)refAssetModel.Parent;
                }
            }

            return null;
        }

        protected override void Reclone()
        {
            // Read before cloning, so the path describes the model the new clone is copied from.
            m_strOriginalContextPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(m_refPastedGroup.VisualContext);
            m_refPastedGroup = m_refPastedGroup.Clone(null) as CollectionModel;
        }

        public override void ReleaseContent()
        {
            // Drops the held model's reference when the clipboard content is released.
            m_refPastedGroup.RequestUnreferenceModel(null);
        }

        #endregion //ClipboardContext
    }
}
