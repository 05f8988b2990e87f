/*
 * Hosts a linear gauge asset view. It looks up the PART_LinearGauge element from its control
 * template and reruns template-part initialization whenever a non-null view model is assigned.
 * Binding, unbinding and view-model initialization are empty or only null-check the part, so the
 * visuals come from the default style that the static constructor registers for this type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SellaNex.Assets.ViewControls;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Controls;
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    #region Template parts
    [TemplatePart(Name = "PART_LinearGauge", Type = typeof(Grid))]
    #endregion Template parts

    [IFWViewControlDefinition(InterfaceType=typeof(IFWLinearGaugeViewVM))]
    public class IFWLinearGaugeViewControl : IFWAbstractAssetViewControl<IFWLinearGaugeViewVM, IIFWLinearGaugeContract>
    {
        protected IFWLinearGauge m_refPART_LinearGauge;

        static IFWLinearGaugeViewControl()
        {
            // Makes WPF look up the default style keyed by this exact type rather than the base
            // control's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWLinearGaugeViewControl), new FrameworkPropertyMetadata(typeof(IFWLinearGaugeViewControl)));
        }
        public IFWLinearGaugeViewControl()
        {
            
        }
        #region Initialization

        protected override void OnDomainComponentChanged(IIFWLinearGaugeContract refOldValue, IIFWLinearGaugeContract refNewValue)
        {
            base.OnDomainComponentChanged(refOldValue, refNewValue);
        }

        protected override void OnTypedInterfaceChanged(IFWLinearGaugeViewVM refOldValue, IFWLinearGaugeViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            // A null view model leaves the template parts as they were. Only a real view model
            // triggers reinitialization.
            if (refNewValue != null)
            {
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }


        protected override void InitializeTemplatePartsFromAssetViewVM(IFWLinearGaugeViewVM refAssetViewVM)
        {
        }

        protected override void BindToTemplateParts()
        {
            if (m_refPART_LinearGauge != null)
            {
            }
        }

        protected override void UnbindFromTemplateParts()
        {
            if (m_refPART_LinearGauge != null)
            {
            }
        }

        protected override void GetTemplateParts()
        {
            // The as cast yields null when the part is missing or is not an IFWLinearGauge. The
            // null checks in bind and unbind tolerate that.
            m_refPART_LinearGauge = GetTemplateChild("PART_LinearGauge") as IFWLinearGauge;
        }

        protected override void ClearTemplateParts()
        {
            // Dropping the reference lets the old template's gauge be released once the template
            // is replaced.
            m_refPART_LinearGauge = null;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion Initialization
    }
}
