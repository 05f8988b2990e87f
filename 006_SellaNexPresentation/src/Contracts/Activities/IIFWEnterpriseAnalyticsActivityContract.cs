using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Presentation.Contracts.Activities
{
    /// <summary>
    /// Enterprise analytics activity contract: switches the sending of data records and of the
    /// scene navigation records.
    /// </summary>
    [IFWContractDefinition(Name = "EnterpriseAnalytics")]
    [IFWViewModelInterface(Description = "IIFWEnterpriseAnalyticsActivityContract", Version = 1.0)]
    public interface IIFWEnterpriseAnalyticsActivityContract : IIFWActivityContract
    {
        /// <summary>
        /// Enables Enterprise analytics data tracking.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        bool EnableDataTracking { get; set; }

        /// <summary>
        /// Raised when EnableDataTracking changes.
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> EnableDataTrackingChanged;

        /// <summary>
        /// Enables Enterprise analytics scene navigation data tracking.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        bool EnableSceneNavigationDataTracking { get; set; }

        /// <summary>
        /// Raised when EnableSceneNavigationDataTracking changes.
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> EnableSceneNavigationDataTrackingChanged;
    }
}
