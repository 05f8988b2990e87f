/*
 * Maps the video generic view model to a control whose look comes from its default style; it reads
 * no template parts and copies no view-model values, leaving that work to the base asset view
 * control.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Controls;

using System.Windows.Media.Effects;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.ViewControls;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// <see cref="Assets.Medias.AssetViewControls.IFWVideoGenericViewControl"/> is a control used to represent a view of 
    /// <see cref="IFWVideoGenericViewVM"/> when MVVM pattern is used.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWVideoGenericViewVM))]
    public class IFWVideoGenericViewControl : IFWAbstractAssetViewControl<IFWVideoGenericViewVM,IIFWVideoContract>
    {

      /// <summary>
      /// Points the default style key at this type, so the theme style for
      /// IFWVideoGenericViewControl is used instead of the base class style.
      /// </summary>
      static IFWVideoGenericViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWVideoGenericViewControl), new FrameworkPropertyMetadata(typeof(IFWVideoGenericViewControl)));
        }

        #region Methods overrides


        protected override void UnbindFromTemplateParts()
        {
        }

        protected override void ClearTemplateParts()
        {
        }

        protected override void GetTemplateParts()
        {
        }

        protected override void BindToTemplateParts()
        {
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWVideoGenericViewVM refAssetViewVM)
        {
        }

        #endregion
    }
}
