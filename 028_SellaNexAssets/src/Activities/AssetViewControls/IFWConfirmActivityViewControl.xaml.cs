/*
 * Shows an activity that waits for the user's answer, with a description text and confirm and
 * cancel buttons whose captions come from the view model. Caption changes arrive through the view
 * model's label-changed events and travel through null-guarded Manage methods to the template
 * parts. Clicks go the other way, straight to the domain component's Validate or Cancel. The part
 * fields are set only between GetTemplateParts and ClearTemplateParts. Updates that arrive while a
 * field is null are dropped until InitializeTemplatePartsFromAssetViewVM pushes the current values
 * again.
 */
using System.Windows;
using System.Windows.Controls;

using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Activities.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;
using SellaNex.Controls.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Activities.AssetViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWConfirmActivityViewVM))]
    [TemplatePart(Name = "PART_DescriptionLabel", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_ConfirmButton", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(IFWButton))]
    public class IFWConfirmActivityViewControl : IFWAbstractAssetViewControl<IFWConfirmActivityViewVM, IIFWConfirmActivity>
    {
        /// <summary>
        /// Null until GetTemplateParts finds the matching part, and null again after
        /// ClearTemplateParts.
        /// </summary>
        private TextBlock m_PARTDescriptionLabel;
        private IFWButton m_PARTConfirmButton;
        private IFWButton m_PARTCancelButton;

        /// <summary>
        /// Confirming hands the decision to the domain activity's Validate, and the control records
        /// nothing itself.
        /// </summary>
        private void OnConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            TypedInterface.DomainComponent.Validate();
        }

        /// <summary>
        /// Cancelling is routed to the domain activity's Cancel in the same way.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            TypedInterface.DomainComponent.Cancel();
        }

        /// <summary>
        /// Label handlers pass on only NewValue, so the parts always show the latest text the view
        /// model raised.
        /// </summary>
        private void OnAssetViewVMDescriptionLabelChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            ManageDescriptionLabel(args.NewValue);
        }

        private void OnAssetViewVMConfirmButtonLabelChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            ManageConfirmButtonLabel(args.NewValue);
        }

        private void OnAssetViewVMCancelButtonLabelChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            ManageCancelButtonLabel(args.NewValue);
        }

        /// <summary>
        /// Handlers are removed from the old view model before being added to the new one, so a
        /// replaced view model can no longer change these labels. The new view model's current
        /// labels are applied at once rather than at its next change event. No subscription to the
        /// domain component is made, since no part displays domain state.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWConfirmActivityViewVM refOldValue, IFWConfirmActivityViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.CancelButtonLabelChanged -= OnAssetViewVMCancelButtonLabelChanged;
                refOldValue.ConfirmButtonLabelChanged -= OnAssetViewVMConfirmButtonLabelChanged;
                refOldValue.DescriptionLabelChanged -= OnAssetViewVMDescriptionLabelChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.CancelButtonLabelChanged += OnAssetViewVMCancelButtonLabelChanged;
                refNewValue.ConfirmButtonLabelChanged += OnAssetViewVMConfirmButtonLabelChanged;
                refNewValue.DescriptionLabelChanged += OnAssetViewVMDescriptionLabelChanged;
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        #region Template's UI Parts gestion
        /// <summary>
        /// Only buttons present in the template get a Click handler. UnbindFromTemplateParts
        /// removes exactly these, so the two methods must change together.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_PARTConfirmButton != null)
            {
                m_PARTConfirmButton.Click += OnConfirmButtonClick;
            }

            if (m_PARTCancelButton != null)
            {
                m_PARTCancelButton.Click += OnCancelButtonClick;
            }
        }

        /// <summary>
        /// This only drops the references; detaching Click is done in UnbindFromTemplateParts.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            m_PARTDescriptionLabel = null;
            m_PARTConfirmButton = null;
            m_PARTCancelButton = null;
        }

        /// <summary>
        /// GetTemplateChild yields null for a missing part, which every later use tolerates. A part
        /// of the wrong type, however, makes the cast throw InvalidCastException.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_PARTDescriptionLabel = (TextBlock)GetTemplateChild("PART_DescriptionLabel");
            m_PARTConfirmButton = (IFWButton)GetTemplateChild("PART_ConfirmButton");
            m_PARTCancelButton = (IFWButton)GetTemplateChild("PART_CancelButton");
        }

        /// <summary>
        /// A null view model leaves the parts as they are.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWConfirmActivityViewVM refAssetViewVM)
        {
            if (refAssetViewVM == null)
            {
                return;
            }

            ManageCancelButtonLabel(refAssetViewVM.CancelButtonLabel);
            ManageConfirmButtonLabel(refAssetViewVM.ConfirmButtonLabel);
            ManageDescriptionLabel(refAssetViewVM.DescriptionLabel);
        }

        protected override void UnbindFromTemplateParts()
        {
            if (m_PARTConfirmButton != null)
            {
                m_PARTConfirmButton.Click -= OnConfirmButtonClick;
            }

            if (m_PARTCancelButton != null)
            {
                m_PARTCancelButton.Click -= OnCancelButtonClick;
            }
        }

        #endregion Template's UI Parts gestion

        #region Management methods
        /// <summary>
        /// Writes the text only when the part exists, so calls made before the template is applied
        /// do nothing.
        /// </summary>
        private void ManageDescriptionLabel(string label)
        {
            if (m_PARTDescriptionLabel != null)
            {
                m_PARTDescriptionLabel.Text = label;
            }
        }

        /// <summary>
        /// Button captions are set as Content, so the given string, even null, replaces whatever
        /// the template put there.
        /// </summary>
        private void ManageCancelButtonLabel(string label)
        {
            if (m_PARTCancelButton != null)
            {
                m_PARTCancelButton.Content = label;
            }
        }

        private void ManageConfirmButtonLabel(string label)
        {
            if (m_PARTConfirmButton != null)
            {
                m_PARTConfirmButton.Content = label;
            }
        }
        #endregion Management methods
    }
}
