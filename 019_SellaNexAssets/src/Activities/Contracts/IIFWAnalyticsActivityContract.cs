using System;
using System.ComponentModel.Composition;
using SellaNex.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;
using SellaNex.Interfaces;
using SellaNex.IO;
using SellaNex.MVVM;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Common;
using SellaNex.Assets.Activities.EventArgs;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Activities.Contracts
{
    /// <summary>
    /// Analytics contract
    /// </summary>
    [IFWComposer(DisplayedName="Analytics activity", IsBrowsable=false, Description="Analytics activity contract")]
    [IFWContractDefinition(Name="Analytics activity")]
    [IFWViewModelInterface(Description = "IIFWAnalyticsActivityContract", Version = 1.0)]
    public interface IIFWAnalyticsActivityContract : IIFWActivityContract
    {
        /// <summary>
        /// Initializes the analytics
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Initializes the analytics")]
        void InitializeAnalyticsService();

        /// <summary>
        /// Logs an action for the current session in the analytics
        /// </summary>
        /// <param name="strSpace">Space</param>
        /// <param name="strTarget">Target</param>
        /// <param name="strTrigger">Trigger</param>
        /// <param name="value">Value</param>
        [IFWViewModelInterfaceMethod(Description = "Logs an action for the current session in the analytics")]
        void Log(string strSpace, string strTarget, string strTrigger, string value);

        /// <summary>
        /// Logs an action for the current session in the analytics
        /// </summary>
        /// <param name="value">Value</param>
        [IFWViewModelInterfaceMethod(Description = "Logs an action for the current session in the analytics")]
        void SimpleLog(string value);
    }
}
