/*
 * Gates the edit-from-scene command for an animated move-rotate-resize action and supplies its
 * scene overlay. The base check must first confirm that the target composite has a live visual.
 * The action must then carry five arguments named X, Y, Angle, Width and Height, each holding an
 * explicit value. Only then does the inherited command become executable, and executing it
 * installs the overlay built here from the same services locator and design action.
 */
namespace SellaNex.Composer.Extension.DotNet.Editors
{
    using SellaNex.Composer.Extension.DotNet.EditionOverlays;
    using SellaNex.Composer.Extensibility.Services;
    using SellaNex.ServicesLocator.Interfaces;
    using System.Linq;

    using SellaNex.Composer.Common;
    using SellaNex.Presentation.Model.Common;


    public class AnimatedMoveRotateResizeEditorVM : AnimationEditorVM
    {
        public AnimatedMoveRotateResizeEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        { }

        protected override bool CanExecuteEditFromScene(object objParameter)
        {
            bool l_bResult = false;
            if (base.CanExecuteEditFromScene(objParameter))
            {
                if (DesignAction != null)
                {
                    // Each lookup matches the definition name exactly and case-sensitively. A
                    // missing name gives null, and a repeated name resolves to its first
                    // occurrence.
                    DesignActionArgumentVM l_refX = DesignAction.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();
                    DesignActionArgumentVM l_refY = DesignAction.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();
                    DesignActionArgumentVM l_refAngle = DesignAction.Arguments.Where(item => item.Definition.Name == "Angle").FirstOrDefault();
                    DesignActionArgumentVM l_refWidth = DesignAction.Arguments.Where(item => item.Definition.Name == "Width").FirstOrDefault();
                    DesignActionArgumentVM l_refHeight = DesignAction.Arguments.Where(item => item.Definition.Name == "Height").FirstOrDefault();

                    if (l_refX != null && l_refY != null && l_refAngle != null && l_refWidth != null && l_refHeight != null)
                    {
                        // All five values must be explicit. If, say, Angle is explicit but Width
                        // is not, the result stays false.
                        if (l_refX.Value != null && l_refX.Value is DesignExplicityValueVM &&
                            l_refY.Value != null && l_refY.Value is DesignExplicityValueVM &&
                            l_refAngle.Value != null && l_refAngle.Value is DesignExplicityValueVM &&
                            l_refWidth.Value != null && l_refWidth.Value is DesignExplicityValueVM &&
                            l_refHeight.Value != null && l_refHeight.Value is DesignExplicityValueVM)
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
            return new AnimatedMoveRotateResizeEditionOverlay(ServicesLocator, DesignAction);
        }
    }
}
