/*
 * Defines the "change video content" action on the video domain component, which calls its
 * ChangeContentWithMediaControl method. The constructor swaps the base-built arguments for two of
 * its own. CreateAction adds a default "false" value for the continue-playing parameter to every
 * new action model.
 */
using SellaNex.Assets.Infos;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using System.Linq;

namespace SellaNex.Composer.Extension.DotNet.Actions
{
    /// <summary>
    /// Class DesignChangeVideoContentActionDefinition.
    /// </summary>
    public class DesignChangeVideoContentActionDefinition : DesignDotNetChangeContentActionDefinition
    {
        /// <summary>
        /// Looks up ChangeContentWithMediaControl on the IFWVideoDCVM domain component infos and
        /// registers it for the Domain part.
        /// </summary>
        public DesignChangeVideoContentActionDefinition(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, IFWDomainComponentInfos.GetInfosForType(typeof(IFWVideoDCVM))
              .GetTypeMethodByName("ChangeContentWithMediaControl", false), PartEnumType.Domain,
              "Video", "Replace current content with new content located at a specified URI.", "Video", "Content", "Video")
        {
            // Drops whatever arguments the base built and keeps exactly two, matched to the method
            // parameters by name. If a name has no match, FirstOrDefault passes null to the
            // argument definition.
            this.Arguments.Clear();
            this.Arguments.Add(new DesignMethodActionContentArgumentDefinitionVM(m_refServicesLocator,
                MethodInfo.Parameters.Where(i => i.Name == "refContent").FirstOrDefault(), "Video"){ Name = "Video" });
            this.Arguments.Add(new DesignMethodActionArgumentDefinitionVM(m_refServicesLocator,
                MethodInfo.Parameters.Where(i => i.Name == "bContinuePlaying").FirstOrDefault())
            { Name = "Start from the previous video's timestamp" });
        }

        /// <summary>
        /// The base result is cast with as, so a model that is not an InvokeServiceModel becomes
        /// null before Parameters is used.
        /// </summary>
        public override ActionModel CreateAction(object objActionTarget)
        {
            var actionModel = base.CreateAction(objActionTarget) as InvokeServiceModel;

            // Gives bContinuePlaying an explicit "false" on every new action, so a freshly created
            // action starts the new video from its beginning.
            var newParam = new ServiceParameterModel
            {
                ServicesLocator = m_refServicesLocator,
                ParamName = "bContinuePlaying",
                Parameter = new ValueParameterModel
                {
                    ServicesLocator = m_refServicesLocator,
                    Value = new ValuePropertyValueModel { ServicesLocator = m_refServicesLocator, ExplicitValue = "false" }
                }
            };
            actionModel.Parameters.Add(newParam);
            return actionModel;
        }
    }
}
