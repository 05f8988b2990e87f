/*
 * Defines a design-time "Set viewport" action for the timeline, found by the name SetViewport
 * among the methods of the timeline collection view type. CreateAction lets the base build the
 * action, then appends a single parameter named refViewport whose explicit value starts as an
 * empty string. CreateActionEditor passes the definition's labels to its editor.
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
    /// Describes how to address to method SetViewport in DotNet extension.
    /// </summary>
    public class DesignSetViewportActionDefinition : DesignMethodActionDefinitionVM
    {
        /// <summary>
        /// The method is resolved during construction, so IIFWCollectionViewsLibrary must be
        /// resolvable through the locator at that point.
        /// </summary>
        public DesignSetViewportActionDefinition(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, refServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(typeof(IFWTimelineCollectionViewVM)).GetTypeMethodByName("SetViewport", false), PartEnumType.Invalid, false)
        {
            Name = "Set viewport";
            Description = "Set current timeline viewport.";
            Category = "Timeline";
            SubCategory = "";
        }

        /// <summary>
        /// Creates an instance of associated action.
        /// </summary>
        /// <returns></returns>
        public override ActionModel CreateAction(object objTarget)
        {
            //Creates a new InvokeServiceAction instance.
            InvokeServiceModel refInvokeServiceAction = base.CreateAction(objTarget) as InvokeServiceModel;

            //Add parameters to actions.
            ServiceParameterModel refviewportParam = new ServiceParameterModel() { ServicesLocator = m_refServicesLocator, ParamName = "refViewport", Parameter = new ValueParameterModel() { ServicesLocator = m_refServicesLocator, Value = new ValuePropertyValueModel() { ServicesLocator = m_refServicesLocator, ExplicitValue = "" } } };
            // This requires the base action to be an InvokeServiceModel. With the "as" cast, any
            // other type leaves the variable null and this call throws.
            refInvokeServiceAction.Parameters.Add(refviewportParam);

            // refViewport sits after any parameters the base already placed on the action.
            return refInvokeServiceAction;
        }

        /// <summary>
        /// Encapsulates the edition of properties of the design template
        /// </summary>
        /// <returns></returns>
        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            // The editor gets the current Name and Description, which are "Set viewport" and "Set
            // current timeline viewport." unless they were changed after construction.
            return new SetViewportActionEditorVM(m_refServicesLocator, Name, this.Description);
        }
    }
}
