/*
 * Previews a move animation by temporarily placing the edited item's container at the X and Y
 * given by the design action, and keeps the prior position so it can be restored. The snapshot,
 * apply and restore overrides share m_ptOriginalPosition. They act only when the item is a
 * containable visual whose container supports a position, and they never touch orientation or
 * size. Restoring without an earlier snapshot writes (0, 0).
 */
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    /// <summary>
    /// Edition overlay for animated while editing value items.
    /// </summary>
    public class AnimatedMoveToEditionOverlay : AnimationEditionOverlay<AnimatedMoveToAdornerContent>
    {
        #region Properties & Fields

        /// <summary>
        /// Holds the snapshot read by the restore override; it is (0, 0) until a snapshot is taken,
        /// and each snapshot replaces the last.
        /// </summary>
        protected Point m_ptOriginalPosition = new Point();

        #endregion //Properties & Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedMoveToEditionOverlay" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The IFW services locator.</param>
        /// <param name="refDesignAction">The animation design action.</param>
        public AnimatedMoveToEditionOverlay(IIFWServicesLocator refServicesLocator, DesignActionVM refDesignAction)
            : base(refServicesLocator, refDesignAction)
        {
            // The infos object looks up the X and Y arguments of the same action by name, in the
            // same way the preview below does.
            this.Infos = new AnimatedMoveToEditionOverlayInfos(refDesignAction);
        }

        #endregion Constructor

        #region Methods

        protected override void StoreEditedItemOriginalProperties(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            if (refComposite != null &&
                refComposite is IFWContainableVisualVM &&
                (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition)
            {
                IIFWContainerWithPosition CurrentAdornedContainerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

                // Point is a value type, so this copies the coordinates; moving the container
                // later does not alter the snapshot.
                m_ptOriginalPosition = new Point(CurrentAdornedContainerWithPosition.X, CurrentAdornedContainerWithPosition.Y);
            }
        }

        /// <summary>
        /// Moves the container to the target position held by the design action.
        /// </summary>
        protected override void SetPropertiesToInitialAnimationTarget(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            if (refComposite != null &&
                refComposite is IFWContainableVisualVM &&
                (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition)
            {
                IIFWContainerWithPosition CurrentAdornedContainerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

                // Arguments are matched by exact, case-sensitive name; the first matching argument
                // wins, and a missing one gives null.
                var CurXArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();
                var CurYArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();

                // Both coordinates must be non-null explicit values, or the container is not
                // moved; an argument bound to anything other than an explicit value counts as
                // missing.
                if (CurXArgument != null &&
                    CurYArgument != null &&
                    CurXArgument.Value != null &&
                    CurXArgument.Value is DesignExplicityValueVM &&
                    (CurXArgument.Value as DesignExplicityValueVM).ExplicitValue != null &&
                    CurYArgument.Value != null &&
                    CurYArgument.Value is DesignExplicityValueVM &&
                    (CurYArgument.Value as DesignExplicityValueVM).ExplicitValue != null)
                {
                    CurrentAdornedContainerWithPosition.X = Convert.ToDouble((CurXArgument.Value as DesignExplicityValueVM).ExplicitValue);
                    CurrentAdornedContainerWithPosition.Y = Convert.ToDouble((CurYArgument.Value as DesignExplicityValueVM).ExplicitValue);
                }
            }
        }

        protected override void RecallEditedItemOriginalProperties(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            if (refComposite != null &&
                refComposite is IFWContainableVisualVM &&
                (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition)
            {
                IIFWContainerWithPosition CurrentAdornedContainerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

                // Only the snapshot coordinates are written back; with no earlier snapshot, the
                // item lands at (0, 0).
                CurrentAdornedContainerWithPosition.X = m_ptOriginalPosition.X;
                CurrentAdornedContainerWithPosition.Y = m_ptOriginalPosition.Y;
            }
        }

        #endregion //Methods
    }
}
