using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface Method Attribute, this allows to declare
    /// a method as a valid view model method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class IFWViewModelInterfaceMethodAttribute : Attribute
    {
        #region Public properties

        /// <summary>
        /// Subject description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The method return description.
        /// </summary>
        public string ReturnDescription { get; set; }

        #endregion Public properties

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfaceMethodAttribute()
        {
            // Both strings start empty, not null.
            Description = "";
            ReturnDescription = "";
        }
        #endregion Constructors
    }
}
