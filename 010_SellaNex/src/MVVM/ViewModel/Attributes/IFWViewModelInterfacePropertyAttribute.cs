using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface Property Attribute, this allows to declare
    /// property as a clr(or custom for WPF...) property.
    /// The property must be a valid IFWIProperty type.
    /// 
    /// Report the data type and description to the Field (IFWIProperty).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IFWViewModelInterfacePropertyAttribute : Attribute
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfacePropertyAttribute()
        {
        }
        #endregion Constructors
    }
}
