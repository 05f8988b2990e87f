using System;
using SellaNex.Attributes;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Core.Assets;
using SellaNex.Core.Assets.Common;
using SellaNex.Presentation.Model.Common.ContextualHelp;
using SellaNex.Networking;
using SellaNex.Networking.Interfaces;
using SellaNex.Security.CacheCredentials;
using SellaNex.MashUp.Builder;
using SellaNex.MashUp.Builder.Interfaces;
using SellaNex.MashUp.Injector;
using SellaNex.MashUp.Injector.Interfaces;
using SellaNex.MashUp.Network;
using SellaNex.MashUp.Network.Interfaces;
using SellaNex.Presentation.Context.Interfaces;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Actions.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Services.Interfaces;
using SellaNex.Presentation.Model.Displayers;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.Functional;
using SellaNex.Presentation.Model.Assets;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Services.Context;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Visuals.Filter;
using SellaNex.Presentation.Model.Properties.Data;
using SellaNex.Presentation.Model.Properties.Operations;
using SellaNex.Presentation.Model.Properties.Operators;
using SellaNex.Presentation.Model.Visuals.Resources;
using SellaNex.Presentation.Model.Contracts;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SellaNex.Presentation.Model.Visuals.Visual;
using SellaNex.Presentation.Model.ipcs12KPI;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Model.Resources;
using SellaNex.Presentation.Model.Model.Visuals;
using SellaNex.Presentation.Model.Model.Visuals.TabContainer;
using SellaNex.Presentation.Model.Model.ImageGallery.Resources;
using SellaNex.Presentation.Model.Accessibility;
using SellaNex.Presentation.Model.Model.Printing;
using SellaNex.Presentation.Model.Common.StateManager;
using SellaNex.Presentation.Model.Common.StateManager.StateVaultLogic;
using SellaNex.Presentation.Model.Help;

namespace SellaNex.Presentation.Model.Parameters
{
    /// <summary>
    /// IFW Object Model -> Parameters -> Abstarct
    /// </summary>
    public abstract class AbstractParameterModel : AbstractModel
    {
        #region Constructors

        /// <summary>
        /// Default contructor
        /// </summary>
        protected AbstractParameterModel()
        {
        }
        #endregion //Constructors
    }
}
