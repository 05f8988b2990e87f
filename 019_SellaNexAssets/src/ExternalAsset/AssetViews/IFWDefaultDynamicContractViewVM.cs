/*
 * Turns the dynamic properties of the current contract into a flat list of "name : value" lines
 * for display. The list is rebuilt from scratch whenever the domain component is replaced, and
 * whenever a dynamic component adds, removes or changes a property. HandleDomainComponentChanged
 * moves the three event subscriptions from the old component to the new one before rebuilding. The
 * rebuild walks the property list recursively and writes only string values and nested XML data
 * collections. Each nesting level adds one leading space.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAsset.DomainComponents;
using SellaNex.Attributes;
using SellaNex.Dynamic;
using SellaNex.Events;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAsset.AssetViews
{
    [IFWAssetViewDefinition(Name = "DefaultDynamicView", ContractType = typeof(IIFWContract))]
    [IFWComposer(DisplayedName = "",
    IsBrowsable = false)]
    public class IFWDefaultDynamicContractViewVM : IFWAssetViewVM<IIFWContract>
    {
        #region Public members

        /// <summary>
        /// UpdateSummaryItems clears and refills whatever collection this property currently holds,
        /// so a collection assigned here becomes the one that is rebuilt.
        /// </summary>
        public IFWObservableCollection<string> SummaryItems
        {
            get
            {
                return m_refSummaryItems;
            }

            set
            {
                if (m_refSummaryItems != value)
                {
                    m_refSummaryItems = value;

                    NotifyPropertyChanged("SummaryItems");
                }
            }
        }
        #endregion

        #region Protected members

        /// <summary>
        /// Collection of string that will be display as the asset informations.
        /// </summary>
        protected IFWObservableCollection<string> m_refSummaryItems = new IFWObservableCollection<string>();
        #endregion

        #region Private members

        /// <summary>
        /// Method invoked when the value of one property has changed.
        /// </summary>
        protected void OnDynamicPropertyValueChanged(object sender, IFWGenericEventArgs<String> e)
        {
            // All three handlers ignore their event arguments and trigger a full rebuild, so any
            // single property change regenerates every line.
            UpdateSummaryItems();
        }

        /// <summary>
        /// Method invoked when any property has been removed to the Domain component.
        /// </summary>
        protected void OnDynamicPropertyRemoved(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            UpdateSummaryItems();
        }

        /// <summary>
        /// Method invoked when any property has been bound to the Domain component.
        /// </summary>
        protected void OnDynamicPropertyAdded(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            UpdateSummaryItems();
        }

        #endregion

        #region IFWDomainComponentsHandlerVM

        protected override void HandleDomainComponentChanged(IIFWContract refOldValue, IIFWContract refNewValue)
        {
            base.HandleDomainComponentChanged(refOldValue, refNewValue);

            // Detaching from the old component stops it from rebuilding this list after
            // replacement. It also ends that component's reference to this view model through the
            // delegates.
            if (refOldValue != null && refOldValue is IIFWDynamicType)
            {
                (refOldValue as IIFWDynamicType).DynamicPropertyAdded -= OnDynamicPropertyAdded;
                (refOldValue as IIFWDynamicType).DynamicPropertyRemoved -= OnDynamicPropertyRemoved;
                (refOldValue as IIFWDynamicType).DynamicPropertyValueChanged -= OnDynamicPropertyValueChanged;
            }
            if (refNewValue != null && refNewValue is IIFWDynamicType)
            {
                (refNewValue as IIFWDynamicType).DynamicPropertyAdded += OnDynamicPropertyAdded;
                (refNewValue as IIFWDynamicType).DynamicPropertyRemoved += OnDynamicPropertyRemoved;
                (refNewValue as IIFWDynamicType).DynamicPropertyValueChanged += OnDynamicPropertyValueChanged;
            }
            // The rebuild runs even when the new value is null or not dynamic, so the list is
            // emptied or refreshed in every case.
            UpdateSummaryItems();
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Update SummaryItems.
        /// </summary>
        protected void UpdateSummaryItems()
        {
            // The list is cleared first so that repeated rebuilds do not append duplicate lines.
            SummaryItems.Clear();

            if (DomainComponent != null)
            {
                AppendDynamicDataProperties(DomainComponent as IFWDomainComponentVM);
            }
        }

        /// <summary>
        /// Example: a string property Name "A" yields "Name : A". A collection property Items
        /// holding one child with string Id "7" yields "Items : " and then " Id : 7". Deeper
        /// children would get two spaces.
        /// </summary>
        private void AppendDynamicDataProperties(IFWDomainComponentVM refDomainComponent, string strPrefix = "")
        {
            List<IFWPropertyInfo> refLPropInfo = refDomainComponent.Infos.ListProperties(refDomainComponent);

            foreach (var item in refLPropInfo)
            {
                object refVal = item.GetPropertyValue(refDomainComponent);
                // Values that are neither strings nor XML data collections, including null,
                // produce no line at all.
                if (refVal is String)
                    SummaryItems.Add(strPrefix + item.Name + " : " + (String)refVal);
                else if (refVal is IFWObservableCollection<IFWXmlDataDCVM>)
                {
                    IFWObservableCollection<IFWXmlDataDCVM> arrColVal = refVal as IFWObservableCollection<IFWXmlDataDCVM>;
                    // The collection's header line carries no value, and its children follow it
                    // with one more space of indentation.
                    SummaryItems.Add(strPrefix + item.Name + " : ");
                    foreach (IFWXmlDataDCVM refXMLData in arrColVal)
                    {
                        AppendDynamicDataProperties(refXMLData, strPrefix + " ");
                    }
                }       
            }
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
