/*
 * Base for global action definitions whose factory wraps an action model and its target in a plain
 * DesignActionVM linked to this definition.
 */
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Composer.Common
{
    public abstract class DesignGlobalActionDefinitionVM : DesignActionDefinitionVM
    {
        public DesignGlobalActionDefinitionVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {

        }

        public DesignGlobalActionDefinitionVM(IIFWServicesLocator refServicesLocator, string strName, string strDescription = "", string strCategory = "", string strSubCategory = "")
            : base(refServicesLocator, strName, strDescription, strCategory, strSubCategory)
		{

        }

		/// <summary>
		/// Every action created from a global definition is a plain DesignActionVM holding this
		/// definition, the shared services locator, the target and the model.
		/// </summary>
		public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
		{
			return new DesignActionVM(m_refServicesLocator, refActionTarget, refModel, this);
		}

		public override void Dispose()
		{
			base.Dispose();
		}
    }
}
