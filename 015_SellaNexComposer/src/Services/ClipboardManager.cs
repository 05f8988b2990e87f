/*
 * Holds three kinds of clipboard content (an external asset, a space or sequence, and a trigger)
 * and puts each back into the presentation in its own way. Each context keeps the model to paste
 * in a field that its Model property returns. Reclone swaps that field for a clone of itself.
 * InternalPaste inserts the model and appends what should be selected to lstNewSelection.
 * ReleaseContent asks the model to drop its references. Design composites are always fetched with
 * a string tag and released with RemoveReference using that same tag, so each get is paired with a
 * remove.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Contracts;


namespace SellaNex.Composer.Services
{

    /// <summary>
    /// Only refModel is kept; the original model passed to the constructor is not stored.
    /// </summary>
    public class ExternalAssetClipboardContext : ClipboardContext
    {
        private ExternalAssetModel m_refPastedExternalAsset;

        public override AbstractModel Model
        {
            get { return m_refPastedExternalAsset; }
        }

        public ExternalAssetClipboardContext(IIFWServicesLocator refServicesLocator, ExternalAssetModel refOriginalModel, ExternalAssetModel refModel) : base(refServicesLocator)
        {
            m_refPastedExternalAsset = refModel;
        }

        protected override void InternalPaste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer)
        {

            // The asset joins the presentation's ExternalAssets list whatever refContainer and
            // bUseStrictContainer are, so an external asset has no container of its own.
            ServicesLocator.Resolve<IPresentationService>().PresentationModel.ExternalAssets.Add(m_refPastedExternalAsset);
            // Selection receives the design composite's Model rather than the field itself, and
            // the composite is registered with the paste before its "ExAsClCx_IntP" reference is
            // removed.
            var cTodesign = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refPastedExternalAsset, "ExAsClCx_IntP");
            lstNewSelection.Add(cTodesign.Model);

            RegisterPasteComposite(cTodesign);
            cTodesign.RemoveReference("ExAsClCx_IntP");
        }

        protected override void Reclone()
        {
            // If the clone is not an ExternalAssetModel, the `as` cast leaves the field null.
            m_refPastedExternalAsset = m_refPastedExternalAsset.Clone(null) as ExternalAssetModel;
        }

        public override void ReleaseContent()
        {
            m_refPastedExternalAsset.RequestUnreferenceModel(null);
        }
    }

    /// <summary>
    /// The stored model is expected to be either a SpaceModel or a SequenceModel; any other type is
    /// stored but InternalPaste adds nothing for it.
    /// </summary>
    public class SpaceSequenceClipboardContext : ClipboardContext
    {
        private AbstractModel m_refPastedModel;

        public override AbstractModel Model
        {
            get { return m_refPastedModel; }
        }

        public SpaceSequenceClipboardContext(IIFWServicesLocator refServicesLocator, AbstractModel refOriginalModel, AbstractModel refModel) : base(refServicesLocator)
        {
            m_refPastedModel = refModel;
        }

        protected override void InternalPaste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer)
        {
            var presentationModelService = ServicesLocator.Resolve<IPresentationModelService>();

            SequenceModel containerSeqModel = null;
            // Searches from the presentation's root sequence; containerSeqModel stays null when no
            // enclosing sequence is found.
            FindSequenceModelContainer(refContainer, presentationModelService.PresentationModel.Sequence, ref containerSeqModel);

            if (m_refPastedModel is SpaceModel)
            {
                // For a space, the model returned by AddNewSpace is selected, whereas a sequence
                // is selected as the stored instance itself; both pass int.MaxValue as the
                // position argument.
                var pastedSpace = ServicesLocator.Resolve<IPresentationService>().AddNewSpace(m_refPastedModel as SpaceModel, containerSeqModel, int.MaxValue);
                lstNewSelection.Add(pastedSpace);
            }
            else if (m_refPastedModel is SequenceModel)
            {
                ServicesLocator.Resolve<IPresentationService>().AddNewSequence(m_refPastedModel as SequenceModel, containerSeqModel, int.MaxValue, true);
                lstNewSelection.Add(m_refPastedModel);
            }
        }

        /// <summary>
        /// Depth-first search for child under container. When the search succeeds, the innermost
        /// SequenceModel on the path is kept, because each level assigns only while
        /// sequenceContainer is still null. Example: root A holds sequence B, which holds X.
        /// Calling (X, A) recurses into B, B contains X, so B is set; back in A the value is
        /// already set and stays B.
        /// </summary>
        private bool FindSequenceModelContainer(IFWTreeViewModel child, IFWTreeViewModel container,  ref SequenceModel sequenceContainer)
        {
            if (container.Children.Contains(child))
            {
                if (sequenceContainer == null && container is SequenceModel)
                {
                    sequenceContainer = container as SequenceModel;
                }

                return true;
            }

            foreach (var descendant in container.Children)
            {
                // A space can be reached through a SpaceSequenceItemModel whose GetSpace() equals
                // child. Such an item ends the search without setting sequenceContainer here; the
                // caller's level then sets it to the sequence holding the item. Items that do not
                // match are not searched further.
                if (descendant is SpaceSequenceItemModel)
                {
                    // If the matching item sits directly under the starting container, true is
                    // returned with sequenceContainer still null.
                    if ((descendant as SpaceSequenceItemModel).GetSpace() == child)
                        return true;
                }
                else if (FindSequenceModelContainer(child, descendant, ref sequenceContainer))
                {
                    if (sequenceContainer == null && descendant is SequenceModel)
                    {
                        sequenceContainer = descendant as SequenceModel;
                    }
                    
                    return true;
                }
                
            }

            return false;
        }

        /// <summary>
        /// Runs UpdateLinks on every space reached through sequence items before the base
        /// finalization.
        /// </summary>
        public override void FinalizePaste()
        {
            List<SpaceModel> sequenceSpaceModels = new List<SpaceModel>();
            GetSequenceSpaceModels(Model, sequenceSpaceModels);
            foreach (var space in sequenceSpaceModels)
            {
                ServicesLocator.Resolve<IPresentationModelService>().UpdateLinks(space);
            }

            base.FinalizePaste();
        }

        /// <summary>
        /// Collects spaces recursively. A SpaceSequenceItemModel contributes its GetSpace() and
        /// stops, and a SequenceModel recurses into Items. Any other model, including a bare
        /// SpaceModel, adds nothing, so pasting a lone space updates no links in FinalizePaste.
        /// </summary>
        public void GetSequenceSpaceModels(AbstractModel refModel, List<SpaceModel> lstSpaceModels)
        {
            if (refModel is SpaceSequenceItemModel)
            {
                lstSpaceModels.Add((refModel as SpaceSequenceItemModel).GetSpace());
                return;
            }

            if (refModel is SequenceModel)
            {
                foreach (var child in (refModel as SequenceModel).Items)
                {
                    GetSequenceSpaceModels(child, lstSpaceModels);
                }
            }
        }

        public override void ReleaseContent()
        {
            // The spaces referenced by the sequence's items are unreferenced first, then the
            // sequence or space itself.
            List<SpaceModel> sequenceSpaceModels = new List<SpaceModel>();
            GetSequenceSpaceModels(m_refPastedModel, sequenceSpaceModels);
            foreach (var space in sequenceSpaceModels)
            {
                space.RequestUnreferenceModel(null);
            }

            m_refPastedModel.RequestUnreferenceModel(null);
        }

        protected override void Reclone()
        {
            m_refPastedModel = m_refPastedModel.Clone(null) as AbstractModel;
           
            if (m_refPastedModel is SequenceModel) 
            {
                // After a sequence is cloned, CloneSequenceSpaces is also run on the new sequence,
                // which a plain space does not get.
                ServicesLocator.Resolve<IPresentationModelService>().CloneSequenceSpaces(m_refPastedModel as SequenceModel);
            }
        }
    }

    public class TriggerClipboardContext : ClipboardContext
    {
        /// <summary>
        /// Parent of the trigger that was copied; InternalPaste compares its type with the paste
        /// target's, and PasteTrigger maps it to the target.
        /// </summary>
        private AbstractModel m_refOriginalParent;

        private TriggerModel m_refTrigger;
        /// <summary>
        /// This field hides the inherited ServicesLocator member, and it is the one used throughout
        /// this class.
        /// </summary>
        private IIFWServicesLocator ServicesLocator;

        /// <summary>
        /// Stays null when the original parent's composite has no trigger for the copied model, and
        /// then a paste into a target of a different type never succeeds.
        /// </summary>
        private string m_strTriggerToBePastedName;

        public override AbstractModel Model
        {
            get { return m_refTrigger; }
        }

        public TriggerClipboardContext(IIFWServicesLocator refServicesLocator, TriggerModel refOriginalModel, TriggerModel refModel) : base(refServicesLocator)
        {
            ServicesLocator = refServicesLocator;

            // If the parent is not an AbstractModel, this is null.
            m_refOriginalParent = refOriginalModel.Parent as AbstractModel;
            m_refTrigger = refModel;

            var cFromDef = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refOriginalParent as CompositeModel, "TrClCtx_Ctor");
            var trigger = cFromDef.GetTriggerFromModel(refOriginalModel);

            if (trigger != null)
            {
                m_strTriggerToBePastedName = trigger.Definition.Name;
            }

            cFromDef.RemoveReference("TrClCtx_Ctor");
        }

        protected override void InternalPaste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer)
        {
            // Checked before the climb below, which can still end at null when no ancestor is a
            // CompositeModel.
            if (refContainer == null)
                throw new ArgumentNullException("Container must not be null");

            // If in tree view, find the first valid parent            
            while (!(refContainer is CompositeModel) && refContainer != null)
            {
                refContainer = refContainer.Parent as AbstractModel;
            }

            // If the original space and container are of the same type, paste directly
            if (refContainer is SpaceModel && refContainer.GetType() == m_refOriginalParent.GetType())
            {
                PasteTrigger(refContainer, lstNewSelection);
            }
            else
            {
                // If the original S/ESpace and container are not of the same type, check if it has a trigger with the same name
                if (ServicesLocator != null)
                {

                    var cToTest = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refContainer as CompositeModel, "TrClCtx_IntP");

                    if (cToTest != null)
                    {
                        var listTriggerDefName = new List<string>();
                        foreach (var trigger in cToTest.Definition.Triggers)
                        {
                            listTriggerDefName.Add(trigger.Name);
                        }

                        if (m_strTriggerToBePastedName != null && listTriggerDefName.Contains(m_strTriggerToBePastedName))
                        {
                            PasteTrigger(refContainer, lstNewSelection);
                        }

                        cToTest.RemoveReference("TrClCtx_IntP");
                    }
                }
            }
        }

        public override void ReleaseContent()
        {
            m_refTrigger.RequestUnreferenceModel(null);
        }

        protected override void Reclone()
        {
            m_refTrigger = m_refTrigger.Clone(null) as TriggerModel;
        }

        /// <summary>
        /// Each branch does the same four steps in the same order: record the original parent as
        /// cloned into refContainer, update the trigger's links, attach it, and select it. A
        /// container matching none of the four types is ignored.
        /// </summary>
        protected void PasteTrigger(AbstractModel refContainer, List<AbstractModel> lstNewSelection)
        {
            // No check needed : the container is always valid since trigger only added in contextual menu of Spaces model trees
            var presentationModelService = ServicesLocator.Resolve<IPresentationModelService>();

            if (refContainer is SpaceModel)
            {
                var space = refContainer as SpaceModel;
                if (space != null)
                {
                    presentationModelService.RegisterClonedModel(m_refOriginalParent, refContainer);
                    presentationModelService.UpdateLinks(m_refTrigger);
                    space.Attachments.Add(m_refTrigger);
                    lstNewSelection.Add(m_refTrigger);
                }
            }
            else if (refContainer is AssetModel)
            {
                var asset = refContainer as AssetModel;
                if (asset != null)
                {
                    presentationModelService.RegisterClonedModel(m_refOriginalParent, refContainer);
                    presentationModelService.UpdateLinks(m_refTrigger);
                    asset.Attachments.Add(m_refTrigger);
                    lstNewSelection.Add(m_refTrigger);
                }
            }
            else if (refContainer is CollectionModel && !(refContainer is LayerModel))
            {
                var collection = refContainer as CollectionModel;
                if (collection != null)
                {
                    presentationModelService.RegisterClonedModel(m_refOriginalParent, refContainer);
                    presentationModelService.UpdateLinks(m_refTrigger);
                    collection.Attachments.Add(m_refTrigger);
                    lstNewSelection.Add(m_refTrigger);
                }
            }
            else if (refContainer is ExternalAssetModel)
            {
                var externalAsset = refContainer as ExternalAssetModel;
                if (externalAsset != null)
                {
                    presentationModelService.RegisterClonedModel(m_refOriginalParent, refContainer);
                    presentationModelService.UpdateLinks(m_refTrigger);
                    externalAsset.Attachments.Add(m_refTrigger);
                    lstNewSelection.Add(m_refTrigger);
                }
            }
        }
    }
}
