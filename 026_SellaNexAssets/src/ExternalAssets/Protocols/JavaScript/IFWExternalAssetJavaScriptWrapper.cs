/*
 * Wraps an object that lives in a JavaScript engine, known only by the string id held as the
 * wrapped object, and exposes it as a dynamic object whose properties, methods and events are
 * registered from a dynamic type descriptor. Reads, writes and calls go through the context's
 * wrapper interface, keyed by that id. The context comes from the services locator, and replacing
 * it moves the property-change and trigger subscriptions to the new wrapper interface. Those
 * notifications arrive for every wrapped object, so the handlers first filter by sender id and
 * then raise the dynamic event or property change on the main thread through the invokation
 * service.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded;
using SellaNex.Common;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript
{
    [IFWDomainComponentDefinition(Name = "IFWExternalAssetJavaScriptWrapper", DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetJavaScriptWrapper : IFWAbstractExternalObjectWrapper
    {
        /// <summary>
        /// Backing field for Context; it stays null until a services locator supplies a context or
        /// one is assigned directly.
        /// </summary>
        protected IFWJavaScriptContext m_refContext;

        /// <summary>
        /// The setter acts only when the reference changes. It moves the subscriptions before
        /// raising the change notification, so listeners already see the wrapper attached to the
        /// new context.
        /// </summary>
        public IFWJavaScriptContext Context
        {
            get { return this.m_refContext; }
            set
            {
                IFWJavaScriptContext old = this.m_refContext;

                if (old != value)
                {
                    this.m_refContext = value;
                    this.HandleContextChanged(old, this.m_refContext);

                    this.NotifyPropertyChanged("Context");
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the old wrapper interface before subscribing to the new one, so the
        /// handlers stay attached to a single context. Either side may be null, as when Dispose
        /// clears the context.
        /// </summary>
        protected virtual void HandleContextChanged(IFWJavaScriptContext refOldValue, IFWJavaScriptContext refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.WrapperInterface.PropertyChanged -= this.OnJavascriptObjectPropertyChanged;
                refOldValue.WrapperInterface.TriggerDetected -= this.OnJavascriptTriggerDetected;
            }
            if (refNewValue != null)
            {
                refNewValue.WrapperInterface.PropertyChanged += this.OnJavascriptObjectPropertyChanged;
                refNewValue.WrapperInterface.TriggerDetected += this.OnJavascriptTriggerDetected;
            }
        }

        /// <summary>
        /// The script-side object id, or null when the wrapped object is not a string.
        /// </summary>
        protected string WrappedObjectId
        {
            get { return this.WrappedObject as string; }
        }

        /// <summary>
        /// Names already passed to ListenToJavascriptProperty, so each property is requested at
        /// most once per wrapper.
        /// </summary>
        private List<string> m_lstListenedProperties = new List<string>();

        public IFWExternalAssetJavaScriptWrapper(IFWTypeDescriptor wrappedObjectType, object wrappedObject, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator)
            : base(wrappedObjectType, wrappedObject, protocol, servicesLocator)
        {
        }

        /// <summary>
        /// A repeated call returns at once. Otherwise the script-side object is released first, and
        /// then clearing Context detaches both handlers through HandleContextChanged before the
        /// base dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (this.HasBeenDisposed)
                return;

            if (this.Context.WrapperInterface != null)
            {
                this.Context.WrapperInterface.DisposeJavascriptWrapper(this.WrappedObjectId);
            }
            this.Context = null;

            base.Dispose();
        }

        public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            // Once the protocol is disposed or no wrapper interface exists, the write is refused
            // and nothing crosses to the script.
            if (this.Protocol.HasBeenDisposed || this.Context.WrapperInterface == null)
            {
                refValue = null;
                return false;
            }

            // For dynamic descriptors the value is converted to the declared property type, and
            // encrypted data is unwrapped to its plain value before it is sent.
            if (this.WrappedObjectType is IFWDynamicObjectTypeDescriptor)
            {
                IFWPropertyInfo propInfo = ((IFWDynamicObjectTypeDescriptor)this.WrappedObjectType).GetPropertyInfo(strPropertyName);
                refValue = IFWReflection.ConvertToType(propInfo.Type, refValue);

                if (refValue is IIFWEncryptedData)
                {
                    refValue = ((IIFWEncryptedData)refValue).GetValue();
                }
            }

            var value = this.Context.WrapperInterface.SetJavascriptProperty(this.WrappedObjectId, strPropertyName, refValue);
            // The change is raised whatever the script side returns; that result becomes the
            // method's return value.
            this.RaiseDynamicPropertyValueChanged(strPropertyName);
            return value;
        }

        public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
            if (this.Protocol.HasBeenDisposed || this.Context.WrapperInterface == null)
            {
                refValue = null;
                return false;
            }

            // Stays null for non-dynamic descriptors, so the wrapper interface receives no target
            // type.
            IFWTypeDescriptor propertyType = null;
            if (this.WrappedObjectType is IFWDynamicObjectTypeDescriptor)
            {
                IFWPropertyInfo propInfo = ((IFWDynamicObjectTypeDescriptor)this.WrappedObjectType).GetPropertyInfo(strPropertyName);
                propertyType = propInfo.Type;
            }

            refValue = this.Context.WrapperInterface.GetJavascriptProperty(this.Protocol, this.WrappedObjectId, strPropertyName, propertyType);
            // Engine versions below 2 count as version 1. In that case a nested wrapper returned
            // by the read is forced to report all its properties as changed; otherwise it does so
            // only when the script object is an event emitter.
            var isJavaScriptEngineVersion1 = (((IFWExternalAssetJavaScriptProtocol)this.Protocol).JavascriptEngineVersion < 2);
            if (refValue is IFWExternalAssetJavaScriptArrayWrapper)
                ((IFWExternalAssetJavaScriptArrayWrapper)refValue).UpdateItems(isJavaScriptEngineVersion1);
            else if (refValue is IFWExternalAssetJavaScriptWrapper)
                ((IFWExternalAssetJavaScriptWrapper)refValue).Update(isJavaScriptEngineVersion1);

            // The first read of a name subscribes to it, so later script-side changes come back
            // through OnJavascriptObjectPropertyChanged.
            if (!this.m_lstListenedProperties.Contains(strPropertyName))
            {
                this.Context.WrapperInterface.ListenToJavascriptProperty(this.WrappedObjectId, strPropertyName);
                this.m_lstListenedProperties.Add(strPropertyName);
            }

            // A null script value is reported as false, even though refValue has been assigned.
            return (refValue != null);
        }

        public override object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
        {
            // Takes the first registered method with that name and throws if there is none. This
            // check and the parameter conversion run before the disposal check, so an unknown name
            // throws even after the protocol is disposed.
            var method = this.DynamicMethods.Where(item => item.Name == strMethodName).FirstOrDefault();
            if (method == null)
                throw new Exception("Undefined dynamic method " + strMethodName);

            List<object> parameters = new List<object>();
            if (dicParameters != null)
            {
                var paramValues = method.ConvertParameters(dicParameters);
                if (paramValues != null)
                {
                    for (int i = 0; i < paramValues.Length; ++i)
                    {
                        var value = paramValues[i];
                        // Each value from ConvertParameters is converted again to the type of
                        // method.Parameters[i], so both arrays are taken in the same positional
                        // order. Encrypted data is unwrapped the same way as in
                        // SetDynamicPropertyValue.
                        value = IFWReflection.ConvertToType(method.Parameters[i].Type, value);

                        if (value is IIFWEncryptedData)
                        {
                            value = ((IIFWEncryptedData)value).GetValue();
                        }

                        parameters.Add(value);
                    }
                }
            }

            // When the protocol is disposed or no wrapper interface exists, the call yields null
            // instead of reaching the script.
            if (this.Protocol.HasBeenDisposed || this.Context.WrapperInterface == null)
                return null;

            var refValue = this.Context.WrapperInterface.InvokeJavascriptMethod(this.Protocol, this.WrappedObjectId, strMethodName, parameters.ToArray(), method.ResultType);
            // A nested result is updated without forcing, so it raises changes only when it is an
            // event emitter.
            if (refValue is IFWExternalAssetJavaScriptArrayWrapper)
                ((IFWExternalAssetJavaScriptArrayWrapper)refValue).UpdateItems();
            else if (refValue is IFWExternalAssetJavaScriptWrapper)
                ((IFWExternalAssetJavaScriptWrapper)refValue).Update();

            // After the call this wrapper refreshes itself, because the method may have changed
            // its state; with engine version 1 every property is reported as changed.
            var isJavaScriptEngineVersion1 = (((IFWExternalAssetJavaScriptProtocol)this.Protocol).JavascriptEngineVersion < 2);
            this.Update(isJavaScriptEngineVersion1);

            return refValue;
        }

        public void Update(bool forceUpdate = false)
        {
            // Events are raised when forced or when the script object emits events. Each property
            // change is queued separately on the main thread. Copying the name into a local gives
            // each closure its own name.
            var raiseEvents = forceUpdate || this.Context.WrapperInterface.IsJavascriptObjectEventEmitter(this.WrappedObjectId);
            if (raiseEvents && this.DynamicProperties != null && this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWInvokationService>())
            {
                var invokationService = this.ServicesLocator.Resolve<IIFWInvokationService>();
                foreach (IFWDynamicPropertyInfo info in this.DynamicProperties)
                {
                    var propertyName = info.Name;
                    invokationService.InvokeOnMainThread(() =>
                    {
                        this.RaiseDynamicPropertyValueChanged(propertyName);
                    });
                }
            }
        }

        /// <summary>
        /// Returns without registering anything for non-dynamic descriptors. Without an id, it
        /// creates a script instance by type name and stores the returned id; a blank id stops
        /// registration entirely.
        /// </summary>
        public override void InitializeWrapperFromTypeDescriptor()
        {
            var wrappedTypeDesc = this.WrappedObjectType as IFWDynamicObjectTypeDescriptor;
            if (wrappedTypeDesc == null)
                return;

            if (string.IsNullOrEmpty(this.WrappedObjectId))
            {
                this.WrappedObject = this.Context.WrapperInterface.CreateJavascriptInstance(this.WrappedObjectType.Name);

                if (string.IsNullOrWhiteSpace(this.WrappedObjectId))
                    return;
            }

            foreach (var property in wrappedTypeDesc.Properties)
            {
                var propertyInfo = this.RegisterDynamicProperty(property.Name, property.Type, null, property.HasGetMethod, property.HasSetMethod);

                // The descriptor's Composer metadata is copied onto each registered property.
                var composerInfos = property.Metadatas["Composer"];
                propertyInfo.RegisterMetadata("Composer", composerInfos);
            }

            foreach (var method in wrappedTypeDesc.Methods)
            {
                this.RegisterDynamicMethod(method.Name, method);
            }

            // Each event is first subscribed on the script side, then registered as a cascading
            // tree event handled by IFWTreeEventHandler.
            if (wrappedTypeDesc.Events != null && wrappedTypeDesc.Events.Count > 0)
            {
                foreach (var evt in wrappedTypeDesc.Events)
                {
                    this.Context.WrapperInterface.ListenToJavascriptEvent(WrappedObjectId, evt.Name);

                    IFWDynamicEventInfo eventInfo = this.RegisterDynamicEvent(new IFWTreeEvent(evt.Name, IFWRoutingMode.Cascading), typeof(IFWTreeEventHandler));
                    var compInfo = evt.GetMetadata("Composer") as IFWComposerInfo;
                    if (compInfo != null)
                    {
                        eventInfo.RegisterMetadata("Composer", compInfo);
                    }

                    // The registered event already carries arguments taken from its handler's
                    // event args. A descriptor argument with a matching name only lends that entry
                    // its Composer metadata; any other argument is appended. For example, with
                    // Source existing and Source plus value declared, Source gets the metadata and
                    // value is added.
                    if (evt.Arguments != null && eventInfo.Arguments != null)
                    {
                        foreach (var argument in evt.Arguments)
                        {
                            var sandwichedArgument = eventInfo.Arguments.FirstOrDefault(info => info.Name == argument.Name);
                            if (sandwichedArgument != null)
                            {
                                sandwichedArgument.RegisterMetadata("Composer", argument.GetMetadata("Composer"));
                            }
                            else
                            {
                                eventInfo.AddArgument(argument);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports true for any property the descriptor declares, even one not registered yet, and
        /// falls back to the base check otherwise.
        /// </summary>
        public override bool HasDynamicProperty(string strPropertyName)
        {
            if (this.WrappedObjectType is IFWDynamicObjectTypeDescriptor)
            {
                IFWPropertyInfo propInfo = ((IFWDynamicObjectTypeDescriptor)this.WrappedObjectType).GetPropertyInfo(strPropertyName);
                if (propInfo != null)
                {
                    return true;
                }
            }

            return base.HasDynamicProperty(strPropertyName);
        }

        /// <summary>
        /// A new locator replaces the context with the one it provides; a null locator leaves the
        /// current context in place.
        /// </summary>
        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            base.HandleServicesLocatorChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                this.Context = IFWJavaScriptContext.GetContext(refNewValue);
            }
        }

        private void OnJavascriptTriggerDetected(object sender, IFWJavascriptTriggerEventArgs args)
        {
            // The sender is the id of the script object that fired; triggers for other wrappers
            // are ignored.
            String id = sender as String;
            if (!id.Equals(WrappedObjectId))
            {
                return;
            }

            if (this.Protocol.HasBeenDisposed || Context.WrapperInterface == null)
                return;

            if (!this.ServicesLocator.HasService<IIFWInvokationService>())
                return;
            var invokationService = this.ServicesLocator.Resolve<IIFWInvokationService>();

            IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Received event " + args.TriggerName + " from JS", IFWLogPriority.Low);

            // Only triggers matching a registered event are raised; the tree event comes from the
            // registration's TreeEvent metadata.
            var eventInfo = this.DynamicEvents.Where(item => item.Name == args.TriggerName).FirstOrDefault();
            if (eventInfo != null)
            {
                var refEvent = eventInfo.Metadatas["TreeEvent"] as IFWTreeEvent;

                var wrappedTypeDesc = this.WrappedObjectType as IFWDynamicObjectTypeDescriptor;
                var eventDesc = wrappedTypeDesc.Events.Where(item => item.Name == args.TriggerName).FirstOrDefault();
                Dictionary<string, object> parameters = null;

                // Parameters stay null when the descriptor lacks the event or the script sent no
                // arguments.
                if (eventDesc != null && args.Arguments != null)
                {
                    parameters = new Dictionary<string, object>();

                    int argumentIndex = 0;
                    // The event's arguments start with the properties of its handler's event args
                    // (TreeEvent, Source...); the script sends only those the descriptor declares.
                    IFWPropertyInfo[] declaredArguments = eventDesc.Arguments.OfType<IFWDynamicPropertyInfo>().ToArray();
                    // Arguments map by position onto the declared dynamic-property arguments.
                    // Extra arguments are dropped, and missing ones leave later names absent. For
                    // example, declared value and count with arguments ["5"] give { value: "5"
                    // converted }. If a conversion fails, the failure is logged and the raw value
                    // is kept.
                    foreach (object argument in args.Arguments)
                    {
                        if (argumentIndex >= declaredArguments.Length)
                            break;
                        IFWPropertyInfo argumentInfo = declaredArguments[argumentIndex++];

                        object value = argument;
                        try
                        {
                            value = IFWReflection.ConvertToType(argumentInfo.Type, argument);
                        }
                        catch (Exception e)
                        {
                            IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Fail to convert trigger argument '" + argumentInfo.Name + "' of '" + eventDesc.Name + "' into " + argumentInfo.Type + ". Value=" + argument + ".\nExecption:" + e, IFWLogPriority.Low);
                        }
                        parameters[argumentInfo.Name] = value;
                    }
                }

                invokationService.InvokeOnMainThread(() =>
                {
                    // The wrapper may be disposed between queueing and running, so disposal is
                    // checked again on the main thread.
                    if (this.HasBeenDisposed)
                        return;

                    this.RaiseDynamicEvent(args.TriggerName, new SellaNex.Dynamic.IFWDynamicTreeEventArgs(refEvent, this, parameters));
                });
            }
        }

        private void OnJavascriptObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Filters by sender id just like the trigger handler, and skips the change when the
            // protocol is disposed or no invokation service exists.
            String id = sender as String;
            if (!id.Equals(WrappedObjectId))
            {
                return;
            }

            if (this.Protocol.HasBeenDisposed || Context.WrapperInterface == null)
                return;

            if (!this.ServicesLocator.HasService<IIFWInvokationService>())
                return;
            var invokationService = this.ServicesLocator.Resolve<IIFWInvokationService>();

            IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Received property changed from JS: " + args.PropertyName, IFWLogPriority.Low);

            // Only names that GetPropertyByName resolves are forwarded; unknown names are dropped
            // after being logged.
            var propertyInfo = this.Infos.GetPropertyByName(this, args.PropertyName, true);
            if (propertyInfo != null)
                invokationService.InvokeOnMainThread(() =>
                {
                    // Checks disposal again, since the queued change can run after Dispose.
                    if (this.HasBeenDisposed)
                        return;

                    this.RaiseDynamicPropertyValueChanged(args.PropertyName);
                });
        }
    }
}
