/*
 * Ties an entity to its meta model and keeps a dictionary of attribute value models keyed by
 * attribute GUID. Storing a value takes a reference on it and subscribes to its ValueChanged.
 * Replacing or clearing a value undoes both, so each stored value holds one reference and one
 * subscription from this entity. Every store, and every change reported by a stored value, is
 * re-raised as AttributeValueChanged carrying that value model. Dispose clears the attributes
 * before the base disposes.
 */
using SellaNex.DataModel.Attributes;
using SellaNex.DataModel.Events;
using SellaNex.DataModel.MetaModel;
using SellaNex.DataModel.MetaModel.Attributes;
using System.Collections.Generic;
using System.Linq;


namespace SellaNex.DataModel
{
    public abstract class IFWEntityModel<T> : IFWAbstractModel 
                                                    where T : IFWEntityMetaModel
    {
        #region Properties

        protected T m_refMetaModel;
        public virtual T MetaModel 
        {
            get { return m_refMetaModel; }
            set 
            {
                if (m_refMetaModel != value)
                {
                    m_refMetaModel = value;
                    NotifyPropertyChanged("MetaModel");
                }
            }
        }

        /// <summary>
        /// Maps each attribute GUID to its value model; the constructor creates it, and it is
        /// otherwise replaced only through the property below.
        /// </summary>
        protected Dictionary<string, IFWAbstractAttributeValueModel> m_refAttributeGUIDsToValues;
        protected Dictionary<string, IFWAbstractAttributeValueModel> AttributeGUIDsToValues 
        {
            get { return m_refAttributeGUIDsToValues; }
            set 
            {
                if (m_refAttributeGUIDsToValues != value)
                {
                    m_refAttributeGUIDsToValues = value;
                    NotifyPropertyChanged("AttributeGUIDsToValues");
                }
            }
        }

        #endregion


        #region Events

        public event IFWAttributeValueChangedEventHandler AttributeValueChanged;

        protected void RaiseValueChanged(IFWAbstractAttributeValueModel refAttributeValueModel)
        {
            if (AttributeValueChanged != null)
            {
                AttributeValueChanged(this, new IFWAttributeValueChangedEventArgs(refAttributeValueModel));
            }
        }

        #endregion
        

        #region Constructors

        public IFWEntityModel()
        {
            AttributeGUIDsToValues = new Dictionary<string, IFWAbstractAttributeValueModel>();
        }

        #endregion


        #region Methods
        
        /// <summary>
        /// refAttribute must not be null, because the lookup uses its GUID.
        /// </summary>
        public virtual bool GetAttributeValue(IFWAbstractAttributeMetaModel refAttribute, out object refValue)
        {
            return GetAttributeValue(refAttribute.GUID, out refValue);
        }

        /// <summary>
        /// Returns true when the GUID is present even if the stored model's Value is null, which
        /// separates a missing attribute from an empty one. A null GUID makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public virtual bool GetAttributeValue(string strAttributeGUID, out object refValue)
        {
            refValue = null;
            if (AttributeGUIDsToValues.ContainsKey(strAttributeGUID))
            {
                refValue = AttributeGUIDsToValues[strAttributeGUID].Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for an unknown GUID rather than throwing.
        /// </summary>
        public virtual IFWAbstractAttributeValueModel GetAttributeValueModel(string strGUID)
        {
            if (AttributeGUIDsToValues.ContainsKey(strGUID))
            {
                return AttributeGUIDsToValues[strGUID];
            }
            return null;
        }

        public virtual IFWAbstractAttributeValueModel GetAttributeValueModel(IFWAbstractAttributeMetaModel refAttribute)
        {
            return GetAttributeValueModel(refAttribute.GUID);
        }

        public void SetAttributeValueByGUID(string strGUID, IFWAbstractAttributeValueModel value)
        {
            IFWAbstractAttributeValueModel refPrevValue;
            if (AttributeGUIDsToValues.TryGetValue(strGUID, out refPrevValue))
            {
                // The previous model is unsubscribed and released before its slot is overwritten.
                // Setting the same model again releases and then re-takes its reference, which
                // leaves the count balanced.
                refPrevValue.ValueChanged -= OnAttributeValueChanged;
                refPrevValue.RemoveReference(null);
            }

            AttributeGUIDsToValues[strGUID] = value;
            
            // value is dereferenced here for the reference and the subscription, so callers pass a
            // non-null model.
            value.AddReference(null);
            value.ValueChanged += OnAttributeValueChanged;

            // Raised on every store, including the first one for a GUID and a re-store of the same
            // model.
            RaiseValueChanged(value);
        }
        
        public void AddAttributeValue(IFWAbstractAttributeValueModel value)
        {
            // The key comes from the value's meta model, so value and value.MetaModel must be
            // non-null; an existing value under that GUID is replaced.
            SetAttributeValueByGUID(value.MetaModel.GUID, value);
        }

        public void ClearAttributes()
        {
            if (AttributeGUIDsToValues != null)
            {
                // Remove all references.
                foreach (var keyValuePair in AttributeGUIDsToValues)
                {
                    keyValuePair.Value.ValueChanged -= OnAttributeValueChanged;
                    keyValuePair.Value.RemoveReference(null);
                }
                // Clearing after the loop keeps the dictionary unmodified while it is being
                // enumerated.
                AttributeGUIDsToValues.Clear();
            }
        }

        public int GetAttributeGUIDsCount()
        {
            if (AttributeGUIDsToValues == null)
            {
                return 0;
            }
            return AttributeGUIDsToValues.Count;
        }

        public ICollection<IFWAbstractAttributeValueModel> GetAttributeValues()
        {
            if (AttributeGUIDsToValues == null)
            {
                return null;
            }
            // This is the dictionary's live Values view, so later stores and clears show through
            // it.
            return AttributeGUIDsToValues.Values;
        }

        public bool ContainsAttributeGUID(string strAttributeGUID)
        {
            if (AttributeGUIDsToValues == null)
            {
                return false;
            }
            return AttributeGUIDsToValues.ContainsKey(strAttributeGUID);
        }

        public Dictionary<string, object> ListAttributeValuesByGUID()
        {
            if (AttributeGUIDsToValues == null)
            {
                return null;
            }
            // Builds a snapshot: each entry holds the Value read at call time, not the value model
            // itself.
            return AttributeGUIDsToValues.ToDictionary(refPair => refPair.Key, refPair => refPair.Value.Value);
        }

        public override void Dispose()
        {
            ClearAttributes();
            base.Dispose();
        }

        protected virtual void OnAttributeValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<object> args)
        {
            // If the sender is not an attribute value model, the event still fires, carrying null.
            RaiseValueChanged(sender as IFWAbstractAttributeValueModel);
        }
        #endregion
    }
}
