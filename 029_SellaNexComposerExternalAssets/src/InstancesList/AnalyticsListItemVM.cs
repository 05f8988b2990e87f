/*
 * Specializes the shared-contract list item for analytics data stores. When a contract is assigned
 * it builds cross-reference indicators, registers a reference on the contract, fills in name,
 * category and icon, and follows the model's Name property so renames made elsewhere show in the
 * list. Replacing or clearing the contract undoes each of these steps on the old one.
 */
using System;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Referencing.CrossReferences;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.ExternalAssets.InstancesList
{
    public class AnalyticsListItemVM : SharedContractListItemVM
    {
        /// <summary>
        /// Pack URI to an image resource inside this assembly, shared by all instances.
        /// </summary>
        protected static readonly Uri AnalyticsIcon =
            new Uri("pack://application:,,,/SellaNex.Composer.ExternalAssets;Component/Resources/Images/icon_analytics_32.png", UriKind.RelativeOrAbsolute);
        
        public AnalyticsListItemVM(IIFWServicesLocator refServicesLocator, DesignLocalSharedContractVM refAnalyticsDataStore)
            : base(refServicesLocator, refAnalyticsDataStore)
        {
            // Runs after the base constructor, which has already assigned the contract and so
            // already called HandleSharedContractChanged.
            Tooltip = "Data Tracking";
        }

        protected override void HandleSharedContractChanged(DesignLocalSharedContractVM refOldValue, DesignLocalSharedContractVM refNewValue)
        {
            //sanity checks

            if (refOldValue != null)
            {
                //clean indicators
                Indicators = null;

                //clean the model
                if (refOldValue.Model != null)
                {
                    // Unsubscribing stops the old model from renaming this item after the contract
                    // is replaced.
                    refOldValue.Model.ModelPropertyModified -= OnModelPropertyChanged;
                }

                //unreference
                refOldValue.RemoveReference("ALI_A");
            }

            if (refNewValue != null)
            {
                //get indicators
                Indicators = new CrossReferenceIndicatorsVM(ServicesLocator, refNewValue);
                refNewValue.AddReference("ALI_A");

                // Assigning Name runs the base rename hook, which writes the name into the
                // contract's model.
                Name = refNewValue.Name;
                Category = "Analytics";
                Icon = AnalyticsIcon;

                //manage model edition (rename shared contract)
                if (refNewValue.Model != null)
                {
                    refNewValue.Model.ModelPropertyModified += OnModelPropertyChanged;
                }
            }
        }

        protected void OnModelPropertyChanged(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (refArgs.PropertyName == "Name")
            {
                // A null new value becomes an empty name.
                Name = refArgs.NewValue == null ? String.Empty : refArgs.NewValue.ToString();
            }
        }
    }
}
