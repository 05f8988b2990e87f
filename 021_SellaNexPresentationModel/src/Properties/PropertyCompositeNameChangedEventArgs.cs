using System.Diagnostics.CodeAnalysis;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Services;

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
        public static IFWTreeEvent c_refCompositeNameChanged = new IFWTreeEvent("CompositeNameChanged", IFWRoutingMode.Bubbling);
        #endregion //Predefined Events
    }
}
