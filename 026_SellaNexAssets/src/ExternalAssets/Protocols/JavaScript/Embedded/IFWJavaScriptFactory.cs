using SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using Noesis.Javascript;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    /// <summary>
    /// Acts as a factory for services, allowing them to be externalized so that they can be extended more easily and/or tested.
    /// </summary>
    public class IFWJavaScriptFactory : IDisposable
    {
        /// <summary>
        /// Registry shared by every factory; each new factory instantiates one service per name
        /// registered here at construction time.
        /// </summary>
        private static Dictionary<string, Type> SERVICES = new Dictionary<string, Type>();

        Dictionary<string, object> m_dicServices = new Dictionary<string, object>();

        /// <summary>
        /// Built-in services are registered before any instance exists, so register() called later
        /// for the same name is ignored.
        /// </summary>
        static IFWJavaScriptFactory() {
            // Register services
            register(IFWMailAsAService.NAME, typeof(IFWMailAsAService));
            register(IFWHttpRequestAsAService.NAME, typeof(IFWHttpRequestAsAService));
            register(IFWSmtpMailer.NAME, typeof(IFWSmtpMailer));
        }

        public IFWJavaScriptFactory(IIFWServicesLocator servicesLocator, IFWJavaScriptContext context) {
            // Instantiate the services
            object service;
            // A service whose construction fails is logged and left out, so get() returns null for
            // it instead of throwing.
            foreach (string serviceName in SERVICES.Keys) {
                service = InstanciateService(serviceName, servicesLocator, context);
                if (service != null) {
                    m_dicServices[serviceName] = service;
                }
            }
        }

        /// <summary>
        /// Only services implementing IDisposable are disposed; the map is then emptied, so get()
        /// logs "unknown" afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<string, object> kvp in m_dicServices)
            {
                if(kvp.Value is IDisposable) {
                    (kvp.Value as IDisposable).Dispose();
                }
            }
            m_dicServices.Clear();
        }

        /// <summary>
        /// Allows adding a new service to the scripting engine.
        /// </summary>
        /// <param name="serviceName">Service name which will be accessible in the script as a normal variable, e.g. <c>mail</c>.</param>
        /// <param name="type">Service type that should be instantiated.</param>
        public static void register(string serviceName, Type type) {
            // First registration wins: a duplicate name is silently ignored rather than replacing
            // the type; call unregister first to swap it.
            if (!SERVICES.ContainsKey(serviceName)) {
                SERVICES[serviceName] = type;
            }
        }

        /// <summary>
        /// Affects only factories created afterwards; services already instantiated in existing
        /// factories stay.
        /// </summary>
        public static bool unregister(string serviceName) {
            return SERVICES.Remove(serviceName);
        }

        /// <summary>
        /// Retrieves a service from the factory.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public object get(string serviceName) {
            // Unknown names yield null plus a log entry, never an exception.
            if (!m_dicServices.ContainsKey(serviceName)) {
                IFWLoggerHelper.WriteErrorEntry(null, "Unknown JavaScript service " + serviceName, IFWLogPriority.Medium);
                return null;
            }
            return m_dicServices[serviceName];
        }

        private object InstanciateService(string name, IIFWServicesLocator servicesLocator, IFWJavaScriptContext context) {
            // Make sure the service actually exists
            if (!SERVICES.ContainsKey(name)) {
                IFWLoggerHelper.WriteWarningEntry(servicesLocator, "Unable to find service " + name + " : has it been registered ?", IFWLogPriority.Medium);
                return null;
            }

            Type type = SERVICES[name];

            // Get the constructors
            ConstructorInfo[] constructors = type.GetConstructors();
            if (constructors.Length == 0) {
                IFWLoggerHelper.WriteErrorEntry(servicesLocator, "Unable to instantiate service " + name + " : no public constructor", IFWLogPriority.Medium);
                return null;
            }
            // Only the first constructor returned by reflection is used; its order is not
            // guaranteed, so keep a single public constructor.
            if (constructors.Length > 1) {
                IFWLoggerHelper.WriteWarningEntry(servicesLocator, "More than one constructor for service " + name + " : Taking the first one...", IFWLogPriority.Medium);
            }

            // Build argument list for the constructor : supporting IIFWServicesLocator and IFWJavaScriptContext
            ConstructorInfo constructor = constructors[0];
            try {
                ParameterInfo[] parameters = constructor.GetParameters();
                object[] arguments = new object[parameters.Length];
                // Only IIFWServicesLocator and IFWJavaScriptContext parameters are filled; any
                // other parameter receives null.
                for(int i=0; i< parameters.Length; i++) {
                    if (parameters[i].ParameterType == typeof(IIFWServicesLocator)) {
                        arguments[i] = servicesLocator;
                    } else if (parameters[i].ParameterType == typeof(IFWJavaScriptContext)) {
                        arguments[i] = context;
                    }
                }
                // Create service instance with arguments!
                return constructor.Invoke(arguments);
            } catch (Exception e) {
                IFWLoggerHelper.WriteErrorEntry(servicesLocator, "Error creating service " + name, e, IFWLogPriority.Medium);
                return null;
            }
        }

    }
}
