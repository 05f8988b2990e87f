using System.Diagnostics.CodeAnalysis;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Context.Interfaces;
using SellaNex.Presentation.Model.Common.ContextualHelp;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Stylesheets;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Visuals.Visual.VisualState.Common;
using SellaNex.Presentation.Model.Displayers;
using SellaNex.Presentation.Model.Assets;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Services.Context;
using SellaNex.Presentation.Model.Model.Resources;
using SellaNex.Presentation.Model.Common.StateManager;
using SellaNex.Presentation.Model.Common.StateManager.StateVaultLogic;
using SellaNex.Presentation.Model.Help;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// AbstractCompositePropertyValueModel -> CompositeNameChanged
    /// </summary>
    public class PropertyCompositeNameChangedEventArgs : IFWTreeEventArgs
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PropertyCompositeNameChangedEventArgs(Common.AbstractModel refSender) : base(c_refCompositeNameChanged, refSender)
        {
        }
        #endregion //Constructors

        #region Predefined Events
        /// <summary>
        /// CompositeNameChanged
        /// </summary>
        public static IFWTreeEvent c_refCompositeNameChanged = new IFWTreeEvent("CompositeNameChanged", IFWRoutingMode.eBubbleOnly);
        #endregion //Predefined Events
    }
}
