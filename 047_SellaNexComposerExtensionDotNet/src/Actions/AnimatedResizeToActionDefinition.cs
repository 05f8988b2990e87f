/*
 * Pre-fills the Width and Height arguments of an animated resize-to action from the target
 * visual's container size. CreateDesignAction on the definition builds the view model. Its
 * Initialize runs the base setup, finds both arguments by name and writes the container's Width
 * and Height as explicit values, with 100 replacing a NaN dimension.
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
    public class AnimatedResizeToActionVM : DesignMethodActionVM
    {
        public AnimatedResizeToActionVM(IIFWServicesLocator refServicesLocator, object refActionTarget, ActionModel refModel, AnimatedResizeToActionDefinition refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {
            
        }

        public override void Initialize()
        {
            base.Initialize();

            DesignActionArgumentVM width = Arguments.Where((item) => item.Definition.Name == "Width").FirstOrDefault();
            DesignActionArgumentVM height = Arguments.Where((item) => item.Definition.Name == "Height").FirstOrDefault();

            // A missing Width or Height argument skips both the prefill and the target lookup.
            if (width != null && height != null)
            {
                // The same literal goes to RemoveReference below, so the release happens whenever
                // a target was returned.
                AbstractDesignCompositeVM silverlightObject = GetTarget("ARToAcD_I");

                if (silverlightObject != null)
                {
                    if (silverlightObject.Definition is DesignLocalCompositeDefinitionVM)
                    {
                        IFWContainableVisualVM visual = (silverlightObject.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWContainableVisualVM;
                        // The container only needs the size interface. A null visual, or a
                        // container without that interface, leaves both arguments untouched.
                        IIFWContainerWithSize container = visual == null ? null : (visual.ContainerInterface as IIFWContainerWithSize);

                        if (container != null)
                        {
                            // For example, Width = NaN and Height = 60 give arguments 100 and 60.
                            // This is the same size default that the move-rotate-resize action
                            // uses.
                            width.SetValue(new DesignExplicityValueVM(Double.IsNaN(container.Width) ? 100 : container.Width));
                            height.SetValue(new DesignExplicityValueVM(Double.IsNaN(container.Height) ? 100 : container.Height));
                        }
                    }
                    silverlightObject.RemoveReference("ARToAcD_I");
                }
            }
        }
    }

    public class AnimatedResizeToActionDefinition : DesignMethodActionDefinitionVM<AnimatedResizeToEditorVM>
    {
        /// <summary>
        /// Registers as a Local part over the supplied method info, with AnimatedResizeToEditorVM
        /// as the editor.
        /// </summary>
        public AnimatedResizeToActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfo)
            : base(refServicesLocator, PartEnumType.Local, refMethodInfo, true)
        {
           
        }

        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            return new AnimatedResizeToActionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }
    }
}
