using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Composer.Extension.DotNet.EditionOverlays;

namespace SellaNex.Composer.Extension.DotNet.Editors
{
	/// <summary>
	/// Viewmodel of additional editor
	/// </summary>
	public class AnimatedMoveToEditorVM : AnimationEditorVM
	{
		#region Initializers

		/// <summary>
		/// Initialize the class
		/// </summary>
		/// <param name="refServicesLocator"><see cref="IIFWServicesLocator"/></param>
		public AnimatedMoveToEditorVM(IIFWServicesLocator refServicesLocator)
			: base(refServicesLocator)
        {
        }

		#endregion


		#region Methods

		/// <summary>
		/// Overloaded <see cref="AnimationEditorVM.CanExecuteEditFromScene"/>
		/// </summary>
		/// <param name="objParameter"><see cref="AnimationEditorVM.CanExecuteEditFromScene"/></param>
		/// <returns><see cref="AnimationEditorVM.CanExecuteEditFromScene"/></returns>
		protected override bool CanExecuteEditFromScene(object objParameter)
		{
			// Scene editing is allowed only when the base allows it and both X and Y hold explicit
			// values.
			bool bCanEdit = false;

			if (base.CanExecuteEditFromScene(objParameter))
			{
				if (DesignAction != null)
				{
					DesignActionArgumentVM xArg = DesignAction.Arguments.Where(item => (item.Definition.Name == "X")).FirstOrDefault();
					DesignActionArgumentVM yArg = DesignAction.Arguments.Where(item => (item.Definition.Name == "Y")).FirstOrDefault();

					// Both arguments must exist and hold explicit values; a missing argument or
					// one of any other value type disables editing from the scene.
					if ((xArg != null) && (yArg != null) &&
						((xArg.Value != null) && (xArg.Value is DesignExplicityValueVM)) &&
						((yArg.Value != null) && (yArg.Value is DesignExplicityValueVM)))
					{
						bCanEdit = true;
					}
				}
			}
			
			return (bCanEdit);
		}

		/// <summary>
		/// Create and return the edition overlay of this additional editor
		/// </summary>
		/// <returns>An edition overlay</returns>
		protected override IEditionOverlay CreateEditionOverlay()
		{
			return (new AnimatedMoveToEditionOverlay(ServicesLocator, DesignAction));
		}
		
		#endregion
	}
}
