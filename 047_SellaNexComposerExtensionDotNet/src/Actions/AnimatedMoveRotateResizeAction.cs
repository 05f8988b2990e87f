/*
 * Pre-fills the design-time arguments of an animated move, rotate and resize action with the
 * target visual's current position, angle and size. CreateDesignAction on the definition builds
 * the view model and passes the definition in. The view model's Initialize then runs the base
 * setup and finds the five named arguments. It reads the matching values from the target's
 * container and writes them as explicit values. Nothing is written unless all five arguments exist
 * and the container implements all three interfaces.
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
    public class AnimatedMoveRotateResizeActionVM : DesignMethodActionVM
    {
        public AnimatedMoveRotateResizeActionVM(IIFWServicesLocator refServicesLocator, object refActionTarget, ActionModel refModel, AnimatedMoveRotateResizeActionDefinition refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {
            
        }

        public override void Initialize()
        {
            base.Initialize();

            // Arguments are searched only after base.Initialize has run. Each lookup matches on
            // Definition.Name and takes the first match. Any missing name yields null, which skips
            // the whole prefill.
            DesignActionArgumentVM xArgument = Arguments.Where((item) => item.Definition.Name == "X").FirstOrDefault();
            DesignActionArgumentVM yArgument = Arguments.Where((item) => item.Definition.Name == "Y").FirstOrDefault();
           
            DesignActionArgumentVM angleArgument = Arguments.Where((item) => item.Definition.Name == "Angle").FirstOrDefault();

            DesignActionArgumentVM widthArgument = Arguments.Where((item) => item.Definition.Name == "Width").FirstOrDefault();
            DesignActionArgumentVM heightArgument = Arguments.Where((item) => item.Definition.Name == "Height").FirstOrDefault();
            

            if (xArgument != null && yArgument != null && angleArgument != null && widthArgument != null && heightArgument != null)
            {
                // The same literal is later passed to RemoveReference, which keeps the two calls
                // paired. The release happens even when the definition is not a local composite,
                // but not when GetTarget returns null.
                AbstractDesignCompositeVM silverlightObject = GetTarget("AnMRRAcDe_Init");

                if (silverlightObject != null)
                {
                    if (silverlightObject.Definition is DesignLocalCompositeDefinitionVM)
                    {
                        // RuntimeInstanceId is cast to a containable visual. Its
                        // ContainerInterface is then probed for three separate interfaces, so one
                        // object must implement all of them for any argument to be set.
                        IFWContainableVisualVM containableVisual = (silverlightObject.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWContainableVisualVM;
                        object containerInterface = containableVisual != null ? (object)containableVisual.ContainerInterface : null;
                        IIFWContainerWithPosition containerPosition = (containerInterface as IIFWContainerWithPosition);
                        IIFWContainerWithOrientation containerOrientation = (containerInterface as IIFWContainerWithOrientation);
                        IIFWContainerWithSize containerSize = (containerInterface as IIFWContainerWithSize);
 
                        if (containerPosition != null && containerOrientation != null && containerSize != null)
                        {
                            // NaN position and angle values become 0, while NaN width or height
                            // becomes 100 instead. For example, X = NaN and Y = 40 give arguments
                            // 0 and 40.
                            xArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(containerPosition.X) ? 0 : containerPosition.X));
                            yArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(containerPosition.Y) ? 0 : containerPosition.Y));
                            angleArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(containerOrientation.Orientation) ? 0 : containerOrientation.Orientation));

                            widthArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(containerSize.Width) ? 100 : containerSize.Width));
                            heightArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(containerSize.Height) ? 100 : containerSize.Height));
                            
                        }
                    }

                    silverlightObject.RemoveReference("AnMRRAcDe_Init");
                }
            }
        }
    }

    public class AnimatedMoveRotateResizeActionDefinition : DesignMethodActionDefinitionVM<AnimatedMoveRotateResizeEditorVM>
    {
        /// <summary>
        /// Registers as a Local part over the supplied method info, with
        /// AnimatedMoveRotateResizeEditorVM as the editor type.
        /// </summary>
        public AnimatedMoveRotateResizeActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, PartEnumType.Local, refMethodInfos, true)
        {
            
        }

        /// <summary>
        /// Each call creates a new view model bound to this definition and to the shared services
        /// locator.
        /// </summary>
        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            return new AnimatedMoveRotateResizeActionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }
    }
}
