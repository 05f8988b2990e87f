using System;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// Associating one or many modules name (and source file path) to the selected assembly.
    /// These modules must also contains at least one IFWViewModelInterfaceAttribute for
    /// the specified namespace.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class IFWViewModelAssemblyDependencyAttribute
        : Attribute
    {
        #region Public properties

        /// <summary>
        /// Module name to link.
        /// </summary>
        public string ModuleName { get; set; }

        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelAssemblyDependencyAttribute()
        {
            // Starts empty, not null. The attribute may appear several times on one assembly, once
            // per module.
            ModuleName = "";
        }

        /// <summary>
        /// Constructor used to initiate some properties.
        /// </summary>
        /// <param name="strModuleName">Linked module name.</param>
        public IFWViewModelAssemblyDependencyAttribute(string strModuleName)
        {
            // Stored as given, so a null name stays null.
            ModuleName = strModuleName;
        }
        #endregion Constructors
    }
}
