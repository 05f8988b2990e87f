using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// A custom <see cref="SellaNex.MVVM.ViewModel.IIFWViewModel"/> which represents a method-type design action library entry.
    /// </summary>
    /// <typeparam name="T">A type that must implement <see cref="IActionEditor"/>.</typeparam>
    public class DesignMethodActionDefinitionVM<T> : DesignMethodActionDefinitionVM
        where T : IActionEditor
    {
        #region Constructor

        /// <summary>
        /// Initialize a new instance of <see cref="DesignMethodActionDefinitionVM{T}" />.
        /// </summary>
        /// <param name="refServicesLocator"><see cref="IServicesLocator"/> reference.</param>
        /// <param name="ePartEnumType"><see cref="PartEnumType"/> which represents the type of <see cref="IFWMethodInfo.TargetType"/>.</param>
        /// <param name="refMethodInfos"><see cref="IFWMethodInfo"/> instance associated with <see cref="DesignMethodActionDefinitionVM{T}"/>.</param>
        /// <param name="bGenerateArguments">Indicate whether arguments must be automatically generated from the specified <see cref="IFWMethodInfo"/>.</param>
        public DesignMethodActionDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType, IFWMethodInfo refMethodInfos, bool bGenerateArguments = true)
            : base(refServicesLocator, refMethodInfos, ePartEnumType, bGenerateArguments)
        {
        }

        #endregion // Constructor


        #region Overriden members

        /// <see cref="DesignMethodActionDefinitionVM.CreateActionEditor"/>.
        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            // T must expose a public constructor that takes the services locator; otherwise
            // Activator throws at runtime, and the where clause does not check this. bIsRemote is
            // ignored.
            return (T)System.Activator.CreateInstance(typeof(T), m_refServicesLocator);
        }

        #endregion // Overriden members
    }
}
