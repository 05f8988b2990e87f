using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface Event Attribute, this allows to declare
    /// an event as a valid view model event.
    /// The event must be a valid view model dependency event type
    /// </summary>
    [AttributeUsage(AttributeTargets.Event)]
    public class IFWViewModelInterfaceEventAttribute : Attribute
    {
        #region Public properties

        /// <summary>
        /// Subject description.
        /// </summary>
        public string Description { get; set; }
        #endregion Public properties

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfaceEventAttribute()
        {
            // Starts empty rather than null, so an undescribed event still has a description
            // string.
            Description = "";
        }
        #endregion Constructors
    }
}
