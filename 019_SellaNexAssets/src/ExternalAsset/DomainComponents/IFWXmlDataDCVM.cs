/*
 * Turns an XML element into a tree of dynamic view-model nodes. Each attribute becomes a string
 * property. Each child element becomes a collection property holding one node for each of its own
 * child elements. For example, <Item a="1"><Rows><Row/><Row/></Rows></Item> gives DataType "Item",
 * a property "a" with value "1", and a property "Rows" holding two "Row" nodes. Both "Row" nodes
 * are also tree Children. UpdateFromElement can be called again: it reuses properties with the
 * same name, registers new ones and unregisters the rest, while the child hooks pass the services
 * locator down and keep reference counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAsset.DomainComponents;
using SellaNex.Assets.Patterns.Dynamics;
using SellaNex.Dynamic;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAsset.DomainComponents
{
    [IFWDomainComponentDefinition(Name = "XmlData", 
        DefaultContractType = typeof(IIFWContract))]
    public class IFWXmlDataDCVM : 
        IFWDynamicDomainComponentVM
    {
        #region DataType

        public event IFWPropertyChangedEventHandler<string> DataTypeChanged;

        protected string m_refDataType = "";
        /// <summary>
        /// Assigning the current value does nothing. Otherwise the order is HandleDataTypeChanged,
        /// then the property notification, then the DataTypeChanged event, and each receives the
        /// old and new values.
        /// </summary>
        public string DataType
        {
            get { return m_refDataType; }
            set
            {
                string refOldValue = m_refDataType;
                if (m_refDataType != value)
                {
                    m_refDataType = value;
                    HandleDataTypeChanged(refOldValue, m_refDataType);
                    NotifyPropertyChanged("DataType");
                    RaiseDataTypeChanged(refOldValue, m_refDataType);
                }
            }
        }

        protected void RaiseDataTypeChanged(string refOldValue, string refNewValue)
        {
            if (DataTypeChanged != null)
            {
                DataTypeChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleDataTypeChanged(string refOldValue, string refNewValue) { }
        #endregion

        #region Constructors
        /// <summary>
        /// DataType is set before the element is read; it is the element's name including any
        /// namespace, because XName.ToString is used.
        /// </summary>
        public IFWXmlDataDCVM(XElement refElement)
        {
            DataType = refElement.Name.ToString();
            UpdateFromElement(refElement);
        }

        #endregion

        public void UpdateFromElement(XElement refDataElement)
        {
            // Existing children are removed first, so the loop below rebuilds the whole child tree
            // from the new element.
            Children.Clear();

            // A snapshot of the current properties: each name matched below is taken out, and what
            // remains at the end is unregistered.
            List<IFWDynamicPropertyInfo> refLstOldEntries = DynamicProperties.ToList();

            foreach (XAttribute refAttr in refDataElement.Attributes())
            {
                string strPropertyName = refAttr.Name.ToString();
                IFWDynamicPropertyInfo refOldProp = refLstOldEntries.Where(oldItem => oldItem.Name == strPropertyName).FirstOrDefault();
                if (refOldProp != null)
                {
                    // A property that already exists keeps its registration and only gets the new
                    // value.
                    SetDynamicPropertyValue(strPropertyName, refAttr.Value);
                    refLstOldEntries.Remove(refOldProp);
                }
                else
                {
                    // New attributes are registered as string properties.
                    RegisterDynamicProperty(strPropertyName, typeof(string), refAttr.Value, true, true);
                }
            }

            // Only the grandchildren become nodes; the attributes and text of this middle element
            // are not read.
            foreach (XElement refElement in refDataElement.Elements())
            {
                string strPropertyName = refElement.Name.ToString();
                IFWObservableCollection<IFWXmlDataDCVM> refAttrMap = new IFWObservableCollection<IFWXmlDataDCVM>();
                foreach (XElement refChildElement in refElement.Elements())
                {
                    IFWXmlDataDCVM refChild = new IFWXmlDataDCVM(refChildElement);
                    // Assigned before the child is added, so the new child already has the locator
                    // when OnChildAdded runs.
                    refChild.ServicesLocator = ServicesLocator;
                    // OnChildAdded takes the child's reference, which OnChildRemoved releases.
                    Children.Add(refChild);
                    refAttrMap.Add(refChild);
                }

                IFWDynamicPropertyInfo refOldProp = refLstOldEntries.Where(oldItem => oldItem.Name == strPropertyName).FirstOrDefault();

                if (refOldProp != null)
                {
                    // The property is given a new collection each time, not an update of the old
                    // one.
                    SetDynamicPropertyValue(strPropertyName, refAttrMap);
                    refLstOldEntries.Remove(refOldProp);
                }
                else
                {
                    RegisterDynamicProperty(strPropertyName, typeof(IFWObservableCollection<IFWXmlDataDCVM>), refAttrMap, true, true);
                }

            }

            // Properties whose attribute or element is gone from the new XML are unregistered.
            foreach (IFWDynamicPropertyInfo refOldEntry in refLstOldEntries)
            {
                UnregisterDynamicProperty(refOldEntry.Name);
            }
        }
        /// <summary>
        /// Applies only to children that implement IIFWContract; the cast assumes such a child is
        /// also an IFWAbstractLibraryItem.
        /// </summary>
        protected override void  OnChildAdded(object sender, IFWTreeViewModel e)
        {
 	         base.OnChildAdded(sender, e);
             if (e is IIFWContract)
             {
                 (e as SellaNex.Assets.Common.IFWAbstractLibraryItem).ServicesLocator = ServicesLocator;
                 (e as IIFWContract).AddReference();
             }
        }
        /// <summary>
        /// Undoes OnChildAdded: it clears the locator and releases the reference.
        /// </summary>
        protected override void OnChildRemoved(object sender, IFWTreeViewModel e)
        {
            base.OnChildRemoved(sender, e);
            if (e is IIFWContract)
            {
                (e as SellaNex.Assets.Common.IFWAbstractLibraryItem).ServicesLocator = null;
                (e as IIFWContract).RemoveReference();
            }
        }

        /// <summary>
        /// Passes a new locator down to every contract child, so the whole subtree follows its
        /// parent.
        /// </summary>
        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            base.HandleServicesLocatorChanged(refOldValue, refNewValue);
            foreach (IFWTreeViewModel item in Children)
            {
                if (item is IIFWContract)
                {
                    (item as SellaNex.Assets.Common.IFWAbstractLibraryItem).ServicesLocator = ServicesLocator;
                }
            }
        }
        public override void Dispose()
        {
            // Children are cleared before the base dispose, so each child goes through
            // OnChildRemoved and gives up its reference first.
            Children.Clear();
            base.Dispose();
        }
    }
}
