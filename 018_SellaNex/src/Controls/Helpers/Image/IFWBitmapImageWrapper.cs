/*
 * Holds a bitmap together with a resolution tag. It raises both a property notification and a
 * typed BitmapChanged event whenever a different bitmap instance is assigned.
 */
using System.Windows.Media.Imaging;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Controls.Helpers.Image
{
    public class IFWBitmapImageWrapper : IFWViewModel
    {
        /// <summary>
        /// A plain auto-property: changing it raises no notification.
        /// </summary>
        public IFWImageResolution Resolution { get; set; }

        protected BitmapImage m_refBitmap;
        public BitmapImage Bitmap
        {
            get
            {
                return m_refBitmap;
            }

            set
            {
                var eOldValue = m_refBitmap;
                if (ValidateBitmapChange(eOldValue, value))
                {
                    m_refBitmap = value;
                    HandleBitmapChanged(eOldValue, m_refBitmap);

                    this.NotifyPropertyChanged("Bitmap");
                    RaiseBitmapChanged(eOldValue, m_refBitmap);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<BitmapImage> BitmapChanged;
        protected void RaiseBitmapChanged(BitmapImage refOldValue, BitmapImage refNewValue)
        {
            if (BitmapChanged != null)
            {
                BitmapChanged.Invoke(this, new IFWPropertyChangedEventArgs<BitmapImage>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateBitmapChange(BitmapImage refOldValue, BitmapImage refRequestedValue)
        {
            // BitmapImage does not overload ==, so this compares references, and the same instance
            // assigned twice is ignored.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleBitmapChanged(BitmapImage refOldValue, BitmapImage refNewValue)
        {
        }

        /// <summary>
        /// Clearing through the setter raises BitmapChanged with the old bitmap and null, unless
        /// the bitmap is already null. Subscribers are told before disposal finishes.
        /// </summary>
        public override void Dispose()
        {
            this.Bitmap = null;
            base.Dispose();
        }
    }
}
