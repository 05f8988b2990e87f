/*
 * Pre-fills the X and Y arguments of a space animated move-to action from the target screen's
 * input location. The definition builds the view model through CreateDesignAction. Initialize runs
 * the base setup and finds both arguments. If the target is a local composite whose runtime
 * instance is a screen with a view, it reads InputLocationX and InputLocationY. A NaN coordinate
 * falls back to a point derived from the view's actual size.
 */
using System;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Extension.DotNet.Editors;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Assets.Visuals;
using System.Windows;



namespace SellaNex.Composer.Extension.DotNet.Actions
{
    public class SpaceAnimatedMoveToActionVM : DesignMethodActionVM
    {
        public SpaceAnimatedMoveToActionVM(IIFWServicesLocator refServicesLocator, object refActionTarget, ActionModel refModel, SpaceAnimatedMoveToActionDefinition refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {
            
        }

        public override void Initialize()
        {
            base.Initialize();

            DesignActionArgumentVM xArgument = Arguments.Where((item) => item.Definition.Name == "X").FirstOrDefault();
            DesignActionArgumentVM yArgument = Arguments.Where((item) => item.Definition.Name == "Y").FirstOrDefault();

            if (xArgument != null && yArgument != null)
            {
                // Only a DesignLocalCompositeVM target is processed, and the matching
                // RemoveReference with the same literal sits inside that branch.
                AbstractDesignCompositeVM silverlightObject = GetTarget("AMvToAcD_X");
                var designCompositeVM = silverlightObject as DesignLocalCompositeVM;
                if (designCompositeVM != null)
                {
                    if (designCompositeVM.Definition is DesignLocalCompositeDefinitionVM)
                    {
                        ScreenVM screen = ((designCompositeVM.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as ScreenVM);
                        // Both the screen and its ScreenView must exist, because the input
                        // location and the fallback point both come from the view.
                        if (screen != null && screen.ScreenView != null)
                        {
                                                       
                            double screenOffsetBottom = 285;
                            // Division binds before subtraction, so Y is ActualHeight minus 142.5,
                            // truncated to an int, and X is half of ActualWidth, also truncated.
                            // For an 800 by 600 view the point is (400, 457).
                            Point? targetPos = new Point((int)(screen.ScreenView.ActualWidth / 2), (int)(screen.ScreenView.ActualHeight - screenOffsetBottom / 2));
                            double x = screen.ScreenView.InputLocationX;
                            double y = screen.ScreenView.InputLocationY;
           
                            if (targetPos != null)
                            {
                                // Each coordinate falls back on its own, so a valid InputLocationX
                                // is kept even when InputLocationY is NaN.
                                if (Double.IsNaN(x))
                                    x = targetPos.Value.X;

                                if (Double.IsNaN(y))
                                    y = targetPos.Value.Y;
                            }
                            
                            xArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(x) ? 0 : x));
                            yArgument.SetValue(new DesignExplicityValueVM(Double.IsNaN(y) ? 0 : y));
                        }
                    }

                    silverlightObject.RemoveReference("AMvToAcD_X");
                }

            }
        }
    }

    public class SpaceAnimatedMoveToActionDefinition : DesignMethodActionDefinitionVM<SpaceAnimatedMoveToEditorVM>
    {
        /// <summary>
        /// Like the move-by definition, passes default(PartEnumType) as the part type, with
        /// SpaceAnimatedMoveToEditorVM as the editor.
        /// </summary>
        public SpaceAnimatedMoveToActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, default(PartEnumType), refMethodInfos, true)
        {
            
        }

        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            return new SpaceAnimatedMoveToActionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }
    }
}
