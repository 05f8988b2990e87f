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
    /// IFW Object Model -> Properties -> VisualPropertyValueModel
    /// </summary>
    [IFWTerminalTreeViewModel(IsInheritanceOverriden = true)]
    public class VisualPropertyValueModel : AbstractCompositePropertyValueModel<VisualModel>
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public VisualPropertyValueModel()
        {
        }
        #endregion //Constructors
    }
}
