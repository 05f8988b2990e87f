/*
 * Previews a combined move, rotate and resize animation on the edited item by temporarily putting
 * its container at the animation's target values, and puts the item back afterwards. Three
 * overrides share the fields below. One snapshots the container's X, Y, orientation, width and
 * height, one writes the action's explicit X, Y, Angle, Width and Height argument values into the
 * container, and one writes the snapshot back. Each acts only when the item is a containable
 * visual whose container supports position, orientation and size together, and leaves any other
 * item untouched. Restoring without an earlier snapshot writes zeros, which are the fields'
 * defaults.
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
    public class AnimatedMoveRotateResizeEditionOverlay : AnimationEditionOverlay<AnimatedMoveRotateResizeAdornerContent>
    {
        #region Properties & Fields

        /// <summary>
        /// These fields hold the snapshot that the restore override reads. They stay at zero until
        /// a snapshot is taken, and each new snapshot overwrites the previous one, so only the most
        /// recent original survives.
        /// </summary>
        protected Point m_ptOriginalPosition = new Point();
        protected double m_dOriginalAngle;
        protected Size m_sizOriginalSize = new Size();

        #endregion //Properties & Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedMoveRotateResizeEditionOverlay" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The IFW services locator.</param>
        /// <param name="refDesignAction">The animation design action.</param>
        public AnimatedMoveRotateResizeEditionOverlay(IIFWServicesLocator refServicesLocator, DesignActionVM refDesignAction)
            : base(refServicesLocator, refDesignAction)
        {
            // The infos object is built from the same design action that this overlay previews.
            this.Infos = new AnimatedMoveRotateResizeEditionOverlayInfos(refDesignAction);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Captures the container's current geometry so it can be put back after the preview.
        /// </summary>
        protected override void StoreEditedItemOriginalProperties(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            // The container must implement all three interfaces at once; a container with only a
            // position, for example, is skipped entirely and the snapshot keeps whatever values it
            // held before.
            if (refComposite != null &&
                refComposite is IFWContainableVisualVM &&
                (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithSize)
            {
                IIFWContainerWithPosition CurrentAdornedContainerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;
                IIFWContainerWithOrientation CurrentAdornedContainerWithOrientation = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;
                IIFWContainerWithSize CurrentAdornedContainerWithSize = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithSize;

                m_ptOriginalPosition = new Point(CurrentAdornedContainerWithPosition.X, CurrentAdornedContainerWithPosition.Y);
                m_dOriginalAngle = CurrentAdornedContainerWithOrientation.Orientation;
                // System.Windows.Size rejects a negative width or height with an
                // ArgumentException, so a container reporting a negative size would throw here
                // instead of being stored.
                m_sizOriginalSize.Width = CurrentAdornedContainerWithSize.Width;
                m_sizOriginalSize.Height = CurrentAdornedContainerWithSize.Height;
            }
        }

        /// <summary>
        /// Moves, rotates and resizes the container to the values the design action holds, so the
        /// item shows where the animation will take it.
        /// </summary>
        protected override void SetPropertiesToInitialAnimationTarget(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            if (refComposite != null &&
                refComposite is IFWContainableVisualVM &&
                (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithSize)
            {
                IIFWContainerWithPosition CurrentAdornedContainerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;
                IIFWContainerWithOrientation CurrentAdornedContainerWithOrientation = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;
                IIFWContainerWithSize CurrentAdornedContainerWithSize = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithSize;

                // Arguments are matched by exact, case-sensitive name; if several share a name,
                // FirstOrDefault takes the first, and a missing name yields null.
                var CurXArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();
                var CurYArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();
                var CurAngleArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Angle").FirstOrDefault();
                var CurWidthArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Width").FirstOrDefault();
                var CurHeightArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Height").FirstOrDefault();

                // The update is all-or-nothing. Every one of the five arguments must exist and
                // hold a non-null explicit value, otherwise the container keeps its current
                // geometry. An argument bound to any kind of value other than an explicit one also
                // blocks the preview.
                if (CurXArgument != null &&
                    CurYArgument != null &&
                    CurAngleArgument != null &&
                    CurWidthArgument != null &&
                    CurHeightArgument != null &&
                    CurXArgument.Value != null &&
                    CurXArgument.Value is DesignExplicityValueVM &&
                    (CurXArgument.Value as DesignExplicityValueVM).ExplicitValue != null &&
                    CurYArgument.Value != null &&
                    CurYArgument.Value is DesignExplicityValueVM &&
                    (CurYArgument.Value as DesignExplicityValueVM).ExplicitValue != null &&
                    CurAngleArgument.Value != null &&
                    CurAngleArgument.Value is DesignExplicityValueVM &&
                    (CurAngleArgument.Value as DesignExplicityValueVM).ExplicitValue != null &&
                    CurWidthArgument.Value != null &&
                    CurWidthArgument.Value is DesignExplicityValueVM &&
                    (CurWidthArgument.Value as DesignExplicityValueVM).ExplicitValue != null &&
                    CurHeightArgument.Value != null &&
                    CurHeightArgument.Value is DesignExplicityValueVM &&
                    (CurHeightArgument.Value as DesignExplicityValueVM).ExplicitValue != null)
                {
                    CurrentAdornedContainerWithPosition.X = Convert.ToDouble((CurXArgument.Value as DesignExplicityValueVM).ExplicitValue);
                    CurrentAdornedContainerWithPosition.Y = Convert.ToDouble((CurYArgument.Value as DesignExplicityValueVM).ExplicitValue);
                    CurrentAdornedContainerWithOrientation.Orientation = Convert.ToDouble((CurAngleArgument.Value as DesignExplicityValueVM).ExplicitValue);
                    CurrentAdornedContainerWithSize.Width = Convert.ToDouble((CurWidthArgument.Value as DesignExplicityValueVM).ExplicitValue);
                    CurrentAdornedContainerWithSize.Height = Convert.ToDouble((CurHeightArgument.Value as DesignExplicityValueVM).ExplicitValue);
                }
            }
        }

        /// <summary>
        /// Writes the snapshot back under the same three-interface guard; the values come from the
        /// fields, not from the design action.
        /// </summary>
        protected override void RecallEditedItemOriginalProperties(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            if (refComposite != null &&
                refComposite is IFWContainableVisualVM &&
                (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithSize)
            {
                IIFWContainerWithPosition CurrentAdornedContainerWithPosition = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;
                IIFWContainerWithOrientation CurrentAdornedContainerWithOrientation = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;
                IIFWContainerWithSize CurrentAdornedContainerWithSize = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithSize;

                CurrentAdornedContainerWithPosition.X = m_ptOriginalPosition.X;
                CurrentAdornedContainerWithPosition.Y = m_ptOriginalPosition.Y;
                CurrentAdornedContainerWithOrientation.Orientation = m_dOriginalAngle;
                CurrentAdornedContainerWithSize.Width = m_sizOriginalSize.Width;
                CurrentAdornedContainerWithSize.Height = m_sizOriginalSize.Height;
            }
        }

        #endregion //Methods
    }
}
