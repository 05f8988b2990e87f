/*
 * Supplies the WPF view control for the master view model; its one template part, a visual host
 * found by name, is disposed when the template parts are cleared, and the binding and
 * initialisation hooks do nothing.
 */
#region

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Controls;
using SellaNex.Assets.ViewControls;
using SellaNex.Presentation.ViewModel.Master;
using System;
using System.Windows;

#endregion

namespace SellaNex.Presentation.Extensions.View.WPF.AssetViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(MasterViewVM))]
    [TemplatePart(Name = "PART_VisualHost",
        Type = typeof(IFWVisualHostControl))]
    public class MasterViewControl : IFWAbstractAssetViewControl<MasterViewVM, IIFWContract>
    {
        #region Template parts

        protected IFWVisualHostControl m_refPARTVisualHost;

        #endregion Template parts

        #region "Control impl."

        protected override void UnbindFromTemplateParts(){}

        protected override void ClearTemplateParts()
        {
            if (m_refPARTVisualHost != null)
            {
                m_refPARTVisualHost.Dispose();
                // Nulling the field after disposal keeps a repeated clear from disposing the same
                // host twice.
                m_refPARTVisualHost = null;
            }
        }

        protected override void GetTemplateParts()
        {
            // The as cast leaves the field null when the template lacks this part or it has
            // another type, which ClearTemplateParts tolerates.
            m_refPARTVisualHost = GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;
        }

        protected override void BindToTemplateParts(){}

        protected override void InitializeTemplatePartsFromAssetViewVM(SellaNex.Presentation.ViewModel.Master.MasterViewVM refAssetViewVM){}

        #endregion "Control impl."
    }
}
