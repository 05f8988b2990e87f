/*
 * Clipboard contexts hold a cloned model and insert it into a target on paste, one subclass per
 * kind of model, chosen by CreateContext from the clone's type. Paste runs the subclass's
 * InternalPaste and then Reclone, so the next paste works on a new clone while the inserted
 * instance stays in the target. Data-source contexts paste into the nearest collection and action
 * contexts into the nearest trigger. Asset contexts pick a layer, offset the position when pasting
 * back into the original layer, and move the visual context from the original path to the new one.
 * Design composites created while pasting go into a static list shared by all contexts, held under
 * the "CC_PC" reference until CleanPasteComposites releases them.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Presentation.Model.Contracts;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Contracts;

namespace SellaNex.Composer.Services
{
    [Serializable()]
    public abstract class ClipboardContext : IClipboardContext
    {
        public IIFWServicesLocator ServicesLocator { get; private set; }

        /// <summary>
        /// Static list shared across all contexts; being static, it is not part of a serialized
        /// context.
        /// </summary>
        public static List<DesignLocalCompositeVM> PasteComposites { get; set; }

        /// <summary>
        /// Excluded from serialization of the otherwise serializable context.
        /// </summary>
        [NonSerialized()]
        protected AbstractModel m_refCurrentUnreferencingProcessRoot;

        /// <summary>
        /// Creates the list before any context registers a composite.
        /// </summary>
        static ClipboardContext()
        {
            PasteComposites = new List<DesignLocalCompositeVM>();
        }

        /// <summary>
        /// Each entry loses the "CC_PC" reference taken in RegisterPasteComposite, then the list is
        /// emptied. A composite registered twice appears twice, so both of its references are
        /// removed.
        /// </summary>
        public static void CleanPasteComposites()
        {
            foreach (DesignLocalCompositeVM refComposite in PasteComposites)
                refComposite.RemoveReference("CC_PC");

            PasteComposites.Clear();
        }

        /// <summary>
        /// Takes a "CC_PC" reference so the composite is kept until CleanPasteComposites releases
        /// it.
        /// </summary>
        public static void RegisterPasteComposite(DesignLocalCompositeVM refComposite)
        {
            refComposite.AddReference("CC_PC");
            PasteComposites.Add(refComposite);
        }

        /// <summary>
        /// The original is cast with 'as' to the clone's type, so a subclass receives null for an
        /// original of a different type. Types not matched below return null, and callers must
        /// handle that.
        /// </summary>
        public static IClipboardContext CreateContext(IIFWServicesLocator refServicesLocator, AbstractModel refOriginalModel, AbstractModel refModel)
        {
            // The context inserts and mutates the clone, so sharing an instance with the original
            // would paste the original itself.
            if (refOriginalModel == refModel)
                throw new ArgumentException("The original and the cloned model are referencing the same instance.");

            if (refModel is TriggerModel)
                return new TriggerClipboardContext(refServicesLocator, refOriginalModel as TriggerModel, refModel as TriggerModel);
            else if (refModel is ActionModel)
                return new ActionClipboardContext(refServicesLocator, refOriginalModel as ActionModel, refModel as ActionModel);
            else if (refModel is DataSourceCollectionItemProviderModel)
                return new DataSourceClipboardContext(refServicesLocator, refOriginalModel as DataSourceCollectionItemProviderModel, refModel as DataSourceCollectionItemProviderModel);
            else if (refModel is AssetModel)
                return new AssetClipboardContext(refServicesLocator, refOriginalModel as AssetModel, refModel as AssetModel);
            else if (refModel is CollectionModel)
                return new CollectionClipboardContext(refServicesLocator, refOriginalModel as CollectionModel, refModel as CollectionModel);
            else if (refModel is SpaceModel || refModel is SequenceModel)
                return new SpaceSequenceClipboardContext(refServicesLocator, refOriginalModel, refModel);
            else if (refModel is ExternalAssetModel)
                return new ExternalAssetClipboardContext(refServicesLocator, refOriginalModel as ExternalAssetModel, refModel as ExternalAssetModel);

            return null;
        }

        public ClipboardContext(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// If InternalPaste throws, Reclone is skipped and the context keeps its current model.
        /// </summary>
        public void Paste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer = false)
        {
            InternalPaste(refContainer, lstNewSelection, bUseStrictContainer);
            Reclone();
        }

        /// <summary>
        /// Runs on the current Model; after a successful Paste this is the fresh clone made by
        /// Reclone, not the instance that was inserted.
        /// </summary>
        public virtual void FinalizePaste()
        {
            this.ServicesLocator.Resolve<IPresentationModelService>().UpdateLinks(this.Model);
        }

        protected abstract void InternalPaste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer);

        protected abstract void Reclone();

        public abstract AbstractModel Model { get; }

        public abstract void ReleaseContent();
    }

    public class DataSourceClipboardContext : ClipboardContext
    {
        /// <summary>
        /// In a data-source context the data source is pasted only under a CollectionModel found
        /// from the target, and bUseStrictContainer is ignored.
        /// </summary>
        private AbstractModel m_refOriginalParent;
        private DataSourceCollectionItemProviderModel m_refDataSource;

        /// <summary>
        /// Within this class this field hides the base ServicesLocator property; the constructor
        /// sets both to the same locator.
        /// </summary>
        private IIFWServicesLocator ServicesLocator;

        public override AbstractModel Model
        {
            get { return m_refDataSource; }
        }

        public DataSourceClipboardContext(IIFWServicesLocator refServicesLocator, DataSourceCollectionItemProviderModel refOriginalModel, DataSourceCollectionItemProviderModel refModel) : base(refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
            this.m_refDataSource = refModel;
        }

        protected override void InternalPaste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer)
        {
            if (refContainer == null)
                throw new ArgumentNullException("Container must not be null");

            // If no CollectionModel is found, nothing is pasted and lstNewSelection is left
            // unchanged.
            refContainer = refContainer.FindAncestor<CollectionModel>(true);

            if (refContainer != null)
                PasteDataSource(refContainer, lstNewSelection);
        }
        
        protected override void Reclone()
        {
            // The pasted instance stays in the collection; the field now holds an independent
            // clone for the next paste.
            m_refDataSource = m_refDataSource.Clone(null) as DataSourceCollectionItemProviderModel;
        }

        protected void PasteDataSource(AbstractModel refContainer, List<AbstractModel> lstNewSelection)
        {
            IPresentationModelService refPresentationModelService = this.ServicesLocator.Resolve<IPresentationModelService>();

            if (refContainer != null && refContainer is CollectionModel)
            {
                CollectionModel refCollection = refContainer as CollectionModel;

                // Links are updated before the data source joins the collection's Providers.
                refPresentationModelService.UpdateLinks(this.m_refDataSource);
                refCollection.Providers.Add(this.m_refDataSource);
                lstNewSelection.Add(this.m_refDataSource);
            }
        }

        public override void ReleaseContent()
        {
            // Releases the clone currently held, which after a paste is one that was not inserted.
            m_refDataSource.RequestUnreferenceModel(null);
        }
    }

    public class ActionClipboardContext : ClipboardContext
    {
        private AbstractModel m_refOriginalParent;
        private ActionModel m_refAction;

        private IIFWServicesLocator ServicesLocator;

        public override AbstractModel Model
        {
            get { return m_refAction; }
        }

        public ActionClipboardContext(IIFWServicesLocator refServicesLocator, ActionModel refOriginalModel, ActionModel refModel) : base(refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
            this.m_refAction = refModel;
        }

        /// <summary>
        /// As with data sources, bUseStrictContainer is ignored and the action goes into a
        /// TriggerModel found from the target.
        /// </summary>
        protected override void InternalPaste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer)
        {
            if (refContainer == null)
                throw new ArgumentNullException("Container must not be null");

            refContainer = refContainer.FindAncestor<TriggerModel>(true);

            // When no trigger is found the paste does nothing.
            if (refContainer != null)
                PasteAction(refContainer, lstNewSelection);
        }

        protected override void Reclone()
        {
            // Replaces the inserted action with a new clone so repeated pastes add distinct
            // instances.
            m_refAction = m_refAction.Clone(null) as ActionModel;
        }

        protected void PasteAction(AbstractModel refContainer, List<AbstractModel> lstNewSelection)
        {
            IPresentationModelService refPresentationModelService = this.ServicesLocator.Resolve<IPresentationModelService>();

            if (refContainer != null && refContainer is TriggerModel)
            {
                TriggerModel refTrigger = refContainer as TriggerModel;

                refPresentationModelService.UpdateLinks(this.m_refAction);
                // Links are updated before the action is added to the trigger's Actions.
                refTrigger.Actions.Add(this.m_refAction);
                lstNewSelection.Add(this.m_refAction);
            }
        }

        public override void ReleaseContent()
        {
            m_refAction.RequestUnreferenceModel(null);
        }
    }

    public class AssetClipboardContext : ClipboardContext
    {
        private AssetModel m_refPastedAsset;
        private int m_pasteCount;

        /// <summary>
        /// Context path of the source asset, used as the "from" path when the pasted composite's
        /// visual context is changed; Reclone resets it to the last pasted asset's path.
        /// </summary>
        protected string m_strOriginalContextPath;

        /// <summary>
        /// Layer that held the original, looking past a visual or data-source provider parent; null
        /// if neither level is a LayerModel.
        /// </summary>
        public LayerModel OriginalLayer { get; protected set; }

        public override AbstractModel Model
        {
            get { return m_refPastedAsset; }
        }

        public AssetClipboardContext(IIFWServicesLocator refServicesLocator, AssetModel refOriginalModel, AssetModel refModel) : base(refServicesLocator)
        {
            this.m_refPastedAsset = refModel;

            this.OriginalLayer = refOriginalModel.Parent as LayerModel;
            if (refOriginalModel.Parent is VisualCollectionItemProviderModel || refOriginalModel.Parent is DataSourceCollectionItemProviderModel)
                this.OriginalLayer = refOriginalModel.Parent.Parent as LayerModel;

            // Uses the base ServicesLocator property, which the base constructor has already set.
            m_strOriginalContextPath = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refOriginalModel.VisualContext);
        }

        protected override void InternalPaste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer)
        {
            // Unless strict, pasting onto an asset targets that asset's layer, looking past a
            // provider, and pasting onto a space targets its first layer named like the original
            // layer. A space with no such layer is used as given.
            if (!bUseStrictContainer)
            {
                if (refContainer is AssetModel)
                {
                    refContainer = refContainer.Parent as AbstractModel;
                    if (refContainer is VisualCollectionItemProviderModel || refContainer is DataSourceCollectionItemProviderModel)
                        refContainer = refContainer.Parent as AbstractModel;
                }
                else if (refContainer is SpaceModel && this.OriginalLayer != null)
                {
                    foreach (LayerModel refLayer in (refContainer as SpaceModel).Layers)
                        if (refLayer.Name.Equals(this.OriginalLayer.Name))
                        {
                            refContainer = refLayer;
                            break;
                        }
                }
            }

            PropertyModel oXPropertyModel, oYPropertyModel;

            double? dX = null, dY = null;

            // X is read only from a Parameter property named "X" whose value is a
            // ValuePropertyValueModel; its RuntimeData text is parsed with the invariant culture,
            // so "120.5" gives 120.5. If no such property exists, the coordinate stays null.
            oXPropertyModel = this.m_refPastedAsset.Properties.Where(p => p.Type == Presentation.Model.Common.PartEnumType.Parameter && p.Name == "X").FirstOrDefault();
            if (oXPropertyModel != null && oXPropertyModel.Value is ValuePropertyValueModel)
                dX = double.Parse((oXPropertyModel.RuntimeData).ToString(), System.Globalization.CultureInfo.InvariantCulture);

            oYPropertyModel = this.m_refPastedAsset.Properties.Where(p => p.Type == Presentation.Model.Common.PartEnumType.Parameter && p.Name == "Y").FirstOrDefault();
            if (oYPropertyModel != null && oYPropertyModel.Value is ValuePropertyValueModel)
                dY = double.Parse((oYPropertyModel.RuntimeData).ToString(), System.Globalization.CultureInfo.InvariantCulture);

            // Pasting back into the original layer shifts each known coordinate by 15, e.g. X 100
            // and Y 40 become 115 and 55; a null coordinate stays null.
            if (refContainer == OriginalLayer)
            {
                this.m_pasteCount++;
                if (dX.HasValue)
                    dX = dX.Value + 15;
                if (dY.HasValue)
                    dY = dY.Value + 15;
            }

            this.ServicesLocator.Resolve<IPresentationService>().AddAssetWithPosition(m_refPastedAsset, refContainer, dX, dY, 0d, 0d);

            VisualContext refVisualContext = this.m_refPastedAsset.VisualContext;

            // The composite is taken under the "AsClCx_InP" reference and released on both the
            // success and failure paths below.
            DesignLocalCompositeVM refDesignComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refPastedAsset, "AsClCx_InP");

            // The composite's Model is what gets selected.
            lstNewSelection.Add(refDesignComposite.Model);

            try
            {
                // The new path is computed from the visual context read right after insertion.
                // ChangeVisualContext then moves it from the original path to this one, and
                // requires the composite to be a DesignLocalVisualVM.
                string strNewContextPath = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refVisualContext);

                (refDesignComposite as DesignLocalVisualVM).ChangeVisualContext(m_strOriginalContextPath, strNewContextPath);
            }
            catch (Exception refException)
            {
                // Even on failure the composite is registered under "CC_PC" before the local
                // reference is dropped, then the exception is rethrown.
                ClipboardContext.RegisterPasteComposite(refDesignComposite);
                refDesignComposite.RemoveReference("AsClCx_InP");
                throw refException;
            }

            // Registering before removing "AsClCx_InP" keeps at least one reference on the
            // composite throughout.
            ClipboardContext.RegisterPasteComposite(refDesignComposite);
            refDesignComposite.RemoveReference("AsClCx_InP");
        }

        protected override void Reclone()
        {
            // The path is read from the just-pasted asset before the field is replaced, so the
            // next paste maps from that asset's context.
            this.m_strOriginalContextPath = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(this.m_refPastedAsset.VisualContext);
            this.m_refPastedAsset = this.m_refPastedAsset.Clone(null) as AssetModel;
        }

        public override void ReleaseContent()
        {
            m_refPastedAsset.RequestUnreferenceModel(null);
        }
    }
}
