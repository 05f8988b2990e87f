/*
 * Holds a property value whose composite part is a ContractModel, marked as a terminal tree view
 * model that overrides inheritance, and whose constructor starts it out as not a binding.
 */
using System;
using SellaNex.Attributes;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Contracts;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Model.ReferenceContext;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// IFW Object Model -> Properties -> ContractValueModel
    /// </summary>
    [IFWTerminalTreeViewModel(IsInheritanceOverriden = true)]
    public class ContractPropertyValueModel : AbstractCompositePropertyValueModel<ContractModel>
    {
        #region Constructors
        /// <summary>
        /// Default contructor
        /// </summary>
        public ContractPropertyValueModel()
        {
            // BindingPropertyValueModel's constructor sets this flag to true instead; that class
            // builds its template-context reference only while IsBinding holds and clears the
            // reference otherwise.
            IsBinding = false;
        }
        #endregion //Constructors
    }
}
