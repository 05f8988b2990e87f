/*
 * Editor view model for an action positioned by "X" and "Y" arguments. It allows editing from the
 * scene only when the base check passes and both arguments hold explicit values. It creates a
 * ShowAtLocationEditionOverlay tied to the services locator and the current action.
 */
using System.Linq;


using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Editors
{
    public class ShowAtLocationEditorVM : AnimationEditorVM
    {
        public ShowAtLocationEditorVM(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {            
        }

        protected override bool CanExecuteEditFromScene(object objParameter)
        {
            bool bCanExecuteEditFromScene = false;
            {
                if (base.CanExecuteEditFromScene(objParameter))
                {
                    if (DesignAction != null)
                    {
                        // FirstOrDefault gives null when the action has no argument with that
                        // name, which makes the check below fail.
                        DesignActionArgumentVM Left = DesignAction.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();
                        DesignActionArgumentVM Top = DesignAction.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();

                        // Arguments holding a default or any other non-explicit value keep scene
                        // editing disabled.
                        if (Left != null && Top != null && Left.Value != null && Left.Value is DesignExplicityValueVM && Top.Value != null && Top.Value is DesignExplicityValueVM)
                        {
                            bCanExecuteEditFromScene = true;
                        }
                    }
                }
            }
            return bCanExecuteEditFromScene;
        }

        protected override Composer.Extensibility.Services.IEditionOverlay CreateEditionOverlay()
        {
            return new EditionOverlays.ShowAtLocationEditionOverlay(ServicesLocator, DesignAction);
        }
    }
}
