using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.ComponentModel;

namespace SellaNex.Assets.CollectionViews.Space3D
{
    /// <summary>
    /// ViewModel of an image renderer on wpf3d
    /// </summary>
    [IFWComposer(DisplayedName = "Image 3D", IsBrowsable = false)]
    [IFWAssetViewDefinition(Name = "Image3D", Priority = -100, Renderer = "WPF 3D", ContractType = typeof(IIFWImageContract))]
    public class IFWImageInSpace3DViewVM : IFWAssetViewVM<IIFWImageContract>
    {
        /// <summary>
        /// Backing field
        /// </summary>
        protected double m_refTextureScaleX = 1;

        /// <summary>
        /// Texture scale X
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(IsBrowsable = true, DisplayedName = "Texture Scale X", Category = "3D Object")]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual double TextureScaleX
        {
            get
            {
                return m_refTextureScaleX;
            }
            set
            {
                var backingFieldOldValue = this.m_refTextureScaleX;
                // Equal values return here, so reassigning the current scale fires neither the
                // hook, the notification nor the event. Comparison is exact, so NaN never equals
                // itself and setting NaN always counts as a change.
                if (backingFieldOldValue != value)
                {
                    this.m_refTextureScaleX = value;

                    // The field already holds the new value when the hook runs, so an override
                    // that reads TextureScaleX sees the new scale, not the old one.
                    HandleTextureScaleXChanged(backingFieldOldValue, this.m_refTextureScaleX);

					// Order is hook, then binding notification, then typed event. A handler of
					// TextureScaleXChanged therefore runs after bound views were told of the
					// change.
					this.NotifyPropertyChanged("TextureScaleX");

                    // The new value is reread from the field, so if the hook or a PropertyChanged
                    // handler set the property again, the event carries that later value paired
                    // with the first old value.
                    RaiseTextureScaleXChanged(backingFieldOldValue, this.m_refTextureScaleX);
                }
            }
        }

        /// <summary>
        /// Fires when m_TextureScaleX changed
        /// </summary>
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<double> TextureScaleXChanged;

        /// <summary>
        /// Called when m_TextureScaleX changed
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseTextureScaleXChanged(double refOldValue, double refNewValue)
        {
            // Subscribers are skipped when none are attached. The delegate is read twice, so an
            // unsubscribe on another thread between the check and the call could leave it null.
            if (null != this.TextureScaleXChanged)
            {
                this.TextureScaleXChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
		
		
        /// <summary>
        /// Backing field
        /// </summary>
        protected double m_refTextureScaleY = 1;

        /// <summary>
        /// Texture scale Y
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(IsBrowsable = true, DisplayedName = "Texture Scale Y", Category = "3D Object")]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual double TextureScaleY
        {
            get
            {
                return m_refTextureScaleY;
            }
            set
            {
                var backingFieldOldValue = this.m_refTextureScaleY;
                // Same rule as for X: an equal value does nothing, and the default of 1 means
                // setting 1 on a fresh instance raises nothing.
                if (backingFieldOldValue != value)
                {
                    this.m_refTextureScaleY = value;

                    // The hook sees the field already updated, so an override that also changes
                    // TextureScaleX to keep the ratio would run before TextureScaleY is announced.
                    HandleTextureScaleYChanged(backingFieldOldValue, this.m_refTextureScaleY);

					this.NotifyPropertyChanged("TextureScaleY");

                    RaiseTextureScaleYChanged(backingFieldOldValue, this.m_refTextureScaleY);
                }
            }
        }

        /// <summary>
        /// Fires when m_TextureScaleY changed
        /// </summary>
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<double> TextureScaleYChanged;

        /// <summary>
        /// Called when m_TextureScaleY changed
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseTextureScaleYChanged(double refOldValue, double refNewValue)
        {
            if (null != this.TextureScaleYChanged)
            {
                this.TextureScaleYChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
		
		
        /// <summary>
        /// Backing field
        /// </summary>
        protected bool m_refKeepRatio = true;

        /// <summary>
        /// This setter only stores and announces the flag; nothing in this class links the X and Y
        /// scales, so keeping them in ratio is left to hook overrides or subscribers.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposer(IsBrowsable = true, DisplayedName = "Keep the ratio", Category = "3D Object")]
        [Browsable(true)]
        [IFWShowHeader(true)]
        public virtual bool KeepRatio
        {
            get
            {
                return m_refKeepRatio;
            }
            set
            {
                var backingFieldOldValue = this.m_refKeepRatio;
                // A bool can only flip, so every set that passes this check toggles the value and
                // raises one notification and one event.
                if (backingFieldOldValue != value)
                {
                    this.m_refKeepRatio = value;

                    // As with the scales, the hook runs after the field is written and before any
                    // listener hears of the change.
                    HandleKeepRatioChanged(backingFieldOldValue, this.m_refKeepRatio);

					this.NotifyPropertyChanged("KeepRatio");

                    RaiseKeepRatioChanged(backingFieldOldValue, this.m_refKeepRatio);
                }
            }
        }

        /// <summary>
        /// Fires when m_KeepRatio changed
        /// </summary>
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> KeepRatioChanged;

        /// <summary>
        /// Called when m_KeepRatio changed
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseKeepRatioChanged(bool refOldValue, bool refNewValue)
        {
            if (null != this.KeepRatioChanged)
            {
                this.KeepRatioChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Handling of the property TextureScaleX before changing
		/// Supplies the old value and the new one
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected virtual void HandleTextureScaleXChanged(double refOldValue, double refNewValue) { }

        /// <summary>
        /// Handling of the property TextureScaleY before changing
		/// Supplies the old value and the new one
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected virtual void HandleTextureScaleYChanged(double refOldValue, double refNewValue) { }

        /// <summary>
        /// Handling of the property KeepRatio before changing
		/// Supplies the old value and the new one
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected virtual void HandleKeepRatioChanged(bool refOldValue, bool refNewValue) { }
    }
}
