/*
 * Describes a converter method that comes from an external asset. The constructor copies the
 * asset's name, plus its category, icon and availability only when the descriptor supplies a
 * meaningful value; otherwise the base defaults stay. When a converted property is requested, the
 * converter is first embedded in the opened presentation. The matching converters composite is
 * then looked up by asset name and wrapped, together with the method name, into a new
 * ConvertedPropertyValueModel.
 */
using System;
using System.Linq;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    public class DesignExternalAssetConverterDefinitionVM : DesignConverterDefinitionVM
    {
        #region Members

        protected string m_strExternalAssetName;
        public string ExternalAssetName
        {
            get { return m_strExternalAssetName; }
            // Unlike the property setters in this namespace, there is no validation hook: any
            // value that differs under string equality is accepted. The Handle hook,
            // PropertyChanged and the typed event then run in that order.
            set
            {
                string refOldValue = m_strExternalAssetName;
                if (m_strExternalAssetName != value)
                {
                    m_strExternalAssetName = value;
                    HandleExternalAssetNameChanged(refOldValue, m_strExternalAssetName);
                    NotifyPropertyChanged("ExternalAssetName");
                    RaiseExternalAssetNameChanged(refOldValue, m_strExternalAssetName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ExternalAssetNameChanged;
        protected void RaiseExternalAssetNameChanged(string refOldValue, string refNewValue)
        {
            if (ExternalAssetNameChanged != null)
            {
                ExternalAssetNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Constructor

        public DesignExternalAssetConverterDefinitionVM(IIFWServicesLocator refServicesLocator, ComposerExternalAssetDescriptor refExternalAssetDescriptor,
        string strName, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, strName, refMethodInfos)
        {
            // Goes through the setter, so HandleExternalAssetNameChanged overrides run here,
            // before any derived constructor body.
            ExternalAssetName = refExternalAssetDescriptor.Summary.Name;

            // The default value of the Category property in ConverterAttribute is "" and not null
            if (!String.IsNullOrWhiteSpace( refExternalAssetDescriptor.Category ))
                Category = refExternalAssetDescriptor.Category;

            // The default value of the Icon property in ConverterAttribute is an URI pointing "" 
            if (refExternalAssetDescriptor.Icon != null && refExternalAssetDescriptor.Icon.IsAbsoluteUri)
                Icon = refExternalAssetDescriptor.Icon.LocalPath;

            // The default value of the AvailabilityInfo property in ComposerExternalAssetDescriptor is null
            if (refExternalAssetDescriptor.AvailabilityInfo != null)
                IsAvailable = refExternalAssetDescriptor.AvailabilityInfo.IsAvailable;
        }
        #endregion

        #region Methods

        protected virtual void HandleExternalAssetNameChanged(string refOldValue, string refNewValue) { }

        /// <summary>
        /// The presentation service must have an opened presentation.
        /// </summary>
        public override ConvertedPropertyValueModel CreatedConvertedProperty()
        {
            // Get the opened presentation
            DesignLocalPresentationVM DesignPresentation = m_refServicesLocator.Resolve<IPresentationService>().Presentation;
            // Must come before the lookup, because the query below relies on the presentation's
            // converter providers holding an entry for this asset.
            DesignPresentation.EmbedConverterInPresentation(this);

            // First throws InvalidOperationException when no provider matches. Each provider
            // checked before the match must have a DesignLocalExternalAssetDefinitionVM
            // definition, or the as-cast yields null and the lambda throws.
            ExternalConvertersModel converterModel = DesignPresentation.ConvertersProviders.Where(item => (item.Definition as DesignLocalExternalAssetDefinitionVM).ExternalAssetName == ExternalAssetName).First().Model as ExternalConvertersModel;

            // No parameters are added here, unlike the native converter, which creates one default
            // parameter per input.
            ConvertedPropertyValueModel convertedPropertyValueModel = new ConvertedPropertyValueModel()
            {
                ConverterInstance = new ExternalConvertersPropertyValueModel()
                {
                    Composite = converterModel
                }
            };

            // The converter is identified by its method name inside the embedded composite.
            convertedPropertyValueModel.ConverterName = new ValuePropertyValueModel() { ExplicitValue = this.MethodInfo.Name };

            return convertedPropertyValueModel;
        }

        #endregion
    }
}
