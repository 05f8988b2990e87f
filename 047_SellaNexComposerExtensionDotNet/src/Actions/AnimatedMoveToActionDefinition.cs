/*
 * Pre-fills the X and Y arguments of an animated move-to action with the target visual's current
 * container position. The definition builds the view model via CreateDesignAction. Initialize then
 * runs the base setup, looks up both arguments by name, reads the container's position and writes
 * explicit values, with 0 replacing NaN.
 */
using System;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Editors;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Containers;

namespace SellaNex.Composer.Extension.DotNet.Actions
{
    public class AnimatedMoveToActionVM : DesignMethodActionVM
    {
        public AnimatedMoveToActionVM(IIFWServicesLocator refServicesLocator, object refActionTarget, ActionModel refModel, AnimatedMoveToActionDefinition refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {
            
        }

        public override void Initialize()
        {
            base.Initialize();

            DesignActionArgumentVM xArgument = Arguments.Where((item) => item.Definition.Name == "X").FirstOrDefault();
            DesignActionArgumentVM yArgument = Arguments.Where((item) => item.Definition.Name == "Y").FirstOrDefault();

            // Both arguments must exist; otherwise the target is not fetched at all.
            if (xArgument != null && yArgument != null)
            {
                // This call is paired with RemoveReference under the same literal. The release
                // runs whenever a target was returned, whether or not a position could be read.
                AbstractDesignCompositeVM silverlightObject = GetTarget("AMvToAcD_I");

                if (silverlightObject != null)
                {
                    if (silverlightObject.Definition is DesignLocalCompositeDefinitionVM)
                    {
                        IFWContainableVisualVM containableVisual = (silverlightObject.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWContainableVisualVM;
                        // Only the position interface is required here, unlike the
                        // move-rotate-resize action, which also needs orientation and size.
                        IIFWContainerWithPosition container = containableVisual != null ? (containableVisual.ContainerInterface as IIFWContainerWithPosition) : null;

                        if (container != null)
                        {
                            // For example, X = NaN and Y = 12.5 give arguments 0 and 12.5.
                            xArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(container.X) ? 0 : container.X));
                            yArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(container.Y) ? 0 : container.Y));
                        }
                    }

                    silverlightObject.RemoveReference("AMvToAcD_I");
                }
            }
        }
    }

    public class AnimatedMoveToActionDefinition : DesignMethodActionDefinitionVM<AnimatedMoveToEditorVM>
    {
        /// <summary>
        /// Registers as a Local part over the supplied method info, with AnimatedMoveToEditorVM as
        /// the editor type.
        /// </summary>
        public AnimatedMoveToActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, PartEnumType.Local, refMethodInfos, true)
        {
            
        }

        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            return new AnimatedMoveToActionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }
    }
}
