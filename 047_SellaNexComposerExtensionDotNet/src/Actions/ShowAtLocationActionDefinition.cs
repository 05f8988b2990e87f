/*
 * Design-time show-at-location action for a visual. ShowAtLocationActionDefinition creates one
 * ShowAtLocationActionVM per action. On Initialize, that view model fills X and Y with the current
 * position of the target composite's container. The target is fetched and released under one
 * shared key.
 */
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Editors;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.ServicesLocator.Interfaces;
using System.Linq;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extension.DotNet.Actions
{
    /// <summary>
    /// Class ShowAtLocationActionVM.
    /// </summary>
    public class ShowAtLocationActionVM : DesignMethodActionVM
    {
        public ShowAtLocationActionVM(IIFWServicesLocator refServicesLocator, object refActionTarget, ActionModel refModel, ShowAtLocationActionDefinition refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {

        }

        /// <summary>
        /// Runs the base initialization before searching Arguments for X and Y.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            var refXArgument = this.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();
            var refYArgument = this.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();

            // Both X and Y must exist. If either is missing, the target is never looked up and
            // neither argument is changed.
            if (refXArgument!=null && refYArgument!=null)
            {
                var refTarget = this.GetTarget("ShALAcD_I");
                if (refTarget != null)
                {
                    //Sur une composition définie
                    if (refTarget.Definition is DesignLocalCompositeDefinitionVM)
                    {
                        // The runtime instance may be null or not an IFWContainableVisualVM; then
                        // X and Y are left as built.
                        var refContainableLinkedComposite = (refTarget.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWContainableVisualVM;
                        // Positions are only copied when the container implements
                        // IIFWContainerWithPosition.
                        var refTargetContainer = refContainableLinkedComposite?.ContainerInterface as IIFWContainerWithPosition;
                        if (refTargetContainer != null)
                        {
                            // A NaN coordinate becomes 0. For example, X = NaN and Y = 120 give 0
                            // and 120.
                            refXArgument.SetValue(new DesignExplicityValueVM(double.IsNaN(refTargetContainer.X) ? 0 : refTargetContainer.X));
                            refYArgument.SetValue(new DesignExplicityValueVM(double.IsNaN(refTargetContainer.Y) ? 0 : refTargetContainer.Y));
                        }
                    }
                    // Releases the reference taken by GetTarget under the same key, for any
                    // non-null target.
                    refTarget.RemoveReference("ShALAcD_I");
                }
            }

        }
    }

    /// <summary>
    /// Class ShowAtLocationActionDefinition.
    /// </summary>
    public class ShowAtLocationActionDefinition : DesignMethodActionDefinitionVM<ShowAtLocationEditorVM>
    {
        public ShowAtLocationActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, PartEnumType.Visual, refMethodInfos, true)
        {
        }

        /// <summary>
        /// Each call returns a new action view model bound to this definition.
        /// </summary>
        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            return new ShowAtLocationActionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }
    }
}
