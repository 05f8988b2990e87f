/*
 * Turns the elements of a loaded XDocument into IFWXmlDataDCVM items in Items. Subclasses
 * implement LoadDocument, which stores m_refDocument and calls UpdateDataFromDocument, as the
 * file-based subclass does. Changing XmlNodeForEntity or EntityAttributeKey clears all data and
 * reloads. With no key, the items are rebuilt from scratch on each update. With a key, elements
 * are matched to existing items by the key attribute's value: matched items are updated in place,
 * new ones are added, and items whose element is gone are removed. Only keyed mode fills the id
 * map that GetDataFromId reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.ExternalAsset.DomainComponents
{
    public abstract class IFWXmlDataSourceDCVM : IFWSimpleDataSourceVM
    {
        protected string    m_refXmlNodeForEntity   = null;

        protected abstract void LoadDocument();

        [IFWViewModelInterfaceProperty]
        public string           XmlNodeForEntity
        {
            get { return m_refXmlNodeForEntity; }
            set
            {
                // The old value is captured before assignment so the handler and the event both
                // receive the old and new values.
                var refOldValue = m_refXmlNodeForEntity;
                if (m_refXmlNodeForEntity != value)
                {
                    m_refXmlNodeForEntity = value;
                    // The reload runs before PropertyChanged and the typed event, so listeners
                    // already see Items rebuilt for the new node name.
                    HandleXmlNodeForEntityChanged(refOldValue, m_refXmlNodeForEntity);
                    NotifyPropertyChanged("XmlNodeForEntity");
                    RaiseXmlNodeForEntityChanged(refOldValue, m_refXmlNodeForEntity);
                }
            }
        }

        #region XmlNodeForEntityChanged Event
        public event IFWPropertyChangedEventHandler<string>   XmlNodeForEntityChanged;
        protected void  RaiseXmlNodeForEntityChanged(string refOldValue, string refNewValue)
        {
            if (this.XmlNodeForEntityChanged != null)
                this.XmlNodeForEntityChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }
        #endregion

        protected string    m_refEntityAttributeKey = null;

        [IFWViewModelInterfaceProperty]
        public string           EntityAttributeKey
        {
            get { return m_refEntityAttributeKey; }
            set
            {
                var refOldValue = m_refEntityAttributeKey;
                if (m_refEntityAttributeKey != value)
                {
                    m_refEntityAttributeKey = value;
                    HandleEntityAttributeKeyChanged(refOldValue, m_refEntityAttributeKey);
                    NotifyPropertyChanged("EntityAttributeKey");
                    RaiseEntityAttributeKeyChanged(refOldValue, m_refEntityAttributeKey);
                }
            }
        }

        #region EntityAttributeKeyChanged Event
        public event IFWPropertyChangedEventHandler<string>   EntityAttributeKeyChanged;
        protected void  RaiseEntityAttributeKeyChanged(string refOldValue, string refNewValue)
        {
            if (this.EntityAttributeKeyChanged != null)
                this.EntityAttributeKeyChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }
        #endregion

        /// <summary>
        /// Maps a key attribute value to its item. It is filled only when EntityAttributeKey is
        /// set, and cleared together with Items.
        /// </summary>
        protected Dictionary<string, IFWXmlDataDCVM>    m_mapIDToData       = new Dictionary<string,IFWXmlDataDCVM>();
        protected XDocument								m_refDocument;

        public IFWXmlDataSourceDCVM()
        {
            // Nothing do
        }

        #region Event Handling

        protected virtual void  HandleXmlNodeForEntityChanged(string refOldValue, string refNewValue)
        {
            ReloadDocument();
        }
        protected virtual void  HandleEntityAttributeKeyChanged(string refOldValue, string refNewValue)
        {
            ReloadDocument();
        }

        protected void  ReloadDocument()
        {
            // Clearing first makes a keyed update treat every element as new, so no item built
            // under the old node name or key is reused.
            ClearData();
            LoadDocument();
        }

        private void    ClearData()
        {
            this.Items.Clear();
            m_mapIDToData.Clear();
        }

        protected void      UpdateDataFromDocument()
        {
            // A missing document or a blank entity node name empties both Items and the id map.
            if ((m_refDocument != null) && ! string.IsNullOrWhiteSpace(XmlNodeForEntity))
            {
                if (string.IsNullOrWhiteSpace(EntityAttributeKey))
                {
                    ClearData();
                    // Descendants matches elements with this name at any depth, in document order.
                    IEnumerable<XElement>   listXmlElements = m_refDocument.Descendants(XmlNodeForEntity);
                    foreach (XElement refXmlElement in listXmlElements)
                    {
                        IFWXmlDataDCVM refData = new IFWXmlDataDCVM(refXmlElement);
                        this.Items.Add(refData);
                    }
                }
                else
                {
                    // This snapshot of the current items drives removal. Each matched item is
                    // taken out, and whatever remains had no element in this document. For
                    // example, with items A and B and a document holding B and C, B is updated, C
                    // is added and A is removed.
                    List<IIFWContract>  listRemainingData = this.Items.ToList();
                    IEnumerable<XElement>   listXmlElements = m_refDocument.Descendants(XmlNodeForEntity);
                    foreach (XElement refXmlElement in listXmlElements)
                    {
                        XAttribute  refIDAttribute = refXmlElement.Attribute(EntityAttributeKey);
                        if (refIDAttribute != null)
                        {
                            string    strID = refIDAttribute.Value;
                            // If two elements share an id, the second one updates the same item
                            // again, so the last element's values win.
                            if (m_mapIDToData.ContainsKey(strID))
                            {
                                IFWXmlDataDCVM refData = m_mapIDToData[strID];
                                refData.UpdateFromElement(refXmlElement);
                                listRemainingData.Remove(refData);
                            }
                            else
                            {
                                IFWXmlDataDCVM refData = new IFWXmlDataDCVM(refXmlElement);
                                m_mapIDToData[strID] = refData;
                                this.Items.Add(refData);
                            }
                        }
                        else
                        {
                            // An element without the key attribute is logged and skipped, so it
                            // never becomes an item.
                            IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "Invalid entry in Xml document : An entity doesn't expose the awaited key attribute '" + EntityAttributeKey + "'");
                        }
                    }
                    // Destroy the remaining data
                    foreach (IIFWContract refData in listRemainingData)
                    {
                        this.Items.Remove(refData);
                        object refEntityKeyValue = null;
                        // The map key is read back from the item's dynamic property named by the
                        // current key. The map entry is removed only when that property is found.
                        if ((refData as IFWXmlDataDCVM).GetDynamicPropertyValue(EntityAttributeKey, out refEntityKeyValue))
                        {
                            m_mapIDToData.Remove(refEntityKeyValue as string);
                        }
                    }
                }
            }
            else
            {
                ClearData();
            }
        }

        #region Items Handling

        protected override void OnItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            // Each added item receives this source's services locator, and a removed item loses
            // it.
            base.OnItemAdded(sender, e);
            (e.Param as SellaNex.Assets.Common.IFWAbstractLibraryItem).ServicesLocator = this.ServicesLocator;
        }

        protected override void OnItemRemoved(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            base.OnItemRemoved(sender, e);
            (e.Param as SellaNex.Assets.Common.IFWAbstractLibraryItem).ServicesLocator = null;
        }
        #endregion

        #endregion

        #region API Implementation

        public IFWXmlDataDCVM   GetDataFromId(string strId)
        {
            // Returns null for any id not in the map, including every id when no key attribute is
            // set.
            if (m_mapIDToData.ContainsKey(strId))
                return m_mapIDToData[strId];
            return null;
        }
        #endregion

        #region IIFWDisposable Members
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
