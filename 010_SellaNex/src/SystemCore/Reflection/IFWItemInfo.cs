using System.Collections.Generic;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.SystemCore.Reflection
{
    public class IFWItemInfo : IFWViewModel
    {
        protected string m_strName = "";
        public string Name
        {
            get { return m_strName; }
            // Protected setter, so the name is fixed by the constructor or by subclasses.
            protected set 
            {
                string strOldValue = m_strName;

                // Compare-then-store keeps identical names from raising NameChanged.
                if(m_strName != value)
                {
                    m_strName = value;

                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(strOldValue, m_strName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected Dictionary<string, object> m_refMetadatas;
        /// <summary>
        /// Excluded from the IstarSync processing by its attribute.
        /// </summary>
        [IstarSync(skip = true)]
        public Dictionary<string, object> Metadatas
        {
            get { return m_refMetadatas; }
            set
            {
                Dictionary<string, object> refOldValue = m_refMetadatas;

                if (m_refMetadatas != value)
                {
                    m_refMetadatas = value;

                    HandleMetadatasChanged(refOldValue, m_refMetadatas);
                    NotifyPropertyChanged("Metadatas");
                    RaiseMetadatasChanged(refOldValue, m_refMetadatas);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Dictionary<string, object>> MetadatasChanged;
        protected void RaiseMetadatasChanged(Dictionary<string, object> refOldValue, Dictionary<string, object> refNewValue)
        {
            if (MetadatasChanged != null)
            {
                MetadatasChanged(this, new IFWPropertyChangedEventArgs<Dictionary<string, object>>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleMetadatasChanged(Dictionary<string,object> refOldValue, Dictionary<string,object> refNewValue)
        {
        }


        public IFWItemInfo()
        {
            // Goes through the setter, so a fresh item already raises "Metadatas" during
            // construction and the map is never null afterwards unless reassigned.
            Metadatas = new Dictionary<string, object>();
        }

        public IFWItemInfo(string strName)
            : this()
        {
            Name = strName;
        }

        public void RegisterMetadata(string strName, object refValue)
        {
            // Indexer assignment overwrites an existing key rather than throwing on duplicates; it
            // raises no change notification.
            Metadatas[strName] = refValue;
        }

        public object GetMetadata(string strName)
        {
            // A missing key yields null, which cannot be told apart from a key registered with a
            // null value.
            if (Metadatas.ContainsKey(strName))
            {
                return Metadatas[strName];
            }

            return null;
        }
    }
}
