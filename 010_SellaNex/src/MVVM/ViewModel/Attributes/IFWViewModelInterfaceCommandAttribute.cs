using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface command Attribute, this allows to declare
    /// a property as a valid view model command.
    /// The property must be a valid view model interface command type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IFWViewModelInterfaceCommandAttribute : Attribute
    {
        #region Public properties

        /// <summary>
        /// Subject description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Parameter type attached to IFWICommand.
        /// The ArgumentType must match the generic argument type of the selected IFWICommand
        /// </summary>
        public Type ArgumentType { get; set; }
        #endregion Public properties

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfaceCommandAttribute()
        {
            // Without arguments the command is taken to accept object. ArgumentType must match the
            // IFWICommand generic argument.
            Description = "";
            ArgumentType = typeof(object);
        }

        /// <summary>
        /// Constructor used to initiate some properties.
        /// </summary>
        /// <param name="strDescription">Subject description.</param>
        /// <param name="typArgumentType">Command argument type.</param>
        public IFWViewModelInterfaceCommandAttribute(string strDescription, Type typArgumentType)
        {
            // Stored as given, so a null argument type stays null.
            Description = strDescription;
            ArgumentType = typArgumentType;
        }
        #endregion Constructors
    }
}
