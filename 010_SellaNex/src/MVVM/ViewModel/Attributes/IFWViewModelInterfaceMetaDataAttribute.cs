using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface MetaData Attribute, this allows to declare
    /// custom attributes based on a string name and a value.
    /// It allows to attach custom information about methods/properties/events etc...
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class IFWViewModelInterfaceMetaDataAttribute
        : Attribute
    {
        #region Public properties

        /// <summary>
        /// The custom key name of the custom information.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// The custom value attached to the specified key (name).
        /// </summary>
        public object Value { get; protected set; }
        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Constructor used to initiate some properties.
        /// </summary>
        /// <param name="strName">Custom key name of the custom information.</param>
        /// <param name="objValue">
        /// Custom value attached to the specified key (name).
        /// Attribute constructor arguments must be constants,
        /// custom value must be constructed inside the provider
        /// (based on the string name for example).
        /// </param>
        public IFWViewModelInterfaceMetaDataAttribute(string strName, object objValue)
        {
            // Only set here or by subclasses through the protected setters. Several instances may
            // sit on one member, so the same Name can repeat.
            Name = strName;
            Value = objValue;
        }
        #endregion Constructors
    }
}
