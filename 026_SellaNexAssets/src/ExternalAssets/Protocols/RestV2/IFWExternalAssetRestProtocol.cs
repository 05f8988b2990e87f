/*
 * Runs external assets over REST, reading and writing JSON or XML depending on the descriptor's
 * protocol string. It also turns dotted asset paths into resource wrappers and runs queued
 * asynchronous REST calls on a background thread for each descriptor key. Static dictionaries
 * keyed by the descriptor's hash code hold each key's request queue, worker thread and wake-up
 * event, shared across all protocol instances. InvokeAsyncRestRequest queues a context and then
 * makes sure a live worker exists. The worker takes the head of the queue, sleeps for its delay,
 * and invokes it only if it is still queued, so CancelAsyncRestRequest can withdraw a request
 * during that delay.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols.Format;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV2
{
    public class IFWExternalAssetRestProtocol : IFWAbstractExternalAssetProtocol
    {
        public const string DESCRIPTOR_INFO_METADATA = "Infos";

        #region attribute(s)
        /// <summary>
        /// Pending requests for each descriptor key, in arrival order. Keys come from GetHashCode,
        /// so descriptors with equal hash codes share one queue and one worker.
        /// </summary>
        public static ConcurrentDictionary<int, IFWObservableCollection<IFWAsyncRestRequestContext>> s_lstAsyncRequestContexts = new ConcurrentDictionary<int, IFWObservableCollection<IFWAsyncRestRequestContext>>();
        /// <summary>
        /// The worker thread for each key. It is replaced only when the stored thread is no longer
        /// alive.
        /// </summary>
        public static ConcurrentDictionary<int, Thread> s_refAsyncRequestThread = new ConcurrentDictionary<int, Thread>();
        /// <summary>
        /// The event each worker blocks on. It is set when a request is added to that key's queue.
        /// </summary>
        private static ConcurrentDictionary<int, ManualResetEventSlim> s_waitEvents = new ConcurrentDictionary<int, ManualResetEventSlim>();

        /// <summary>
        /// Set once in the constructor and never null afterwards, because unsupported protocols
        /// throw.
        /// </summary>
        private IIFWExternalAssetDataConverter m_refConverter;
        protected int m_nRequestDelay;
        public override int RequestDelay
        {
            get { return m_nRequestDelay; }
            protected set { m_nRequestDelay = value; }
        }
        public IIFWExternalAssetDataConverter Converter { get { return m_refConverter; } }
        #endregion

        #region constructor(s)
        public IFWExternalAssetRestProtocol(IIFWServicesLocator servicesLocator, IFWExternalAssetDescriptor descriptor)
            : base(servicesLocator, descriptor)
        {
            // Comparison is exact and case-sensitive, and both "rest" and "rest_json" select JSON.
            if ("rest" == descriptor.Protocol || "rest_json" == descriptor.Protocol)
            {
                m_refConverter = IFWExternalAssetDataConverter.Get(IFWExternalAssetDataConverter.Format.JSON);
            }
            else if ("rest_xml" == descriptor.Protocol)
            {
                m_refConverter = IFWExternalAssetDataConverter.Get(IFWExternalAssetDataConverter.Format.XML);
            }
            else
            {
                throw new Exception("Unsupported protocol " + descriptor.Protocol);
            }
        }
        #endregion


        #region methods
        /// <summary>
        /// Resource definitions get a REST resource wrapper bound to this protocol. Any other value
        /// is wrapped by the JSON or XML converter.
        /// </summary>
        protected override IFWAbstractExternalObjectWrapper CreateObjectWrapperOverride(IFWTypeDescriptor wrappedObjectType, object wrappedObject)
        {
            if (wrappedObject is IFWExternalAssetResource)
            {
                return new IFWExternalAssetRestResourceWrapper(wrappedObjectType, wrappedObject as IFWExternalAssetResource, this, ServicesLocator);
            }
            else
            {
                return m_refConverter.CreateObjectWrapper(ServicesLocator, this, wrappedObjectType, wrappedObject);
            }
        }

        /// <summary>
        /// The first dot-separated segment names a resource. Each later segment is tried first as a
        /// method and then as a property. For "Orders.Items.get", Orders is looked up in
        /// Descriptor.Resources, Items yields a sub-wrapper through its property, and get turns
        /// that wrapper into a single-method wrapper. If a property value is not a REST resource
        /// wrapper, varInstance becomes null, later segments are skipped and null is returned.
        /// </summary>
        public override IFWAbstractDynamicDCVM GetExternalAssetInstance(IFWExternalAssetSummary summary)
        {
            // On récupère le nom de la resource dans le chemin
            string[] split = summary.Path.Split(new char[] { '.' });
            // String.Split always yields at least one element, so the final return null is reached
            // only after a logged error.
            if (split.Length > 0)
            {
                // On vérifie que le nom corresponds (peu être overkill)
                if (Descriptor.Resources !=null && Descriptor.Resources.ContainsKey(split[0]))
                {
                    try
                    {
                        IResource currentResource = Descriptor.Resources[split[0]];
                        IFWTypeDescriptor typeContext = Descriptor.GetDescriptorTypeByName(currentResource.Name, null);
                        IFWExternalAssetRestResourceWrapper varInstance = CreateObjectWrapper(typeContext, currentResource) as IFWExternalAssetRestResourceWrapper;

                        for (int i = 1; i < split.Length; ++i)
                        {
                            if (varInstance != null)
                            {
                                var method = varInstance.GetMethodByName(split[i]);
                                if (method != null)
                                {
                                    // The wrapper stays the current instance, so a segment after a
                                    // method name is looked up on the same wrapper.
                                    varInstance.InitializeAsOneMethodWrapper(method);
                                }
                                else
                                {
                                    object subInstance = null;
                                    varInstance.GetDynamicPropertyValue(split[i], out subInstance);
                                    varInstance = subInstance as IFWExternalAssetRestResourceWrapper;
                                }
                            }
                        }
                        return varInstance;
                    }
                    catch (IFWExternalAssetException)
                    {
                        // Asset-level errors reach the caller, while any other failure is only
                        // logged and ends in null.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error during external asset instance creation !", ex);
                    }
                }
                else
                {
                    // Also thrown when the descriptor has no resource table at all.
                    throw new IFWExternalAssetException("Interface Asset '" + split[0] + "' not found in IFD file");
                }
            }
            return null;
        }

        /// <summary>
        /// Queues first and then ensures a worker. A newly started worker therefore finds the item
        /// through its count check, even though it subscribes to change events only after starting.
        /// </summary>
        public static void InvokeAsyncRestRequest(IFWAsyncRestRequestContext requestContext)
        {
            int key = requestContext.Resource.Protocol.Descriptor.GetHashCode();
            var reqCtxList = s_lstAsyncRequestContexts.GetOrAdd(key, id => { return new IFWObservableCollection<IFWAsyncRestRequestContext>(); });
            lock (reqCtxList)
            {
                reqCtxList.Add(requestContext);
            }

            // AddOrUpdate may run its factory delegates more than once under contention. This lock
            // keeps concurrent callers from starting two workers for one key.
            lock (s_refAsyncRequestThread)
            {
                s_refAsyncRequestThread.AddOrUpdate(key, CreateAsyncRequestThreadDelegate, UpdateAsyncRequestThreadDelegate);
            }
        }

        /// <summary>
        /// If the worker has already taken this request and is sleeping through its delay, this
        /// removal makes the worker's own Remove fail and the call is skipped. Once invoked,
        /// cancelling has no effect.
        /// </summary>
        public static void CancelAsyncRestRequest(IFWAsyncRestRequestContext request)
        {
            int key = request.Resource.Protocol.Descriptor.GetHashCode();
            IFWObservableCollection<IFWAsyncRestRequestContext> reqCtxList;
            if (s_lstAsyncRequestContexts.TryGetValue(key, out reqCtxList))
            {
                lock (reqCtxList)
                {
                    reqCtxList.Remove(request);
                }
            }
        }

        /// <summary>
        /// A live thread is kept as is. A thread that has ended is replaced, so a new request
        /// restarts processing for that key.
        /// </summary>
        private static Thread UpdateAsyncRequestThreadDelegate(int descriptorId, Thread oldThread)
        {
            if (oldThread.IsAlive)
            {
                return oldThread;
            }
            else
            {
                IFWLoggerHelper.WriteDebugEntry(null, "Update thread for async REST request. (descriptor id = '" + descriptorId + "')");
                return CreateAsyncRequestThreadDelegate(descriptorId);
            }
        }

        private static Thread CreateAsyncRequestThreadDelegate(int descriptorId)
        {
            IFWLoggerHelper.WriteDebugEntry(null, "Create thread for async REST request. (descriptor id = '" + descriptorId + "')");
            // Background, so a waiting worker does not keep the process alive.
            Thread retVal = new Thread(AsyncRequestThreadDelegate)
            {
                Priority = ThreadPriority.Normal,
                IsBackground = true
            };
            retVal.Start(descriptorId);
            return retVal;
        }

        /// <summary>
        /// Endless loop for one descriptor key. Requests are processed one at a time in queue
        /// order.
        /// </summary>
        protected static void AsyncRequestThreadDelegate(object param)
        {
            int descId = (int)param;
            var reqCtxList = s_lstAsyncRequestContexts.GetOrAdd(descId, id => { return new IFWObservableCollection<IFWAsyncRestRequestContext>(); });

            ManualResetEventSlim waitEvent = s_waitEvents.GetOrAdd(descId, id => { return new ManualResetEventSlim(); });
            reqCtxList.CollectionItemsChanged += (sender, args) =>
            {
                if(System.Collections.Specialized.NotifyCollectionChangedAction.Add == args.Action)
                {
                    waitEvent.Set();
                }
            };
            
            while(true)
            {
                // The event is reset on every pass, so this recheck wakes the loop for items still
                // queued, including any added between Wait and Reset.
                lock(reqCtxList)
                {
                    if(reqCtxList.Count > 0)
                    {
                        waitEvent.Set();
                    }
                }

                waitEvent.Wait();
                waitEvent.Reset();

                IFWAsyncRestRequestContext reqCtx;
                lock(reqCtxList)
                {
                    // The head is read but not removed, so a cancel during the delay can still
                    // take effect.
                    reqCtx = reqCtxList.FirstOrDefault();
                }

                if(reqCtx != null)
                {
                    if (reqCtx.Delay > 0)
                    {
                        // The delay is in milliseconds and blocks the whole queue for this key.
                        Thread.Sleep(reqCtx.Delay);
                    }

                    bool removed;
                    lock(reqCtxList)
                    {
                        removed = reqCtxList.Remove(reqCtx);
                    }

                    if (removed)
                    {
                        // Runs outside the lock, so new requests can be queued while the call is
                        // in progress.
                        reqCtx.Resource.InvokeRestMethod(reqCtx);
                    }
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// Holds everything needed to run one queued REST call later on the worker thread.
    /// </summary>
    public class IFWAsyncRestRequestContext
    {

        public IFWAsyncRestRequestContext(IFWExternalAssetRestResourceWrapper resource, IMethod method, string methodName, string resultName, IFWTypeDescriptor resultType, Dictionary<string, object> parameters, int delay)
        {
            Resource = resource;
            Method = method;
            MethodName = methodName;
            ResultName = resultName;
            ResultType = resultType;
            Parameters = parameters;
            Delay = delay;
        }

        #region attribute(s)
        /// <summary>
        /// Milliseconds the worker sleeps before invoking. Zero or less means no wait.
        /// </summary>
        public int Delay;
        public IFWExternalAssetRestResourceWrapper Resource;
        /// <summary>
        /// Not set by the constructor.
        /// </summary>
        public IRequest Request;
        public IMethod Method;
        public string MethodName;
        public string ResultName;
        public IFWTypeDescriptor ResultType;
        public Dictionary<string, object> Parameters;

        #endregion

    }
}
