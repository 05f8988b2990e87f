/*
 * Displays an ellipse shape asset and is offered in the composer under the name Ellipse. Each time
 * a template is applied, it runs the template-part cycle in a fixed order: unbind from the old
 * parts, fetch the new PART_Ellipse, bind, then initialize from the current view model. Bind,
 * unbind and initialize do nothing here, so fetching the part is the only effect.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Shapes.AssetViews;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Assets.ViewControls;
using SellaNex.Attributes;

namespace SellaNex.Assets.Shapes.AssetViewControls
{
    #region Template parts
    [TemplatePart(Name = "PART_Ellipse", Type = typeof(Ellipse))]
    #endregion Template parts
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultEllipseViewVM))]
    [IFWComposer(DisplayedName="Ellipse", IsBrowsable=true)]
    public class IFWDefaultEllipseViewControl : IFWAbstractAssetViewControl<IFWDefaultEllipseViewVM, IIFWEllipseContract>
    {
        protected Ellipse m_refPARTEllipse;

        static IFWDefaultEllipseViewControl()
        {
            // Makes WPF apply the default style keyed by this type, which supplies the template
            // containing PART_Ellipse.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultEllipseViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultEllipseViewControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unbinding must come before GetTemplateParts overwrites the field, otherwise the old
            // part could no longer be reached to detach from it.
            UnbindFromTemplateParts();
            GetTemplateParts();
            BindToTemplateParts();
            InitializeTemplatePartsFromAssetViewVM(TypedInterface);
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultEllipseViewVM refAssetViewVM)
        {
        }

        protected override void BindToTemplateParts()
        {
        }

        protected override void UnbindFromTemplateParts()
        {
        }

        protected override void GetTemplateParts()
        {
            // The as cast leaves the field null when the template lacks an Ellipse named
            // PART_Ellipse.
            m_refPARTEllipse = GetTemplateChild("PART_Ellipse") as Ellipse;
        }

        protected override void ClearTemplateParts()
        {
            m_refPARTEllipse = null;
        }
    }
}
