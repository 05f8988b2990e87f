/*
 * Shows a trigger as a templated image button. The view model supplies released and pressed image
 * URIs, and the domain component's Enabled flag decides whether the button can be used. The
 * template-part overrides call their base first and then add handling for the single
 * PART_TriggerButton, so the base class's own parts keep working. Image URIs change through the
 * view model's ReleasedImageChanged and PressedImageChanged events and reach the button through
 * null-guarded Manage methods. Clicks and press changes are handed to the inherited
 * OnTriggerButtonClick and OnButtonPressChanged.
 */
using System;
using System.Windows;

using SellaNex.Assets.Activities.AssetViewControls;
using SellaNex.Assets.Activities.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Activities.AssetViewControls
{
    [TemplatePart(Name = "PART_TriggerButton", Type = typeof(IFWImageButton))]
    [IFWViewControlDefinition(InterfaceType = typeof(IFWImageButtonTriggerViewVM))]
    public class IFWImageButtonTriggerViewControl : IFWAbstractButtonTriggerViewControl<IFWImageButtonTriggerViewVM>
    {
        /// <summary>
        /// Protected so that derived controls can reach the button. It is null when the template
        /// lacks a matching IFWImageButton.
        /// </summary>
        protected IFWImageButton m_refPARTTriggerButton;

        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            if (m_refPARTTriggerButton != null)
            {
                // Click and IsPressedChanged are wired to handlers inherited from the base class.
                m_refPARTTriggerButton.Click += OnTriggerButtonClick;
                m_refPARTTriggerButton.IsPressedChanged += OnButtonPressChanged;
            }
        }

        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

            if (m_refPARTTriggerButton != null)
            {
                m_refPARTTriggerButton.Click -= OnTriggerButtonClick;
                m_refPARTTriggerButton.IsPressedChanged -= OnButtonPressChanged;

                // The reference is also cleared here, so after unbinding, the Manage methods and
                // ManageBackgroundColor no longer touch the button.
                m_refPARTTriggerButton = null;
            }
        }

        /// <summary>
        /// The base applies its own view-model values first, and then both image URIs are copied to
        /// the button.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWImageButtonTriggerViewVM refImageButtonTriggerViewVM)
        {
            base.InitializeTemplatePartsFromAssetViewVM(refImageButtonTriggerViewVM);

            ManageReleasedImage(refImageButtonTriggerViewVM.ReleasedImage);
            ManagePressedImage(refImageButtonTriggerViewVM.PressedImage);
        }

        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            // Uses "as", so a part of another type yields null instead of throwing, and every
            // later use treats it as absent.
            m_refPARTTriggerButton = GetTemplateChild("PART_TriggerButton") as IFWImageButton;
        }

        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();

            m_refPARTTriggerButton = null;
        }
        #region Properties

        #region Overridden properties
        /// <summary>
        /// The image-change handlers move to the new view model before the base runs, so they are
        /// already attached whatever the base then does with it.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWImageButtonTriggerViewVM refOldValue, IFWImageButtonTriggerViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ReleasedImageChanged -= OnAssetViewVMReleasedImageChanged;
                refOldValue.PressedImageChanged -= OnAssetViewVMPressedImageChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.ReleasedImageChanged += OnAssetViewVMReleasedImageChanged;
                refNewValue.PressedImageChanged += OnAssetViewVMPressedImageChanged;
            }

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// The IFWColor channels are copied one to one into a new SolidColorBrush; for example, A
        /// 255, R 0, G 128, B 0 gives an opaque mid green. A null color or a missing button leaves
        /// the background unchanged.
        /// </summary>
        protected override void ManageBackgroundColor(IFWColor refBackgroundColor)
        {
            if (m_refPARTTriggerButton != null && refBackgroundColor != null)
                m_refPARTTriggerButton.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(
                        refBackgroundColor.A,
                        refBackgroundColor.R,
                        refBackgroundColor.G,
                        refBackgroundColor.B
                    )
                );
        }

        /// <summary>
        /// The button's IsEnabled mirrors the domain component's Enabled flag. Without a button or
        /// a domain component, nothing changes.
        /// </summary>
        protected override void UpdateIsEnabledButtonState()
        {
            if (m_refPARTTriggerButton != null && DomainComponent != null)
            {
                m_refPARTTriggerButton.IsEnabled = DomainComponent.Enabled;
            }
        }
        #endregion Overridden properties

        #endregion Properties

        #region Event subscriptions
        private void OnAssetViewVMReleasedImageChanged(object sender, IFWPropertyChangedEventArgs<Uri> e)
        {
            ManageReleasedImage(e.NewValue);
        }

        private void OnAssetViewVMPressedImageChanged(object sender, IFWPropertyChangedEventArgs<Uri> e)
        {
            ManagePressedImage(e.NewValue);
        }

        #endregion Event subscriptions
        #region Management methods

        /// <summary>
        /// NormalImage holds the released image and PressedImage is set separately, so each can
        /// change without touching the other.
        /// </summary>
        protected void ManageReleasedImage(Uri refReleasedImageUri)
        {
            if (m_refPARTTriggerButton != null)
            {
                m_refPARTTriggerButton.NormalImage = refReleasedImageUri;
            }
        }

        protected void ManagePressedImage(Uri refPressedImageUri)
        {
            if (m_refPARTTriggerButton != null)
            {
                m_refPARTTriggerButton.PressedImage = refPressedImageUri;
            }
        }
        #endregion Management methods
    }
}
