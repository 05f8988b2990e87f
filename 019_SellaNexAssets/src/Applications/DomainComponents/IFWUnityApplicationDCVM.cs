/*
 * Exposes an externally run application as a dynamic domain component and keeps it in step with
 * that application over a TCP server owned by IFWUnityApplicationsManager. Setting
 * ApplicationDescriptor to a ".ifu" file registers dynamic properties, trigger events and action
 * methods described in that file. Setting UnityApplicationID binds the capture and send-orders
 * messages to OnClientCapture and OnClientSendOrders. Those handlers queue work under
 * m_objDispatchLock, and StartDispatch replays it on the main thread. In the other direction,
 * dynamic property writes and method calls become DTOs that are batched in
 * m_refPendingCommandsDTO, serialized to XML and sent as ASCII bytes.
 */
#region Using directives

using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Assets.States;
using SellaNex.Diagnostics;
using SellaNex.Dynamic;
using SellaNex.MVVM.ViewModel;
using TreeViewModel = SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

using Farseers.Toolkit.Networking.Tcp;
using Farseers.Toolkit.Serializer;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

#endregion

namespace SellaNex.Assets.Applications.DomainComponents
{
    /// <summary>
    /// The class has no compiled members for the remote application's features; every property,
    /// trigger and action it exposes comes from the descriptor file loaded in
    /// HandleApplicationDescriptorChanged.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Unity application", DefaultContractType = typeof(IIFWUnityApplicationContract))]
    [IFWComposer(DisplayedName = "Unity application", IsBrowsable = true)]
    public class IFWUnityApplicationDCVM : IFWAbstractDynamicDCVM, IIFWUnityApplicationContract
    {
        #region Constants

        /// <summary>
        /// Registered as the capture binding pattern for the current UnityApplicationID;
        /// OnClientCapture parses arrParameters[0] and arrParameters[1] as integers for width and
        /// height, matching the two groups here.
        /// </summary>
        public const string c_strCaptureMessage = "CAPTURE WIDTH=(.*) HEIGHT=(.*)";
        /// <summary>
        /// Message name FlushPendingCommandDTO sends with every serialized command batch.
        /// </summary>
        public const string c_strTelveFenSendOrdersMessage = "TELVEFEN_SEND_ORDERS";
        /// <summary>
        /// Incoming message bound to OnClientSendOrders, carrying an XML CommandsDTO in its data.
        /// </summary>
        public const string c_strUnitySendOrdersMessage = "UNITY_SEND_ORDERS";
        public const string c_strExitMessage = "EXIT";

        #endregion

        #region Attributes

        protected Uri m_refApplicationDescriptor = null;
        protected bool m_refIsInDebugMode = false;
        protected bool m_refIsLoading = false;
        protected bool m_refIsRunning = false;
        /// <summary>
        /// Null means no application is attached; StartApplication only acts while it is null and
        /// StopApplication only while it is set.
        /// </summary>
        protected string m_refUnityApplicationID;
        protected IntPtr m_refUnityWindowHandle;

        /// <summary>
        /// A single static tree event shared by every instance; it bubbles up the tree with this
        /// instance as source.
        /// </summary>
        public static TreeViewModel.IFWTreeEvent ApplicationDescriptorChangedTreeEvent = new IFWTreeEvent("ApplicationDescriptorChanged", TreeViewModel.IFWRoutingMode.Bubbling);

        /// <summary>
        /// Guards m_actPendingCaptureAction, m_lstPendingNotificationsActions, m_bIsDispatchPending
        /// and m_arrImageData, which the TCP handlers write and the main-thread flush reads.
        /// </summary>
        protected object m_objDispatchLock = new object();

        /// <summary>
        /// Ids returned by RegisterBinding; HandleUnityApplicationIDChanged needs them to
        /// unregister the bindings from the old application ID.
        /// </summary>
        public long m_nCaptureBindingId = 0;
        public long m_nUnitySendOrdersBindingId = 0;

        /// <summary>
        /// Collects outgoing commands until FlushPendingCommandDTO serializes and sends the whole
        /// batch, then clears it.
        /// </summary>
        public CommandsDTO m_refPendingCommandsDTO = new CommandsDTO();

        /// <summary>
        /// True from the moment a flush is posted to the main thread until it has run, so at most
        /// one flush is queued at a time.
        /// </summary>
        protected bool m_bIsDispatchPending = false;
        /// <summary>
        /// Deferred send-orders work; every received message adds one entry, run in arrival order.
        /// </summary>
        protected List<Action> m_lstPendingNotificationsActions = new List<Action>();

        /// <summary>
        /// Capture buffer reused between frames and only grown, never shrunk.
        /// </summary>
        protected byte[] m_arrImageData = null;
        /// <summary>
        /// At most one capture waits for dispatch; captures arriving while one is pending are
        /// dropped.
        /// </summary>
        protected Action m_actPendingCaptureAction = null;

        #endregion

        #region Properties

        // Editable

        [IFWComposer(DisplayedName = "Content", IsBrowsable = true, Category = "Application", Role = IFWComposerResourceRole.Image)]
        [IFWViewModelInterfaceProperty]
        public virtual Uri ApplicationDescriptor
        {
            get
            {
                return m_refApplicationDescriptor;
            }
            set
            {
                // An unchanged value does nothing. On a change the handler runs before the
                // notifications, so listeners of PropertyChanged and the tree event already see
                // the new dynamic members.
                Uri refOldValue = m_refApplicationDescriptor;

                if (refOldValue != value)
                {
                    m_refApplicationDescriptor = value;
                    HandleApplicationDescriptorChanged(refOldValue, m_refApplicationDescriptor);

                    NotifyPropertyChanged("ApplicationDescriptor");
                    RaiseApplicationDescriptorChanged();
                }
            }
        }

        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = TreeViewModel.IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "Content", SubCategory = "", Family = " ", DisplayedName = "Application file path updated",
            Description = "Raised when the application file path has been changed.", IsBrowsable = false)]
        public event IFWTreeEventHandler ApplicationDescriptorChanged
        {
            add
            {
                // Handlers are stored against the shared static tree event rather than a delegate
                // field, so RaiseEvent can route the event through the tree.
                AddTreeEventHandler(ApplicationDescriptorChangedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ApplicationDescriptorChangedTreeEvent, value);
            }
        }

        protected void RaiseApplicationDescriptorChanged()
        {
            RaiseEvent(new IFWTreeEventArgs(ApplicationDescriptorChangedTreeEvent, this));
        }

        public bool IsInDebugMode
        {
            get
            {
                return m_refIsInDebugMode;
            }
            // The setter pattern used by every typed property here: Validate decides whether to
            // apply, the field is written, the Handle hook runs, then PropertyChanged fires and
            // finally the typed event with old and new values.
            set
            {
                bool refOldValue = m_refIsInDebugMode;

                if (ValidateIsInDebugModeChange(refOldValue, value))
                {
                    m_refIsInDebugMode = value;
                    HandleIsInDebugModeChanged(refOldValue, m_refIsInDebugMode);

                    NotifyPropertyChanged("IsInDebugMode");
                    RaiseIsInDebugModeChanged(refOldValue, m_refIsInDebugMode);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<System.Boolean> IsInDebugModeChanged;

        protected void RaiseIsInDebugModeChanged(System.Boolean refOldValue, System.Boolean refNewValue)
        {
            if (IsInDebugModeChanged != null)
            {
                IsInDebugModeChanged(this, new IFWPropertyChangedEventArgs<System.Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default only accepts real changes, so setting the same value raises nothing; an
        /// override can reject values.
        /// </summary>
        protected virtual bool ValidateIsInDebugModeChange(System.Boolean refOldValue, System.Boolean refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsInDebugModeChanged(System.Boolean refOldValue, System.Boolean refNewValue)
        {

        }

        public bool IsLoading
        {
            get
            {
                return m_refIsLoading;
            }
            set
            {
                // Set to false by OnClientCapture whenever it allocates a capture buffer, so the
                // first frame ends the loading phase.
                bool refOldValue = m_refIsLoading;

                if (ValidateIsLoadingChange(refOldValue, value))
                {
                    m_refIsLoading = value;
                    HandleIsLoadingChanged(refOldValue, m_refIsLoading);

                    NotifyPropertyChanged("IsLoading");
                    RaiseIsLoadingChanged(refOldValue, m_refIsLoading);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsLoadingChanged;

        protected void RaiseIsLoadingChanged(bool refOldValue, bool refNewValue)
        {
            if (IsLoadingChanged != null)
            {
                IsLoadingChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsLoadingChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Recomputes the view-model state whenever loading starts or stops.
        /// </summary>
        protected virtual void HandleIsLoadingChanged(bool refOldValue, bool refNewValue)
        {
            UpdateState();
        }

        public bool IsRunning
        {
            get
            {
                return m_refIsRunning;
            }
            set
            {
                bool refOldValue = m_refIsRunning;

                if (ValidateIsRunningChange(refOldValue, value))
                {
                    m_refIsRunning = value;
                    HandleIsRunningChanged(refOldValue, m_refIsRunning);

                    NotifyPropertyChanged("IsRunning");
                    RaiseIsRunningChanged(refOldValue, m_refIsRunning);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsRunningChanged;

        protected void RaiseIsRunningChanged(bool refOldValue, bool refNewValue)
        {
            if (IsRunningChanged != null)
            {
                IsRunningChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsRunningChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsRunningChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Each change moves the TCP bindings from the old ID to the new one through
        /// HandleUnityApplicationIDChanged.
        /// </summary>
        public string UnityApplicationID
        {
            get
            {
                return m_refUnityApplicationID;
            }
            set
            {
                string refOldValue = m_refUnityApplicationID;

                if (ValidateUnityApplicationIDChange(refOldValue, value))
                {
                    m_refUnityApplicationID = value;
                    HandleUnityApplicationIDChanged(refOldValue, m_refUnityApplicationID);

                    NotifyPropertyChanged("UnityApplicationID");
                    RaiseUnityApplicationIDChanged(refOldValue, m_refUnityApplicationID);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<System.String> UnityApplicationIDChanged;

        protected void RaiseUnityApplicationIDChanged(System.String refOldValue, System.String refNewValue)
        {
            if (UnityApplicationIDChanged != null)
            {
                UnityApplicationIDChanged(this, new IFWPropertyChangedEventArgs<System.String>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateUnityApplicationIDChange(System.String refOldValue, System.String refRequestedValue)
        {
            // Uses string equality, so two nulls or two equal strings count as no change.
            return (refOldValue != refRequestedValue);
        }

        public IntPtr UnityWindowHandle
        {
            get
            {
                return m_refUnityWindowHandle;
            }
            set
            {
                IntPtr refOldValue = m_refUnityWindowHandle;

                if (ValidateUnityWindowHandleChange(refOldValue, value))
                {
                    m_refUnityWindowHandle = value;
                    HandleUnityWindowHandleChanged(refOldValue, m_refUnityWindowHandle);

                    NotifyPropertyChanged("UnityWindowHandle");
                    RaiseUnityWindowHandleChanged(refOldValue, m_refUnityWindowHandle);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IntPtr> UnityWindowHandleChanged;

        protected void RaiseUnityWindowHandleChanged(IntPtr refOldValue, IntPtr refNewValue)
        {
            if (UnityWindowHandleChanged != null)
            {
                UnityWindowHandleChanged(this, new IFWPropertyChangedEventArgs<IntPtr>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateUnityWindowHandleChange(IntPtr refOldValue, IntPtr refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        #endregion

        #region Events

        public event EventHandler<CaptureReceivedEventArgs> CaptureReceived;
        /// <summary>
        /// Handlers receive the m_arrImageData array itself; its length can exceed the current
        /// frame because the buffer only grows, and the next capture overwrites its contents.
        /// </summary>
        protected void RaiseCaptureReceived(int nWidth, int nHeight, byte[] arrData)
        {
            if (CaptureReceived != null)
                CaptureReceived(this, new CaptureReceivedEventArgs(nWidth, nHeight, arrData));
        }

        #endregion

        #region Constructors and Destructors

        public IFWUnityApplicationDCVM()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs for each capture message. If a capture is already waiting, the whole message is
        /// ignored. Otherwise the pixels are copied now and width and height are parsed later, on
        /// the main thread. For example, frames of 1000, 800 and 1200 bytes allocate 1000, reuse
        /// it, then reallocate 1200.
        /// </summary>
        protected void OnClientCapture(string strMessage, string[] arrParameters, object refData)
        {
            lock (m_objDispatchLock)
            {
                if (m_actPendingCaptureAction == null)
                {
                    // The binding passes a TcpDataProvider as refData; its first DataLength bytes
                    // are the frame.
                    TcpDataProvider refDataProvider = refData as TcpDataProvider;

                    if (m_arrImageData == null || m_arrImageData.Length < refDataProvider.DataLength)
                    {
                        m_arrImageData = new byte[refDataProvider.DataLength];
                        IsLoading = false;
                    }
                    // Only DataLength bytes are copied to the start of the buffer; bytes beyond
                    // them keep data from an earlier, larger frame.
                    Array.Copy(refDataProvider.RawDataBuffer, m_arrImageData, refDataProvider.DataLength);

                    // Memorize arguments from this command
                    Action actPendingCaptureAction = delegate
                    {
                        // Parsing happens inside the dispatched action, so a non-numeric value
                        // throws in the flush, whose catch discards every pending action.
                        int c_nImageWidth = int.Parse(arrParameters[0]);
                        int c_nImageHeight = int.Parse(arrParameters[1]);

                        RaiseCaptureReceived(c_nImageWidth, c_nImageHeight, m_arrImageData);
                    };
                    m_actPendingCaptureAction = actPendingCaptureAction;
                    StartDispatch();
                }
            }
        }

        /// <summary>
        /// Unlike captures, every send-orders message is kept: the bytes are taken now and the
        /// parsing and execution are deferred to the main thread.
        /// </summary>
        protected void OnClientSendOrders(string strMessage, string[] arrParameters, object refData)
        {
            // Get data
            byte[] arrBuffer = (refData as TcpDataProvider).GetSafeBuffer();

            // Delay the insertion by reposting the call on the application thread
            Action actPendingCommands = delegate
            {
                try
                {
                    // Decoded as ASCII, matching the encoding FlushPendingCommandDTO uses for
                    // outgoing batches.
                    string strXML = Encoding.ASCII.GetString(arrBuffer);
                    // DTDs are prohibited and no resolver is set, so the XML cannot pull in
                    // external entities.
                    XmlReaderSettings refReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    XDocument refDocument;
                    using (XmlReader refReader = XmlReader.Create(new StringReader(strXML), refReaderSettings))
                    {
                        refDocument = XDocument.Load(refReader);
                    }

                    // Types are resolved from this class's assembly; a root that is not a
                    // CommandsDTO yields null, and the resulting exception ends up in the local
                    // catch.
                    CommandsDTO refCommandsDTO = GenericDeserializer.Deserialize(refDocument.Root, GetType().Assembly) as CommandsDTO;

                    ExecuteUnityCommands(refCommandsDTO);
                }
                catch(Exception e)
                {

                }    
            };

            // Queued under the same lock the flush takes, so an action added during a running
            // flush waits for the next one.
            lock (m_objDispatchLock)
            {
                m_lstPendingNotificationsActions.Add(actPendingCommands);
                StartDispatch();
            }
        }

        /// <summary>
        /// Tears down everything tied to the old descriptor: debug mode, all dynamic members and
        /// the running application. It then refreshes the state and loads the new file if it has a
        /// ".ifu" extension. A file with any other extension registers nothing, and because it is
        /// not null it does not produce the error state either.
        /// </summary>
        protected virtual void HandleApplicationDescriptorChanged(Uri refOldValue, Uri refNewValue)
        {
            if (refOldValue != null)
            {
                IsInDebugMode = false;

                ClearDynamicProperties();
                ClearDynamicEvents();
                ClearDynamicMethods();

                StopApplication();
            }

            // Runs between teardown and registration, so a null descriptor yields the error state
            // from ComputeDesiredState.
            UpdateState();

            // If valid application description file
            if (refNewValue != null)
            {
                // The setter has already stored the new value, so ApplicationDescriptor equals
                // refNewValue here.
                string strFilePath = ApplicationDescriptor.LocalPath;

                // The test ignores case: "Demo.IFU" matches as well as "demo.ifu".
                if (strFilePath.ToLower().EndsWith(".ifu"))
                {
                    IFWUnityApplicationDescriptor refDescriptor = new IFWUnityApplicationDescriptor(strFilePath);

                    IsInDebugMode = refDescriptor.DebugMode;

                    // Register properties
                    foreach (IFWUnityApplicationPropertyDescription refProperty in refDescriptor.Properties)
                    {
                        // Every property is registered as a string whose default comes from the
                        // descriptor, matching the string values exchanged in SetPropertyDTO.
                        IFWDynamicPropertyInfo refPropertyInfo = RegisterDynamicProperty(refProperty.Name, typeof(string), refProperty.Default, true, true, refProperty.Default);

                        refPropertyInfo.RegisterMetadata("Composer",
                            new IFWComposerInfo(refProperty.Name, refProperty.Description, refProperty.Name, refProperty.Category, refProperty.SubCategory));
                    }

                    // Register triggers
                    foreach (IFWUnityApplicationTriggerDescription refTrigger in refDescriptor.Triggers)
                    {
                        // Each trigger becomes a bubbling tree event; ExecuteUnityCommands later
                        // finds it by name when a RaiseTriggerDTO arrives.
                        IFWTreeEvent refTreeEvent = new IFWTreeEvent(refTrigger.Name, IFWRoutingMode.Bubbling);
                        IFWDynamicEventInfo refDynamicEvent = RegisterDynamicEvent(refTreeEvent, typeof(IFWUnityTreeEventHandler));

                        refDynamicEvent.RegisterMetadata("Composer",
                            new IFWComposerInfo(refTrigger.Name, refTrigger.Description, refTrigger.Name, refTrigger.Category, refTrigger.SubCategory));
                    }

                    // Register actions
                    foreach (IFWUnityApplicationActionDescription refAction in refDescriptor.Actions)
                    {
                        List<IFWParameterInfo> lstParameters = new List<IFWParameterInfo>();

                        foreach (IFWUnityApplicationActionParameterDescription refParameter in refAction.ActionParameters)
                        {
                            // Every action parameter is typed as string with an empty default,
                            // because PrepareInvokeActionDTO sends arguments as strings.
                            IFWDynamicParameterInfo refParameterInfo = new IFWDynamicParameterInfo(this, refParameter.Name, refParameter.Description, "", IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), true);
                            lstParameters.Add(refParameterInfo);
                        }

                        IFWDynamicMethodInfo refMethodInfo = new IFWDynamicMethodInfo(this, refAction.Name, refAction.Description, null, lstParameters.ToArray());

                        refMethodInfo.RegisterMetadata("Composer",
                            new IFWComposerInfo(refAction.Name, refAction.Description, refAction.Name, refAction.Category, refAction.SubCategory));

                        // Calls to this registered method reach InvokeDynamicMethod, which
                        // forwards them to the remote application.
                        RegisterDynamicMethod(refAction.Name, refMethodInfo);
                    }
                }
            }
        }

        protected virtual void HandleApplicationWidthChanged(int refOldValue, int refNewValue)
        {
        }

        protected virtual void HandleApplicationHeightChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Old bindings are removed before the ids are overwritten by the new registrations;
        /// setting the ID to null only unregisters.
        /// </summary>
        protected virtual void HandleUnityApplicationIDChanged(string refOldValue, string refNewValue)
        {
            if (refOldValue != null)
            {
                IFWUnityApplicationsManager.Instance.TcpServer.UnregisterBinding(refOldValue, m_nCaptureBindingId);
                IFWUnityApplicationsManager.Instance.TcpServer.UnregisterBinding(refOldValue, m_nUnitySendOrdersBindingId);
            }

            if (refNewValue != null)
            {
                m_nCaptureBindingId = IFWUnityApplicationsManager.Instance.TcpServer.RegisterBinding(refNewValue, c_strCaptureMessage, OnClientCapture);
                m_nUnitySendOrdersBindingId = IFWUnityApplicationsManager.Instance.TcpServer.RegisterBinding(refNewValue, c_strUnitySendOrdersMessage, OnClientSendOrders);
            }
        }

        protected virtual void HandleUnityWindowHandleChanged(IntPtr refOldValue, IntPtr refNewValue)
        {
        }

        /// <summary>
        /// Only appends to the batch; nothing is sent until FlushPendingCommandDTO runs, which lets
        /// SendInitialData send all properties in one message.
        /// </summary>
        protected virtual void PrepareSetPropertyDTO(string strPropertyName, string strPropertyValue)
        {
            SetPropertyDTO refSetPropertyDTO = new SetPropertyDTO();
            refSetPropertyDTO.PropertyName = strPropertyName;
            refSetPropertyDTO.PropertyValue = strPropertyValue;

            m_refPendingCommandsDTO.Commands.Add(refSetPropertyDTO);
        }

        /// <summary>
        /// Each argument is converted with the invariant culture, so 1.5 is sent as "1.5" whatever
        /// the local settings; a null argument stays null.
        /// </summary>
        protected virtual void PrepareInvokeActionDTO(string strActionName, Dictionary<string, object> mapArguments)
        {
            InvokeMethodDTO refInvokeMethodDTO = new InvokeMethodDTO();
            refInvokeMethodDTO.MethodName = strActionName;

            foreach (KeyValuePair<string, object> tplArgument in mapArguments)
            {
                string strArgumentValue = null;

                if (tplArgument.Value != null)
                {
                    strArgumentValue = Convert.ToString(tplArgument.Value, System.Globalization.CultureInfo.InvariantCulture);
                }

                MethodArgumentDTO refMethodArgument = new MethodArgumentDTO();
                refMethodArgument.ArgumentName = tplArgument.Key;
                refMethodArgument.ArgumentValue = strArgumentValue;

                refInvokeMethodDTO.MethodArguments.Add(refMethodArgument);
            }

            m_refPendingCommandsDTO.Commands.Add(refInvokeMethodDTO);
        }

        /// <summary>
        /// Sends the whole pending batch, not just the latest command. Characters outside ASCII are
        /// replaced during encoding. The batch is cleared only after SendData returns, so if
        /// SendData throws, the commands stay queued for the next flush.
        /// </summary>
        protected void FlushPendingCommandDTO()
        {
            XElement refSerializedXElement = GenericSerializer.Serialize(m_refPendingCommandsDTO);
            string strSerializedXML = refSerializedXElement.ToString();

            byte[] arrBuffer = Encoding.ASCII.GetBytes(strSerializedXML);
            IFWUnityApplicationsManager.Instance.TcpServer.SendData(UnityApplicationID, c_strTelveFenSendOrdersMessage, arrBuffer);

            m_refPendingCommandsDTO.Commands.Clear();
        }

        /// <summary>
        /// A received SetPropertyDTO goes through the SetDynamicPropertyValue override, so the
        /// value is also sent back to the remote application. Unknown trigger names and command
        /// types other than the two handled here are ignored.
        /// </summary>
        private void ExecuteUnityCommands(CommandsDTO refCommands)
        {
            // Iterate through all received commands
            foreach (object refCommand in refCommands.Commands)
            {
                // The command asked for a "set" property
                if (refCommand is SetPropertyDTO)
                {
                    SetDynamicPropertyValue((refCommand as SetPropertyDTO).PropertyName, (refCommand as SetPropertyDTO).PropertyValue);
                }
                    // The command asked for a event trigger
                else if (refCommand is RaiseTriggerDTO)
                {
                    RaiseTriggerDTO refRaiseTriggerDTO = refCommand as RaiseTriggerDTO;

                    string strTriggerName = refRaiseTriggerDTO.TriggerName;
                    IFWDynamicEventInfo refEvent = DynamicEvents.Where(item => item.Name == strTriggerName).FirstOrDefault();

                    if (refEvent != null)
                    {
                        // The tree event is read from the dynamic event's "TreeEvent" metadata and
                        // wrapped with up to five trigger parameters.
                        IFWTreeEvent refTreeEvent = refEvent.Metadatas["TreeEvent"] as IFWTreeEvent;

                        RaiseDynamicEvent(strTriggerName, new IFWUnityTreeEventArgs(refTreeEvent, this,
                                                                                    refRaiseTriggerDTO.TriggerParameter1, refRaiseTriggerDTO.TriggerParameter2, refRaiseTriggerDTO.TriggerParameter3, refRaiseTriggerDTO.TriggerParameter4, refRaiseTriggerDTO.TriggerParameter5));
                    }
                }
            }
        }

        /// <summary>
        /// Both callers hold m_objDispatchLock. While a flush is already posted this returns at
        /// once; that flush reads the pending fields when it runs, so it also handles items queued
        /// after it was posted.
        /// </summary>
        protected void StartDispatch()
        {
            try
            {
                if (m_bIsDispatchPending == false)
                {
                    m_bIsDispatchPending = true;

                    // Save to call on application thread
                    if (ServicesLocator != null)
                    {
                        IIFWInvokationService refInvokationService = ServicesLocator.Resolve<IIFWInvokationService>();
                        Action actPendingFlush = delegate
                        {
                            // The flush takes the same lock as the TCP handlers, so incoming
                            // messages wait while queued actions run; the capture runs first, then
                            // send-orders actions in arrival order.
                            lock (m_objDispatchLock)
                            {
                                try
                                {
                                    if (m_actPendingCaptureAction != null)
                                    {
                                        m_actPendingCaptureAction();
                                        // Cleared only after the capture has been raised, so
                                        // OnClientCapture keeps dropping frames until the handlers
                                        // return.
                                        m_actPendingCaptureAction = null;
                                    }

                                    foreach (Action tplItem in m_lstPendingNotificationsActions)
                                    {
                                        tplItem();
                                    }
                                    m_lstPendingNotificationsActions.Clear();

                                    // The pending flag is reset only after every queued action has
                                    // run. On an exception the catch below does the reset and the
                                    // list clear instead.
                                    m_bIsDispatchPending = false;
                                }
                                catch (Exception e)
                                {
                                    m_actPendingCaptureAction = null;
                                    m_lstPendingNotificationsActions.Clear();
                                    m_bIsDispatchPending = false;
                                }
                            }
                        };
                        // The actions run on the main thread, where the view-model and its events
                        // are used.
                        refInvokationService.InvokeOnMainThread(actPendingFlush);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        #endregion

        #region Implementation - State management

        /// <summary>
        /// Keeps the base state unless no descriptor is set, in which case an error state names the
        /// component, or "[Not named]" when Infos is null.
        /// </summary>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
            var refDesiredState = base.ComputeDesiredState();

            if (ApplicationDescriptor == null)
            {
                // Defines an error state
                refDesiredState = new IFWErrorStateVM("Source not set ! (" + ((Infos != null) ? Infos.Name : "[Not named]") + ")");
            }

            return refDesiredState;
        }

        #endregion Implementation - State management

        #region Implementation - Dynamics

        /// <summary>
        /// Converts the value to an invariant string, stores it through the base class and, only on
        /// success, sends it at once; for example 3.5 is stored and sent as "3.5". Any exception
        /// turns into a false result.
        /// </summary>
        public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            bool bSucceed = false;
            try
            {
                string strAppDataValue = Convert.ToString(refValue, System.Globalization.CultureInfo.InvariantCulture);

                bSucceed = base.SetDynamicPropertyValue(strPropertyName, strAppDataValue);
                if (bSucceed)
                {
                    PrepareSetPropertyDTO(strPropertyName, strAppDataValue);
                    FlushPendingCommandDTO();
                }
            }
            catch (Exception e)
            {
                bSucceed = false;
            }
            return bSucceed;
        }

        /// <summary>
        /// Sends the call and returns null at once; no result comes back from the remote
        /// application.
        /// </summary>
        public override object InvokeDynamicMethod(string strMethodName, System.Collections.Generic.Dictionary<string, object> dicParameters)
        {
            PrepareInvokeActionDTO(strMethodName, dicParameters);
            FlushPendingCommandDTO();

            return null;
        }

        /// <summary>
        /// Sends every dynamic property's current value in a single batch; a value that is not a
        /// string is sent as null.
        /// </summary>
        internal void SendInitialData()
        {
            // Pass initialization values
            foreach (var refProperty in DynamicProperties)
            {
                object refValue = null;
                if (GetProperty(refProperty.Name, out refValue))
                {
                    PrepareSetPropertyDTO(refProperty.Name, refValue as string);
                }
            }
            FlushPendingCommandDTO();
        }

        #endregion Implementation - Dynamics

        #region Methods - IIFWUnityApplicationContract

        /// <summary>
        /// Does nothing while an application ID is set; starting the application is left to the
        /// manager.
        /// </summary>
        public void StartApplication()
        {
            if (UnityApplicationID == null)
            {
                IFWUnityApplicationsManager.Instance.StartApplication(this);
            }
        }

        /// <summary>
        /// Does nothing when no application ID is set; stopping the application is left to the
        /// manager.
        /// </summary>
        public void StopApplication()
        {
            if (UnityApplicationID != null)
            {
                IFWUnityApplicationsManager.Instance.StopApplication(this);
            }
        }

        #endregion
    }
}
