/*
 * Enables the edit-from-scene command for an animated move-by action only when the shared base
 * checks pass and the action carries explicit X and Y offset values. It then supplies the overlay
 * that edits those offsets in the scene.
 */
namespace SellaNex.Composer.Extension.DotNet.Editors
{
    using SellaNex.Composer.Extension.DotNet.EditionOverlays;
    using SellaNex.Composer.Extensibility.Services;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.ServicesLocator.Interfaces;
    using System.Linq;
    using SellaNex.Composer.Common;

    public class AnimatedMoveByEditorVM : AnimationEditorVM
    {
        public AnimatedMoveByEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        { }

        protected override bool CanExecuteEditFromScene(object objParameter)
        {
            bool l_bResult = false;
            if (base.CanExecuteEditFromScene(objParameter))
            {
                if (DesignAction != null)
                {
                    // Arguments are looked up by definition name. FirstOrDefault yields null when
                    // the name is absent and takes the first match when the name repeats.
                    DesignActionArgumentVM l_refOffsetX = DesignAction.Arguments.Where(item => item.Definition.Name == "X offset").FirstOrDefault();
                    DesignActionArgumentVM l_refOffsetY = DesignAction.Arguments.Where(item => item.Definition.Name == "Y offset").FirstOrDefault();

                    if (l_refOffsetX != null && l_refOffsetY != null)
                    {
                        // An offset bound to anything other than an explicit value leaves the
                        // command disabled.
                        if (l_refOffsetX.Value != null && l_refOffsetX.Value is DesignExplicityValueVM && l_refOffsetY.Value != null && l_refOffsetY.Value is DesignExplicityValueVM)
                        {
                            l_bResult = true;
                        }
                    }
                }
            }
            return l_bResult;
        }

        protected override IEditionOverlay CreateEditionOverlay()
        {
            return new AnimatedMoveByEditionOverlay(ServicesLocator, DesignAction);
        }
    }
}
