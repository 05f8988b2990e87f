/*
 * Builds wrappers for REST-described external assets, resolves a dotted path into a resource
 * wrapper, and runs REST calls asynchronously. A resource becomes a resource wrapper, a
 * DynamicJsonArray a collection wrapper, and anything else an object wrapper. Async requests go
 * into static collections keyed by the descriptor's hash code, and a background worker thread per
 * key drains its collection, woken through a shared ManualResetEventSlim. InvokeAsyncRestRequest
 * enqueues a context and makes sure a live worker exists for its key. CancelAsyncRestRequest
 * removes a context that the worker has not yet taken.
 */
using Google.Apis.Discovery;
using Google.Apis.Requests;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1
{
    public class IFWExternalAssetRestProtocol : IFWAbstractExternalAssetProtocol
    {
        //COMMONS
        public const string DESCRIPTOR_INFO_METADATA = "Infos";
        /// <summary>
        /// Pending request contexts per descriptor key, in arrival order; every add, remove and
        /// read of a collection locks on the collection itself.
        /// </summary>
        public static ConcurrentDictionary<int, IFWObservableCollection<IFWAsyncRestRequestContext>> s_lstAsyncRequestContexts = new ConcurrentDictionary<int, IFWObservableCollection<IFWAsyncRestRequestContext>>();
        /// <summary>
        /// Worker thread per descriptor key; a thread that is no longer alive is replaced on the
        /// next submission.
        /// </summary>
        public static ConcurrentDictionary<int, Thread> s_refAsyncRequestThread = new ConcurrentDictionary<int, Thread>();
        /// <summary>
        /// Wake-up event per descriptor key, created by the worker and shared with its
        /// collection-change handler.
        /// </summary>
        private static ConcurrentDictionary<int, ManualResetEventSlim> s_waitEvents = new ConcurrentDictionary<int, ManualResetEventSlim>();
        protected int m_nRequestDelay;
        public override int RequestDelay
        {
            get { return m_nRequestDelay; }
            protected set { m_nRequestDelay = value; }
        }

        //CONSTRUCTORS
        public IFWExternalAssetRestProtocol(IIFWServicesLocator servicesLocator, SellaNex.Assets.ExternalAssets.Descriptor.IFWExternalAssetDescriptor descriptor)
            : base(servicesLocator, descriptor)
        {
        }

        //METHODS
        protected override IFWAbstractExternalObjectWrapper CreateObjectWrapperOverride(IFWTypeDescriptor wrappedObjectType, object wrappedObject)
        {
            // Runtime type decides the wrapper; values that are neither resources nor
            // DynamicJsonArray reach the object wrapper through an as-cast to DynamicJsonObject.
            if (wrappedObject is SellaNex.Assets.ExternalAssets.Descriptor.IFWExternalAssetResource)
            {
                return new IFWExternalAssetRestResourceWrapper(wrappedObjectType, wrappedObject as SellaNex.Assets.ExternalAssets.Descriptor.IFWExternalAssetResource, this, ServicesLocator);
            }
            else if (wrappedObject is DynamicJsonArray)
            {
                return new IFWExternalAssetRestCollectionWrapper(wrappedObjectType, wrappedObject as DynamicJsonArray, this, ServicesLocator);
            }
            else
            {
                return new IFWExternalAssetRestObjectWrapper(wrappedObjectType, wrappedObject as DynamicJsonObject, this, ServicesLocator);
            }
        }

        /// <summary>
        /// For "root.a.b", "root" must be a key of Descriptor.Resources. Each later segment is
        /// first tried as a method name: a match turns the current wrapper into a one-method
        /// wrapper and keeps it current. Otherwise the property value of that name replaces it. A
        /// value that is not a resource wrapper makes it null, so the remaining segments are
        /// skipped and null is returned.
        /// </summary>
        public override SellaNex.Assets.DomainComponents.IFWAbstractDynamicDCVM GetExternalAssetInstance(SellaNex.Assets.ExternalAssets.Descriptor.IFWExternalAssetSummary summary)
        {
            //Format : root.miniasset.otherminiasset.miniInterface
            string[] arrMiniAssets = summary.Path.Split('.');
            if (arrMiniAssets.Length > 0)
            {
                //root
                if (Descriptor.Resources != null && Descriptor.Resources.ContainsKey(arrMiniAssets[0]))
                {
                    try
                    {
                        IResource refIFWExternalAssetMiniAsset = Descriptor.Resources[arrMiniAssets[0]];
                        IFWTypeDescriptor refIFWTypeDescriptor = Descriptor.GetDescriptorTypeByName(refIFWExternalAssetMiniAsset.Name);
                        IFWExternalAssetRestResourceWrapper refMiniAsset = CreateObjectWrapper(refIFWTypeDescriptor, refIFWExternalAssetMiniAsset) as IFWExternalAssetRestResourceWrapper;
                        for (int i = 1; i < arrMiniAssets.Length; i++)
                        {
                            if (refMiniAsset != null)
                            {
                                var refIFWDynamicMethodInfo = refMiniAsset.GetMethodByName(arrMiniAssets[i]);
                                // If method
                                if (refIFWDynamicMethodInfo != null)
                                {
                                    refMiniAsset.InitializeAsOneMethodWrapper(refIFWDynamicMethodInfo);
                                }
                                // If mini asset att
                                else
                                {
                                    object refValue;
                                    refMiniAsset.GetDynamicPropertyValue(arrMiniAssets[i], out refValue);
                                    refMiniAsset = refValue as IFWExternalAssetRestResourceWrapper;
                                }
                            }
                        }
                        return refMiniAsset;
                    }
                    catch (IFWExternalAssetException)
                    {
                        // Asset exceptions propagate to the caller, while any other failure is
                        // logged and ends in the null return below.
                        throw;
                    }
                    catch (Exception refException)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error during external asset instance creation !", refException);
                    }
                }
                else
                {
                    // Also thrown when the descriptor has no Resources dictionary at all.
                    throw new IFWExternalAssetException("Interface Asset '" + arrMiniAssets[0] + "' not found in IFD file");
                }
            }
            return null;
        }

        public static void InvokeAsyncRestRequest(IFWAsyncRestRequestContext requestContext)
        {
            // Resources sharing a descriptor share one queue and one worker, so their async calls
            // run one at a time in submission order.
            int nDescriptorIdentifier = requestContext.Resource.Protocol.Descriptor.GetHashCode();

            var refAsyncCollection = s_lstAsyncRequestContexts.GetOrAdd(nDescriptorIdentifier, id => new IFWObservableCollection<IFWAsyncRestRequestContext>());
            lock (refAsyncCollection)
            {
                refAsyncCollection.Add(requestContext);
            }
            lock (s_refAsyncRequestThread)
            {
                // A new key gets a freshly started thread; an existing key keeps its thread if
                // alive or gets a new one. The surrounding lock keeps two concurrent submitters
                // from both running the create factory and starting two threads for one key.
                s_refAsyncRequestThread.AddOrUpdate(nDescriptorIdentifier, (id) => CreateAsyncRequestThreadDelegate(id), (id, thread) => UpdateAsyncRequestThreadDelegate(id, thread));
            }

        }

        public static void CancelAsyncRestRequest(IFWAsyncRestRequestContext request)
        {
            int descriptorIdentifier = request.Resource.Protocol.Descriptor.GetHashCode();
            IFWObservableCollection<IFWAsyncRestRequestContext> lstAsyncRequestsQueue;
            if (s_lstAsyncRequestContexts.TryGetValue(descriptorIdentifier, out lstAsyncRequestsQueue))
            {
                lock (lstAsyncRequestsQueue)
                {
                    // Has no effect once the worker has removed the context; the worker's own
                    // Remove check then decides whether it still runs.
                    lstAsyncRequestsQueue.Remove(request);
                }
            }
        }

        private static Thread UpdateAsyncRequestThreadDelegate(int descriptorId, Thread oldThread)
        {
            if (oldThread.IsAlive)
                return oldThread;
            else
            {
                IFWLoggerHelper.WriteDebugEntry(null, "Update thread for async REST request. (descriptor id = '" + descriptorId + "')", IFWLogPriority.High);
                return CreateAsyncRequestThreadDelegate(descriptorId);
            }
        }

        private static Thread CreateAsyncRequestThreadDelegate(int descriptorId)
        {
            IFWLoggerHelper.WriteDebugEntry(null, "Create thread for async REST request. (descriptor id = '" + descriptorId + "')", IFWLogPriority.High);
            Thread refAsyncRequestThread = new Thread(AsyncRequestThreadDelegate) { Priority = ThreadPriority.Normal, IsBackground = true };
            refAsyncRequestThread.Start(descriptorId);
            return refAsyncRequestThread;
        }

        /// <summary>
        /// Runs forever on a background thread, taking one context at a time for the descriptor key
        /// passed in param.
        /// </summary>
        protected static void AsyncRequestThreadDelegate(object param)
        {
            int descriptorId = (int)param;

            IFWObservableCollection<IFWAsyncRestRequestContext> requestContexts =
                s_lstAsyncRequestContexts.GetOrAdd(descriptorId,
                                                   id => new IFWObservableCollection<IFWAsyncRestRequestContext>());

            var waitEvent = s_waitEvents.GetOrAdd(descriptorId, id => new ManualResetEventSlim());

            // Wakes the loop on additions only; removals by cancellation need no wake-up because
            // the loop rechecks the collection.
            requestContexts.CollectionItemsChanged += delegate(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
            {
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    waitEvent.Set();
                }
            };

            while (true)
            {
                lock (requestContexts)
                {
                    // Covers items queued before this handler was attached or left over after the
                    // previous iteration, since the event is reset after each wait.
                    if (requestContexts.Count > 0)
                    {
                        waitEvent.Set();
                    }
                }

                waitEvent.Wait();
                // Reset happens right after waking, so an Add arriving later sets the event again
                // and is not lost.
                waitEvent.Reset();

                IFWAsyncRestRequestContext requestContext;
                lock (requestContexts)
                {
                    // Head of the collection is read but left in place, so CancelAsyncRestRequest
                    // can still remove it during the delay below.
                    requestContext = requestContexts.FirstOrDefault();
                }

                if (requestContext != null)
                {
                    if (requestContext.Delay > 0)
                    {
                        // Delay is in milliseconds, as Thread.Sleep takes it; zero or negative
                        // values skip the sleep.
                        Thread.Sleep(requestContext.Delay);
                    }
                    lock (requestContexts)
                    {
                        // Remove fails when the context was cancelled meanwhile, and the loop then
                        // goes back to waiting without running it.
                        if (!requestContexts.Remove(requestContext))
                        {
                            continue;
                        }
                    }
                    // Runs outside the lock so new requests can be queued while the REST call is
                    // in progress.
                    requestContext.Resource.InvokeRestMethod(requestContext);
                }

            }
        }
    }

    //Class to manage async requests
    public class IFWAsyncRestRequestContext
    {
        /// <summary>
        /// Milliseconds the worker sleeps before running this request.
        /// </summary>
        public int Delay;
        public IFWExternalAssetRestResourceWrapper Resource;
        public IRequest Request;
        public IMethod Method;
        public string MethodName;
        public string ResultName;
        public IFWTypeDescriptor ResultType;
        public Dictionary<string, object> Parameters;

        /// <summary>
        /// Stores its arguments as given; the worker uses Resource and Delay and hands the whole
        /// context to InvokeRestMethod.
        /// </summary>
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
    }
}
