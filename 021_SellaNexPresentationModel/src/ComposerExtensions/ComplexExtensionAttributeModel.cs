using System.Collections.Generic;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.ComposerExtensions
{
    /// <summary>
    /// A key and value pair with nested Infos of the same type, forming a tree of attributes of any
    /// depth.
    /// </summary>
    public class ComplexExtensionAttributeModel : AbstractModel
    {
        #region Property(ies)
        /// <summary>
        /// Get / set the value of the field <see cref="Key"/>
        /// </summary>
        protected string m_refKey = "";
        /// <summary>
        /// Get / set the value of the field <see cref="Value"/>
        /// </summary>
        protected string m_refValue = "";
        /// <summary>
        /// Get / set the value of the field <see cref="Infos"/>
        /// </summary>
        protected List<ComplexExtensionAttributeModel> m_lstInfos = new List<ComplexExtensionAttributeModel>();
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor(s)
        /// </summary>
        public ComplexExtensionAttributeModel()
        {
        }
        #endregion

        #region IFW Tree view
        /// <summary>
        /// Gets or sets Key.
        /// </summary>
        public string Key
        {
            get { return m_refKey; }
            set
            {
                string refOldValue = m_refKey;
                // Ordinal string comparison, so an equal key raises no notification; null is
                // accepted and replaces the empty default.
                if (m_refKey != value)
                {
                    m_refKey = value;
                    NotifyPropertyChanged("Key", refOldValue, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets Value.
        /// </summary>
        public string Value
        {
            get { return m_refValue; }
            set
            {
                string refOldValue = m_refValue;
                if (m_refValue != value)
                {
                    m_refValue = value;
                    NotifyPropertyChanged("Value", refOldValue, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets Infos.
        /// </summary>
        public List<ComplexExtensionAttributeModel> Infos
        {
            get { return m_lstInfos; }
            set
            {
                List<ComplexExtensionAttributeModel> refOldValue = m_lstInfos;
                // Reference comparison: changing items inside the current list raises no
                // notification, only assigning another list does.
                if (m_lstInfos != value)
                {
                    m_lstInfos = value;
                    NotifyPropertyChanged("Infos", refOldValue, value);
                }
            }
        }
        #endregion

        #region Other
        /// <summary>
        /// Fill member of this instance with the copy of second instance passed in parameter.
        /// </summary>
        /// <param name="refObj">Instance of this class to copy.</param>
        /// <param name="refServicesLocator">Service locator</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is ComplexExtensionAttributeModel)
            {
                ComplexExtensionAttributeModel refModel = refObj as ComplexExtensionAttributeModel;
                Key = refModel.Key;
                Value = refModel.Value;
                // A new list is always assigned, so the copy never shares the source's list even
                // when the source's Infos is null.
                Infos = new List<ComplexExtensionAttributeModel>();
                if (refModel.Infos != null)
                foreach (ComplexExtensionAttributeModel pComplexExtensionAttributeModel in refModel.Infos)
                {
                    // Each nested attribute is cloned recursively with the same locator, so the
                    // whole subtree is copied.
                    Infos.Add(pComplexExtensionAttributeModel.Clone(refServicesLocator) as ComplexExtensionAttributeModel);
                }
                
            }
        }
        #endregion
    }
}
