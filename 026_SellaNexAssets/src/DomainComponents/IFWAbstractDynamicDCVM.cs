/*
 * Gives a domain component view model members that can be added and removed at run time:
 * properties whose values live in a name-to-value map, events that forward to tree events, and
 * methods that delegate to existing method descriptions. Each Register call rejects a name that
 * Infos already resolves, builds a dynamic descriptor, appends it to one of three lists and raises
 * the matching Added event. Each Unregister call looks the name up through Infos and undoes that
 * work. Property values that implement IIFWReferencable gain a reference whenever the map takes
 * them and lose one whenever it drops them. Event binding, event raising and method invocation
 * find their descriptor in the lists by name and read back the metadata stored at registration.
 */
namespace SellaNex.Assets.DomainComponents
{
    using SellaNex.Dynamic;
    using SellaNex.Events;
    using SellaNex.Helpers;
    using SellaNex.Interfaces;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.SystemCore;
    using SellaNex.SystemCore.Reflection;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Dynamic domain component view model
    /// </summary>
    public abstract class IFWAbstractDynamicDCVM : IFWDomainComponentVM, IIFWDynamicType
    {
        /// <summary>
        /// Each change to the set of dynamic members has an event and a public raise helper. A
        /// helper does nothing when no handler is attached, and the register, unregister and clear
        /// methods below call these helpers.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<IFWDynamicPropertyInfo>> DynamicPropertyAdded;
        public void RaiseDynamicPropertyAdded(IFWDynamicPropertyInfo refInfos)
        {
            if (DynamicPropertyAdded != null)
            {
                DynamicPropertyAdded(this, new IFWGenericEventArgs<IFWDynamicPropertyInfo>(refInfos));
            }
        }

        public event EventHandler<IFWGenericEventArgs<IFWDynamicPropertyInfo>> DynamicPropertyRemoved;
        public void RaiseDynamicPropertyRemoved(IFWDynamicPropertyInfo refInfos)
        {
            if (DynamicPropertyRemoved != null)
            {
                DynamicPropertyRemoved(this, new IFWGenericEventArgs<IFWDynamicPropertyInfo>(refInfos));
            }
        }

        /// <summary>
        /// Carries only the property name, so handlers read the new value through
        /// GetDynamicPropertyValue. SetDynamicPropertyValue raises it only when the stored
        /// reference actually changes.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> DynamicPropertyValueChanged;
        public void RaiseDynamicPropertyValueChanged(string strPropertyName)
        {
            if (DynamicPropertyValueChanged != null)
            {
                DynamicPropertyValueChanged(this, new IFWGenericEventArgs<string>(strPropertyName));
            }
        }

        /// <summary>
        /// Holds the descriptors created by RegisterDynamicEvent. BindToDynamicEvent,
        /// UnbindFromDynamicEvent and RaiseDynamicEvent search this list by comparing Name with ==,
        /// whereas HasDynamicProperty ignores case for properties.
        /// </summary>
        public List<IFWDynamicEventInfo> DynamicEvents { get; set; }
        public event EventHandler<IFWGenericEventArgs<IFWDynamicEventInfo>> DynamicEventAdded;
        public void RaiseDynamicEventAdded(IFWDynamicEventInfo refInfos)
        {
            if (DynamicEventAdded != null)
            {
                DynamicEventAdded(this, new IFWGenericEventArgs<IFWDynamicEventInfo>(refInfos));
            }
        }

        public event EventHandler<IFWGenericEventArgs<IFWDynamicEventInfo>> DynamicEventRemoved;
        public void RaiseDynamicEventRemoved(IFWDynamicEventInfo refInfos)
        {
            if (DynamicEventRemoved != null)
            {
                DynamicEventRemoved(this, new IFWGenericEventArgs<IFWDynamicEventInfo>(refInfos));
            }
        }

        /// <summary>
        /// Holds the descriptors created by RegisterDynamicMethod. InvokeDynamicMethod and
        /// GetMethodByName search this list by comparing Name with ==.
        /// </summary>
        public List<IFWDynamicMethodInfo> DynamicMethods { get; set; }
        public event EventHandler<IFWGenericEventArgs<IFWDynamicMethodInfo>> DynamicMethodAdded;
        public void RaiseDynamicMethodAdded(IFWDynamicMethodInfo refInfos)
        {
            if (DynamicMethodAdded != null)
            {
                DynamicMethodAdded(this, new IFWGenericEventArgs<IFWDynamicMethodInfo>(refInfos));
            }
        }

        public event EventHandler<IFWGenericEventArgs<IFWDynamicMethodInfo>> DynamicMethodRemoved;
        public void RaiseDynamicMethodRemoved(IFWDynamicMethodInfo refInfos)
        {
            if (DynamicMethodRemoved != null)
            {
                DynamicMethodRemoved(this, new IFWGenericEventArgs<IFWDynamicMethodInfo>(refInfos));
            }
        }

        /// <summary>
        /// Dynamics Properties
        /// </summary>
        public List<IFWDynamicPropertyInfo> DynamicProperties { get; set; }

        /// <summary>
        /// Map name to property value
        /// </summary>
        protected IFWCaseInsensitiveDictionary<object> m_mapDynamicPropertyNameToValue = new IFWCaseInsensitiveDictionary<object>();
        
        /// <summary>
        /// Dynamic Properties
        /// </summary>
        protected IFWAbstractDynamicDCVM()
            : base()
        {
            // All three lists start empty, so the Register and Clear methods use them without null
            // checks; HasDynamicProperty still guards against null because the setters are public.
            DynamicProperties = new List<IFWDynamicPropertyInfo>();
            DynamicEvents = new List<IFWDynamicEventInfo>();
            DynamicMethods = new List<IFWDynamicMethodInfo>();
        }

        /// <summary>
        /// Clear the dynamic properties
        /// </summary>
        protected void ClearDynamicProperties() 
        {
            // Listeners hear about every property before any value is released or the list is
            // emptied, so during the event they can still read values through
            // GetDynamicPropertyValue.
            foreach (IFWDynamicPropertyInfo prop in DynamicProperties)
            {
                RaiseDynamicPropertyRemoved(prop);
            }

            // Releases the reference that RegisterDynamicProperty or SetDynamicPropertyValue added
            // to each referencable value; values of other types are simply dropped from the map.
            foreach (object val in m_mapDynamicPropertyNameToValue.Values)
            {
                IIFWReferencable referencable = val as IIFWReferencable;

                if (referencable != null)
                {
                    referencable.RemoveReference(null);
                }
            }
            m_mapDynamicPropertyNameToValue.Clear();

            DynamicProperties.Clear();
        }

        protected void ClearDynamicEvents() 
        {
            // The Removed event fires for each event descriptor while it is still listed, and only
            // then is the list emptied.
            foreach (IFWDynamicEventInfo evt in DynamicEvents)
            {
                RaiseDynamicEventRemoved(evt);
            }

            DynamicEvents.Clear();
        }

        protected void ClearDynamicMethods() 
        {
            foreach (IFWDynamicMethodInfo method in DynamicMethods)
            {
                RaiseDynamicMethodRemoved(method);
            }

            DynamicMethods.Clear();
        }

        /// <summary>
        /// Registers a dynamic property
        /// </summary>
        /// <param name="strPropertyName"></param>
        /// <param name="typType"></param>
        /// <param name="objValue"></param>
        /// <param name="hasGetter"></param>
        /// <param name="hasSetter"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public virtual IFWDynamicPropertyInfo RegisterDynamicProperty(
            string strPropertyName, IFWTypeDescriptor typType, object objValue,
            bool hasGetter, bool hasSetter, object defaultValue = null)
        {
            // The duplicate check asks Infos for any property under this name, which need not be a
            // dynamic one, as the type test in UnregisterDynamicProperty shows. When Infos is
            // null, no check is made at all.
            if (Infos != null 
                && Infos.GetPropertyByName(this, strPropertyName, false) != null)
            {
                throw new Exception(
                    string.Format("A property with the name '{0}' is already referenced", 
                    strPropertyName));
            }

            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Registering property " + strPropertyName, IFWLogPriority.Low);

            IFWDynamicPropertyInfo refInfos = new IFWDynamicPropertyInfo(this, strPropertyName, typType, hasGetter, hasSetter, defaultValue);
            // The value is stored before the descriptor is listed and the Added event raised, so
            // handlers can already read it.
            m_mapDynamicPropertyNameToValue[strPropertyName] = objValue;

            IIFWReferencable reference = objValue as IIFWReferencable;

            if (reference != null)
            {
                // This is the map's one reference to the value, balanced by the RemoveReference
                // calls in UnregisterDynamicProperty, SetDynamicPropertyValue,
                // ClearDynamicProperties and Dispose.
                reference.AddReference(null);
            }

            DynamicProperties.Add(refInfos);

            RaiseDynamicPropertyAdded(refInfos);
            return refInfos;
        }

        /// <summary>
        /// Unregister a dynamic property
        /// </summary>
        /// <param name="strPropertyName"></param>
        public virtual bool UnregisterDynamicProperty(string strPropertyName)
        {
            // Unlike the register methods, this does not test Infos for null. Only a descriptor of
            // the dynamic type is removed; a name that resolves to any other property returns
            // false and leaves everything unchanged.
            IFWPropertyInfo refProperty = Infos.GetPropertyByName(this, strPropertyName, false);

            if (refProperty != null && refProperty is IFWDynamicPropertyInfo)
            {
                DynamicProperties.Remove(refProperty as IFWDynamicPropertyInfo);

                object objValue;
                // The value is released after the descriptor leaves the list. The Removed event
                // fires last, when neither the list nor the map still holds the property.
                if (m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out objValue))
                {
                    m_mapDynamicPropertyNameToValue.Remove(strPropertyName);

                    IIFWReferencable reference = objValue as IIFWReferencable;

                    if (reference != null)
                    {
                        reference.RemoveReference(null);
                    }
                }

                RaiseDynamicPropertyRemoved(refProperty as IFWDynamicPropertyInfo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Registers a dynamic event
        /// </summary>
        public virtual IFWDynamicEventInfo RegisterDynamicEvent(IFWTreeEvent refEvent, Type typEventHandlerType)
        {
            // The check uses the tree event's name, which also becomes the dynamic event's name;
            // the exception message does not include that name.
            if (Infos != null
               && Infos.GetEventByName(this, refEvent.Name, false) != null)
            {
                throw new Exception("A Event with this name is already referenced");
            }

            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Registering event " + refEvent.Name, IFWLogPriority.Low);

            IFWDynamicEventInfo refInfos = new IFWDynamicEventInfo(this, refEvent.Name, "", typEventHandlerType);
            // The tree event is kept under the "TreeEvent" key, which RaiseDynamicEvent,
            // BindToDynamicEvent and UnbindFromDynamicEvent read back to reach the real event.
            refInfos.Metadatas.Add("TreeEvent", refEvent);

            DynamicEvents.Add(refInfos);
            RaiseDynamicEventAdded(refInfos);

            return refInfos;
        }

        /// <summary>
        /// Unregisters a dynamic event
        /// </summary>
        public virtual bool UnregisterDynamicEvent(IFWTreeEvent refEvent)
        {
            IFWEventInfo refEventInfo = Infos.GetEventByName(this, refEvent.Name, false);

            if (refEventInfo != null && refEventInfo is IFWDynamicEventInfo)
            {
                // Here the Removed event fires while the descriptor is still in DynamicEvents,
                // which is the opposite order from UnregisterDynamicProperty.
                RaiseDynamicEventRemoved(refEventInfo as IFWDynamicEventInfo);
                DynamicEvents.Remove(refEventInfo as IFWDynamicEventInfo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Raise the specified dynamic event
        /// </summary>
        public virtual void RaiseDynamicEvent(string strDynamicEventName, IFWTreeEventArgs refDynamicEventArgs)
        {
            // An unknown name, or an argument object built for another tree event, is ignored
            // without error, unlike BindToDynamicEvent, which throws.
            IFWDynamicEventInfo refDynamicEventInfo = DynamicEvents.Where(item => item.Name == strDynamicEventName).FirstOrDefault();

            if (refDynamicEventInfo != null)
            {
                IFWTreeEvent refTreeEvent = refDynamicEventInfo.Metadatas["TreeEvent"] as IFWTreeEvent;

                // This is a reference comparison: the args must carry the same tree event instance
                // registered under this name before the base class raises it.
                if (refDynamicEventArgs.TreeEvent == refTreeEvent)
                {
                    base.RaiseEvent(refDynamicEventArgs);
                }
            }
        }

        /// <summary>
        /// Registers a dynamic method
        /// </summary>
        /// <param name="strMethodName"></param>
        /// <param name="refMethodInfos"></param>
        public virtual IFWDynamicMethodInfo RegisterDynamicMethod(string strMethodName, IFWMethodInfo refMethodInfos)
        {
            if (Infos != null
               && Infos.GetMethodByName(this, strMethodName, false) != null)
            {
                throw new Exception(
                    string.Format("A Method with the name '{0}' is already referenced", strMethodName));
            }

            // The log names the source method, while the descriptor gets strMethodName, so a
            // method can be exposed under a different name from its source.
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Registering method " + refMethodInfos.Name, IFWLogPriority.Low);
            IFWParameterInfo[] lstParams = refMethodInfos.Parameters;

            IFWParameterInfo[] lstDynamicParams = new IFWParameterInfo[lstParams.Length];
            
            // Each parameter is rebuilt through the virtual CreateDynamicParameterInfo, which
            // subclasses can override. For a method with two parameters, d fills index 0 and then
            // index 1, ending at 2, so the array keeps the source order.
            int d = 0;
            foreach (IFWParameterInfo param in lstParams)
			{
			    lstDynamicParams[d++] = CreateDynamicParameterInfo(param); 
			}

            IFWDynamicMethodInfo refInfos = new IFWDynamicMethodInfo(this, strMethodName, refMethodInfos.Description, refMethodInfos.ResultType, lstDynamicParams);
            // The source descriptor is kept so InvokeDynamicMethod can call it later. Of its
            // metadata, only the "Composer" entry is copied onto the new descriptor.
            refInfos.Metadatas["MethodInfos"] = refMethodInfos;
            refInfos.RegisterMetadata("Composer", refMethodInfos.GetMetadata("Composer"));
            DynamicMethods.Add(refInfos);
            RaiseDynamicMethodAdded(refInfos);

            return refInfos;
        }

        /// <summary>
        /// Create dynamic parameter info
        /// </summary>
        /// <param name="refParameterInfo"></param>
        /// <returns></returns>
        public virtual IFWDynamicParameterInfo CreateDynamicParameterInfo(IFWParameterInfo refParameterInfo)
        {
            // Copies the name, description, default value, type and required flag, then each
            // metadata entry. A null Metadatas collection just yields a parameter without
            // metadata.
            IFWDynamicParameterInfo refDynamicParameterInfo = new IFWDynamicParameterInfo(this, refParameterInfo.Name, refParameterInfo.Description, refParameterInfo.DefaultValue, refParameterInfo.Type, refParameterInfo.Required);
            if (refParameterInfo.Metadatas != null) 
            {
                foreach (var data in refParameterInfo.Metadatas)
                {
                    refDynamicParameterInfo.RegisterMetadata(data.Key, data.Value);
                }
            }
            return refDynamicParameterInfo;
        }

        /// <summary>
        /// Unregister a dynamic method
        /// </summary>
        /// <param name="strMethodName"></param>
        public virtual bool UnregisterDynamicMethod(string strMethodName)
        {
            // This follows the same pattern as UnregisterDynamicEvent: the Removed event fires
            // before the descriptor leaves the list, and a name that Infos resolves to a
            // non-dynamic method returns false.
            IFWMethodInfo refMethodInfo = Infos.GetMethodByName(this, strMethodName, false);

            if (refMethodInfo != null && refMethodInfo is IFWDynamicMethodInfo)
            {
                RaiseDynamicMethodRemoved(refMethodInfo as IFWDynamicMethodInfo);
                DynamicMethods.Remove(refMethodInfo as IFWDynamicMethodInfo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the value of a dynamic property
        /// </summary>
        /// <param name="strPropertyName"> Name of the property </param>
        /// <param name="refValue"> Value of the property </param>
        public virtual bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            object objOldValue;
            // Only properties already in the map can be set. An unknown name returns false and
            // registers nothing, so RegisterDynamicProperty must run first.
            if (m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out objOldValue))
            {
                IIFWReferencable reference = objOldValue as IIFWReferencable;

                // Compares the stored references, so an old value that is not IIFWReferencable
                // counts as different unless it is the very same instance, and null replaces it.
                // A referencable value that is reassigned to itself leaves the counts alone and
                // raises no change.
                if (objOldValue != refValue)
                {
                    // Example of replacing A with B when both are referencable: the map stores B,
                    // A loses its reference, B gains one, and the change event then fires with B
                    // already readable.
                    m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;

                    if (reference != null)
                    {
                        reference.RemoveReference(null);
                    }

                    if (refValue is IIFWReferencable)
                    {
                        (refValue as IIFWReferencable).AddReference(null);
                    }

                    RaiseDynamicPropertyValueChanged(strPropertyName);
                }

                // Returns true for a known name even when the value was unchanged and no event
                // fired.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the value of a dynamic property
        /// </summary>
        /// <param name="strPropertyName"></param>
        /// <param name="refValue"></param>
        public virtual bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
            // Reads only the value map, not the descriptor list, and returns false for a name the
            // map does not hold.
            return m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out refValue);
        }

        /// <summary>
        /// Determines whether the DC use the dynamic property
        /// </summary>
        /// <param name="strPropertyName"></param>
        /// <returns></returns>
        public virtual bool HasDynamicProperty(string strPropertyName)
        {
            // Checks the descriptor list rather than the value map, ignoring case in the invariant
            // culture, so "Width" and "width" match.
            return (DynamicProperties != null &&
                DynamicProperties.Any(p => p.Name.Equals(strPropertyName, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Binds a handler to a dynamic event
        /// </summary>
        /// <param name="strEventName"></param>
        /// <param name="dlgHandler"></param>
        public virtual void BindToDynamicEvent(string strEventName, Delegate dlgHandler)
        {
            IFWDynamicEventInfo refDynamicEventInfo = DynamicEvents.Where(item => item.Name == strEventName).FirstOrDefault();

            if (refDynamicEventInfo != null)
            {
                // The handler is attached through the base class to the tree event stored at
                // registration; the dynamic descriptor itself holds no handlers.
                IFWTreeEvent refTreeEvent = refDynamicEventInfo.Metadatas["TreeEvent"] as IFWTreeEvent;

                base.AddTreeEventHandler(refTreeEvent, dlgHandler);

                return;
            }

            // Unknown names throw here, while RaiseDynamicEvent ignores them.
            throw new Exception("Undefined dynamic event !");
        }

        /// <summary>
        /// Unbinds a handler from a dynamic event
        /// </summary>
        /// <param name="strEventName"></param>
        /// <param name="dlgHandler"></param>
        public virtual void UnbindFromDynamicEvent(string strEventName, Delegate dlgHandler)
        {
            // Mirrors BindToDynamicEvent and detaches the handler from the same stored tree event;
            // an unknown name throws with the name in the message.
            IFWDynamicEventInfo refDynamicEventInfo = DynamicEvents.Where(item => item.Name == strEventName).FirstOrDefault();

            if (refDynamicEventInfo != null)
            {
                IFWTreeEvent refTreeEvent = refDynamicEventInfo.Metadatas["TreeEvent"] as IFWTreeEvent;

                base.RemoveTreeEventHandler(refTreeEvent, dlgHandler);

                return;
            }

            throw new Exception("Undefined dynamic event " + strEventName + "!");
        }

        /// <summary>
        /// Invokes a dynamic method
        /// </summary>
        /// <param name="strMethodName"> Name of the method </param>
        /// <param name="dicParameters"> Parameters by name </param>
        public virtual object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
        {
            IFWDynamicMethodInfo refDynamicMethodInfo = DynamicMethods.Where(item => item.Name == strMethodName).FirstOrDefault();

            if (refDynamicMethodInfo != null)
            {
                // The stored source descriptor must be an IFWTypeMethodInfo to be callable. A
                // method registered from another IFWMethodInfo type falls through and throws the
                // same exception as an unknown name.
                IFWTypeMethodInfo refTypeMethodInfo = refDynamicMethodInfo.Metadatas["MethodInfos"] as IFWTypeMethodInfo;

                if (refTypeMethodInfo != null)
                {
                    // The call runs on this instance, with the parameters keyed by name exactly as
                    // the caller supplied them.
                    return refTypeMethodInfo.Invoke(this, dicParameters);
                }
            }

            throw new Exception("Undefined dynamic method " + strMethodName);
        }

        /// <summary>
        /// Get method by name
        /// </summary>
        /// <param name="strMethodName"></param>
        /// <returns></returns>
        public virtual IFWDynamicMethodInfo GetMethodByName(string strMethodName)
        {
            // Searches only the dynamic methods, returning null rather than throwing for an
            // unknown name.
            return DynamicMethods.FirstOrDefault(methodInfo => methodInfo.Name == strMethodName);
        }

        public override void Dispose()
        {
            // Releases each referencable value and empties the map before base disposal. The
            // descriptor lists are left as they are, and no Removed events are raised.
            if (m_mapDynamicPropertyNameToValue != null)
            {
                foreach (IIFWReferencable reference in m_mapDynamicPropertyNameToValue.Values.OfType<IIFWReferencable>())
                {
                    reference.RemoveReference(null);
                }

                m_mapDynamicPropertyNameToValue.Clear();
            }

            base.Dispose();
        }
    }
}
