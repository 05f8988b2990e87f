using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Events;
using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Gauge that shows a full image over an empty one in proportion to RatioValue.
    /// </summary>
    [IFWContractDefinition(Name = "LinearGaugeContract")]
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWLinearGaugeContract")]
    public interface IIFWLinearGaugeContract : IIFWContract, IIFWIconable
    {
        #region Properties

        /// <summary>
        /// Fill ratio, set directly or animated through SetRatioValue; changes raise
        /// RatioValueChanged.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        /// <summary>
        /// /// Gets or sets the ratio value.
        /// </summary>
        /// <value>
        /// The ratio value.
        /// </value>
        double RatioValue
        {
            get;
            set;
        }


        /// <summary>
        /// Image shown for the unfilled part; replaced through ChangeEmptyGaugeContent.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        Uri SourceEmptyGauge
        {
            get;
            set;
        }

        [IFWViewModelInterfaceProperty()]
        Uri SourceFullGauge
        {
            get;
            set;
        }

        /// <summary>
        /// Values for the empty and full ends of the gauge.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        double EmptyValue
        {
            get;
            set;
        }

        [IFWViewModelInterfaceProperty()]
        double FullValue
        {
            get;
            set;
        }

        /// <summary>
        /// True while the gauge images are loading; followed through IsLoadingChanged.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool IsLoading
        {
            get;
            set;
        }

        #endregion //Properties

        #region Events

        /// <summary>
        /// Occurs when [ratio value changed].
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Event being raised when the gauge ratio changed")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event RatioValueChangedTreeEventHandler RatioValueChanged;

        /// <summary>
        /// Occurs when [source empty gauge changed].
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler SourceEmptyGaugeChanged;

        /// <summary>
        /// Occurs when [source full gauge changed].
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler SourceFullGaugeChanged;

        /// <summary>
        /// Raised when IsLoading flips, so views can show or hide a loading state.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler IsLoadingChanged;

        #endregion //Events

        #region Methods

        /// <summary>
        /// Changes the empty gauge content.
        /// </summary>
        /// <param name="refContent">
        /// Content of the reference.
        /// </param>
        void ChangeEmptyGaugeContent([IFWComposer(DisplayedName = "URI")][IFWViewModelInterfaceMethodArgument(Description = "URI")]Uri refContent);

        /// <summary>
        /// Changes the full gauge content.
        /// </summary>
        /// <param name="refContent">
        /// Content of the reference.
        /// </param>
        void ChangeFullGaugeContent([IFWComposer(DisplayedName = "URI")][IFWViewModelInterfaceMethodArgument(Description = "URI")]Uri refContent);

        /// <summary>
        /// Sets the ratio value.
        /// </summary>
        /// <param name="dRatioValue">
        /// The d ratio value.
        /// </param>
        /// <param name="dDuration">
        /// The d duration.
        /// </param>
        /// <param name="eTweeningTypes">
        /// The e tweening types.
        /// </param>
        /// <param name="nRunningCount">
        /// The n running count.
        /// </param>
        /// <param name="eRepeatBehavior">
        /// The e repeat behavior.
        /// </param>
        /// <param name="dDelayBeforeRepeat">
        /// The d delay before repeat.
        /// </param>
        /// <param name="bResetAtEnd">
        /// The b reset at end.
        /// </param>
        void SetRatioValue(double dRatioValue, double dDuration, IFWTweeningTypes eTweeningTypes, long nRunningCount, IFWAnimationRepeatBehaviors eRepeatBehavior, double dDelayBeforeRepeat, bool bResetAtEnd);

        #endregion //Methods
    }
}
