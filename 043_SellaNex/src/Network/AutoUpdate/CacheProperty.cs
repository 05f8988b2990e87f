/*
 * A string key/value pair that XML serialization writes as two attributes, raising a
 * property-change notification on each assignment.
 */
using System;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Network.AutoUpdate
{
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CacheProperty : IFWViewModel
    {
        #region Properties
        private string keyField;
        [System.Xml.Serialization.XmlAttribute]
        public string Key
        {
            get { return keyField; }
            set
            {
                keyField = value;
                // Fires on every assignment, even when the new value equals the old one.
                this.NotifyPropertyChanged("Key");
            }
        }

        private string valueField;
        [System.Xml.Serialization.XmlAttribute]
        public string Value
        {
            get { return valueField; }
            set
            {
                valueField = value;
                this.NotifyPropertyChanged("Value");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// XML serialization needs a public parameterless constructor to rebuild instances from
        /// attributes.
        /// </summary>
        public CacheProperty()
        {
        }
        #endregion
    }
}
