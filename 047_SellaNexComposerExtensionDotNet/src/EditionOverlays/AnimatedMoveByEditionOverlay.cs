/*
 * Positions the container of an edited visual for a relative move animation. It remembers where
 * the container sat, shifts it by the action's X and Y offsets to show where the animation ends,
 * and later puts it back. The three overrides share m_ptOriginalPosition, so the offset step only
 * gives the right result after the original position has been stored. All three ignore any
 * composite that is not a containable visual whose container has a position.
 */
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
	public class AnimatedMoveByEditionOverlay : AnimationEditionOverlay<AnimatedMoveByAdornerContent>
	{
		#region Members
		/// <summary>
		/// Position captured by StoreEditedItemOriginalProperties. It stays (0,0) until then, so
		/// the target would equal the raw offsets.
		/// </summary>
		protected Point m_ptOriginalPosition = new Point();
		#endregion
		#region Constructors
		public AnimatedMoveByEditionOverlay(IIFWServicesLocator refServicesLocator, DesignActionVM refDesignAction)
			: base(refServicesLocator, refDesignAction)
		{
			Infos = new AnimatedMoveByEditionOverlayInfos(refDesignAction);
		}
		#endregion
		#region Protected Methods
		protected override void StoreEditedItemOriginalProperties(IFWCompositeVM refComposite)
		{
			if (refComposite != null && refComposite is IFWContainableVisualVM
				&& (refComposite as IFWContainableVisualVM).ContainerInterface != null
				&& (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition)
			{
				IIFWContainerWithPosition refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

				m_ptOriginalPosition = new Point(refContainer.X, refContainer.Y);
			}
		}

		protected override void SetPropertiesToInitialAnimationTarget(IFWCompositeVM refComposite)
		{
			if (refComposite != null && refComposite is IFWContainableVisualVM
				&& (refComposite as IFWContainableVisualVM).ContainerInterface != null
				&& (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition)
			{
				IIFWContainerWithPosition refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

				// Arguments are found by their exact names. If either one is missing, or lacks an
				// explicit value, the container is left where it is.
				DesignActionArgumentVM refXOffsetArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "X offset").FirstOrDefault();
				DesignActionArgumentVM refYOffsetArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Y offset").FirstOrDefault();
				if (refXOffsetArgument != null && refYOffsetArgument != null
					&& refXOffsetArgument.Value != null && refXOffsetArgument.Value is DesignExplicityValueVM && (refXOffsetArgument.Value as DesignExplicityValueVM).ExplicitValue != null
					&& refYOffsetArgument.Value != null && refYOffsetArgument.Value is DesignExplicityValueVM && (refYOffsetArgument.Value as DesignExplicityValueVM).ExplicitValue != null)
				{
					refContainer.X = m_ptOriginalPosition.X + Convert.ToDouble((refXOffsetArgument.Value as DesignExplicityValueVM).ExplicitValue);
					refContainer.Y = m_ptOriginalPosition.Y + Convert.ToDouble((refYOffsetArgument.Value as DesignExplicityValueVM).ExplicitValue);
				}
			}
		}

		protected override void RecallEditedItemOriginalProperties(IFWCompositeVM refComposite)
		{
			if (refComposite != null && refComposite is IFWContainableVisualVM
				&& (refComposite as IFWContainableVisualVM).ContainerInterface != null
				&& (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithPosition)
			{
				IIFWContainerWithPosition refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithPosition;

				// Restores both coordinates from the stored point, undoing the offset move.
				refContainer.X = m_ptOriginalPosition.X;
				refContainer.Y = m_ptOriginalPosition.Y;
			}
		}
		#endregion
	}
}
