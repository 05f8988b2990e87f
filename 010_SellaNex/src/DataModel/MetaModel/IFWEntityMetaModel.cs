/*
 * Describes an entity as a GUID plus a map from string key to attribute meta model. It offers
 * lookup by key and a filter that picks out the variant attributes. Both setters raise a change
 * notification only when the stored string or dictionary reference actually differs.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.DataModel.MetaModel.Attributes;

namespace SellaNex.DataModel.MetaModel
{
    public class IFWEntityMetaModel : IFWViewModel
    {
        protected string m_refGUID;
        public string GUID
        {
            get { return m_refGUID; }
            set
            {
                if (m_refGUID != value)
                {
                    m_refGUID = value;
                    NotifyPropertyChanged("GUID");
                }
            }
        }

        /// <summary>
        /// Replacing the whole dictionary raises KeyToAttributes, but adding or removing entries in
        /// the current one raises nothing.
        /// </summary>
        protected Dictionary<string, IFWAbstractAttributeMetaModel> m_mapKeyToAttributes = new Dictionary<string,IFWAbstractAttributeMetaModel>();
        public Dictionary<string, IFWAbstractAttributeMetaModel> KeyToAttributes
        {
            get { return m_mapKeyToAttributes; }
            set
            {
                if (m_mapKeyToAttributes != value)
                {
                    m_mapKeyToAttributes = value;
                    NotifyPropertyChanged("KeyToAttributes");
                }
            }
        }

        /// <summary>
        /// Returns null for a missing key instead of throwing, because TryGetValue leaves the out
        /// variable at its default.
        /// </summary>
        public IFWAbstractAttributeMetaModel GetAttributeMetaModelByKey(string strKey)
        {
            IFWAbstractAttributeMetaModel refAttributeMetaModel = null;
            KeyToAttributes.TryGetValue(strKey, out refAttributeMetaModel);
            return refAttributeMetaModel;
        }

        public List<IFWAbstractAttributeMetaModel> GetVariantAttributes()
        {
            // The result is a new list, so later changes to the map do not alter it; its order
            // follows the dictionary's enumeration.
            return KeyToAttributes.Where(item => item.Value.IsVariantAttribute).Select(item => item.Value).ToList();
        }
    }
}
