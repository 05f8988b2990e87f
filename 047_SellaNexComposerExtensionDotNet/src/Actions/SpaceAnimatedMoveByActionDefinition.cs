/*
 * Declares a space animated move-by action whose view model adds nothing to DesignMethodActionVM,
 * so its arguments are left exactly as the base sets them up.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Editors;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Assets.Visuals;
using System.Windows;


namespace SellaNex.Composer.Extension.DotNet.Actions
{
    public class SpaceAnimatedMoveByActionVM : DesignMethodActionVM
    {
        public SpaceAnimatedMoveByActionVM(IIFWServicesLocator refServicesLocator, object refActionTarget, ActionModel refModel, SpaceAnimatedMoveByActionDefinition refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {
            
        }
    }

    public class SpaceAnimatedMoveByActionDefinition : DesignMethodActionDefinitionVM<SpaceAnimatedMoveByEditorVM>
    {
        /// <summary>
        /// Passes default(PartEnumType), which is the enum's zero value, as the part type, with
        /// SpaceAnimatedMoveByEditorVM as the editor.
        /// </summary>
        public SpaceAnimatedMoveByActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, default(PartEnumType), refMethodInfos, true)
        {
            
        }

        /// <summary>
        /// Each call creates a new view model bound to this definition.
        /// </summary>
        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            return new SpaceAnimatedMoveByActionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }
    }
}
