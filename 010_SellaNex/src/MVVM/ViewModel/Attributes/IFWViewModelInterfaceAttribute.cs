using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface Attribute, this allows to declare an interface as
    /// a valid view model member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class IFWViewModelInterfaceAttribute : Attribute
    {
        #region Public properties

        /// <summary>
        /// Subject description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The version of this interface.
        /// </summary>
        public double Version { get; set; }

        /// <summary>
        /// True if the interface is created by the modeler (at compile time).
        /// </summary>
        public bool IsGenerated { get; set; }
        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfaceAttribute()
        {
            // A bare attribute gets an empty description, version 1.0 and IsGenerated false.
            Description = "";
            Version = 1.0;
            IsGenerated = false;
        }
        #endregion Constructors
    }
}
