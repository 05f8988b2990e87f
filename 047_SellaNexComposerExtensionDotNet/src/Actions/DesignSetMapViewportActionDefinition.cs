/*
 * Defines a design-time "Set viewport" action for maps, listed under the "Map" category. The
 * action targets the SetMapViewport method, looked up by name among the methods of the map
 * collection view type. No parameters are added here. Editing the action is delegated to a
 * dedicated editor view model.
 */
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet.Actions
{
    /// <summary>
    /// Describes how to address to method SetMapViewport in DotNet extension.
    /// </summary>
    public class DesignSetMapViewportActionDefinition : DesignMethodActionDefinitionVM
    {
        /// <summary>
        /// The method lookup runs inside the base-constructor call, so the services locator must
        /// already resolve IIFWCollectionViewsLibrary when this definition is built.
        /// </summary>
        public DesignSetMapViewportActionDefinition(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, refServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(typeof(IFWMapCollectionViewVM)).GetTypeMethodByName("SetMapViewport", false), PartEnumType.Invalid, true)
        {
            Name = "Set viewport";
            Description = "Set current map viewport.";
            Category = "Map";
            SubCategory = "";
        }

        /// <summary>
        /// Encapsulates the edition of properties of the design template
        /// </summary>
        /// <returns></returns>
        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            // Only the services locator is passed, so the editor gets no name or description from
            // this definition.
            return new SetMapViewportActionEditorVM(m_refServicesLocator);
        }
    }
}
