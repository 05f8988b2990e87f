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
	public class AnimatedResizeToEditorVM : AnimationEditorVM
	{
		#region Initializers

		/// <summary>
		/// Initialize the class
		/// </summary>
		/// <param name="refServicesLocator"><see cref="IIFWServicesLocator"/></param>
		public AnimatedResizeToEditorVM(IIFWServicesLocator refServicesLocator)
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
			// Scene editing needs the base check to pass and both Width and Height to be explicit
			// values.
			bool bCanEdit = false;

			if (base.CanExecuteEditFromScene(objParameter))
			{
				if (DesignAction != null)
				{
					DesignActionArgumentVM widthArg = DesignAction.Arguments.Where(item => (item.Definition.Name == "Width")).FirstOrDefault();
					DesignActionArgumentVM heightArg = DesignAction.Arguments.Where(item => (item.Definition.Name == "Height")).FirstOrDefault();

					// A missing argument, or a value that is not explicit, for either dimension
					// turns the command off.
					if ((widthArg != null) && (heightArg != null) &&
						((widthArg.Value != null) && (widthArg.Value is DesignExplicityValueVM)) &&
						((heightArg.Value != null) && (heightArg.Value is DesignExplicityValueVM)))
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
			return (new AnimatedResizeToEditionOverlay(ServicesLocator, DesignAction));
		}
		
		#endregion
	}
}
