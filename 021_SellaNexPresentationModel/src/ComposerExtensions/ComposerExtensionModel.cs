using System.Collections.Generic;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.ComposerExtensions
{
    /// <summary>
    /// An editor extension setting: a name and plain value plus a list of complex attributes that
    /// can nest.
    /// </summary>
    public class ComposerExtensionModel : AbstractModel
    {
        #region Property(ies)

        /// <summary>
        /// Get / set the value of the field <see cref="Name"/>
        /// </summary>
        protected string m_refName = "";
        /// <summary>
        /// Get / set the value of the field <see cref="Value"/>
        /// </summary>
        protected string m_refValue = "";
        /// <summary>
        /// Get / set the value of the field <see cref="ComplexAttributes"/>
        /// </summary>
        protected List<ComplexExtensionAttributeModel> m_refComplexAttributes = new List<ComplexExtensionAttributeModel>();
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor(s)
        /// </summary>
        public ComposerExtensionModel()
        {
        }
        #endregion

        #region IFW TreeView
        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                string refOldValue = m_refName;
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name", refOldValue, value);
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
                if (m_refValue != value)
                {
                    m_refValue = value;
                    // Unlike Name, this notification carries no old and new values.
                    NotifyPropertyChanged("Value");
                }
            }
        }
        /// <summary>
        /// Gets or sets ComplexAttributes.
        /// </summary>
        public List<ComplexExtensionAttributeModel> ComplexAttributes
        {
            get { return m_refComplexAttributes; }
            set
            {
                List<ComplexExtensionAttributeModel> refOldValue = m_refComplexAttributes;
                // Reference comparison only; editing the existing list in place raises no
                // notification.
                if (m_refComplexAttributes != value)
                {
                    m_refComplexAttributes = value;
                    NotifyPropertyChanged("ComplexAttributes", refOldValue, value);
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
            if (refObj is ComposerExtensionModel)
            {
                ComposerExtensionModel refModel = refObj as ComposerExtensionModel;
                Name = refModel.Name;
                Value = refModel.Value;
                // Always replaced by a new list, so the clone and the source never share attribute
                // lists, and a null source list becomes empty.
                ComplexAttributes = new List<ComplexExtensionAttributeModel>();
                if (refModel.ComplexAttributes != null)
                foreach (ComplexExtensionAttributeModel pComplexExtensionAttributeModel in refModel.ComplexAttributes)
                {
                    // Attributes are cloned one by one, which copies their nested Infos as well.
                    ComplexAttributes.Add(pComplexExtensionAttributeModel.Clone(refServicesLocator) as ComplexExtensionAttributeModel);
                }
            }
        }
        #endregion
    }
}
