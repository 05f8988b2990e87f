/*
 * Base class for attachment design library plug-ins. Subclasses supply the name, description and
 * author. The services locator is stored when the plug-in is initialized. The two icon-definition
 * lists are empty unless a subclass overrides them.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System.Collections.Generic;
using System.Reflection;

namespace SellaNex.Composer.Extensibility.PlugIns
{
	public abstract class AttachmentDesignLibraryPlugIn : IAttachmentDesignLibraryPlugIn
	{
		public abstract string Name				{ get; }
		public abstract string Description		{ get; }
		public abstract string Author			{ get; }

		public IIFWServicesLocator ServicesLocator { protected get; set; }

		/// <summary>
		/// The assembly argument is not used here; an override that skips the base call leaves
		/// ServicesLocator unset.
		/// </summary>
		public virtual void InitializePlugInRessources (IIFWServicesLocator refServicesLocator, Assembly refAssembly)
		{
			this.ServicesLocator = refServicesLocator;
		}

		public virtual List<CategoryIconDefinition> GetTriggerCategoryIconDefinitions ()
		{
			return new List<CategoryIconDefinition>();
		}

		public virtual List<CategoryIconDefinition> GetActionCategoryIconDefinitions ()
		{
			return new List<CategoryIconDefinition>();
		}
	}
}
