/*
 * Hosts the composer's web service endpoints on top of BaseWebservicesManager. Whenever the
 * manager's services locator changes, it is copied into the static locator that the callbacks use.
 * CreateWebServiceHostAndEndpoints builds a WebServiceHost for ComposerWebServicesCallbacks and
 * adds one web endpoint for IComposerWebServices at the base address.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using SellaNex.Presentation.ViewModel.Services.RemoteControl;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.ViewModel.Services
{
    public class ComposerWebServicesManager : BaseWebservicesManager
    {
        public ComposerWebServicesManager(string strBaseAddress)
            : base(strBaseAddress)
        {
        }

        protected override void OnServicesLocatorChanged()
        {
            // This keeps the static locator in ComposerWebServicesCallbacks in step with this
            // manager.
            ComposerWebServicesCallbacks.SetServicesLocator(ServicesLocator);
        }

        protected override WebServiceHost CreateWebServiceHostAndEndpoints()
        {
            WebServiceHost host = null;
            try
            {
                host = new WebServiceHost(typeof(ComposerWebServicesCallbacks));

                // WCF adds a ServiceBehaviorAttribute to the host description when the service
                // type lacks one. This allows one instance per session and concurrent calls on it.
                ServiceBehaviorAttribute behavior = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                behavior.InstanceContextMode = InstanceContextMode.PerSession;
                behavior.ConcurrencyMode = ConcurrencyMode.Multiple;

                // Maps each contract type to its address. There is a single entry, so exactly one
                // endpoint is added.
                Dictionary<Type, string> endpointsData = new Dictionary<Type, string>();
                endpointsData.Add(typeof(IComposerWebServices), BaseAddress);
                foreach (KeyValuePair<Type, string> data in endpointsData) // for each service type
                {
                    ServiceEndpoint ep = host.AddServiceEndpoint(data.Key, new WebHttpBinding(), data.Value);

                    WebHttpBehavior epBehavior = new WebHttpBehavior();
                    // Turns on the automatically generated help page for the endpoint.
                    epBehavior.HelpEnabled = true;
                    ep.Behaviors.Add(epBehavior);

                    ep.Behaviors.Add(new RemoteControlWebserviceWebHttpBehavior());
                }
            }
            catch (Exception ex)
            {
                // The error is logged instead of rethrown. The returned host is null if its
                // construction failed, and partly configured if a later step failed.
                NotifyError("Cannot start Web Service", ex);
            }
            return host;
        }
    }
}
