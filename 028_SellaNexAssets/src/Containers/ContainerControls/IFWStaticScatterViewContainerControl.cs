/*
 * A scatter view container that starts out pinned and cannot be made active, and that reports the
 * pinned content relation whenever its view model is static.
 */
using System.Windows;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.ContainerControls.Common;

namespace SellaNex.Assets.Containers.ContainerControls
{
	[IFWViewControlDefinition(InterfaceType = typeof(IFWStaticScatterViewContainerVM))]
	public class IFWStaticScatterViewContainerControl : IFWAbstractScatterViewContainerControl
	{
		protected override void UpdateContainerContentRelation()
		{
			base.UpdateContainerContentRelation();

			if (ContainerInterface != null && ContainerInterface is IFWStaticScatterViewContainerVM)
			{
				// Whatever the base chose is overwritten, so a static container always keeps the
				// pinned relation.
				ContainerInterface.ContainerContentRelation = ContainerContentRelations.Normal_Pinned_Position;
			}
		}

		public IFWStaticScatterViewContainerControl()
		{
			CanActive = false;
			SetIsPinned(true);
		}

		protected override Point CoerceCenterValueOverride(Point candidateValue)
		{
			// No coercion: any requested center is accepted unchanged.
			return candidateValue;
		}
	}
}
