/*
 * Saves the edited composite's position in its container, moves it to the X and Y arguments of the
 * design action as the starting point of the animation, and later puts the saved position back.
 * The three overrides share m_ptOriginalPosition, so the restore writes back whatever the last
 * store saved. If no store has matched yet, the restore writes the default (0, 0). Each override
 * acts only on a composite that is an IFWContainableVisualVM whose ContainerInterface is an
 * IIFWContainerWithPosition; any other composite, including null, is left untouched.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Composites;
using SellaNex.Presentation.Model.Interfaces;

using SellaNex.Assets.Containers;
using SellaNex.Assets.Enums;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class ShowAtLocationEditionOverlay : AnimationEditionOverlay<AnimatedMoveToAdornerContent>
    {
        /// <summary>
        /// Position saved by the store step and written back by the restore step. It starts at (0,
        /// 0).
        /// </summary>
        protected System.Windows.Point m_ptOriginalPosition = new System.Windows.Point();

        public ShowAtLocationEditionOverlay(IIFWServicesLocator refServicesLocator,
                                            SellaNex.Composer.Common.DesignActionVM refDesignAction)
            : base(refServicesLocator, refDesignAction)
        {
            // The infos object looks up the action's arguments named "X" and "Y" once, at
            // construction.
            this.Infos = new ShowAtLocationEditionOverlayInfos(refDesignAction);
        }

        protected override void StoreEditedItemOriginalProperties(IFWCompositeVM refComposite)
        {
            if ((refComposite != null) &&
                (refComposite is IFWContainableVisualVM) &&
                ((refComposite as IFWContainableVisualVM).ContainerInterface != null) &&
                ((refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition))
            {
                IIFWContainerWithPosition containerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

                // Copies the coordinates into a new Point, so later changes to the container do
                // not alter the saved values.
                m_ptOriginalPosition = new System.Windows.Point(containerWithPosition.X, containerWithPosition.Y);
            }
        }

        protected override void SetPropertiesToInitialAnimationTarget(IFWCompositeVM refComposite)
        {
            if ((refComposite != null) &&
                (refComposite is IFWContainableVisualVM) &&
                ((refComposite as IFWContainableVisualVM).ContainerInterface != null) &&
                ((refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition))
            {
                IIFWContainerWithPosition containerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

                // Takes the first argument named "X", or null if there is none. "Y" on the next
                // line is found the same way.
                var refXArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();
                var refYArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();

                // Both arguments must exist and each must hold a non-null explicit value. If
                // either fails, neither coordinate is set, so the element never moves along just
                // one axis.
                if ((refXArgument != null) && (refYArgument != null) &&
                    (refXArgument.Value != null) &&
                    (refXArgument.Value is SellaNex.Composer.Common.DesignExplicityValueVM) &&
                    ((refXArgument.Value as SellaNex.Composer.Common.DesignExplicityValueVM).ExplicitValue != null) &&
                    (refYArgument.Value != null) &&
                    (refYArgument.Value is SellaNex.Composer.Common.DesignExplicityValueVM) &&
                    ((refYArgument.Value as SellaNex.Composer.Common.DesignExplicityValueVM).ExplicitValue != null))
                {
                    containerWithPosition.X = Convert.ToDouble((refXArgument.Value as SellaNex.Composer.Common.DesignExplicityValueVM).ExplicitValue);
                    containerWithPosition.Y = Convert.ToDouble((refYArgument.Value as SellaNex.Composer.Common.DesignExplicityValueVM).ExplicitValue);
                }
            }
        }

        protected override void RecallEditedItemOriginalProperties(IFWCompositeVM refComposite)
        {
            if ((refComposite != null) &&
                (refComposite is IFWContainableVisualVM) &&
                ((refComposite as IFWContainableVisualVM).ContainerInterface != null) &&
                ((refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition))
            {
                IIFWContainerWithPosition containerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

                // Restores the values captured by StoreEditedItemOriginalProperties, undoing the
                // move made for the animation preview.
                containerWithPosition.X = m_ptOriginalPosition.X;
                containerWithPosition.Y = m_ptOriginalPosition.Y;
            }
        }
    }
}
