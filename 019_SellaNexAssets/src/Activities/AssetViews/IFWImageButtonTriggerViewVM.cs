/*
 * Describes a button view drawn from two images, one for the released state and one for the
 * pressed state, on top of the shared button trigger view model. Both image properties store a new
 * Uri only when it differs, then call NotifyPropertyChanged and raise their own typed changed
 * event with the old and new values. The background color is pinned: the constructor assigns
 * "#00000000", and the overridden getter returns that value whatever has been set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;
using System.Xml.Linq;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Activities.AssetViews
{
    /// <summary>
    /// Image button asset view view model
    /// </summary>
    [IFWComposer(DisplayedName = "Image button", IsBrowsable = true)]
    [IFWAssetViewDefinition(Name = "ImageButton", ContractType = typeof(IIFWTriggerContract))]
    public class IFWImageButtonTriggerViewVM : IFWAbstractButtonTriggerViewVM
    {
        #region Members

        /// <summary>
        /// Button released state image URI
        /// </summary>
        protected Uri m_refReleasedImage;
        /// <summary>
        /// Button pressed state image URI
        /// </summary>
        protected Uri m_refPressedImage;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public IFWImageButtonTriggerViewVM() : base()
        {
            // This assignment runs after the base constructor and goes through the overriding
            // setter below, so the base receives the same color this class's getter reports.
            BackgroundColor = new IFWColor("#00000000");
        }

        #endregion


        #region Properties

        /// <summary>
        /// The released image starts as null. The composer attribute gives it the image resource
        /// role in the "Image" category.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Released image", Category = "Image", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        public Uri ReleasedImage
        {
            get { return m_refReleasedImage; }
            set
            {
                 
                Uri oldvalue = m_refReleasedImage;
                // Uri's inequality operator compares URIs by value, so assigning an equal Uri from
                // a different instance triggers nothing. Going from null to null also counts as no
                // change.
                if(m_refReleasedImage != value)
                {
                    m_refReleasedImage = value;
                    NotifyPropertyChanged("ReleasedImage");
                RaiseReleasedImageChanged(oldvalue, m_refReleasedImage);
                }
            }
        }

        /// <summary>
        /// Null until a handler subscribes. Handlers are added and removed with
        /// Interlocked.Exchange over a combined delegate, just as for PressedImageChanged.
        /// </summary>
        private IFWPropertyChangedEventHandler<Uri> _releasedImageChanged = null;
        public event IFWPropertyChangedEventHandler<Uri> ReleasedImageChanged
        {
            add { System.Threading.Interlocked.Exchange(ref _releasedImageChanged, (IFWPropertyChangedEventHandler<Uri>)System.Delegate.Combine(_releasedImageChanged, value)); }
            remove { System.Threading.Interlocked.Exchange(ref _releasedImageChanged, (IFWPropertyChangedEventHandler<Uri>)System.Delegate.Remove(_releasedImageChanged, value)); }
        }

        /// <summary>
        /// Skips invocation and event-args allocation when nobody listens. Handlers run
        /// synchronously, with this instance as sender.
        /// </summary>
        protected void RaiseReleasedImageChanged(Uri refOldValue, Uri refNewValue)
        {
            if (_releasedImageChanged != null)
            {
                _releasedImageChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The pressed image is independent of the released image. Either may be null, and neither
        /// setter checks the other.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Pressed image", Category = "Image", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        public Uri PressedImage
        {
            get { return m_refPressedImage; }
            set
            {
                 
                Uri oldvalue = m_refPressedImage;
                if(m_refPressedImage != value)
                {
                    m_refPressedImage = value;
                    NotifyPropertyChanged("PressedImage");
                RaisePressedImageChanged(oldvalue, m_refPressedImage);
                }
            }
        }

        private IFWPropertyChangedEventHandler<Uri> _pressedImageChanged = null;
        public event IFWPropertyChangedEventHandler<Uri> PressedImageChanged
        {
            add { System.Threading.Interlocked.Exchange(ref _pressedImageChanged, (IFWPropertyChangedEventHandler<Uri>)System.Delegate.Combine(_pressedImageChanged, value)); }
            remove { System.Threading.Interlocked.Exchange(ref _pressedImageChanged, (IFWPropertyChangedEventHandler<Uri>)System.Delegate.Remove(_pressedImageChanged, value)); }
        }

        protected void RaisePressedImageChanged(Uri refOldValue, Uri refNewValue)
        {
            if (_pressedImageChanged != null)
            {
                _pressedImageChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Override methods

        /// <summary>
        /// The getter ignores whatever the setter passed on and builds a fresh IFWColor from
        /// "#00000000" on every read. Callers therefore get a new instance each time and never see
        /// a different color through this property.
        /// </summary>
        public override IFWColor BackgroundColor
        {
            get
            {
                return new IFWColor("#00000000");
            }
            set
            {
                // Setting still forwards to the base implementation, so the base receives and
                // handles the value even though reads here ignore it.
                base.BackgroundColor = value;
            }
        }

        #endregion
    }
}
