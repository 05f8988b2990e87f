/*
 * Displays a rectangle shape asset and is offered in the composer under the name Rectangle. Each
 * time a template is applied, it runs the template-part cycle in a fixed order: unbind from the
 * old parts, fetch the new PART_Rectangle, bind, then initialize from the current view model.
 * Bind, unbind and initialize do nothing here, so fetching the part is the only effect.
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
    [TemplatePart(Name = "PART_Rectangle", Type = typeof(Rectangle))]
    #endregion Template parts
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultRectangleViewVM))]
    [IFWComposer(DisplayedName = "Rectangle", IsBrowsable = true)]
    public class IFWDefaultRectangleViewControl : IFWAbstractAssetViewControl<IFWDefaultRectangleViewVM, IIFWRectangleContract>
    {
        protected Rectangle m_refPARTRectangle;

        static IFWDefaultRectangleViewControl()
        {
            // Makes WPF apply the default style keyed by this type, which supplies the template
            // containing PART_Rectangle.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultRectangleViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultRectangleViewControl)));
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

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultRectangleViewVM refAssetViewVM)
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
            // A direct cast gives null when the part is missing, but throws InvalidCastException
            // when an element named PART_Rectangle exists and is not a Rectangle.
            m_refPARTRectangle = (Rectangle)GetTemplateChild("PART_Rectangle");
        }

        protected override void ClearTemplateParts()
        {
            m_refPARTRectangle = null;
        }
    }
}
