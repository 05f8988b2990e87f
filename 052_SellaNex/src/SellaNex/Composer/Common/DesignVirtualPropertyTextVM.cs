/*
 * Defines a design property for a virtual text value that is neither removable nor writable:
 * removal throws and SetValue ignores its argument.
 */
using SellaNex.Assets.Composites;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using System;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Presentation.ViewModel;
using SellaNex.Presentation.Model;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Assets.Common;

namespace SellaNex.Composer.Common
{
	public class DesignVirtualPropertyTextVM : DesignCompositePropertyVM
	{
		/// <summary>
		/// Only the definition is stored; the base receives no services locator or owner here.
		/// </summary>
		public DesignVirtualPropertyTextVM(DesignPropertyDefinitionVM refDefinitionVM, DesignLocalCompositeVM refDesignComposite)
		{
			Definition = refDefinitionVM;
		}

		//-----------------------------------------------------------------------//

		public override void PerformPropertyRemoving()
		{
			// Always throws, so callers removing properties must expect an exception for this
			// type.
			throw new Exception("Cannot remove this property.");
		}

		public override void SetValue(DesignValueVM refProperty)
		{
			// Voluntarily left blank, since this is a virtual property.
		}
	}
}
