/*
 * A visual control bound to an asset view model. It listens to `PropertyChanged` on whichever view
 * model it currently holds, and moves that subscription whenever the view model is replaced. As a
 * result, only the current view model reaches `OnComponentPropertyChanged`, and the control is not
 * left subscribed to the old one.
 */
using SellaNex.Assets.Assets;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Templates.Asset;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.ComponentModel;
using System.Windows;

namespace SellaNex.Assets.Controls
{
    public class IFWAssetControl : IFWVisualControl<IFWAssetVM>
    {
        public IFWAssetControl()
            : base()
        {
        }

        public IFWAssetControl(IIFWServicesLocator refServicesLocator)
            : base (refServicesLocator)
        {
        }

        #region IFWVisualControl overrides

        /// <summary>
        /// The base handler runs first, then the subscription moves. The direct casts accept null
        /// but throw `InvalidCastException` if a view model that is not an `IFWAssetVM` arrives.
        /// </summary>
        protected override void OnViewModelChanged(IFWVisualVM oldViewModel, IFWVisualVM newViewModel)
        {
            base.OnViewModelChanged(oldViewModel, newViewModel);

            IFWAssetVM oldAssetVM = (IFWAssetVM)oldViewModel;
            IFWAssetVM newAssetVM = (IFWAssetVM)newViewModel;

            if (oldAssetVM != null) { oldAssetVM.PropertyChanged -= OnComponentPropertyChanged; }
            if (newAssetVM != null) { newAssetVM.PropertyChanged += OnComponentPropertyChanged; }
        }

        #endregion

        /// <summary>
        /// Dispatches on the name of the changed property of the current asset view model.
        /// </summary>
        private void OnComponentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "RequestState":
                    break;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
