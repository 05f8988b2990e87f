/*
 * Defines a design-time action that calls Send on the enterprise analytics activity component,
 * with a single event-name argument. The constructor binds the base definition to that method,
 * sets the icon and adds the argument. CreateAction then builds an InvokeServiceModel aimed at the
 * presentation model's EnterpriseAnalytics contract, and CreateActionEditor supplies the dedicated
 * editor. Remote use is refused twice: CanBeCalledRemotely returns false, and CreateAction throws
 * on a remote target.
 */
using System;
using System.Windows;
using SellaNex.Assets.Infos;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extension.DotNet.Editors;
using SellaNex.Dynamic;
using SellaNex.Presentation.DomainComponents.Activities;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extension.DotNet.Actions
{
    public class DesignSendEnterpriseAnalyticsActionDefinition : DesignMethodActionDefinitionVM
    {
        protected static readonly string AnalyticsIcon = "pack://application:,,,/SellaNex.Composer.ExternalAssets;Component/Resources/Images/icon_analytics_32.png";

        /// <summary>
        /// Returning false marks the action as local only; CreateAction enforces the same rule when
        /// an action is built.
        /// </summary>
        public override bool CanBeCalledRemotely
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The method info is looked up by the name Send on the activity type's domain component
        /// infos and registered as a Service part.
        /// </summary>
        public DesignSendEnterpriseAnalyticsActionDefinition(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, IFWDomainComponentInfos.GetInfosForType(typeof(IFWEnterpriseAnalyticsActivityDCVM)).GetTypeMethodByName("Send", false), PartEnumType.Service, false)
        {
            Icon = AnalyticsIcon;

            // The argument is built here rather than taken from the method info, so its name and
            // label come from GetEventNameParameterInfos.
            IFWDynamicParameterInfo dynamicParameterEventName = GetEventNameParameterInfos();
            Arguments.Add(new DesignAnalyticsEventNameActionArgumentDefinitionVM(m_refServicesLocator, dynamicParameterEventName));
        }

        private IFWDynamicParameterInfo GetEventNameParameterInfos()
        {
            // Builds a string-typed parameter named EventName and registers Composer metadata on
            // it whose display label is Event Name.
            IFWDynamicParameterInfo parameter = new IFWDynamicParameterInfo(null, "EventName", "", "", IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), true);

            IFWComposerInfo refComposerInfo = new IFWComposerInfo(parameter.Name, parameter.Description, "Event Name", null);
            parameter.RegisterMetadata("Composer", refComposerInfo);
            return parameter;
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            // The remote check runs first, so no operation is built for a remote presentation
            // model.
            if (objActionTarget is RemotePresentationModel)
            {
                throw new Exception("An analytics action can only be performed locally !");
            }

            InvokeServiceModel operation = new InvokeServiceModel();
            operation.Name = "Send";
            operation.Type = PartEnumType.Service;
            
            // The contract is resolved by domain from the current presentation model, and its full
            // path becomes the operation's local target.
            ContractModel localTimerContract = m_refServicesLocator.Resolve<IPresentationService>().PresentationModel.GetContractByDomain("EnterpriseAnalytics");

            if (localTimerContract != null)
            {
                operation.Target = new LocalTargetReferenceModel()
                {
                    Target = PropertyValueModelFactory.CreateProperty(localTimerContract.GetFullPath(), m_refServicesLocator, true)
                };         
                return operation;
            }
            // Reached only when the presentation model has no EnterpriseAnalytics contract, so the
            // action cannot be created until one is defined.
            throw new Exception("EnterpriseAnalytics contract not defined !");
        
        }

        /// <summary>
        /// bIsRemote is ignored, and the same editor type is returned in every case.
        /// </summary>
        public override Extensibility.Interfaces.IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            return new Composer.Common.ViewModel.SendAnalyticsActionEditorVM(m_refServicesLocator);
        }
    }
}
