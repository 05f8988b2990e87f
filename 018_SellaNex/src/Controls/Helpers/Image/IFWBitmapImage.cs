/*
 * Holds one image source and one bitmap wrapper, and keeps a desired resolution that it passes on
 * to the source. The source setter adds a reference to each new source and removes one from the
 * old source. A resolution request is capped at the source's maximum and skipped if unchanged.
 * Otherwise it is stored, reported to the source through ChangeDesiredResolution, and then
 * announced. Bitmap changes on the wrapper are re-raised as this object's own Bitmap notification
 * and BitmapChanged event.
 */
using System.Windows.Media.Imaging;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Controls.Helpers.Image
{
    public class IFWBitmapImage : IFWViewModel
    {
        /// <summary>
        /// Bitmap reads straight through this wrapper. Dispose sets it to null, so Bitmap must not
        /// be read after disposal.
        /// </summary>
        private IFWBitmapImageWrapper m_refBitmapWrapper;

        /// <summary>
        /// Custom is only the field initializer; the constructor overwrites it with
        /// initialResolution.
        /// </summary>
        protected IFWImageResolution m_refDesiredResolution = IFWImageResolution.Custom;
        public IFWImageResolution DesiredResolution
        {
            get
            {
                return m_refDesiredResolution;
            }

            // Order matters: coerce, then compare with the old value, then store, then tell the
            // source, then notify. Handlers therefore see a source that has already been updated.
            set
            {
                var eOldValue = m_refDesiredResolution;
                var eNewValue = CoerceDesiredResolution(value);
                if (ValidateDesiredResolutionChange(eOldValue, eNewValue))
                {
                    m_refDesiredResolution = eNewValue;
                    HandleDesiredResolutionChanged(eOldValue, m_refDesiredResolution);

                    this.NotifyPropertyChanged("DesiredResolution");
                    RaiseDesiredResolutionChanged(eOldValue, m_refDesiredResolution);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWImageResolution> DesiredResolutionChanged;
        protected void RaiseDesiredResolutionChanged(IFWImageResolution refOldValue, IFWImageResolution refNewValue)
        {
            if (DesiredResolutionChanged != null)
            {
                DesiredResolutionChanged.Invoke(this, new IFWPropertyChangedEventArgs<IFWImageResolution>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Compares enum values as integers. A request whose value is above
        /// Source.MaxAvailableResolution becomes Original, and any other request passes through
        /// unchanged. Needs a non-null Source.
        /// </summary>
        protected virtual IFWImageResolution CoerceDesiredResolution(IFWImageResolution candidateValue)
        {
            if ((int) candidateValue > (int) Source.MaxAvailableResolution)
            {
                return IFWImageResolution.Original;
            }
            return candidateValue;
        }

        protected virtual bool ValidateDesiredResolutionChange(IFWImageResolution refOldValue, IFWImageResolution refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Passes both values on, so the source can update what it tracks for the old and new
        /// resolution.
        /// </summary>
        protected virtual void HandleDesiredResolutionChanged(IFWImageResolution refOldValue, IFWImageResolution refNewValue)
        {
            Source.ChangeDesiredResolution(refOldValue, refNewValue);
        }

        public BitmapImage Bitmap
        {
            get
            {
                return m_refBitmapWrapper.Bitmap;
            }
        }
        public event IFWPropertyChangedEventHandler<BitmapImage> BitmapChanged;
        /// <summary>
        /// Raises the Bitmap property notification here because Bitmap has no setter in this class,
        /// and this forwarding path is its only change signal.
        /// </summary>
        protected void RaiseBitmapChanged(BitmapImage refOldValue, BitmapImage refNewValue)
        {
            this.NotifyPropertyChanged("Bitmap");
            if (BitmapChanged != null)
            {
                BitmapChanged.Invoke(this, new IFWPropertyChangedEventArgs<BitmapImage>(refOldValue, refNewValue));
            }
        }

        protected IFWImageSource m_refSource;
        public IFWImageSource Source
        {
            get
            {
                return m_refSource;
            }

            protected set
            {
                var refOldValue = m_refSource;
                if (ValidateSourceChange(refOldValue, value))
                {
                    m_refSource = value;
                    HandleSourceChanged(refOldValue, m_refSource);

                    this.NotifyPropertyChanged("Source");
                    RaiseSourceChanged(refOldValue, m_refSource);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWImageSource> SourceChanged;
        protected void RaiseSourceChanged(IFWImageSource refOldValue, IFWImageSource refNewValue)
        {
            if (SourceChanged != null)
            {
                SourceChanged.Invoke(this, new IFWPropertyChangedEventArgs<IFWImageSource>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Uses reference identity, so assigning the same source instance again does not touch
        /// reference counts.
        /// </summary>
        protected virtual bool ValidateSourceChange(IFWImageSource refOldValue, IFWImageSource refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Keeps reference counts balanced: the old source loses one reference and the new source
        /// gains one. Null on either side is skipped.
        /// </summary>
        protected virtual void HandleSourceChanged(IFWImageSource refOldValue, IFWImageSource refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference(null);
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference(null);
            }
        }

        /// <summary>
        /// Source is assigned through its setter, which adds a reference to the source. The
        /// resolution is written to the field directly, so no coercion runs and
        /// ChangeDesiredResolution is not called for the initial value.
        /// </summary>
        internal IFWBitmapImage(IFWImageSource source, IFWImageResolution initialResolution, IFWBitmapImageWrapper bitmap)
        {
            Source = source;
            m_refDesiredResolution = initialResolution;
            m_refBitmapWrapper = bitmap;
            m_refBitmapWrapper.BitmapChanged += OnBitmapChanged;
        }

        protected void OnBitmapChanged(object sender, IFWPropertyChangedEventArgs<BitmapImage> args)
        {
            RaiseBitmapChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Goes through the DesiredResolution setter, so the result is capped and ignored when it
        /// equals the current value.
        /// </summary>
        public void UpdateResolution(double desiredWidth, double desiredHeight)
        {
            DesiredResolution = Source.GetImageResolution(desiredWidth, desiredHeight);
        }

        /// <summary>
        /// The desired resolution is unregistered while Source is still set. Setting Source to null
        /// afterwards then removes this object's reference through HandleSourceChanged.
        /// </summary>
        public override void Dispose()
        {
            m_refBitmapWrapper.BitmapChanged -= OnBitmapChanged;
            m_refBitmapWrapper = null;
            Source.UnregisteredDesiredResolution(DesiredResolution);
            Source = null;
            base.Dispose();
        }
    }
}
