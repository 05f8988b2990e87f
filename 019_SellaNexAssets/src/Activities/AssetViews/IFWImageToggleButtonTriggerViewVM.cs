using System;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.SystemCore.Reflection;
using SellaNex.Common;
using System.ComponentModel;

namespace SellaNex.Assets.Activities.AssetViews
{
    [IFWComposerAttribute(DisplayedName = "Image Toggle button", IsBrowsable = true)]
    [IFWAssetViewDefinitionAttribute(Name = "ImageToggleButton", ContractType = typeof(IIFWToggleTriggerContract))]
    public class IFWImageToggleButtonTriggerViewVM : IFWAbstractToggleButtonTriggerViewVM
    {
        #region Fields

        /// <summary>
        /// This image is used when the current state is 'Released' and the content is 'not checked'. 
        /// </summary>
        protected Uri m_refReleasedUncheckedImage;
        /// <summary>
        /// This image is used when the current state is 'Released' and the content is 'checked'. 
        /// </summary>
        protected Uri m_refReleasedCheckedImage;
        /// <summary>
        /// This image is used when the current state is 'Pressed' and the content is 'not checked'. 
        /// </summary>
        protected Uri m_refPressedUncheckedImage;
        /// <summary>
        /// This image is used when the current state is 'Pressed' and the content is 'checked'. 
        /// </summary>
        protected Uri m_refPressedCheckedImage;
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public IFWImageToggleButtonTriggerViewVM()
            : base()
        {
            // Assigns the same transparent colour the getter returns, so the value stored in the
            // base matches what this view model reports.
            BackgroundColor = new IFWColor("#00000000");
        }
        #endregion

        #region Public Properties

        #region Resources

        /// <summary>
        /// This image is used when the current state is 'Released' and the content is 'not checked'. 
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Released Unchecked image", Category = "Image", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        public Uri ReleasedUncheckedImage
        {
            get
            {
                return m_refReleasedUncheckedImage;
            }
            set
            {
                // The old value is captured before assignment so the handler and the event can
                // both receive the previous image.
                Uri refOldValue = m_refReleasedUncheckedImage;
                if (ValidateReleasedUncheckedImageChange(refOldValue, value))
                {
                    m_refReleasedUncheckedImage = value;
                    // Order matters: the derived handler runs after the field is updated but
                    // before bindings and event subscribers hear of the change, so it can adjust
                    // state they will observe.
                    HandleReleasedUncheckedImageChanged(refOldValue, m_refReleasedUncheckedImage);
                    // The name string must match the property name exactly, or bindings to this
                    // image will not refresh.
                    NotifyPropertyChanged("ReleasedUncheckedImage");
                    // The event carries both old and new values, unlike the binding notification,
                    // which only carries the property name.
                    RaiseReleasedUncheckedImageChanged(refOldValue, m_refReleasedUncheckedImage);
                }
            }
        }
        /// <summary>
        /// Fired when change occured on ReleasedUncheckedImage
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> ReleasedUncheckedImageChanged;
        /// <summary>
        /// Raises the event associated with the ReleasedUncheckedImageChanged property.
        /// </summary>
        protected void RaiseReleasedUncheckedImageChanged(Uri refOldValue, Uri refNewValue)
        {
            // The delegate is copied to a local first so a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            var handle = ReleasedUncheckedImageChanged;
            if (handle != null)
            {
                handle(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the change of ReleasedUncheckedImage
        /// This is triggered just before the change is actually affected.
        /// Implement this method in derived class to adjust the behavior.
        /// </summary>
        protected virtual bool ValidateReleasedUncheckedImageChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri uses value equality, so an equal Uri built separately is treated as no change,
            // and setting null over null is rejected. A rejected change skips the handler, the
            // binding notification and the event.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handle the change of ReleasedUncheckedImage
        /// This is triggered just after the change is effectively done.
        /// Implement this method in derived class to adjust the behavior.
        /// </summary>
        protected virtual void HandleReleasedUncheckedImageChanged(Uri refOldValue, Uri refNewValue)
        {
        }
        /// <summary>
        /// This image is used when the current state is 'Released' and the content is 'checked'. 
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Released Checked image", Category = "Image", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        public Uri ReleasedCheckedImage
        {
            get
            {
                return m_refReleasedCheckedImage;
            }
            set
            {
                // Captured before the field changes so the handler and the event see the previous
                // image.
                Uri refOldValue = m_refReleasedCheckedImage;
                if (ValidateReleasedCheckedImageChange(refOldValue, value))
                {
                    m_refReleasedCheckedImage = value;
                    // Runs before the binding notification and the event, so a derived handler can
                    // react first.
                    HandleReleasedCheckedImageChanged(refOldValue, m_refReleasedCheckedImage);
                    NotifyPropertyChanged("ReleasedCheckedImage");
                    RaiseReleasedCheckedImageChanged(refOldValue, m_refReleasedCheckedImage);
                }
            }
        }
        /// <summary>
        /// Fired when change occured on ReleasedCheckedImage
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> ReleasedCheckedImageChanged;
        /// <summary>
        /// Raises the event associated with the ReleasedCheckedImageChanged property.
        /// </summary>
        protected void RaiseReleasedCheckedImageChanged(Uri refOldValue, Uri refNewValue)
        {
            // Copied to a local so the null check and the call use the same delegate.
            var handle = ReleasedCheckedImageChanged;
            if (handle != null)
            {
                handle(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the change of ReleasedCheckedImage
        /// This is triggered just before the change is actually affected.
        /// Implement this method in derived class to adjust the behavior.
        /// </summary>
        protected virtual bool ValidateReleasedCheckedImageChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Same rule as the other images: only a value differing from the current one passes,
            // and null is accepted as a new value when the current image is set.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handle the change of ReleasedCheckedImage
        /// This is triggered just after the change is effectively done.
        /// Implement this method in derived class to adjust the behavior.
        /// </summary>
        protected virtual void HandleReleasedCheckedImageChanged(Uri refOldValue, Uri refNewValue)
        {
        }
        /// <summary>
        /// This image is used when the current state is 'Pressed' and the content is 'not checked'. 
        /// </summary>
        [IFWComposer(DisplayedName = "Pressed Unchecked image", Category = "Image", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        [IFWViewModelInterfaceProperty]
        public Uri PressedUncheckedImage
        {
            get
            {
                return m_refPressedUncheckedImage;
            }
            set
            {
                // Captured before the field changes so the handler and the event see the previous
                // image.
                Uri refOldValue = m_refPressedUncheckedImage;
                if (ValidatePressedUncheckedImageChange(refOldValue, value))
                {
                    m_refPressedUncheckedImage = value;
                    // Runs before the binding notification and the event, so a derived handler can
                    // react first.
                    HandlePressedUncheckedImageChanged(refOldValue, m_refPressedUncheckedImage);
                    NotifyPropertyChanged("PressedUncheckedImage");
                    RaisePressedUncheckedImageChanged(refOldValue, m_refPressedUncheckedImage);
                }
            }
        }
        /// <summary>
        /// Fired when change occured on PressedUncheckedImage
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> PressedUncheckedImageChanged;
        /// <summary>
        /// Raises the event associated with the PressedUncheckedImageChanged property.
        /// </summary>
        protected void RaisePressedUncheckedImageChanged(Uri refOldValue, Uri refNewValue)
        {
            // Copied to a local so the null check and the call use the same delegate.
            var handle = PressedUncheckedImageChanged;
            if (handle != null)
            {
                handle(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the change of PressedUncheckedImage
        /// This is triggered just before the change is actually affected.
        /// Implement this method in derived class to adjust the behavior.
        /// </summary>
        protected virtual bool ValidatePressedUncheckedImageChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Only a differing value passes; an equal Uri is ignored and nothing is raised.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handle the change of PressedUncheckedImage
        /// This is triggered just after the change is effectively done.
        /// Implement this method in derived class to adjust the behavior.
        /// </summary>
        protected virtual void HandlePressedUncheckedImageChanged(Uri refOldValue, Uri refNewValue)
        {
        }
        /// <summary>
        /// This image is used when the current state is 'Pressed' and the content is 'checked'. 
        /// </summary>
        [IFWComposer(DisplayedName = "Pressed Checked image", Category = "Image", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        [IFWViewModelInterfaceProperty]
        public Uri PressedCheckedImage
        {
            get
            {
                return m_refPressedCheckedImage;
            }
            set
            {
                // Captured before the field changes so the handler and the event see the previous
                // image.
                Uri refOldValue = m_refPressedCheckedImage;
                if (ValidatePressedCheckedImageChange(refOldValue, value))
                {
                    m_refPressedCheckedImage = value;
                    // Runs before the binding notification and the event, so a derived handler can
                    // react first.
                    HandlePressedCheckedImageChanged(refOldValue, m_refPressedCheckedImage);
                    NotifyPropertyChanged("PressedCheckedImage");
                    RaisePressedCheckedImageChanged(refOldValue, m_refPressedCheckedImage);
                }
            }
        }
        /// <summary>
        /// Fired when change occured on PressedCheckedImage
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> PressedCheckedImageChanged;
        /// <summary>
        /// Raises the event associated with the PressedCheckedImageChanged property.
        /// </summary>
        protected void RaisePressedCheckedImageChanged(Uri refOldValue, Uri refNewValue)
        {
            // Copied to a local so the null check and the call use the same delegate.
            var handle = PressedCheckedImageChanged;
            if (handle != null)
            {
                handle(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the change of PressedCheckedImage
        /// This is triggered just before the change is actually affected.
        /// Implement this method in derived class to adjust the behavior.
        /// </summary>
        protected virtual bool ValidatePressedCheckedImageChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Only a differing value passes; an equal Uri is ignored and nothing is raised.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handle the change of PressedCheckedImage
        /// This is triggered just after the change is effectively done.
        /// Implement this method in derived class to adjust the behavior.
        /// </summary>
        protected virtual void HandlePressedCheckedImageChanged(Uri refOldValue, Uri refNewValue)
        {
        }
        #endregion  // Resources

        /// <summary>
        /// The getter always returns a new fully transparent colour, whatever was stored, so a
        /// value assigned through the setter is kept by the base class but never read back through
        /// this property.
        /// </summary>
        public override IFWColor BackgroundColor
        {
            get
            {
                return new IFWColor("#00000000");
            }
            set
            {
                // The value is still forwarded to the base so its own change handling and
                // notification run; only reads through this property ignore it.
                base.BackgroundColor = value;
            }
        }
        #endregion  // Public Properties
    }
}
