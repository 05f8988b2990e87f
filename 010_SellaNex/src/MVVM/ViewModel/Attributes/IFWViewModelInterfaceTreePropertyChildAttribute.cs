using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface Tree Property Child Attribute, this allows to declare
    /// a child interface type (optional bag.)
    /// The property must be a valid view model child type.
    /// The child type must be a gnerated interface, OR
    /// a custom interface must be linked with type of the property in modeler.
    /// 
    /// It reports the child interface type to the IFWIChildProperty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IFWViewModelInterfaceTreePropertyChildAttribute : Attribute
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfaceTreePropertyChildAttribute()
        {
        }
        #endregion Constructors
    }
}
