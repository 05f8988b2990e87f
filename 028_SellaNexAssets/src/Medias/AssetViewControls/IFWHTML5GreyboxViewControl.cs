/*
 * Registers a default style for a greybox asset control and reruns the template-part cycle each
 * time a template is applied: unbind, look up parts, bind, then initialize from the current view
 * model. Every step of that cycle is empty here, so the template supplies all the content and the
 * control keeps no part references to release.
 */
using System.Windows;

using SellaNex.Assets.Common;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;
using SellaNex.Helpers;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.AssetViews;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// Représente un contrôle affichant/exécutant un asset IFWAsset sur un écran tactile.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWHTML5GreyboxViewVM))]
    public class IFWHTML5GreyboxViewControl : IFWAbstractAssetViewControl<IFWHTML5GreyboxViewVM, IIFWHTML5GreyboxContract>
    {
        #region Constructor(s)

        /// <summary>
        /// Constructeur statique.
        /// </summary>
        static IFWHTML5GreyboxViewControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IFWHTML5GreyboxViewControl), new FrameworkPropertyMetadata(typeof(IFWHTML5GreyboxViewControl)));
        }

        #endregion Constructor(s)

        #region Methods

        #region Overridden

        /// <summary>
        /// A subclass overriding the part methods gets them called in this order, after
        /// base.OnApplyTemplate, each time a template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            UnbindFromTemplateParts();
            GetTemplateParts();
            BindToTemplateParts();

            InitializeTemplatePartsFromAssetViewVM(TypedInterface);
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWHTML5GreyboxViewVM refAssetViewVM)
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
          
        }

        protected override void ClearTemplateParts()
        {
           
        }

        #endregion Overridden
        #endregion Methods
    }

}
