/*
 * Design-time rotate-to action for a visual. AnimatedRotateToActionDefinition builds one
 * AnimatedRotateToActionVM per action through CreateDesignAction and passes itself in as the
 * definition. When the action initializes, it pre-fills its Angle argument from the current
 * orientation of the target composite's container. Initialize reads Arguments only after the base
 * initialization has run.
 */
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Editors;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Linq;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Actions;

namespace SellaNex.Composer.Extension.DotNet.Actions
{
    /// <summary>
    /// Class AnimatedRotateToActionVM.
    /// </summary>
    public class AnimatedRotateToActionVM : DesignMethodActionVM
    {
        public AnimatedRotateToActionVM(IIFWServicesLocator refServicesLocator, object refActionTarget, ActionModel refModel, AnimatedRotateToActionDefinition refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {

        }

        /// <summary>
        /// Leaves Angle untouched unless four things hold: the argument exists, a target is found,
        /// the target is a local composite, and its container exposes an orientation.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            var refArgument = this.Arguments.Where(item => item.Definition.Name == "Angle").FirstOrDefault();
            if (refArgument != null)
            {
                // GetTarget and RemoveReference take the same key. Every non-null target is
                // released below, even when it is not a local composite.
                var refTarget = this.GetTarget("ARoToAcD_I");
                if (refTarget != null)
                {
                    //Sur une composition définie
                    if (refTarget.Definition is DesignLocalCompositeDefinitionVM)
                    {
                        // The runtime instance may be null or not an IFWContainableVisualVM; then
                        // the angle is left as built.
                        var refContainableLinkedComposite = (refTarget.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWContainableVisualVM;
                        var refTargetContainer = refContainableLinkedComposite?.ContainerInterface as IIFWContainerWithOrientation;
                        if (refTargetContainer != null)
                        {
                            // A NaN orientation is stored as 0. For example, NaN gives 0, while 45
                            // gives 45.
                            refArgument.SetValue(new DesignExplicityValueVM(double.IsNaN(refTargetContainer.Orientation) ? 0 : refTargetContainer.Orientation));
                        }
                    }

                    // Releases the reference taken by GetTarget under the same key.
                    refTarget.RemoveReference("ARoToAcD_I");
                }

            }

        }
    }

    /// <summary>
    /// Class AnimatedRotateToActionDefinition.
    /// </summary>
    public class AnimatedRotateToActionDefinition : DesignMethodActionDefinitionVM<AnimatedRotateToEditorVM>
    {
        public AnimatedRotateToActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, PartEnumType.Visual, refMethodInfos, true)
        {
        }

        /// <summary>
        /// Each call returns a new action view model bound to this definition.
        /// </summary>
        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            return new AnimatedRotateToActionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }
    }
}
