/*
 * A list item for a CMS data store that keeps the item's name and the store model's Name in step
 * in both directions. When a store is attached, it takes a reference on it, picks a display name
 * and category, and subscribes to the model's property changes. A rename typed into the list is
 * written back to the model as an undoable action. The base DataStore setter stores the new value
 * before calling HandleDataStoreChanged, so DataStore already points at the new store inside that
 * override.
 */
namespace SellaNex.Composer.ExternalAssets.InstancesList
{
    using ComposerVM = Common;
    using Contracts = SellaNex.Composer.Contracts;
    using ContractsServices = SellaNex.Composer.Contracts.Services;
    using CrossReference = SellaNex.Composer.Common.Referencing.CrossReferences;
    using Extensibility = SellaNex.Composer.Extensibility;
    using IFW = SellaNex;
    using Licensing = SellaNex.Licensing;
    using Model = SellaNex.Presentation.Model;
    using ViewModel = SellaNex.MVVM.ViewModel;
    using Workspace = SellaNex.Composer.Common.Workspace;

    public class CmsListItemVM : DataStoreListItemVM
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The IFW services locator</param>
        /// <param name="refCmsDataStore">The design time cms data store</param>
        public CmsListItemVM(IFW.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, ComposerVM.DesignCmsDataStoreVM refCmsDataStore)
            : base(refServicesLocator, refCmsDataStore)
        {
        }

        protected override void HandleNameChanged(string refOldValue, string refNewValue)
        {
            base.HandleNameChanged(refOldValue, refNewValue);
            // The model is written only when a services locator exists and the store is a CMS
            // store with a model; otherwise only the item's own name changes.
            if (ServicesLocator != null && DataStore is ComposerVM.DesignCmsDataStoreVM && (DataStore as ComposerVM.DesignCmsDataStoreVM).Model != null)
            {
                bool bStartedRecording = false;

                // Recording starts only if no undo action is already open, so a rename done inside
                // a larger recorded action joins it. The flag makes sure this method stops only
                // the recording it started itself.
                if (!Extensibility.Helpers.UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    bStartedRecording = Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Set CMS name");
                }

                ServicesLocator.Resolve<Contracts.Services.IPresentationService>().SetModelPropertyValueByName((DataStore as ComposerVM.DesignCmsDataStoreVM).Model, "Name", m_refName);

                if (bStartedRecording)
                {
                    Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        protected override void HandleDataStoreChanged(ComposerVM.DesignLocalDataStoreVM refOldValue, ComposerVM.DesignLocalDataStoreVM refNewValue)
        {
            // The old store is released before the new one is attached, so a swapped-out store can
            // no longer rename this item.
            if (refOldValue is ComposerVM.DesignCmsDataStoreVM)
            {
                if ((refOldValue as ComposerVM.DesignCmsDataStoreVM).Model != null)
                {
                    (refOldValue as ComposerVM.DesignCmsDataStoreVM).Model.ModelPropertyModified -= OnModelPropertyChanged;
                }
                // The reference key must match the one added below, so that every AddReference on
                // a store is paired with a RemoveReference.
                refOldValue.RemoveReference("CMSLI_CMS");
            }

            if (refNewValue is ComposerVM.DesignCmsDataStoreVM)
            {
                refNewValue.AddReference("CMSLI_CMS");
                if (m_refPresentationService != null && m_refPresentationService.PresentationModel != null)
                {
                    // For example, a presentation model named "Shop" gives the item name "Shop -
                    // CMS".
                    Name = m_refPresentationService.PresentationModel.Name + " - CMS";
                }
                else
                {
                    Name = "SellaNex Data Store";
                }
                Category = "SellaNex Data Store";

                // Subscribing lets a rename made on the model elsewhere reach this item through
                // OnModelPropertyChanged.
                if ((refNewValue as ComposerVM.DesignCmsDataStoreVM).Model != null)
                {
                    (refNewValue as ComposerVM.DesignCmsDataStoreVM).Model.ModelPropertyModified += OnModelPropertyChanged;
                }
            }
        }
    }
}
