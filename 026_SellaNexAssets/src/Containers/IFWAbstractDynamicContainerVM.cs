/*
 * Manages properties, events and methods that a container view model gains at run time: each one
 * is described by an info object kept in a public list, and each change is announced through a
 * matching event. Property values live in a name-keyed dictionary. Any value that implements
 * IIFWReferencable gets AddReference when stored and RemoveReference when it is replaced,
 * unregistered or disposed. Dynamic events are tied to tree events stored in their info metadata,
 * and binding and raising go through the base container; dynamic methods keep their source method
 * info and are invoked through it. Registration checks for name clashes through Infos, while later
 * lookups search the local lists by exact name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Helpers;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Events;
using SellaNex.Dynamic;
using SellaNex.Interfaces;

namespace SellaNex.Assets.Containers {
    /// <summary>
    /// The constructor is protected, so instances come only through derived classes.
    /// </summary>
    public class IFWAbstractDynamicContainerVM : IFWContainerVM, IIFWDynamicType {

        #region Dynamic

        /// <summary>
        /// Holds the current value of every registered dynamic property. Each IIFWReferencable
        /// value in it carries one reference taken by this container, and that reference is
        /// released on replacement, unregistration or Dispose.
        /// </summary>
        protected Dictionary<string, object> m_mapDynamicPropertyNameToValue = new Dictionary<string, object>();

        /// <summary>
        /// The constructor fills these lists, but the setters let callers replace them.
        /// HasDynamicProperty tolerates a null list, while the register, raise, bind and invoke
        /// methods use the lists directly.
        /// </summary>
        public List<IFWDynamicPropertyInfo> DynamicProperties { get; set; }
        public List<IFWDynamicEventInfo> DynamicEvents { get; set; }
        public List<IFWDynamicMethodInfo> DynamicMethods { get; set; }

        #region Events

        public event EventHandler<IFWGenericEventArgs<IFWDynamicPropertyInfo>> DynamicPropertyAdded;
        /// <summary>
        /// Each Raise method checks its event for null first, because invoking an event with no
        /// subscribers would throw NullReferenceException.
        /// </summary>
        public void RaiseDynamicPropertyAdded(IFWDynamicPropertyInfo refInfos) {
            if (DynamicPropertyAdded != null) {
                DynamicPropertyAdded(this, new IFWGenericEventArgs<IFWDynamicPropertyInfo>(refInfos));
            }
        }
        public event EventHandler<IFWGenericEventArgs<IFWDynamicPropertyInfo>> DynamicPropertyRemoved;
        public void RaiseDynamicPropertyRemoved(IFWDynamicPropertyInfo refInfos) {
            if (DynamicPropertyRemoved != null) {
                DynamicPropertyRemoved(this, new IFWGenericEventArgs<IFWDynamicPropertyInfo>(refInfos));
            }
        }
        public event EventHandler<IFWGenericEventArgs<string>> DynamicPropertyValueChanged;
        public void RaiseDynamicPropertyValueChanged(string strPropertyName) {
            if (DynamicPropertyValueChanged != null) {
                DynamicPropertyValueChanged(this, new IFWGenericEventArgs<string>(strPropertyName));
            }
        }
        public event EventHandler<IFWGenericEventArgs<IFWDynamicEventInfo>> DynamicEventAdded;
        public void RaiseDynamicEventAdded(IFWDynamicEventInfo refInfos) {
            if (DynamicEventAdded != null) {
                DynamicEventAdded(this, new IFWGenericEventArgs<IFWDynamicEventInfo>(refInfos));
            }
        }
        public event EventHandler<IFWGenericEventArgs<IFWDynamicEventInfo>> DynamicEventRemoved;
        public void RaiseDynamicEventRemoved(IFWDynamicEventInfo refInfos) {
            if (DynamicEventRemoved != null) {
                DynamicEventRemoved(this, new IFWGenericEventArgs<IFWDynamicEventInfo>(refInfos));
            }
        }
        public event EventHandler<IFWGenericEventArgs<IFWDynamicMethodInfo>> DynamicMethodAdded;
        public void RaiseDynamicMethodAdded(IFWDynamicMethodInfo refInfos) {
            if (DynamicMethodAdded != null) {
                DynamicMethodAdded(this, new IFWGenericEventArgs<IFWDynamicMethodInfo>(refInfos));
            }
        }
        public event EventHandler<IFWGenericEventArgs<IFWDynamicMethodInfo>> DynamicMethodRemoved;
        public void RaiseDynamicMethodRemoved(IFWDynamicMethodInfo refInfos) {
            if (DynamicMethodRemoved != null) {
                DynamicMethodRemoved(this, new IFWGenericEventArgs<IFWDynamicMethodInfo>(refInfos));
            }
        }

        #endregion

        /// <summary>
        /// Empty lists are created here so that the first Register call can Add without a null
        /// check.
        /// </summary>
        protected IFWAbstractDynamicContainerVM() {
            DynamicProperties = new List<IFWDynamicPropertyInfo>();
            DynamicEvents = new List<IFWDynamicEventInfo>();
            DynamicMethods = new List<IFWDynamicMethodInfo>();
        }

        /// <summary>
        /// Creates the property info, stores the initial value, takes a reference on it, appends
        /// the info to DynamicProperties and then notifies subscribers. If Infos already reports a
        /// property with this name, an exception is thrown instead.
        /// </summary>
        public virtual IFWDynamicPropertyInfo RegisterDynamicProperty(string strPropertyName, IFWTypeDescriptor typType, object objValue, bool hasGetter, bool hasSetter) {
            // When Infos is null, no name check runs, and the dictionary indexer below silently
            // replaces any earlier value stored under the same name.
            if (Infos == null || Infos.GetPropertyByName(this, strPropertyName) == null) {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Registering property " + strPropertyName);

                IFWDynamicPropertyInfo propertyInfo = new IFWDynamicPropertyInfo(this, strPropertyName, typType, hasGetter, hasSetter);
                m_mapDynamicPropertyNameToValue[strPropertyName] = objValue;

                if (objValue is IIFWReferencable)
                    (objValue as IIFWReferencable).AddReference();

                DynamicProperties.Add(propertyInfo);

                // Raised only after the value and the info are both in place, so handlers can read
                // the new property immediately.
                RaiseDynamicPropertyAdded(propertyInfo);

                return propertyInfo;
            }
            else {
                throw new Exception("A property with the name '" + strPropertyName + "' is already referenced");
            }
        }

        public virtual void UnregisterDynamicProperty(string strPropertyName) {
            IFWPropertyInfo prop = Infos.GetPropertyByName(this, strPropertyName);
            // Only dynamic entries can be removed; a name that Infos resolves to a non-dynamic
            // property throws just like an unknown name.
            if (prop != null && prop is IFWDynamicPropertyInfo) {
                DynamicProperties.Remove(prop as IFWDynamicPropertyInfo);

                object objValue;
                if (m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out objValue)) {
                    m_mapDynamicPropertyNameToValue.Remove(strPropertyName);
                    if (objValue is IIFWReferencable)
                        (objValue as IIFWReferencable).RemoveReference();
                }

                // Raised after the info and value are gone, whereas the event and method variants
                // raise their Removed notification before removing the entry.
                RaiseDynamicPropertyRemoved(prop as IFWDynamicPropertyInfo);
            }
            else {
                throw new Exception("No property has been referenced with this name");
            }
        }

        /// <summary>
        /// Wraps the tree event in a dynamic event info with an empty description, keyed by the
        /// tree event's own name.
        /// </summary>
        public virtual IFWDynamicEventInfo RegisterDynamicEvent(IFWTreeEvent refEvent, Type typEventHandlerType) {
            if (Infos == null || Infos.GetEventByName(this, refEvent.Name) == null) {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Registering event " + refEvent.Name);

                 IFWDynamicEventInfo refInfos = new IFWDynamicEventInfo(this, refEvent.Name, "", typEventHandlerType);

                 // The "TreeEvent" key is read back by RaiseDynamicEvent, BindToDynamicEvent and
                 // UnbindFromDynamicEvent, so all four places must use the same key.
                 refInfos.Metadatas.Add("TreeEvent", refEvent);
                DynamicEvents.Add(refInfos);
                RaiseDynamicEventAdded(refInfos);

                return refInfos;
            }
            else {
                throw new Exception("A Event with this name is already referenced");
            }
        }

        public virtual void UnregisterDynamicEvent(IFWTreeEvent refEvent) {
            IFWEventInfo prop = Infos.GetEventByName(this, refEvent.Name);
            if (prop != null && prop is IFWDynamicEventInfo) {
                // Notification comes first, so handlers still find the event in DynamicEvents
                // while they run.
                RaiseDynamicEventRemoved(prop as IFWDynamicEventInfo);

                DynamicEvents.Remove(prop as IFWDynamicEventInfo);
            }
            else {
                throw new Exception("No Event has been referenced with this name");
            }
        }

        /// <summary>
        /// Looks up the event by exact, case-sensitive name. An unknown name, or arguments that
        /// carry a different tree event, cause nothing to be raised and no error.
        /// </summary>
        public virtual void RaiseDynamicEvent(string strDynamicEventName, IFWTreeEventArgs refDynamicEventArgs) {
            IFWDynamicEventInfo prop = DynamicEvents.Where(item => item.Name == strDynamicEventName).FirstOrDefault();
            if (prop != null) {
                IFWTreeEvent refEvent = prop.Metadatas["TreeEvent"] as IFWTreeEvent;
                if (refDynamicEventArgs.TreeEvent == refEvent)
                    base.RaiseEvent(refDynamicEventArgs);
            }
        }

        /// <summary>
        /// Builds a dynamic method info under strMethodName, which may differ from the source
        /// method's Name; the debug log prints the source name.
        /// </summary>
        public virtual IFWDynamicMethodInfo RegisterDynamicMethod(string strMethodName, IFWMethodInfo refMethodInfos) {
            if (Infos == null || Infos.GetMethodByName(this, strMethodName) == null) {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Registering method " + refMethodInfos.Name);

                // Each parameter is rebuilt through CreateDynamicParameterInfo, so the new method
                // info owns its own parameter objects rather than sharing the source's.
                IFWParameterInfo[] arrParameters = refMethodInfos.Parameters;
                IFWParameterInfo[] arrCopyParameters = new IFWParameterInfo[arrParameters.Length];
                int iParameterIndex = 0;
                foreach (IFWParameterInfo pi in arrParameters) {
                    arrCopyParameters[iParameterIndex++] = CreateDynamicParameterInfo(pi);
                }

                IFWDynamicMethodInfo refInfos = new IFWDynamicMethodInfo(this, strMethodName, refMethodInfos.Description, refMethodInfos.ResultType, arrCopyParameters);

                // InvokeDynamicMethod later reads this entry back as IFWTypeMethodInfo to perform
                // the call.
                refInfos.Metadatas["MethodInfos"] = refMethodInfos;
                refInfos.RegisterMetadata("Composer", refMethodInfos.GetMetadata("Composer"));

                DynamicMethods.Add(refInfos);
                RaiseDynamicMethodAdded(refInfos);

                return refInfos;
            }
            else {
                throw new Exception("A Method with the name '" + strMethodName + "' is already referenced");
            }
        }

        /// <summary>
        /// create a new dynamic parameter info equivalent to the one given in parameter. Because we can't change the parameter of an already instancied method.
        /// </summary>
        /// <param name="refParameterInfo"></param>
        /// <returns></returns>
        public virtual IFWDynamicParameterInfo CreateDynamicParameterInfo(IFWParameterInfo refParameterInfo) {

            // Copies name, description, default value, type and required flag, with this container
            // as owner, then re-registers every metadata entry one by one.
            IFWDynamicParameterInfo res = new IFWDynamicParameterInfo(this, refParameterInfo.Name, refParameterInfo.Description, refParameterInfo.DefaultValue, refParameterInfo.Type, refParameterInfo.Required);

            if (refParameterInfo.Metadatas != null) {
                foreach (KeyValuePair<string, object> pairMetadata in refParameterInfo.Metadatas) {
                    res.RegisterMetadata(pairMetadata.Key, pairMetadata.Value);
                }
            }

            return res;
        }

        public virtual void UnregisterDynamicMethod(string strMethodName) {
            IFWMethodInfo prop = Infos.GetMethodByName(this, strMethodName);
            if (prop != null && prop is IFWDynamicMethodInfo) {
                RaiseDynamicMethodRemoved(prop as IFWDynamicMethodInfo);
                DynamicMethods.Remove(prop as IFWDynamicMethodInfo);
            }
            else {
                throw new Exception("No Method has been referenced with this name");
            }
        }

        /// <summary>
        /// Returns false only when the name was never registered. It returns true even when the
        /// value is unchanged, in which case no reference change and no event happen.
        /// </summary>
        public virtual bool SetDynamicPropertyValue(string strPropertyName, object refValue) {
            if (m_mapDynamicPropertyNameToValue.ContainsKey(strPropertyName)) {

                object objOldStored = m_mapDynamicPropertyNameToValue[strPropertyName];
                IIFWReferencable objOldValue = objOldStored as IIFWReferencable;

                // The two values are typed object, so this is a reference comparison. Storing a
                // freshly boxed 5 over an earlier boxed 5 counts as a change and raises
                // DynamicPropertyValueChanged.
                if (objOldStored != refValue) {
                    // The new value is stored before the old reference is released. When the same
                    // instance is passed again, the outer check skips this block, so its count is
                    // not bumped twice.
                    m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;
                    if (objOldValue != null)
                        objOldValue.RemoveReference();

                    if (refValue is IIFWReferencable)
                        (refValue as IIFWReferencable).AddReference();

                    RaiseDynamicPropertyValueChanged(strPropertyName);
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// For an unregistered name this returns false and leaves refValue null.
        /// </summary>
        public virtual bool GetDynamicPropertyValue(string strPropertyName, out object refValue) {
            return m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out refValue);
        }

        /// <summary>
        /// Unlike every other lookup here, this one ignores case. With "Width" registered,
        /// HasDynamicProperty("width") returns true, but GetDynamicPropertyValue("width", …)
        /// returns false because the dictionary matches names exactly.
        /// </summary>
        public virtual bool HasDynamicProperty(string strPropertyName) {
            return DynamicProperties != null && DynamicProperties.Any(p => p.Name.Equals(strPropertyName,
                                                                                         StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Resolves the name to the tree event stored at registration and attaches the handler to
        /// it through the base container; an unknown name throws.
        /// </summary>
        public virtual void BindToDynamicEvent(string strEventName, Delegate dlgHandler) {
            IFWDynamicEventInfo propInfo = DynamicEvents.Where(item => item.Name == strEventName).FirstOrDefault();
            if (propInfo != null) {
                IFWTreeEvent propertyBind = propInfo.Metadatas["TreeEvent"] as IFWTreeEvent;
                base.AddTreeEventHandler(propertyBind, dlgHandler);
            }
            else {
                throw new Exception("Undefined dynamic event !");
            }
        }
        public virtual void UnbindFromDynamicEvent(string strEventName, Delegate dlgHandler) {
            IFWDynamicEventInfo propInfo = DynamicEvents.Where(item => item.Name == strEventName).FirstOrDefault();
            if (propInfo != null) {
                IFWTreeEvent propertyBind = propInfo.Metadatas["TreeEvent"] as IFWTreeEvent;
                base.RemoveTreeEventHandler(propertyBind, dlgHandler);
            }
            else {
                throw new Exception("Undefined dynamic event " + strEventName + "!");
            }
        }

        /// <summary>
        /// Passes this container as the target and the named arguments to the stored method info,
        /// and returns its result unchanged.
        /// </summary>
        public virtual object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters) {
            IFWDynamicMethodInfo propInfo = DynamicMethods.Where(item => item.Name == strMethodName).FirstOrDefault();
            if (propInfo != null) {
                IFWTypeMethodInfo methodToInvoke = propInfo.Metadatas["MethodInfos"] as IFWTypeMethodInfo;
                if (methodToInvoke != null) {
                    return methodToInvoke.Invoke(this, dicParameters);
                }
            }
            // Also reached when the name is registered but its "MethodInfos" entry is not an
            // IFWTypeMethodInfo.
            throw new Exception("Undefined dynamic method " + strMethodName);
        }

        /// <summary>
        /// Searches only DynamicMethods by exact name and returns null when nothing matches,
        /// instead of throwing.
        /// </summary>
        public virtual IFWDynamicMethodInfo GetMethodByName(string strMethodName) {
            return DynamicMethods.FirstOrDefault(methodInfo => methodInfo.Name == strMethodName);
        }

        #endregion

        /// <summary>
        /// Releases the reference on every stored referencable value and empties the map before the
        /// base container disposes. The info lists are left as they are.
        /// </summary>
        public override void Dispose() {
            if (m_mapDynamicPropertyNameToValue != null) {
                foreach (IIFWReferencable valueToRemove in m_mapDynamicPropertyNameToValue.Values.OfType<IIFWReferencable>()) {
                    valueToRemove.RemoveReference();
                }
                m_mapDynamicPropertyNameToValue.Clear();
            }
            base.Dispose();
        }

    }

}
