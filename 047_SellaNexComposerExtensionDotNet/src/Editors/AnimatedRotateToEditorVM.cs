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
	public class AnimatedRotateToEditorVM : AnimationEditorVM
	{
		#region Initializers

		/// <summary>
		/// Initialize the class
		/// </summary>
		/// <param name="refServicesLocator"><see cref="IIFWServicesLocator"/></param>
		public AnimatedRotateToEditorVM(IIFWServicesLocator refServicesLocator)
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
			// Scene editing needs the base check to pass and an explicit "Angle" value.
			bool bCanEdit = false;

			if (base.CanExecuteEditFromScene(objParameter))
			{
				if (DesignAction != null)
				{
					// Matches "Angle", not "Angle offset", despite the variable name; this is the
					// absolute rotation.
					DesignActionArgumentVM angleOffsetArg = DesignAction.Arguments.Where(item => (item.Definition.Name == "Angle")).FirstOrDefault();

					// If the argument is missing or its value is not explicit, the command stays
					// disabled.
					if ((angleOffsetArg != null) &&
						((angleOffsetArg.Value != null) && (angleOffsetArg.Value is DesignExplicityValueVM)))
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
			return (new AnimatedRotateToEditionOverlay(ServicesLocator, DesignAction));
		}
		
		#endregion
	}
}
