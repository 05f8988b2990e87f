/*
 * Edition overlay for a rotate-to action that works on the orientation of an item's container. All
 * three overrides act only on a composite that is an IFWContainableVisualVM whose
 * ContainerInterface implements IIFWContainerWithOrientation, and do nothing for anything else.
 * One override saves the container's current Orientation. Another sets the orientation to the
 * explicit value of the action's Angle argument, and the third writes the saved angle back.
 */
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.Extensions;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class AnimatedRotateToEditionOverlay : AnimationEditionOverlay<AnimatedRotateToAdornerContent>
    {
        /// <summary>
        /// Angle read from the container by StoreEditedItemOriginalProperties and written back by
        /// RecallEditedItemOriginalProperties; it stays 0 until a qualifying composite has been
        /// stored.
        /// </summary>
        protected double m_dOriginalAngle;
        
        public AnimatedRotateToEditionOverlay(IIFWServicesLocator refServicesLocator, DesignActionVM refDesignAction)
        : base(refServicesLocator, refDesignAction)
        {
            Infos = new AnimatedRotateToEditionOverlayInfos(refDesignAction);            
        }

        protected override void StoreEditedItemOriginalProperties(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            if (refComposite != null && refComposite is IFWContainableVisualVM
            && (refComposite as IFWContainableVisualVM).ContainerInterface != null
            && (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation)
            {
                IIFWContainerWithOrientation refContainable = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;
                m_dOriginalAngle = refContainable.Orientation;
            }
        }

        protected override void SetPropertiesToInitialAnimationTarget(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            if (refComposite != null && refComposite is IFWContainableVisualVM
            && (refComposite as IFWContainableVisualVM).ContainerInterface != null
            && (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation)
            {
                IIFWContainerWithOrientation refContainable = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;

                // Takes the first argument whose definition is named Angle; if there is none, or
                // its value is not an explicit value, or that explicit value is null, the
                // orientation is left unchanged.
                DesignActionArgumentVM refArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Angle").FirstOrDefault();
                
                if (refArgument != null && refArgument.Value != null && refArgument.Value is DesignExplicityValueVM
                && (refArgument.Value as DesignExplicityValueVM).ExplicitValue != null)
                {
                    refContainable.Orientation = Convert.ToDouble((refArgument.Value as DesignExplicityValueVM).ExplicitValue);
                }
            }
        }

        protected override void RecallEditedItemOriginalProperties(SellaNex.Assets.Composites.IFWCompositeVM refComposite)
        {
            if (refComposite != null && refComposite is IFWContainableVisualVM
            && (refComposite as IFWContainableVisualVM).ContainerInterface != null
            && (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation)
            {
                IIFWContainerWithOrientation refContainable = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;
                refContainable.Orientation = m_dOriginalAngle;
            }
        }
    }
}
