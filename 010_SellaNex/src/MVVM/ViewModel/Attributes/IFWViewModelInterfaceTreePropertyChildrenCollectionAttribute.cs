using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface Tree Property Children Collection Attribute, this allows to declare
    /// a children collection type (optional bags.)
    /// The property must be a valid view model child collection type.
    /// The child type must be a gnerated interface, OR
    /// a custom interface must be linked with type of the property in modeler.
    /// 
    /// It reports the child interface type to the IFWIChildrenProperty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IFWViewModelInterfaceTreePropertyChildrenCollectionAttribute : Attribute
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfaceTreePropertyChildrenCollectionAttribute()
        {
        }
        #endregion Constructors
    }
}
