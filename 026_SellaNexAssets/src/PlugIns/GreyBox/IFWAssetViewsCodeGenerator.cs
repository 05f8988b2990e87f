using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SellaNex.Assets.PlugIns.GreyBox
{
    /// <summary>
    /// Generates the code for building the AssetView type & the ViewControl type
    /// </summary>
    public class IFWAssetViewsCodeGenerator
    {
        #region Constants

        #region Templates for AssetViewVM type

        /// <summary>
        /// All templates are shared by every generator instance and are loaded once by the first
        /// constructor call; a template missing from the resources stays null.
        /// </summary>
        protected static string s_strAssetViewVMClassCode = null;
        protected static string s_strAssetViewVMPropertyCode = null;
        protected static string s_strAssetViewVMEventCode = null;
        protected static string s_strAssetViewVMServiceCode = null;

        #endregion

        #region Templates for ViewControl type

        protected static string s_strAssetViewControlClassCode = null;

        protected static string s_strAssetViewControlBindToInterfacePropertyCode = null;
        protected static string s_strAssetViewControlUnbindFromInterfacePropertyCode = null;
        protected static string s_strAssetViewControlInterfacePropertyChangeHandlerCode = null;

        protected static string s_strAssetViewControlBindToControlEventCode = null;
        protected static string s_strAssetViewControlControlEventHandlerCode = null;
        protected static string s_strAssetViewControlUnbindFromControlEventCode = null;

        protected static string s_strAssetViewControlBindToServiceEventCode = null;
        protected static string s_strAssetViewControlServiceEventHandlerCode = null;
        protected static string s_strAssetViewControlUnbindFromServiceEventCode = null;

        #endregion

        #region Ignored stuff

        /// <summary>
        /// Members with these names are never exported, whatever type declares them.
        /// </summary>
        protected static List<string> s_lstIgnoredProperties = null;
        protected static List<string> s_lstIgnoredEvents = null;
        protected static List<string> s_lstIgnoredServices = null;

        #endregion

        #endregion

        #region Fields

        protected static bool s_bInitialized = false;

        protected Type m_typGreyBoxType = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the AssetViewVM class.
        /// </summary>
        public string AssetViewClassName { get; protected set; }

        /// <summary>
        /// Gets the name of the AssetViewControl class.
        /// </summary>
        public string ViewControlClassName { get; protected set; }

        /// <summary>
        /// Gets the full qualified names of the AssetViewVM class.
        /// </summary>
        public string AssetViewFullClassName { get; protected set; }

        /// <summary>
        /// Gets the full qualified names of the AssetViewControl class.
        /// </summary>
        public string ViewControlFullClassName { get; protected set; }

        protected List<PropertyInfo> m_lstExportedProperties = new List<PropertyInfo>();
        protected List<EventInfo> m_lstExportedEvents = new List<EventInfo>();
        protected List<MethodInfo> m_lstExportedServices = new List<MethodInfo>();
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWAssetViewsCodeGenerator" /> class.
        /// </summary>
        /// <param name="typGreyboxInterface">The type of the greybox's interface.</param>
        public IFWAssetViewsCodeGenerator(Type typGreyboxInterface)
        {
            // The once-only load is guarded by a plain static flag with no lock, so two generators
            // created at the same time on different threads may both load the templates.
            if (s_bInitialized == false)
            {
                #region Initialization of templates for AssetViewVM type

                s_strAssetViewVMClassCode = ReadStringFromTemplate("AssetViewVM.ClassStructure.txt");
                s_strAssetViewVMPropertyCode = ReadStringFromTemplate("AssetViewVM.Property.txt");
                s_strAssetViewVMEventCode = ReadStringFromTemplate("AssetViewVM.Event.txt");
                s_strAssetViewVMServiceCode = ReadStringFromTemplate("AssetViewVM.Service.txt");

                #endregion

                #region Initialization of templates for ViewControl type

                s_strAssetViewControlClassCode = ReadStringFromTemplate("AssetViewControl.ClassStructure.txt");
                s_strAssetViewControlBindToInterfacePropertyCode = ReadStringFromTemplate("AssetViewControl.BindToInterfaceProperty.txt");
                s_strAssetViewControlUnbindFromInterfacePropertyCode = ReadStringFromTemplate("AssetViewControl.UnbindFromInterfaceProperty.txt");
                s_strAssetViewControlInterfacePropertyChangeHandlerCode = ReadStringFromTemplate("AssetViewControl.InterfacePropertyChangeHandler.txt");

                s_strAssetViewControlBindToControlEventCode = ReadStringFromTemplate("AssetViewControl.BindToControlEvent.txt");
                s_strAssetViewControlControlEventHandlerCode = ReadStringFromTemplate("AssetViewControl.ControlEventHandler.txt");
                s_strAssetViewControlUnbindFromControlEventCode = ReadStringFromTemplate("AssetViewControl.UnbindFromControlEvent.txt");

                s_strAssetViewControlBindToServiceEventCode = ReadStringFromTemplate("AssetViewControl.BindToServiceEvent.txt");
                s_strAssetViewControlServiceEventHandlerCode = ReadStringFromTemplate("AssetViewControl.ServiceEventHandler.txt");
                s_strAssetViewControlUnbindFromServiceEventCode = ReadStringFromTemplate("AssetViewControl.UnbindFromServiceEvent.txt");

                #endregion

                #region Ignored stuff

                s_lstIgnoredProperties = new List<string>();
                s_lstIgnoredProperties.Add("DomainComponent");
                s_lstIgnoredProperties.Add("HasBeenDisposed");
                s_lstIgnoredProperties.Add("ValuesPoolDefinition");
                s_lstIgnoredProperties.Add("ServicesLocator");

                s_lstIgnoredEvents = new List<string>();
                s_lstIgnoredEvents.Add("Disposed");

                s_lstIgnoredServices = new List<string>();
                s_lstIgnoredServices.Add("Dispose");

                #endregion

                s_bInitialized = true;
            }

            // Both generated class names derive from the interface's short name; for an interface
            // named IFoo they are "AssetView_IFoo" and "ViewControl_IFoo", so two interfaces with
            // the same short name in different namespaces produce clashing names.
            m_typGreyBoxType = typGreyboxInterface;
            AssetViewClassName = "AssetView_" + typGreyboxInterface.Name;
            ViewControlClassName = "ViewControl_" + typGreyboxInterface.Name;
            AssetViewFullClassName = "SellaNex.Assets.GreyBox." + AssetViewClassName;
            ViewControlFullClassName = "SellaNex.Assets.GreyBox." + ViewControlClassName;

            #region Extract the Exported members 

            foreach (PropertyInfo refCurPropertyInfo in m_typGreyBoxType.GetProperties())
            {
                // Only members declared directly on the interface are exported; inherited members
                // are skipped.
                if (refCurPropertyInfo.DeclaringType == m_typGreyBoxType)
                {
                    // Only public read-write properties are exported; a property with a non-public
                    // or missing accessor has no public get or set method and is left out.
                    if ((refCurPropertyInfo.CanRead && refCurPropertyInfo.CanWrite)
                        && (refCurPropertyInfo.GetGetMethod() != null && refCurPropertyInfo.GetSetMethod() != null)
                        && (s_lstIgnoredProperties.Contains(refCurPropertyInfo.Name) == false))
                    {
                        m_lstExportedProperties.Add(refCurPropertyInfo);
                    }
                }
            }

            foreach (EventInfo refCurEventInfo in m_typGreyBoxType.GetEvents())
            {
                if (refCurEventInfo.DeclaringType == m_typGreyBoxType)
                {

                    if ((s_lstIgnoredEvents.Contains(refCurEventInfo.Name) == false))
                    {
                        m_lstExportedEvents.Add(refCurEventInfo);
                    }
                }
            }

            foreach (MethodInfo refCurMethodInfo in m_typGreyBoxType.GetMethods())
            {
                if (refCurMethodInfo.DeclaringType == m_typGreyBoxType)
                {
                    // Only parameterless void methods count as services, because the templates
                    // fill in nothing but the method name.
                    if ((refCurMethodInfo.GetParameters().Count() == 0) 
                        && (refCurMethodInfo.ReturnType == typeof(void)) 
                        && (s_lstIgnoredServices.Contains(refCurMethodInfo.Name) == false))
                    {
                        m_lstExportedServices.Add(refCurMethodInfo);
                    }
                }
            }
            #endregion

        }

        #endregion

        #region Public methods

        /// <summary>
        /// Generates the source code of the "AssetViewVM" type
        /// </summary>
        /// <returns>The source code of the "AssetViewVM" type</returns>
        public string GenerateAssetViewVMSourceCode()
        {
            string strSourceCode = s_strAssetViewVMClassCode;
            List<string> refNamespaces = new List<string>();
            string strProperties = "";
            string strEvents = "";
            string strService = "";

            #region Generates portion of code for each properties, event and service of the Greybox's interface

            // One using directive is emitted per property, so a namespace shared by several
            // properties is repeated; C# accepts repeated using directives with a warning only.
            foreach (PropertyInfo refCurPropertyInfo in m_lstExportedProperties)
            {
                // add the necessary namespace
                refNamespaces.Add(refCurPropertyInfo.PropertyType.Namespace);
                strProperties += GenerateAssetViewVMPropertyCode(refCurPropertyInfo) + "\n";
            }

            foreach (EventInfo refCurEventInfo in m_lstExportedEvents)
            {
                strEvents += GenerateAssetViewVMEventCode(refCurEventInfo) + "\n";
            }

            foreach (MethodInfo refCurMethodInfo in m_lstExportedServices)
            {
                strService += GenerateAssetViewVMServiceCode(refCurMethodInfo) + "\n";
            }

            #endregion

            #region Insertion in the "strSourceCode"

            string strNamespaces = "";
            foreach(string strCurNamespace in refNamespaces)
            {
                strNamespaces += "using " + strCurNamespace + ";\n";
            }

            strSourceCode = strSourceCode.Replace("%NAMESPACES%", strNamespaces);
            // The short type name is inserted, so the compiled code depends on the using
            // directives above to resolve it.
            strSourceCode = strSourceCode.Replace("%GREYBOXTYPE%", m_typGreyBoxType.Name);
            strSourceCode = strSourceCode.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strSourceCode = strSourceCode.Replace("%PROPERTIES%", strProperties);
            strSourceCode = strSourceCode.Replace("%EVENTS%", strEvents);
            strSourceCode = strSourceCode.Replace("%SERVICES%", strService);

            #endregion

            return (strSourceCode);
        }

        /// <summary>
        /// Generates the source code of the "ViewControl" type
        /// </summary>
        /// <returns>The source code of the "ViewControl" type</returns>
        public string GenerateAssetViewControlSourceCode()
        {
            string strSourceCode = s_strAssetViewControlClassCode;
            List<string> refNamespaces = new List<string>();
            string strPropertiesBindToInterface = "";
            string strPropertiesUnbindFromInterface = "";
            string strPropertiesHandleInterfacePropertyChanged = "";
            string strBindToControlEvent = "";
            string strControlEventHandler = "";
            string strUnbindFromControlEvent = "";
            string strBindToServiceEvent = "";
            string strServiceEventHandler = "";
            string strUnbindFromServiceEvent = "";

            // The interface's own namespace is added here but not in the view-model generator,
            // whose template must bring it in itself.
            refNamespaces.Add(m_typGreyBoxType.Namespace);

            #region Generates portion of code for each properties, event and service of the Greybox's interface

            foreach (PropertyInfo refCurPropertyInfo in m_lstExportedProperties)
            {
                string strCurBindToInterfaceCode;
                string strCurUnbindFromInterfaceCode;
                string strCurInterfacePropertyChangeHandlerCode;

                // add the necessary namespace
                refNamespaces.Add(refCurPropertyInfo.PropertyType.Namespace);

                GenerateAssetViewControlPropertyCode(refCurPropertyInfo, out strCurBindToInterfaceCode, out strCurUnbindFromInterfaceCode, out strCurInterfacePropertyChangeHandlerCode);

                strPropertiesBindToInterface += strCurBindToInterfaceCode + "\n";
                strPropertiesUnbindFromInterface += strCurUnbindFromInterfaceCode + "\n";
                strPropertiesHandleInterfacePropertyChanged += strCurInterfacePropertyChangeHandlerCode + "\n";
            }

            foreach (EventInfo refCurEventInfo in m_lstExportedEvents)
            {
                string strCurBindToControlEvent;
                string strCurControlEventHandler;
                string strCurUnbindFromControlEvent;

                GenerateAssetViewControlEventCode(refCurEventInfo, out strCurBindToControlEvent, out strCurUnbindFromControlEvent, out strCurControlEventHandler);

                strBindToControlEvent += strCurBindToControlEvent + "\n";
                strControlEventHandler += strCurControlEventHandler + "\n";
                strUnbindFromControlEvent += strCurUnbindFromControlEvent + "\n";
            }

            foreach (MethodInfo refCurMethodInfo in m_lstExportedServices)
            {
                string strCurBindToServiceEvent;
                string strCurServiceEventHandler;
                string strCurUnbindFromServiceEvent;

                GenerateAssetViewControlServiceCode(refCurMethodInfo, out strCurBindToServiceEvent, out strCurUnbindFromServiceEvent, out strCurServiceEventHandler);

                strBindToServiceEvent += strCurBindToServiceEvent + "\n";
                strServiceEventHandler += strCurServiceEventHandler + "\n";
                strUnbindFromServiceEvent += strCurUnbindFromServiceEvent + "\n";
            }

            #endregion

            #region Insertion of generated sub-portions of code in "strSourceCode"

            string strNamespaces = "";
            foreach (string strCurNamespace in refNamespaces)
            {
                strNamespaces += "using " + strCurNamespace + ";\n";
            }

            strSourceCode = strSourceCode.Replace("%NAMESPACES%", strNamespaces);
            strSourceCode = strSourceCode.Replace("%GREYBOXTYPE%", m_typGreyBoxType.Name);
            strSourceCode = strSourceCode.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strSourceCode = strSourceCode.Replace("%VIEWCONTROL%", ViewControlClassName);

            // Placeholder names are replaced whole in sequence; a placeholder that is a prefix of
            // another would corrupt it, which these distinct names avoid.
            strSourceCode = strSourceCode.Replace("%UNBINDFROMINTERFACEPROPERTYCHANGED%", strPropertiesUnbindFromInterface);
            strSourceCode = strSourceCode.Replace("%BINDTOINTERFACEPROPERTYCHANGED%", strPropertiesBindToInterface);
            strSourceCode = strSourceCode.Replace("%INTERFACEPROPERTYCHANGEDHANDLERS%", strPropertiesHandleInterfacePropertyChanged);

            strSourceCode = strSourceCode.Replace("%BINDTOCONTROLEVENTS%", strBindToControlEvent);
            strSourceCode = strSourceCode.Replace("%CONTROLEVENTHANDLERS%", strControlEventHandler);
            strSourceCode = strSourceCode.Replace("%UNBINDFROMCONTROLEVENTS%", strUnbindFromControlEvent);

            strSourceCode = strSourceCode.Replace("%BINDTOSERVICEEVENTS%", strBindToServiceEvent);
            strSourceCode = strSourceCode.Replace("%SERVICEEVENTHANDLERS%", strServiceEventHandler);
            strSourceCode = strSourceCode.Replace("%UNBINDFROMSERVICEEVENTS%", strUnbindFromServiceEvent);

            // GetMethod throws if more than one public Dispose overload matches, and returns null
            // when none exists; the check below assumes exactly one.
            MethodInfo refDisposeMethodInfo = m_typGreyBoxType.GetMethod("Dispose")
                ?? m_typGreyBoxType.GetInterfaces().Select(typBase => typBase.GetMethod("Dispose")).FirstOrDefault(refMethod => refMethod != null);
            string strDISPOSEPOLICY = "";
            // An abstract or overridable Dispose is overridden in the generated class; a sealed or
            // non-virtual one is hidden with "new".
            if (refDisposeMethodInfo.IsAbstract 
                || (refDisposeMethodInfo.IsVirtual && !refDisposeMethodInfo.IsFinal))
            {
                strDISPOSEPOLICY = "override";
            }
            else
            {
                strDISPOSEPOLICY = "new";
            }

            strSourceCode = strSourceCode.Replace("%DISPOSEPOLICY%", strDISPOSEPOLICY);


            #endregion




            return (strSourceCode);
        }


        #region Generators of code portions for AssetViewVM

        /// <summary>
        /// Generates the portion of code corresponding to a Grey box's property for the AssetViewVM class.
        /// </summary>
        /// <param name="refPropertyInfo">Property info object which reference the Grey box's property.</param>
        /// <returns>String containing the generated portion of source code</returns>
        protected string GenerateAssetViewVMPropertyCode(PropertyInfo refPropertyInfo)
        {
            string strPropertyCode =  s_strAssetViewVMPropertyCode;

            strPropertyCode = strPropertyCode.Replace("%PROPERTY_NAME%", refPropertyInfo.Name);
            // The short type name is used; generic property types are written in C# syntax with
            // fully qualified type arguments.
            strPropertyCode = strPropertyCode.Replace("%PROPERTY_TYPE%", GetSourceTypeName(refPropertyInfo.PropertyType));

            return (strPropertyCode);
        }

        private static string GetSourceTypeName(Type typType)
        {
            int iTick = typType.Name.IndexOf('`');
            if (!typType.IsGenericType || iTick < 0)
            {
                return typType.Name;
            }
            return typType.Name.Substring(0, iTick) + "<" + string.Join(", ", typType.GetGenericArguments().Select(
                typArg => (typArg.Namespace != null ? "global::" + typArg.Namespace + "." : "") + GetSourceTypeName(typArg))) + ">";
        }

        /// <summary>
        /// Generates the portion of code corresponding to a Grey box's event for the AssetViewVM class.
        /// </summary>
        /// <param name="refEventInfo">Event info object which reference the Grey box's event.</param>
        /// <returns>String containing the generated portion of source code</returns>
        protected string GenerateAssetViewVMEventCode(EventInfo refEventInfo)
        {
            string strEventCode = s_strAssetViewVMEventCode;

            strEventCode = strEventCode.Replace("%EVENT_NAME%", refEventInfo.Name);
            return (strEventCode);
        }

        /// <summary>
        /// Generates the portion of code corresponding to a Grey box's services for the AssetViewVM class.
        /// </summary>
        /// <param name="refMethodInfos">Method info object which reference the Grey box's service.</param>
        /// <returns>String containing the generated portion of source code</returns>
        protected string GenerateAssetViewVMServiceCode(MethodInfo refMethodInfos)
        {
            string strServiceCode = s_strAssetViewVMServiceCode;

            strServiceCode = strServiceCode.Replace("%SERVICE_NAME%", refMethodInfos.Name);

            return (strServiceCode);
        }

        #endregion


        #region Generators of code portions for AssetViewControl

        /// <summary>
        /// Generates all kind of the portion of code corresponding to a Grey box's property for the ViewControl class.
        /// </summary>
        /// <param name="refPropertyInfos">Property info object which reference the Grey box's property.</param>
        /// <param name="strPropertiesBindToInterface">String containing the generated portion of source code for the "Bind to grey box's property" service</param>
        /// <param name="strPropertiesUnbindFromInterface">String containing the generated portion of source code for the "Unbind from grey box's property" service</param>
        /// <param name="strPropertiesHandleInterfacePropertyChanged">String containing the generated portion of source code for the "Handle the Grey box's property changed" service</param>
        protected void GenerateAssetViewControlPropertyCode(PropertyInfo refPropertyInfos, out string strPropertiesBindToInterface
            ,out string strPropertiesUnbindFromInterface
            , out string strPropertiesHandleInterfacePropertyChanged
            )
        {
            strPropertiesBindToInterface =  s_strAssetViewControlBindToInterfacePropertyCode;
            strPropertiesBindToInterface = strPropertiesBindToInterface.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strPropertiesBindToInterface = strPropertiesBindToInterface.Replace("%PROPERTY_NAME%", refPropertyInfos.Name);
            strPropertiesBindToInterface = strPropertiesBindToInterface.Replace("%PROPERTY_TYPE%", GetSourceTypeName(refPropertyInfos.PropertyType));

            strPropertiesUnbindFromInterface = s_strAssetViewControlUnbindFromInterfacePropertyCode;
            strPropertiesUnbindFromInterface = strPropertiesUnbindFromInterface.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strPropertiesUnbindFromInterface = strPropertiesUnbindFromInterface.Replace("%PROPERTY_NAME%", refPropertyInfos.Name);
            strPropertiesUnbindFromInterface = strPropertiesUnbindFromInterface.Replace("%PROPERTY_TYPE%", GetSourceTypeName(refPropertyInfos.PropertyType));

            strPropertiesHandleInterfacePropertyChanged = s_strAssetViewControlInterfacePropertyChangeHandlerCode;
            strPropertiesHandleInterfacePropertyChanged = strPropertiesHandleInterfacePropertyChanged.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strPropertiesHandleInterfacePropertyChanged = strPropertiesHandleInterfacePropertyChanged.Replace("%PROPERTY_NAME%", refPropertyInfos.Name);
            strPropertiesHandleInterfacePropertyChanged = strPropertiesHandleInterfacePropertyChanged.Replace("%PROPERTY_TYPE%", GetSourceTypeName(refPropertyInfos.PropertyType));
        }


        /// <summary>
        /// Generates all kind of the portion of code corresponding to a Grey box's event for the ViewControl class.
        /// </summary>
        /// <param name="refEventInfos">Event info object which reference the Grey box's event.</param>
        /// <param name="strBindToControlEvent">String containing the generated portion of source code for the "Bind to grey box's event" service</param>
        /// <param name="strUnbindFromControlEvent">String containing the generated portion of source code for the "Unbind from grey box's event" service</param>
        /// <param name="strControlEventHandler">String containing the generated portion of source code for the "Handle the grey box's event" service</param>
        protected void GenerateAssetViewControlEventCode(EventInfo refEventInfos
            , out string strBindToControlEvent
            , out string strUnbindFromControlEvent
            , out string strControlEventHandler)
        {
            strBindToControlEvent = s_strAssetViewControlBindToControlEventCode;
            strBindToControlEvent = strBindToControlEvent.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strBindToControlEvent = strBindToControlEvent.Replace("%EVENT_NAME%", refEventInfos.Name);

            strUnbindFromControlEvent = s_strAssetViewControlUnbindFromControlEventCode;
            strUnbindFromControlEvent = strUnbindFromControlEvent.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strUnbindFromControlEvent = strUnbindFromControlEvent.Replace("%EVENT_NAME%", refEventInfos.Name);

            strControlEventHandler = s_strAssetViewControlControlEventHandlerCode;
            strControlEventHandler = strControlEventHandler.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strControlEventHandler = strControlEventHandler.Replace("%EVENT_NAME%", refEventInfos.Name);
        }

        /// <summary>
        /// Generates all kind of the portion of code corresponding to a Grey box's service for the ViewControl class.
        /// </summary>
        /// <param name="refMethodInfos">Method info object which reference the Grey box's service.</param>
        /// <param name="strBindToServiceEvent">String containing the generated portion of source code for the "Bind to grey box's service" service </param>
        /// <param name="strUnbindFromServiceEvent">String containing the generated portion of source code for the "Unbind from grey box's service" service </param>
        /// <param name="strServiceEventHandler">String containing the generated portion of source code for the "Handle the grey box's service" service </param>
        protected void GenerateAssetViewControlServiceCode(MethodInfo refMethodInfos, out string strBindToServiceEvent, out string strUnbindFromServiceEvent, out string strServiceEventHandler)
        {
            strBindToServiceEvent = s_strAssetViewControlBindToServiceEventCode;
            strBindToServiceEvent = strBindToServiceEvent.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strBindToServiceEvent = strBindToServiceEvent.Replace("%SERVICE_NAME%", refMethodInfos.Name);

            strUnbindFromServiceEvent = s_strAssetViewControlUnbindFromServiceEventCode;
            strUnbindFromServiceEvent = strUnbindFromServiceEvent.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strUnbindFromServiceEvent = strUnbindFromServiceEvent.Replace("%SERVICE_NAME%", refMethodInfos.Name);

            strServiceEventHandler = s_strAssetViewControlServiceEventHandlerCode;
            strServiceEventHandler = strServiceEventHandler.Replace("%ASSETVIEWVM%", AssetViewClassName);
            strServiceEventHandler = strServiceEventHandler.Replace("%SERVICE_NAME%", refMethodInfos.Name);
        }

        #endregion



        #endregion

        #region Protected methods

        /// <summary>
        /// Reads a string from the template file.
        /// </summary>
        /// <param name="strTemplateName">Template file name.</param>
        /// <returns>The content of the template</returns>
        protected string ReadStringFromTemplate(string strTemplateName)
        {
            string strOut = null;
            // The resource name is the fixed prefix plus the file name; a file not embedded under
            // that exact name yields null content.
            Stream refTemplateStream = GetType().Assembly.GetManifestResourceStream(
                "SellaNex.Assets.PlugIns.GreyBox.Generator.Templates." + strTemplateName);
            if (refTemplateStream != null)
            {
                try
                {
                    // A single Read call is assumed to fill the buffer; a stream returning fewer
                    // bytes would leave trailing zero bytes in the template.
                    byte[] arrBytes = new byte[refTemplateStream.Length];
                    refTemplateStream.Read(arrBytes, 0, (int)refTemplateStream.Length);

                    // Any failure while reading is swallowed, so the template comes back null and
                    // the later Replace calls throw.
                    strOut = System.Text.Encoding.UTF8.GetString(arrBytes);
                }
                catch (Exception)
                {
                }

                refTemplateStream.Close();
                refTemplateStream.Dispose();
                refTemplateStream = null;
            }

            return strOut;
        }
        #endregion
    }
}
