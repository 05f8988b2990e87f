/*
 * Event arguments for a directly routed "SelectItemForModel" tree event that carries an
 * AbstractModel from a source tree view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

using SellaNex.Presentation.Model.Remoting;
using SellaNex.Composer.Common.Interfaces.Services;

namespace SellaNex.Composer.ViewModel.Selector
{
    public class SelectItemForModelEventArgs : IFWTreeEventArgs
    {
        public AbstractModel Model
        {
            get;
            protected set;
        }

        public SelectItemForModelEventArgs(IFWTreeViewModel refSource, AbstractModel refAbstractModel)
            : base(Event, refSource)
        {
            // This constructor does not check the model for null.
            Model = refAbstractModel;
        }

        /// <summary>
        /// Direct routing, unlike the bubbling ItemSelected and TriggerSelected events.
        /// </summary>
        public static IFWTreeEvent Event = new IFWTreeEvent("SelectItemForModel", IFWRoutingMode.Direct);
    }
}
