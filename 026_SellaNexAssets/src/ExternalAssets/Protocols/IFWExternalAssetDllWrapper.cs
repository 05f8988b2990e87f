/*
 * Exposes an object loaded from a dll through the framework's dynamic object model, so its
 * properties, methods and events can be used by name. Members are found lazily by reflection on
 * the instance's runtime type, registered as dynamic members, and their System.Reflection info is
 * stored under the "Infos" metadata key for later calls. Property values are cached in the base
 * class's name-to-value map, with referencable values reference-counted as they enter and leave
 * it. The cache is refreshed by PropertyChanged notifications, or, for objects without them, on
 * each read and after each method call. Events from the wrapped object arrive through the shared
 * common event broker and are re-raised as bubbling tree events on the main thread; Dispose undoes
 * the subscriptions and calls the object's own Dispose method when it has one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols.Dll;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;


namespace SellaNex.Assets.ExternalAssets.Protocols
{
    /// <summary>
    /// The IConvertible members let framework conversions unwrap the instance, but only when the
    /// requested type matches the instance's runtime type; any other conversion yields a default
    /// value.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "IFWExternalAssetDllWrapper", DefaultContractType = typeof(IIFWContract))]
    [System.ComponentModel.TypeConverter(typeof(IFWExternalAssetDllWrapperTypeConverter))]
    public class IFWExternalAssetDllWrapper : IFWAbstractExternalObjectWrapper, System.IConvertible
    {
        /// <summary>
        /// Metadata key under which the System.Reflection PropertyInfo, MethodInfo or EventInfo of
        /// a registered dynamic member is stored. Every lookup reads it back with `as`, so a
        /// missing or differently typed entry reads as null.
        /// </summary>
        private const string REFLECTION_INFO_METADATA = "Infos";
        /// <summary>
        /// Reserved property name: reading it returns the wrapped instance itself, and
        /// InitializeProperty accepts it even when the runtime type declares no property of that
        /// name.
        /// </summary>
        public const string WrappedObjectPropertyName = "WrappedObject";

        /// <summary>
        /// Application type
        /// </summary>
        private readonly Type m_refType;

        /// <summary>
        /// Returns the same instance as WrappedObject; GetPropertyValueFromInternalInstance
        /// compares a cached wrapper's This against the current property value to decide whether
        /// that wrapper is stale.
        /// </summary>
        public object This
        {
            get { return WrappedObject; }
        }

        #region constructors

        /// <summary>
        /// When instance is null, only a warning is logged and the constructor returns early.
        /// m_refType then stays null, no broker reference is taken and no handlers are attached,
        /// and Dispose tests m_refType to skip the matching unsubscribe and release.
        /// </summary>
        public IFWExternalAssetDllWrapper(IFWTypeDescriptor wrappedObjectType, object instance, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator)
            : base(wrappedObjectType, instance, protocol, servicesLocator)
        {
            if (instance == null)
            {
                IFWLoggerHelper.WriteWarningEntry(servicesLocator, "Wrapped dll object is null.", IFWLogPriority.Low);
                return;
            }

            // Takes a reference on the shared broker. Dispose releases it once, under the same
            // non-null m_refType condition, so each add is paired with one release.
            IFWEventBroker.CommonEventBroker.AddReference();

            // HandleEvent receives common events from every source and keeps only those whose
            // source is this wrapped instance.
            IFWEventBroker.CommonEventBroker.CommonEvent += HandleEvent;

            // Every later reflection lookup for properties, methods, events and Dispose is made on
            // this runtime type.
            m_refType = instance.GetType();

            // Only instances implementing INotifyPropertyChanged get a handler. For other
            // instances the cache is refreshed on read in GetDynamicPropertyValue and announced
            // after each InvokeDynamicMethod call.
            AttachToPropertyChanged(WrappedObject);

            // bind common events (the IFWWrapper supports anything, being source or being listener, even when it is not declared as a Domaincomponent)
            DiscoverEvents();
        }

        #endregion

        #region AbstractWrapper

        /// <summary>
        /// Teardown runs in this order: leave the broker, release the cached values and drop the
        /// map, detach PropertyChanged, call the object's Dispose by reflection, and finally run
        /// base.Dispose. An exception from the object's Dispose is logged and swallowed, so
        /// base.Dispose still runs.
        /// </summary>
        public override void Dispose()
        {
            // common asset must be disposed after all others assets disposal
            if (IFWEventBroker.CommonEventBroker != null && m_refType != null)
            {
                IFWEventBroker.CommonEventBroker.CommonEvent -= HandleEvent;
                // Detach this asset as listener for common event before it is being disposed
                IFWEventBroker.CommonEventBroker.DetachHandlersFrom(WrappedObject);
                IFWEventBroker.CommonEventBroker.Release();
            }

            if (m_mapDynamicPropertyNameToValue != null)
            {
                lock (m_mapDynamicPropertyNameToValue)
                {
                    // The test is repeated inside the lock, so a map cleared and nulled by a
                    // concurrent Dispose between the outer test and taking the lock is not touched
                    // again.
                    if (m_mapDynamicPropertyNameToValue != null)
                    {
                        // Each cached referencable value gained one reference when it was stored,
                        // so one RemoveReference per entry balances it. The map is then set to
                        // null, and the other methods test for null before using it.
                        foreach (var wRef in m_mapDynamicPropertyNameToValue.Values)
                            if (wRef is IIFWReferencable)
                                (wRef as IIFWReferencable).RemoveReference();
                        m_mapDynamicPropertyNameToValue.Clear();
                        m_mapDynamicPropertyNameToValue = null;
                    }
                }
            }

            // Runs after the map is gone, so a late PropertyChanged that still arrives finds a
            // null map and does nothing.
            DetachToPropertyChanged(WrappedObject);

            // Call Dispose if exists on object
            {
                // try to wrap dispose
                var methodInfo = m_refType != null ? m_refType.GetMethod("Dispose") : null;
                // Invoke is called with a null argument array, which suits a parameterless
                // Dispose. Whatever it throws is only logged.
                if (methodInfo != null)
                {
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Calling Dispose on " + m_refType);

                    try
                    {
                        methodInfo.Invoke(WrappedObject, null);

                    }
                    catch (System.Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error calling Dispose on " + m_refType, ex);
                    }
                }

                // Runs last, after the wrapped object has been disposed and every subscription
                // removed.
                base.Dispose();
            }
        }

        /// <summary>
        /// Resolves the dynamic property, registering it from reflection on first use, then checks
        /// for a setter, converts the value to the runtime property type and sets it by reflection.
        /// Every failure returns false after logging a warning or an error. The cache is not
        /// written here; it is refreshed by OnPropertyChanged or by the next read of a
        /// non-notifying object.
        /// </summary>
        public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            if (WrappedObject == null)
                return false;

            var propertyInfo = GetPropertyByName(strPropertyName);
            if (propertyInfo == null)
            {
                // Passing false registers the property without reading its current value into the
                // cache; the null type makes InitializeProperty take the type from reflection.
                propertyInfo = InitializeProperty(strPropertyName, null, false);
                if (propertyInfo == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Can't set property " + strPropertyName);
                    return false;
                }
            }

            // HasSetMethod comes from registration: either the descriptor's flag or whether the
            // runtime property has a public setter.
            if (!propertyInfo.HasSetMethod)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No setter for property " + strPropertyName);
                return false;
            }

            var infosPropertyInfo = propertyInfo.Metadatas[REFLECTION_INFO_METADATA] as PropertyInfo;
            if (infosPropertyInfo != null)
            {
                try
                {
                    // For enum targets the value is first turned into a string, so ConvertToType
                    // receives a name or number text; for example an int 2 becomes "2". A null
                    // value makes ToString throw, which the catch below turns into false.
                    if (infosPropertyInfo.PropertyType.IsEnum)
                        refValue = refValue.ToString();

                    object convertedValue =
                        IFWReflection.ConvertToType(infosPropertyInfo.PropertyType, refValue);

                    infosPropertyInfo.SetValue(WrappedObject, convertedValue, null);
                    // The change is announced on the calling thread here, whereas
                    // OnPropertyChanged marshals its notification to the main thread.
                    RaiseDynamicPropertyValueChanged(strPropertyName);

                    return true;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error setting property " + strPropertyName, ex);
                    return false;
                }
            }
            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No infos found for property " + strPropertyName);
            return false;
        }

        /// <summary>
        /// Resolves the name in this order: the reserved WrappedObject name, a registered dynamic
        /// property, a property registered now from reflection, and finally a method of that name
        /// invoked without parameters. A property's value is returned from the cache rather than
        /// read directly; for objects that do not raise PropertyChanged, the cached entry is
        /// refreshed on each read.
        /// </summary>
        public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
            refValue = null;

            if (WrappedObject == null) 
                return false;
            if (strPropertyName == WrappedObjectPropertyName)
            {
                refValue = WrappedObject;
                return true;
            }

            IFWDynamicPropertyInfo propertyInfo = GetPropertyByName(strPropertyName);
            if (propertyInfo == null)
            {
                // Property undeclared...
                propertyInfo = InitializeProperty(strPropertyName);
                // InitializeProperty, with its default arguments, also reads and caches the value.
                // When no such property exists the name is tried as a method; any exception from
                // finding or invoking it yields false.
                if (propertyInfo == null)
                {
                    try
                    {
                        refValue = InvokeDynamicMethod(strPropertyName, null);
                        return true;
                    }
                    catch
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No declared property for " + strPropertyName);
                        refValue = null;
                        return false;
                    }
                }
            }

            // A property registered from a descriptor can declare no getter even when the runtime
            // property has one; the descriptor flag wins here.
            if (!propertyInfo.HasGetMethod)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No getter for property " + strPropertyName);
                return false;
            }

            var infosPropertyInfo = propertyInfo.Metadatas[REFLECTION_INFO_METADATA] as PropertyInfo;
            if (infosPropertyInfo == null)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Property info can't be found for the property called " + strPropertyName);
                return false;
            }
            
            lock (m_mapDynamicPropertyNameToValue)
            {
                if (m_mapDynamicPropertyNameToValue != null
                    && m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out refValue))
                {                
                    // Objects without PropertyChanged cannot keep the cache current, so the value
                    // is re-read and re-wrapped on every get. The comparison is by reference, and
                    // boxed primitives come back as new boxes, so they are replaced on every read.
                    // On a change the old value loses a reference, the new one gains one, and the
                    // map entry is swapped.
                    if (!WrappedObject.GetType().IsInheritingType(typeof (INotifyPropertyChanged)))
                    {
                        var tmpValue = GetPropertyValueFromInternalInstance(infosPropertyInfo);
                        if (tmpValue != refValue)
                        {
                            if (refValue is IIFWReferencable)
                                (refValue as IIFWReferencable).RemoveReference();

                            if (tmpValue is IIFWReferencable)
                                (tmpValue as IIFWReferencable).AddReference();

                            m_mapDynamicPropertyNameToValue[strPropertyName] = tmpValue;
                            refValue = tmpValue;
                        }
                    }
                    
                    return true;
                }
            }
            
            // Reached when the property is registered but nothing is cached under its name, for
            // example after it was first registered by SetDynamicPropertyValue, which skips the
            // value initialization.
            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Property value can't be found for the property called " + strPropertyName);
            return false;
        }

        /// <summary>
        /// Events are normally registered by DiscoverEvents in the constructor; this covers names
        /// not registered yet. The dynamic lookup ignores case but GetEvent needs the exact name,
        /// and an unknown name throws. A new event is registered as a bubbling tree event, with its
        /// EventInfo kept under Infos.
        /// </summary>
        public override void BindToDynamicEvent(string strEventName, Delegate dlgHandler)
        {
            var dynamicEventInfo = GetEventByName(strEventName);
            if (dynamicEventInfo == null)
            {
                var eventInfo = m_refType.GetEvent(strEventName);
                if (eventInfo == null)
                {
                    throw new Exception("Undefined dynamic event " + strEventName + "!");
                }
                dynamicEventInfo = RegisterDynamicEvent(new IFWTreeEvent(strEventName, IFWRoutingMode.Bubbling), typeof(IFWTreeEventHandler));

                dynamicEventInfo.Metadatas[REFLECTION_INFO_METADATA] = eventInfo;
            }
            base.BindToDynamicEvent(strEventName, dlgHandler);
        }

        /// <summary>
        /// Finds the method by case-insensitive name among the registered ones, or else resolves it
        /// by reflection (exact name, then first letter capitalized) and registers it. The
        /// parameter dictionary is converted by ConvertParameters, and the call is timed and
        /// logged. For objects without PropertyChanged, a change notification is then simulated for
        /// every cached property.
        /// </summary>
        public override object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
        {
            if (WrappedObject == null)
                return null;

            var dynamicMethodInfo =
                DynamicMethods.Where(item => item.Name.ToLowerInvariant() == strMethodName.ToLowerInvariant()).
                    FirstOrDefault();

            if (dynamicMethodInfo == null)
            {
                var methodInfo = GetInternalMethodInfo(strMethodName);
                if (methodInfo == null)
                {
                    throw new Exception("Undefined dynamic method " + strMethodName);
                }
                dynamicMethodInfo = RegisterDynamicMethod(methodInfo.Name, IFWReflection.GetMethodInfo(methodInfo));
            }

            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Invoking method " + strMethodName);

            // RegisterDynamicMethod stores a MethodInfo under Infos only when it can resolve one,
            // so a method registered without it fails here.
            var infosMethodInfo = dynamicMethodInfo.Metadatas[REFLECTION_INFO_METADATA] as MethodInfo;
            if (infosMethodInfo == null)
            {
                throw new Exception("Undefined dynamic method " + strMethodName);
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // MethodInfo.Invoke wraps any exception thrown by the method in a
            // TargetInvocationException, which propagates to the caller.
            var result = infosMethodInfo.Invoke(WrappedObject, dynamicMethodInfo.ConvertParameters(dicParameters));
            stopWatch.Stop();

            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Invoking Method  " + dynamicMethodInfo.Name + " took " + stopWatch.ElapsedMilliseconds + " ms.");

            var bNotifiesPropertyChanged = m_refType.IsInheritingType(typeof(INotifyPropertyChanged));
            if (!bNotifiesPropertyChanged && m_mapDynamicPropertyNameToValue != null)
            {
                // The key snapshot keeps the loop independent of OnPropertyChanged, which writes
                // into the map for each name.
                var propertyNames = new List<string>(m_mapDynamicPropertyNameToValue.Keys);

                foreach (var propertyName in propertyNames)
                {
                    // Each call re-reads and re-wraps that property, adjusts reference counts and
                    // queues a main-thread notification. With three cached properties, three
                    // notifications are queued even if none changed.
                    OnPropertyChanged(WrappedObject, new PropertyChangedEventArgs(propertyName));
                }
            }

            return result;
        }

        /// <summary>
        /// Falls back to an exact-case public method on the runtime type, with no capitalized retry
        /// unlike GetInternalMethodInfo, registers it, and throws when none exists.
        /// </summary>
        public override IFWDynamicMethodInfo GetMethodByName(string strMethodName)
        {
            var dynamicMethodInfo = base.GetMethodByName(strMethodName);
            if (dynamicMethodInfo == null)
            {
                var methodInfo = m_refType.GetMethod(strMethodName);
                if (methodInfo == null)
                {
                    throw new Exception("Undefined dynamic method " + strMethodName);
                }
                dynamicMethodInfo = RegisterDynamicMethod(strMethodName, IFWReflection.GetMethodInfo(methodInfo));
            }
            return dynamicMethodInfo;
        }

        /// <summary>
        /// Events are only ever raised on the main thread through the invocation service. Without
        /// that service the event is dropped with a warning and never raised synchronously.
        /// </summary>
        public override void RaiseDynamicEvent(string strDynamicEventName, IFWTreeEventArgs refDynamicEventArgs)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWInvokationService>())
            {
                var invoker = ServicesLocator.Resolve<IIFWInvokationService>();
                if (invoker != null)
                {
                    invoker.InvokeOnMainThread(() => base.RaiseDynamicEvent(strDynamicEventName, refDynamicEventArgs));
                    return;
                }
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator,"Cannot raise event because there is no invocation service !");
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Cannot raise event because there is no invocation service !");
            }
        }

        /// <summary>
        /// Prefers the System.Reflection method carried by an IFWTypeMethodInfo and otherwise looks
        /// the name up on the runtime type. When neither yields a method, no Infos metadata is
        /// stored and InvokeDynamicMethod later throws for that name.
        /// </summary>
        public override IFWDynamicMethodInfo RegisterDynamicMethod(string strMethodName, IFWMethodInfo refMethodInfos)
        {
            var dynamicMethodInfo = base.RegisterDynamicMethod(strMethodName, refMethodInfos);

            MethodInfo systemMethodInfo;
            var typeMethodInfo = refMethodInfos as IFWTypeMethodInfo;
            if (typeMethodInfo != null)
                systemMethodInfo = typeMethodInfo.SystemInfo;
            else
                systemMethodInfo = GetInternalMethodInfo(strMethodName);

            if (systemMethodInfo != null)
                dynamicMethodInfo.Metadatas[REFLECTION_INFO_METADATA] = systemMethodInfo;

            return dynamicMethodInfo;
        }

        #endregion

        #region private API

        /// <summary>
        /// Attaches through the runtime PropertyChanged event found by reflection. It is called
        /// only from the constructor, after the null instance case has returned.
        /// </summary>
        private void AttachToPropertyChanged(object mRefInstance)
        {
            if (mRefInstance.GetType().IsInheritingType(typeof(INotifyPropertyChanged)))
            {
                var eventInfo = mRefInstance.GetType().GetEvent("PropertyChanged");
                eventInfo.AddEventHandler(mRefInstance, new PropertyChangedEventHandler(OnPropertyChanged));
            }
        }

        /// <summary>
        /// Removal works with a freshly built delegate because delegate equality compares target
        /// and method, so it matches the one added in AttachToPropertyChanged.
        /// </summary>
        private void DetachToPropertyChanged(object mRefInstance)
        {
            if (mRefInstance == null)
                return;

            if (mRefInstance.GetType().IsInheritingType(typeof(INotifyPropertyChanged)))
            {
                var eventInfo = mRefInstance.GetType().GetEvent("PropertyChanged");
                eventInfo.RemoveEventHandler(mRefInstance, new PropertyChangedEventHandler(OnPropertyChanged));
            }
        }

        /// <summary>
        /// Only names already in the cache are handled; others are ignored. The new value is read,
        /// wrapped and stored, and it gains a reference before the old one loses its own, so a
        /// value that did not change never drops to zero in between. The notification is queued to
        /// the main thread and skipped if the wrapper has been disposed by then. A locator without
        /// an invocation service throws; a null locator updates the cache silently.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            object oldValue;
            lock (m_mapDynamicPropertyNameToValue)
            {
                if (m_mapDynamicPropertyNameToValue != null 
                    && m_mapDynamicPropertyNameToValue.TryGetValue(e.PropertyName, out oldValue))
                {
                    var newValue = GetPropertyValueFromInternalInstance(e.PropertyName);
                    m_mapDynamicPropertyNameToValue[e.PropertyName] = newValue;

                    if (newValue is IIFWReferencable)
                        (newValue as IIFWReferencable).AddReference();

                    if (oldValue is IIFWReferencable)
                        (oldValue as IIFWReferencable).RemoveReference();

                    if (ServicesLocator != null)
                    {
                        if (!ServicesLocator.HasService<IIFWInvokationService>())
                            throw new InvalidOperationException("Can't raise dynamic property from external asset, you must add an IIFWInvokationService !");

                        var invoker = ServicesLocator.Resolve<IIFWInvokationService>();

                        invoker.InvokeOnMainThread(() =>
                        {
                            if(HasBeenDisposed)
                                return;

                            RaiseDynamicPropertyValueChanged(e.PropertyName);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive match on the registered dynamic properties; the first match wins.
        /// </summary>
        private IFWDynamicPropertyInfo GetPropertyByName(string propertyName)
        {
            return
                DynamicProperties.Where(
                    propertyInfo => propertyInfo.Name.ToLowerInvariant() == propertyName.ToLowerInvariant()).
                    FirstOrDefault();
        }

        /// <summary>
        /// Tries the exact public property name, then the name with its first letter uppercased;
        /// for example "count" falls back to "Count".
        /// </summary>
        private PropertyInfo GetInternalPropertyInfo(string propertyName)
        {
            var internalPropertyInfo = m_refType.GetProperty(propertyName);
            if (internalPropertyInfo == null)
            {
                internalPropertyInfo = m_refType.GetProperty(propertyName.Substring(0, 1).ToUpperInvariant() + propertyName.Substring(1));
            }
            return internalPropertyInfo;
        }

        /// <summary>
        /// Same two-step lookup as for properties, used for methods: "start" falls back to "Start".
        /// </summary>
        private MethodInfo GetInternalMethodInfo(string methodName)
        {
            var internalMethodInfo = m_refType.GetMethod(methodName);
            if (internalMethodInfo == null)
            {
                internalMethodInfo = m_refType.GetMethod(methodName.Substring(0, 1).ToUpperInvariant() + methodName.Substring(1));
            }
            return internalMethodInfo;
        }

        /// <summary>
        /// Case-insensitive match on the registered dynamic events; the first match wins.
        /// </summary>
        private IFWDynamicEventInfo GetEventByName(string eventName)
        {
            return
                DynamicEvents.Where(
                    eventInfo => eventInfo.Name.ToLowerInvariant() == eventName.ToLowerInvariant()).
                    FirstOrDefault();
        }

        /// <summary>
        /// Update a list
        /// </summary>
        /// <param name="dataSource">the data source to update</param>
        /// <param name="propertyName">the interface property name</param>
        /// <param name="newListValue">Optionnal : the new list value</param>
        protected void UpdateList(IFWSimpleDataSourceVM dataSource, string propertyName,
                                      IEnumerable newListValue = null)
        {
            // Without an explicit list, the value is read through the property's registered Infos
            // PropertyInfo, so the property must already be registered. The data source is cleared
            // first, so a null list leaves it empty.
            if (WrappedObject == null) 
                return;

            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Updating list " + propertyName);
            if (newListValue == null)
            {
                var propertyInfo = GetPropertyByName(propertyName);
                var unionPropertyInfo = propertyInfo.Metadatas[REFLECTION_INFO_METADATA] as PropertyInfo;
                newListValue = unionPropertyInfo.GetValue(WrappedObject, null) as IEnumerable;
            }


            var dataSourceCollection = dataSource.Items;
            dataSourceCollection.Clear();

            if (newListValue != null)
            {                
                foreach (var item in newListValue)
                {
                    // Each item is wrapped according to its own runtime type, so a mixed list
                    // produces wrappers of different types.
                    dataSourceCollection.Add(Protocol.CreateObjectWrapper((IFWTypeDescriptor)item.GetType(), item));
                }
            }
        }

        #endregion

        #region event management

        /// <summary>
        /// Acts only on events whose source is this exact instance (reference comparison) and whose
        /// name matches a registered dynamic event with the same case. Every readable property of
        /// each parameter deriving from EventArgs is copied into the argument dictionary; other
        /// parameters are not passed on. The event is then raised on the main thread through
        /// RaiseDynamicEvent.
        /// </summary>
        private void HandleEvent(object source, IFWCommonEventArgs e)
        {
            if (WrappedObject == null) 
                return;

            if (source == WrappedObject)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, source + " fired: " + e.ToString());

                var dynamicEventInfo =
                    DynamicEvents.Where(item => item.Name == e.EventInfo.Name).FirstOrDefault();
                if (dynamicEventInfo != null)
                {
                    // Read with `as`, so a missing entry gives a null tree event in the raised
                    // arguments.
                    var treeEvent = dynamicEventInfo.Metadatas["TreeEvent"] as IFWTreeEvent;

                    var args = new Dictionary<string, object>();
                    foreach (var param in e.Parameters)
                    {
                        if (param.Value != null && param.ParameterType.IsInheritingType(typeof(EventArgs)))
                        {
                            // Reflection of all properties of EventArgs (SelectionChangedEventArgs for example)
                            var properties = IFWReflection.ListAllProperties(param.Value);
                            foreach (var propertyInfo in properties)
                            {
                                if (propertyInfo.HasGetMethod)
                                {
                                    var value = propertyInfo.SystemInfo.GetValue(param.Value, null);

                                    // Non-primitive, non-null values are wrapped so listeners
                                    // receive dynamic objects; primitives pass through unchanged.
                                    if (!propertyInfo.Type.CheckIsPrimitive() && value != null)
                                        value = Protocol.CreateObjectWrapper(propertyInfo.Type, value);

                                    // Properties with the same name overwrite each other: if two
                                    // EventArgs parameters both expose Handled, the last one read
                                    // wins.
                                    args[propertyInfo.Name] = value;
                                }
                            }
                        }
                    }
                    RaiseDynamicEvent(e.EventInfo.Name,
                                      new IFWDynamicTreeEventArgs(treeEvent, this, args));
                }
            }
        }

        /// <summary>
        /// Subscribes the broker to every event of the wrapped instance, then registers each public
        /// event as a bubbling tree event. PropertyChanged is left out because
        /// AttachToPropertyChanged handles it separately.
        /// </summary>
        protected void DiscoverEvents()
        {
            IFWEventBroker.CommonEventBroker.SubscribeAll(ServicesLocator, this.WrappedObject);

            // register all public dynamic events from the reflection
            var refSystemEvents = m_refType.GetEvents();

            foreach (var refSystemEvent in refSystemEvents)
            {
                if (refSystemEvent.Name != nameof(PropertyChanged))
                {
                    RegisterDynamicEvent(new IFWTreeEvent(refSystemEvent.Name, IFWRoutingMode.Bubbling), typeof(IFWTreeEventHandler));
                }
            }
        }

        #endregion

        /// <summary>
        /// Resolves the runtime property; the reserved WrappedObject name is accepted without one.
        /// The type comes from the argument or from reflection. If the dynamic descriptor declares
        /// the property, its getter and setter flags, default value and Composer metadata are used;
        /// otherwise the flags reflect which public accessors exist. With bInitializeValue, the
        /// value is then cached.
        /// </summary>
        protected IFWDynamicPropertyInfo InitializeProperty(string strPropertyName, IFWTypeDescriptor refPropertyType = null, bool bInitializeValue = true)
        {
            var internalPropertyInfo = GetInternalPropertyInfo(strPropertyName);

            if (internalPropertyInfo == null && strPropertyName != WrappedObjectPropertyName)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No declared property for " + strPropertyName);
                return null;
            }
            IFWTypeDescriptor propertyType = refPropertyType ?? (IFWTypeDescriptor)internalPropertyInfo.PropertyType;

            IFWDynamicPropertyInfo dynamicPropertyInfo;

            var customObjectDescriptor = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
            if (customObjectDescriptor != null && customObjectDescriptor.GetPropertyInfo(strPropertyName) != null)
            {
                var infos = customObjectDescriptor.GetPropertyInfo(strPropertyName);
                dynamicPropertyInfo = RegisterDynamicProperty(strPropertyName, propertyType, null, infos.HasGetMethod, infos.HasSetMethod, infos.DefaultValue);
                dynamicPropertyInfo.Metadatas[REFLECTION_INFO_METADATA] = internalPropertyInfo;

                var composerInfo = infos.Metadatas["Composer"];
                dynamicPropertyInfo.RegisterMetadata("Composer", composerInfo);
            }
            else
            {
                dynamicPropertyInfo = RegisterDynamicProperty(strPropertyName, propertyType, null,
                    internalPropertyInfo.GetGetMethod(false) != null, internalPropertyInfo.GetSetMethod(false) != null, null);
                dynamicPropertyInfo.Metadatas[REFLECTION_INFO_METADATA] = internalPropertyInfo;
            }

            if (bInitializeValue && strPropertyName != WrappedObjectPropertyName)
            {
                object refValue = dynamicPropertyInfo.DefaultValue;
                // A non-empty default is written into the object and that default itself is
                // cached; for example "10" is pushed and cached as "10". An empty default counts
                // as absent, and the live value is read and wrapped instead.
                if (refValue != null && refValue.ToString().Length > 0)
                    IFWReflection.SetValueOfProperty(WrappedObject, strPropertyName, refValue);
                else
                    refValue = GetPropertyValueFromInternalInstance(internalPropertyInfo);

                // The reference added here as the value enters the cache is matched by
                // RemoveReference when the entry is replaced or when Dispose clears the map.
                if (refValue is IIFWReferencable)
                    (refValue as IIFWReferencable).AddReference();

                lock (m_mapDynamicPropertyNameToValue)
                {
                    if (m_mapDynamicPropertyNameToValue != null)
                    {
                        m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;
                    }
                }
            }

            return dynamicPropertyInfo;
        }

        /// <summary>
        /// Returns null when neither the exact nor the capitalized name resolves to a public
        /// property.
        /// </summary>
        protected object GetPropertyValueFromInternalInstance(string strPropertyName)
        {
            var pkRefPropertyInfo = GetInternalPropertyInfo(strPropertyName);
            if (pkRefPropertyInfo == null)
                return null;

            return GetPropertyValueFromInternalInstance(pkRefPropertyInfo);
        }

        /// <summary>
        /// Converts a raw value into what the dynamic model exposes: primitives as they are, enums
        /// as their name, collections as a collection wrapper, and other objects as object
        /// wrappers. The cached wrapper is reused when it still wraps the same instance. A null raw
        /// value gives null. No reference is added here; the caller does that when storing the
        /// result.
        /// </summary>
        protected object GetPropertyValueFromInternalInstance(PropertyInfo refPropertyInfo)
        {
            if (WrappedObject == null)
                return null;

            
            object objValue = null;
            // The raw value is read outside the lock; only the cache lookup is made under it.
            object refValue = refPropertyInfo.GetValue(WrappedObject, null);
            
            object refRefValue = null;
            lock (m_mapDynamicPropertyNameToValue)
            {
                if (m_mapDynamicPropertyNameToValue != null
                    && m_mapDynamicPropertyNameToValue.ContainsKey(refPropertyInfo.Name))
                {
                    refRefValue = m_mapDynamicPropertyNameToValue[refPropertyInfo.Name];
                }
            }

            if (refValue != null)
            {
                IFWTypeDescriptor refTypeDescriptor = refValue.GetType();
                // A type declared in the dynamic descriptor overrides the runtime type when
                // choosing how to wrap.
                if (WrappedObjectType is IFWDynamicObjectTypeDescriptor)
                {
                    var propDescriptor = (WrappedObjectType as IFWDynamicObjectTypeDescriptor).GetPropertyInfo(refPropertyInfo.Name);
                    if (propDescriptor != null)
                        refTypeDescriptor = propDescriptor.Type;
                }

                if (refTypeDescriptor.CheckIsPrimitive())
                {
                    return refValue;
                }
                if (refTypeDescriptor.CheckIsEnum())
                {
                    // An enum value named Red is returned as the string "Red", matching
                    // SetDynamicPropertyValue, which converts enum input from text.
                    return refValue.ToString();
                }
                if (refTypeDescriptor.CheckIsCollection())
                {
                    // The cached collection wrapper is reused only if it wraps this same instance
                    // and that instance raises collection change notifications; a collection that
                    // cannot report its changes is rewrapped on every read.
                    var wrapperCollection = refRefValue as IFWExternalDllCollectionWrapper;
                    if (wrapperCollection != null
                        && wrapperCollection.WrappedObject == refValue
                        && refValue is System.Collections.Specialized.INotifyCollectionChanged)
                    {
                        return wrapperCollection;
                    }

                    // Rebuild wrapper...
                    return Protocol.CreateObjectWrapper(refTypeDescriptor, refValue);
                }

                if (refRefValue != null)
                {
                    var refRefWrapper = refRefValue as IFWExternalAssetDllWrapper;
                    // A cached value that is not an IFWExternalAssetDllWrapper is reused as it is;
                    // only a dll wrapper around a different instance is replaced.
                    if (refRefWrapper != null && refRefWrapper.This != refValue)
                    {
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Value changed : wrapping " + refPropertyInfo.Name +
                                     " as new ExternalAssetInstance");
                        objValue = Protocol.CreateObjectWrapper(refTypeDescriptor, refValue);
                    }
                    else
                        objValue = refRefValue;
                }
                else
                {
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "New value : wrapping " + refPropertyInfo.Name + " as ExternalAssetInstance");
                    objValue = Protocol.CreateObjectWrapper(refTypeDescriptor, refValue);
                }
            }

            return objValue;
        }

        #region IFWDynamicObject

        /// <summary>
        /// Runs only for dynamic descriptors, in three passes. Properties are registered with the
        /// descriptor's type and their values cached. Methods must exist on the runtime type and
        /// keep their Composer metadata. Events carrying Composer metadata must already be
        /// registered by DiscoverEvents. A property or method failure is logged and rethrown,
        /// stopping initialization; a missing event only produces a warning.
        /// </summary>
        public override void InitializeWrapperFromTypeDescriptor()
        {
            var customObjectDescriptor = WrappedObjectType as IFWDynamicObjectTypeDescriptor;

            if (customObjectDescriptor == null)
                return;

            foreach (var propertyInfo in customObjectDescriptor.Properties)
            {
                try
                {
                    InitializeProperty(propertyInfo.Name, propertyInfo.Type);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator,"Cannot initialize property " + propertyInfo.Name, ex);
                    throw;
                }
            }

            foreach (IFWMethodInfo methodInfo in customObjectDescriptor.Methods)
            {               
                try
                {
                    var currentMethodInfo = GetInternalMethodInfo(methodInfo.Name);
                    if (currentMethodInfo == null)
                    {
                        // Existence is checked with the capitalizing lookup, but the method is
                        // registered under the descriptor's name and with the descriptor's method
                        // info.
                        throw new Exception("Undefined dynamic method " + methodInfo.Name);
                    }
                    var dynamicMethodInfo = RegisterDynamicMethod(methodInfo.Name, methodInfo);
                    var composerInfo = methodInfo.GetMetadata("Composer") as IFWComposerInfo;
                    if (composerInfo != null)
                    {
                        dynamicMethodInfo.RegisterMetadata("Composer", composerInfo);
                    }
                }
                catch(Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot initialize method " + methodInfo.Name, ex);
                    throw;
                }
            }
            foreach (var descriptorEvent in customObjectDescriptor.Events)
            {
                var composerInfo = descriptorEvent.GetMetadata("Composer") as IFWComposerInfo;
                if (composerInfo != null)
                {
                    var dynamicEventInfo =
                        DynamicEvents.Where(info => info.Name.ToLowerInvariant() == descriptorEvent.Name.ToLowerInvariant()).
                            FirstOrDefault();
                    if (dynamicEventInfo != null)
                    {
                        dynamicEventInfo.RegisterMetadata("Composer", composerInfo);

                        if (descriptorEvent.Arguments != null)
                        {
                            foreach (var descriptorArgument in descriptorEvent.Arguments)
                            {
                                IFWComposerInfo composerArgs = descriptorArgument.GetMetadata("Composer") as IFWComposerInfo;
                                if (composerArgs != null)
                                {
                                    var argument = dynamicEventInfo.Arguments != null ? dynamicEventInfo.Arguments.Where(info => info.Name.ToLowerInvariant() == descriptorArgument.Name.ToLowerInvariant()).FirstOrDefault() : null;
                                    if (argument != null)
                                    {
                                        argument.RegisterMetadata("Composer", composerArgs);
                                    }
                                    else
                                    {
                                        // A descriptor argument with Composer metadata that the
                                        // dynamic event lacks is added to it; arguments without
                                        // that metadata are skipped entirely.
                                        dynamicEventInfo.AddArgument(descriptorArgument);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "[Interface Asset - Dll] Event '" + descriptorEvent.Name + "' can't be found in the dll.", IFWLogPriority.Low);
                    }
                }
            }
        }

        #endregion

        #region IConvertible

        /// <summary>
        /// Each typed conversion succeeds only when the wrapped instance already has that type;
        /// there is no numeric widening. Wrapping a boxed int 5, ToInt32 returns 5 but ToInt64
        /// returns 0, because a boxed int is not a long.
        /// </summary>
        public TypeCode GetTypeCode() { return TypeCode.Object; }

        public bool ToBoolean(IFormatProvider provider) { return ConvertWrapperTo<bool>(provider); }

        public char ToChar(IFormatProvider provider) { return ConvertWrapperTo<char>(provider); }

        public sbyte ToSByte(IFormatProvider provider) { return ConvertWrapperTo<sbyte>(provider); }

        public byte ToByte(IFormatProvider provider) { return ConvertWrapperTo<byte>(provider); }

        public Int16 ToInt16(IFormatProvider provider) { return ConvertWrapperTo<Int16>(provider); }

        public UInt16 ToUInt16(IFormatProvider provider) { return ConvertWrapperTo<UInt16>(provider); }

        public Int32 ToInt32(IFormatProvider provider) { return ConvertWrapperTo<Int32>(provider); }

        public UInt32 ToUInt32(IFormatProvider provider) { return ConvertWrapperTo<UInt32>(provider); }

        public Int64 ToInt64(IFormatProvider provider) { return ConvertWrapperTo<Int64>(provider); }

        public UInt64 ToUInt64(IFormatProvider provider) { return ConvertWrapperTo<UInt64>(provider); }

        public Single ToSingle(IFormatProvider provider) { return ConvertWrapperTo<Single>(provider); }

        public Double ToDouble(IFormatProvider provider) { return ConvertWrapperTo<Double>(provider); }

        public Decimal ToDecimal(IFormatProvider provider) { return ConvertWrapperTo<Decimal>(provider); }

        public DateTime ToDateTime(IFormatProvider provider) { return ConvertWrapperTo<DateTime>(provider); }

        /// <summary>
        /// The wrapped object's own ToString is used; only without a wrapped object does it fall
        /// back to ConvertWrapperTo, which then gives null.
        /// </summary>
        public string ToString(IFormatProvider provider) {
            if (WrappedObject != null)
                return WrappedObject.ToString();

            return ConvertWrapperTo<string>(provider);
        }

        /// <summary>
        /// Requires an exact runtime type match, so asking for a base class or an interface of the
        /// instance returns null.
        /// </summary>
        public Object ToType(Type conversionType, IFormatProvider provider)
        {
            if (WrappedObject != null 
                && WrappedObject.GetType() == conversionType)
            {
                return WrappedObject;
            }

            return null;
        }

        /// <summary>
        /// A pure type test with a cast and no conversion; a null wrapped object fails the test and
        /// yields default(T).
        /// </summary>
        protected T ConvertWrapperTo<T>(IFormatProvider provider)
        {
            if (WrappedObject is T)
            {
                return (T)WrappedObject;
            }

            return default(T);
        }

        #endregion
    }
}
