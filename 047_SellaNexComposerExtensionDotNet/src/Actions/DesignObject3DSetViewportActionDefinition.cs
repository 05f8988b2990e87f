/*
 * Design-time viewport action for a 3D object asset. DesignObject3DSetViewportActionDefinition
 * creates one DesignObject3DSetViewportActionDefinitionVM per action. On Initialize, that view
 * model copies the target asset view's current X, Y and Z rotations and zoom into whichever of the
 * four matching arguments exist. The target lookup and its release share one key, and the release
 * happens for any target found.
 */
using SellaNex.Assets.Assets;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Linq;


namespace SellaNex.Composer.Extension.DotNet.Actions
{
    /// <summary>
    /// Class DesignObject3DSetViewportActionDefinitionVM.
    /// </summary>
    public class DesignObject3DSetViewportActionDefinitionVM : DesignMethodActionVM
    {
        public DesignObject3DSetViewportActionDefinitionVM(IIFWServicesLocator refServicesLocator, object refActionTarget, ActionModel refModel, DesignObject3DSetViewportActionDefinition refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {

        }

        /// <summary>
        /// Runs the base initialization before searching Arguments by display name.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            var XRotationArgument = this.Arguments.Where(item => item.Definition.Name == "X rotation").FirstOrDefault();
            var YRotationArgument = this.Arguments.Where(item => item.Definition.Name == "Y rotation").FirstOrDefault();
            var ZRotationArgument = this.Arguments.Where(item => item.Definition.Name == "Z rotation").FirstOrDefault();
            var ZoomArgument = this.Arguments.Where(item => item.Definition.Name == "Zoom").FirstOrDefault();

            // Any single one of the four arguments is enough to trigger the lookup. Each argument
            // that is present is then filled on its own, and absent ones are skipped.
            if (XRotationArgument!=null || YRotationArgument!=null || ZRotationArgument!=null || ZoomArgument!=null)
            {
                // This key must be the same one passed to RemoveReference below.
                var refTarget = this.GetTarget("ARoToAcD_I");
                if (refTarget != null)
                {
                    //Sur une composition définie
                    if (refTarget.Definition is DesignLocalCompositeDefinitionVM)
                    {
                        // Values are only copied when the runtime instance is an AssetVM whose
                        // AssetView is an IFWDefaultObject3DViewVM. Otherwise every argument keeps
                        // its built value.
                        var refAsset = (refTarget.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as AssetVM;
                        if (refAsset != null)
                        {
                            var refAssetView = refAsset.AssetView as IFWDefaultObject3DViewVM;

                            if (refAssetView != null)
                            {
                                // Each NaN reading becomes 0. For example, CurrentZoom NaN gives
                                // Zoom 0, and CurrentXRotation 30 gives X rotation 30.
                                if (XRotationArgument != null)
                                    XRotationArgument.SetValue(new DesignExplicityValueVM(double.IsNaN(refAssetView.CurrentXRotation) ? 0 : refAssetView.CurrentXRotation));
                                if (YRotationArgument != null)
                                    YRotationArgument.SetValue(new DesignExplicityValueVM(double.IsNaN(refAssetView.CurrentYRotation) ? 0 : refAssetView.CurrentYRotation));
                                if (ZRotationArgument != null)
                                    ZRotationArgument.SetValue(new DesignExplicityValueVM(double.IsNaN(refAssetView.CurrentZRotation) ? 0 : refAssetView.CurrentZRotation));
                                if (ZoomArgument != null)
                                    ZoomArgument.SetValue(new DesignExplicityValueVM(double.IsNaN(refAssetView.CurrentZoom) ? 0 : refAssetView.CurrentZoom));
                            }
                        }



                    }

                    // Releases the target taken by GetTarget, whether or not any value was copied.
                    refTarget.RemoveReference("ARoToAcD_I");
                }

            }

        }

    }

    /// <summary>
    /// Registers the method for the Asset part and produces the viewport action view model for each
    /// action.
    /// </summary>
    public class DesignObject3DSetViewportActionDefinition : DesignMethodActionDefinitionVM
    {
        public DesignObject3DSetViewportActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, refMethodInfos, PartEnumType.Asset, true)
        {
        }

        /// <summary>
        /// Each call returns a new action view model bound to this definition.
        /// </summary>
        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            return new DesignObject3DSetViewportActionDefinitionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }
    }
}
