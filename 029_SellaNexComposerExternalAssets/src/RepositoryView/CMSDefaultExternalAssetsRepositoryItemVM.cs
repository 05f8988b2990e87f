/*
 * Panel item view model for adding a CMS data store. When triggered, it checks whether the current
 * presentation already holds CMS items: if it has none, it raises the event that adds a data-store
 * instance, and if it has some, it only closes the panel. Both outcomes run inside one undo
 * recording. The CMSModel it holds is exposed through CMSItem, whose setter asks a virtual
 * validation hook before storing. Both descriptor getters return null, and the item never needs
 * deployment.
 */
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.CMS;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;
namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class CMSDefaultExternalAssetsRepositoryItemVM : AbstractRepositoryInterfaceAssetPanelItem
    {
        protected CMSModel m_refCMSItem;
        public override bool NeedsDeployment { get { return false; } }


        public CMSModel CMSItem
        {
            get { return m_refCMSItem; }
            set
            {
                CMSModel refOldValue = m_refCMSItem;

                // The value is stored and notified only when ValidateCMSItemChange approves. With
                // the default rule, assigning the instance already held does nothing and raises no
                // notification.
                if (ValidateCMSItemChange(refOldValue, value) == true)
                {
                    m_refCMSItem = value;

                    NotifyPropertyChanged("CMSItem");
                }
            }
        }

        /// <summary>
        /// The default rule is reference inequality. For example, null replaced by null gives
        /// false. Subclasses can override this to add conditions.
        /// </summary>
        protected virtual bool ValidateCMSItemChange(CMSModel refOldValue, CMSModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }


        public CMSDefaultExternalAssetsRepositoryItemVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "New dico";
            Description = "";
            Category = "SellaNex DataStore";
            IsAvailable = true;
        }

        public override System.Collections.Generic.IEnumerable<ComposerExternalAssetDescriptor> GetExternalAssetDescriptors()
        {
            return null;
        }

        public override ComposerCatalogDescriptor GetCatalogDescriptor()
        {
            return null;
        }

        protected override void ExecuteAddExternalAssetToPresentation(object param)
        {
            // Without a locator or presentation service the method returns before any undo
            // recording starts, so no stop call is left unmatched.
            if (ServicesLocator == null || !ServicesLocator.HasService<IPresentationService>())
            {
                return;
            }

            // The recording started here is stopped after the try/catch, which is reached both on
            // success and after a caught exception.
            UndoHelper.TryStartActionRecording(this.ServicesLocator, "Add a new CMS dictionnary", null, false);
            try
            {
                // The flag is true when the presentation already has CMS items; with no
                // presentation model it is false.
                var hasCmsItems = ServicesLocator.Resolve<IPresentationService>().PresentationModel != null ? ServicesLocator.Resolve<IPresentationService>().PresentationModel.CMSItems.Any() : false;
                if (!hasCmsItems)
                {
                    RaiseDataStoreInstanceToAddToPresentation();
                }
                else
                    RaiseClosePanelEvent();
            }
            catch (Exception)
            {
                // If no dialog service is registered, the caught exception produces no visible
                // message.
                if (this.ServicesLocator.HasService<IDialogService>())
                {
                    this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Data Store", "Error creating a new Data Store IA.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null, new MessageBoxAction { Name = "OK", DisplayName = "OK", Action = () => true });
                }
            }

            UndoHelper.TryStopActionRecording(this.ServicesLocator, null);
        }
    }
}
