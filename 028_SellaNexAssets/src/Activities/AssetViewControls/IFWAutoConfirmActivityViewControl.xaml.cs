/*
 * Presents an activity that confirms itself on a timer as a templated control, showing a
 * description, a remaining-time readout with a separate unit label, and confirm and cancel
 * buttons. Text comes from two sources that feed the same null-guarded Manage methods: the view
 * model's label-changed events supply the description, the unit and both button captions, and the
 * domain component's PropertyChanged supplies the remaining time. GetTemplateParts fills the part
 * fields and ClearTemplateParts empties them, and any update aimed at a null field is dropped.
 * InitializeTemplatePartsFromAssetViewVM pushes all current values in one pass. Button clicks go
 * the other way, straight to the domain component's Validate or Cancel.
 */
using System.ComponentModel;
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
    /// <summary>
    /// The TemplatePart list names the five parts GetTemplateParts looks up. A template may omit
    /// any of them, because every later use of a part field checks it for null first.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWAutoConfirmActivityViewVM))]
    [TemplatePart(Name = "PART_RemainingTimeLabel", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_DescriptionLabel", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_TimeUnitLabel", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_ConfirmButton", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(IFWButton))]
    public class IFWAutoConfirmActivityViewControl : IFWAbstractAssetViewControl<IFWAutoConfirmActivityViewVM, IIFWAutoConfirmActivity>
    {
        /// <summary>
        /// Part references stay null until GetTemplateParts runs, and become null again after
        /// ClearTemplateParts.
        /// </summary>
        private TextBlock m_PARTDescriptionLabel;
        private TextBlock m_PARTRemainingTimeLabel;
        private TextBlock m_PARTTimeUnitLabel;
        private IFWButton m_PARTConfirmButton;
        private IFWButton m_PARTCancelButton;

        /// <summary>
        /// Confirming hands the decision to the domain activity's Validate, and the control keeps
        /// no state about the outcome.
        /// </summary>
        private void OnConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            TypedInterface.DomainComponent.Validate();
        }

        /// <summary>
        /// Cancelling works the same way, calling the domain activity's Cancel.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            TypedInterface.DomainComponent.Cancel();
        }

        /// <summary>
        /// The four label handlers pass on only NewValue, so the displayed text always matches the
        /// latest value the view model raised.
        /// </summary>
        private void OnAssetViewVMTimeUnitLabelChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            ManageTimeUnitLabel(args.NewValue);
        }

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
        /// Only "RemainingTime" is acted on, and every other property name falls through the switch
        /// and is ignored. Casting the sender to IIFWAutoConfirmActivity holds because this handler
        /// is attached only to domain components in OnDomainComponentChanged.
        /// </summary>
        private void DomainComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "RemainingTime":
                    // The value is shown with its default ToString and no unit, because the unit
                    // text lives in the separate TimeUnitLabel part.
                    ManageRemainingTimeLabel(((IIFWAutoConfirmActivity)sender).RemainingTime.ToString());
                    break;
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old domain component to the new one, so
        /// a replaced component can no longer write to this control's remaining-time label.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWAutoConfirmActivity refOldValue, IIFWAutoConfirmActivity refNewValue)
        {
            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.PropertyChanged -= DomainComponent_PropertyChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += DomainComponent_PropertyChanged;
                // Labels are refreshed from TypedInterface, and the remaining time from
                // TypedInterface.DomainComponent, rather than from refNewValue directly. When
                // TypedInterface is null, the call returns without changing anything.
                InitializeTemplatePartsFromAssetViewVM(TypedInterface);
            }
        }

        /// <summary>
        /// These empty overrides mean the base versions of tap and double-tap handling do not run
        /// for this control.
        /// </summary>
        protected override void ManageTapRecognition(System.Windows.IInputElement refCapturedElement, System.Windows.Point localPosition, System.Windows.Point screenPosition)
        {
        }

        protected override void ManageDoubleTapRecognition(System.Windows.IInputElement refCapturedElement, System.Windows.Point localPosition, System.Windows.Point screenPosition)
        {
        }

        /// <summary>
        /// Detaches the four label-changed handlers from the old view model before attaching them
        /// to the new one, so a replaced view model stops driving this control. The new view
        /// model's current values are then applied at once, without waiting for its next change
        /// event.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWAutoConfirmActivityViewVM refOldValue, IFWAutoConfirmActivityViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.CancelButtonLabelChanged -= OnAssetViewVMCancelButtonLabelChanged;
                refOldValue.ConfirmButtonLabelChanged -= OnAssetViewVMConfirmButtonLabelChanged;
                refOldValue.DescriptionLabelChanged -= OnAssetViewVMDescriptionLabelChanged;
                refOldValue.TimeUnitLabelChanged -= OnAssetViewVMTimeUnitLabelChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.CancelButtonLabelChanged += OnAssetViewVMCancelButtonLabelChanged;
                refNewValue.ConfirmButtonLabelChanged += OnAssetViewVMConfirmButtonLabelChanged;
                refNewValue.DescriptionLabelChanged += OnAssetViewVMDescriptionLabelChanged;
                refNewValue.TimeUnitLabelChanged += OnAssetViewVMTimeUnitLabelChanged;
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        #region Template's UI Parts gestion
        /// <summary>
        /// Click handlers are attached only to buttons the template supplied.
        /// UnbindFromTemplateParts detaches the same pair, so both methods must change together
        /// when a part is added.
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
        /// This only drops the references; UnbindFromTemplateParts is what detaches the Click
        /// handlers.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            m_PARTDescriptionLabel = null;
            m_PARTRemainingTimeLabel = null;
            m_PARTTimeUnitLabel = null;
            m_PARTConfirmButton = null;
            m_PARTCancelButton = null;
        }

        /// <summary>
        /// GetTemplateChild returns null for a missing part, which the null guards tolerate. The
        /// direct casts, however, throw InvalidCastException if a part exists with a different
        /// type.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_PARTDescriptionLabel = (TextBlock)GetTemplateChild("PART_DescriptionLabel");
            m_PARTRemainingTimeLabel = (TextBlock)GetTemplateChild("PART_RemainingTimeLabel");
            m_PARTTimeUnitLabel = (TextBlock)GetTemplateChild("PART_TimeUnitLabel");
            m_PARTConfirmButton = (IFWButton)GetTemplateChild("PART_ConfirmButton");
            m_PARTCancelButton = (IFWButton)GetTemplateChild("PART_CancelButton");
        }

        /// <summary>
        /// A null view model leaves the parts untouched. The remaining time is written only when a
        /// domain component exists, because reading RemainingTime needs one.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWAutoConfirmActivityViewVM refAssetViewVM)
        {
            if (refAssetViewVM == null)
            {
                return;
            }

            ManageCancelButtonLabel(refAssetViewVM.CancelButtonLabel);
            ManageConfirmButtonLabel(refAssetViewVM.ConfirmButtonLabel);
            ManageDescriptionLabel(refAssetViewVM.DescriptionLabel);
            ManageTimeUnitLabel(refAssetViewVM.TimeUnitLabel);
            if (refAssetViewVM.DomainComponent != null)
            {
                ManageRemainingTimeLabel(refAssetViewVM.DomainComponent.RemainingTime.ToString());
            }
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
        /// Each Manage method writes to its part only when the part is present. TextBlocks receive
        /// the string as Text and buttons receive it as Content.
        /// </summary>
        private void ManageDescriptionLabel(string label)
        {
            if (m_PARTDescriptionLabel != null)
            {
                m_PARTDescriptionLabel.Text = label;
            }
        }

        private void ManageTimeUnitLabel(string label)
        {
            if (m_PARTTimeUnitLabel != null)
            {
                m_PARTTimeUnitLabel.Text = label;
            }
        }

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

        private void ManageRemainingTimeLabel(string label)
        {
            if (m_PARTRemainingTimeLabel != null)
            {
                m_PARTRemainingTimeLabel.Text = label;
            }
        }
        #endregion Management methods
    }
}
