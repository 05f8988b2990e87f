using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Shapes.AssetViews
{
    [IFWAssetViewDefinition(Name = "UnityApplication", ContractType = typeof(IIFWUnityApplicationContract))]
    [IFWComposer(DisplayedName = "Unity application",
        IsBrowsable = true)]
    public class IFWUnityApplicationViewVM : IFWAssetViewVM<IIFWUnityApplicationContract>
    {
        #region Public Members

        [IFWViewModelInterfaceProperty]
        [IFWComposer(
                DisplayedName = "Rendering quality",
                IsBrowsable = true,
                Category = "Application")]
        public virtual IFWRenderingQualities RenderingQuality
        {
            get
            {
                return m_refRenderingQuality;
            }

            set
            {
                // The old value is captured before overwriting so the change event can report both
                // sides.
                IFWRenderingQualities refOldValue = m_refRenderingQuality;

                // Unlike the other setters, there is no equality check: assigning the same quality
                // still raises both PropertyChanged and RenderingQualityChanged, with old and new
                // equal.
                m_refRenderingQuality = value;

                NotifyPropertyChanged("RenderingQuality");

                // The typed event fires after PropertyChanged, so its listeners see the new value
                // already stored.
                RaiseRenderingQualityChanged(refOldValue, m_refRenderingQuality);
            }

        }

        protected IFWRenderingQualities m_refRenderingQuality;


        #endregion Public Members

        #region Rendering Quality Change Event
        /// <summary>
        /// Event raised when value of Rendering Quality Changes.
        /// </summary>
        /// <param name="refOldValue"> Old rendering quality value. </param>
        /// <param name="refRequestedValue"> Requested rendering quality value. </param>
        public event IFWPropertyChangedEventHandler<IFWRenderingQualities> RenderingQualityChanged;

        /// <summary>
        /// Raise the Rendering Quality Change event.
        /// </summary>
        /// <param name="refOldValue"> Old Rendering Quality value. </param>
        /// <param name="refNewValue"> New Rendering Quality value. </param>
        protected void RaiseRenderingQualityChanged(IFWRenderingQualities refOldValue, IFWRenderingQualities refNewValue)
        {
            // Check if Rendering Quality change event is bound.
            if (RenderingQualityChanged != null)
            {
                // Raise Rendering Quality change event.
                RenderingQualityChanged(this, new IFWPropertyChangedEventArgs<IFWRenderingQualities>(refOldValue, refNewValue));
            }
        }


        #endregion Rendering Quality Change Event

    }
}
