using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using System.Collections.Generic;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// Names one blacklisted item by its part type and name; as a struct it is copied on
    /// assignment.
    /// </summary>
    public struct BlacklistedItemDefinition
    {
        /// <summary>
        /// Kind of part the blacklisted name belongs to.
        /// </summary>
        public PartEnumType Part;
        /// <summary>
        /// Name of the blacklisted item within that part.
        /// </summary>
        public string Name;
    }
    /// <summary>
    /// Référence des infos pour un composite, mais à la version non pas nécessaire du Datacontexte.
    /// </summary>
    public interface IDesignCompositeDefinitionInfos
    {
        #region Properties

        /// <summary>
        /// Gets the name of the configuration name.
        /// </summary>
        string ConfigurationName
        {
            // Name of the configuration these infos describe.
            get;
        }

        /// <summary>
        /// Gets the icons set.
        /// </summary>
        /// <value>The icons set.</value>
        IconsSetDefinition IconsSet
        {
            // Icons used for this composite in the authoring tool.
            get;
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Gets the virtual properties.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <returns></returns>
        List<DesignPropertyDefinitionVM> GetVirtualProperties(DesignCompositeDefinitionVM refComposite);

        /// <summary>
        /// Gets the virtual triggers.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <returns></returns>
        List<DesignTriggerDefinitionVM> GetVirtualTriggers(DesignCompositeDefinitionVM refComposite);

        /// <summary>
        /// Gets the virtual actions.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <returns></returns>
        List<DesignActionDefinitionVM> GetVirtualActions(DesignCompositeDefinitionVM refComposite);

        /// <summary>
        /// Gets the black listed properties.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <returns></returns>
        List<BlacklistedItemDefinition> GetBlackListedProperties(DesignCompositeDefinitionVM refComposite);

        /// <summary>
        /// Gets the black listed triggers.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <returns></returns>
        List<BlacklistedItemDefinition> GetBlackListedTriggers(DesignCompositeDefinitionVM refComposite);

        /// <summary>
        /// Gets the black listed actions.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <returns></returns>
        List<BlacklistedItemDefinition> GetBlackListedActions(DesignCompositeDefinitionVM refComposite);

        /// <summary>
        /// Gets the edition impactor.
        /// </summary>
        /// <returns></returns>
        IPropertiesViewImpactor GetEditionImpactor();

        /// <summary>
        /// Structure that lays out the properties of the composite.
        /// </summary>
        PropertiesStructureDefinition GetStructureDefinition();

        /// <summary>
        /// Gets the properties section editor.
        /// </summary>
        /// <returns></returns>
        IPropertiesSectionEditor GetPropertiesSectionEditor();

        /// <summary>
        /// Gets the properties quick access editor.
        /// </summary>
        /// <returns></returns>
        IPropertiesSectionEditor GetPropertiesQuickAccessEditor();

        /// <summary>
        /// Gets the default name of the new trigger.
        /// </summary>
        /// <returns></returns>
        string GetDefaultNewTriggerName();

        /// <summary>
        /// Gets the pop up menu.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <returns></returns>
        List<PopUpMenuItemInfos> GetPopUpMenu(CompositeModel refComposite);

        /// <summary>
        /// Gets the double click on scene action.
        /// </summary>
        /// <returns></returns>
        IFWDelegateCommand GetDoubleClickedOnSceneAction();
        #endregion
    }
}
