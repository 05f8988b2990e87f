/*
 * Lets an asset view model gain properties, events and methods at runtime, registered by name and
 * then read, written, bound to or invoked by name. Each kind has a descriptor list; property
 * values live in a separate name-to-value dictionary, while event and method descriptors keep
 * their backing IFWTreeEvent or MethodInfo in Metadatas under "TreeEvent" and "MethodInfos".
 * Register and unregister calls raise matching Added/Removed events, and value writes raise
 * DynamicPropertyValueChanged. A name must be registered before its value, binding or invocation
 * works.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.MVVM;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.AssetViews;
using SellaNex.Dynamic;
using SellaNex.SystemCore.Reflection;
using System.Reflection;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Events;

namespace SellaNex.Assets.Patterns.Dynamics
{
    public class IFWDynamicAssetViewVM<T> : IFWAssetViewVM<T>, IIFWDynamicType where T : class, IIFWContract
    {
        #region Attributes

        /// <summary>
        /// Holds dynamic property values keyed by name with the default case-sensitive comparer; an
        /// entry exists only between RegisterDynamicProperty and UnregisterDynamicProperty, and the
        /// value accessors treat its presence as the test for a dynamic name.
        /// </summary>
        protected Dictionary<String, Object> m_mapDynamicPropertyNameToValue = new Dictionary<String, Object>();
        #endregion    

        #region Constructors
        /// <summary>
        /// Starts with three empty lists so registration and the name lookups can use them at once;
        /// the setters are public, and only HasDynamicProperty checks a list for null.
        /// </summary>
        public IFWDynamicAssetViewVM()
        {
            DynamicProperties = new List<IFWDynamicPropertyInfo>();
            DynamicEvents = new List<IFWDynamicEventInfo>();
            DynamicMethods = new List<IFWDynamicMethodInfo>();
        }
        #endregion

        #region IIFWDynamicType Implementation

        public List<IFWDynamicPropertyInfo> DynamicProperties { get; set; }
        public List<IFWDynamicEventInfo> DynamicEvents { get; set; }
        public List<IFWDynamicMethodInfo> DynamicMethods { get; set; }

        /// <summary>
        /// Each Raise method checks for subscribers, then invokes the handler with this as sender
        /// and the descriptor or property name wrapped in IFWGenericEventArgs; with no subscribers
        /// nothing happens.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<IFWDynamicPropertyInfo>> DynamicPropertyAdded;
        public void RaiseDynamicPropertyAdded(IFWDynamicPropertyInfo refInfos) { if (this.DynamicPropertyAdded != null) this.DynamicPropertyAdded(this, new IFWGenericEventArgs<IFWDynamicPropertyInfo>(refInfos)); }

        public event EventHandler<IFWGenericEventArgs<IFWDynamicPropertyInfo>> DynamicPropertyRemoved;
        public void RaiseDynamicPropertyRemoved(IFWDynamicPropertyInfo refInfos) { if (this.DynamicPropertyRemoved != null) this.DynamicPropertyRemoved(this, new IFWGenericEventArgs<IFWDynamicPropertyInfo>(refInfos)); }

        public event EventHandler<IFWGenericEventArgs<string>> DynamicPropertyValueChanged;
        public void RaiseDynamicPropertyValueChanged(string strPropertyName) { if (this.DynamicPropertyValueChanged != null) this.DynamicPropertyValueChanged(this, new IFWGenericEventArgs<string>(strPropertyName)); }

        public event EventHandler<IFWGenericEventArgs<IFWDynamicEventInfo>> DynamicEventAdded;
        public void RaiseDynamicEventAdded(IFWDynamicEventInfo refInfos) { if (this.DynamicEventAdded != null) this.DynamicEventAdded(this, new IFWGenericEventArgs<IFWDynamicEventInfo>(refInfos)); }

        public event EventHandler<IFWGenericEventArgs<IFWDynamicEventInfo>> DynamicEventRemoved;
        public void RaiseDynamicEventRemoved(IFWDynamicEventInfo refInfos) { if (this.DynamicEventRemoved != null) this.DynamicEventRemoved(this, new IFWGenericEventArgs<IFWDynamicEventInfo>(refInfos)); }

        public event EventHandler<IFWGenericEventArgs<IFWDynamicMethodInfo>> DynamicMethodAdded;
        public void RaiseDynamicMethodAdded(IFWDynamicMethodInfo refInfos) { if (this.DynamicMethodAdded != null) this.DynamicMethodAdded(this, new IFWGenericEventArgs<IFWDynamicMethodInfo>(refInfos)); }

        public event EventHandler<IFWGenericEventArgs<IFWDynamicMethodInfo>> DynamicMethodRemoved;
        public void RaiseDynamicMethodRemoved(IFWDynamicMethodInfo refInfos) { if (this.DynamicMethodRemoved != null) this.DynamicMethodRemoved(this, new IFWGenericEventArgs<IFWDynamicMethodInfo>(refInfos)); }

        /// <summary>
        /// Throws if the Infos lookup already finds a property of that name; otherwise stores the
        /// value, appends the descriptor and only then raises DynamicPropertyAdded, so handlers can
        /// already read the value. Example: registering "Price" with 0m makes
        /// GetDynamicPropertyValue("Price", out v) return true with v = 0m.
        /// </summary>
        public void RegisterDynamicProperty(string strPropertyName, Type typType, Object objValue)
        {            
            if (this.Infos.GetPropertyByName(this, strPropertyName, false) == null)
            {
                IFWDynamicPropertyInfo refPropertyInfos = new IFWDynamicPropertyInfo(this, strPropertyName, typType, true, true, null);

                m_mapDynamicPropertyNameToValue[strPropertyName] = objValue;
                this.DynamicProperties.Add(refPropertyInfos);

                this.RaiseDynamicPropertyAdded(refPropertyInfos);
            }
            else
            {
                throw new Exception("A property with this name is already referenced");
            }
        }

        /// <summary>
        /// Only a name that resolves to an IFWDynamicPropertyInfo can be removed; an ordinary
        /// property or no match throws. The descriptor and value are gone before
        /// DynamicPropertyRemoved fires.
        /// </summary>
        public void UnregisterDynamicProperty(string strPropertyName)
        {
            IFWPropertyInfo refPropertyInfos = this.Infos.GetPropertyByName(this, strPropertyName, false);

            if (refPropertyInfos != null && refPropertyInfos is IFWDynamicPropertyInfo)
            {
                this.DynamicProperties.Remove(refPropertyInfos as IFWDynamicPropertyInfo);
                m_mapDynamicPropertyNameToValue.Remove(strPropertyName);

                this.RaiseDynamicPropertyRemoved(refPropertyInfos as IFWDynamicPropertyInfo);
            }
            else
            {
                throw new Exception("No property has been referenced with this name");
            }
        }

        /// <summary>
        /// The tree event's Name becomes the dynamic event name, and the IFWTreeEvent itself is
        /// kept in Metadatas so raising, binding and unbinding can reach it.
        /// </summary>
        public void RegisterDynamicEvent(IFWTreeEvent refEvent, Type typEventHandlerType)
        {
            if (this.Infos.GetEventByName(this, refEvent.Name, false) == null)
            {
                IFWDynamicEventInfo refEventInfos = new IFWDynamicEventInfo(this, refEvent.Name, "", typEventHandlerType);

                refEventInfos.Metadatas.Add("TreeEvent", refEvent);
                this.DynamicEvents.Add(refEventInfos);

                this.RaiseDynamicEventAdded(refEventInfos);
            }
            else
            {
                throw new Exception("A Event with this name is already referenced");
            }
        }

        public void UnregisterDynamicEvent(IFWTreeEvent refEvent)
        {
            IFWEventInfo refEventInfos = this.Infos.GetEventByName(this, refEvent.Name, false);

            if (refEventInfos != null && refEventInfos is IFWDynamicEventInfo)
            {

                // Unlike property removal, handlers run while the descriptor is still in
                // DynamicEvents.
                this.RaiseDynamicEventRemoved(refEventInfos as IFWDynamicEventInfo);
                this.DynamicEvents.Remove(refEventInfos as IFWDynamicEventInfo);
            }
            else
            {
                throw new Exception("No Event has been referenced with this name");
            }
        }

        /// <summary>
        /// An unknown name is ignored. The args are forwarded through RaiseEvent only when their
        /// TreeEvent is the one registered under that name, so args built for another tree event
        /// are dropped.
        /// </summary>
        protected void RaiseDynamicEvent(string strDynamicEventName, IFWTreeEventArgs refDynamicEventArgs)
        {
            IFWDynamicEventInfo refEventInfos = ((from item in this.DynamicEvents where item.Name == strDynamicEventName select item).FirstOrDefault());

            if(refEventInfos != null)
            {
                IFWTreeEvent refTreeEvent = refEventInfos.Metadatas["TreeEvent"] as IFWTreeEvent;

                if(refDynamicEventArgs.TreeEvent == refTreeEvent) this.RaiseEvent(refDynamicEventArgs);
            }
        }

        /// <summary>
        /// Builds a descriptor under strMethodName from the MethodInfo's signature: one parameter
        /// descriptor per reflected parameter, in order, plus the return type. Example: (string id,
        /// int count) returning bool yields "id"/string, "count"/int and return type bool.
        /// </summary>
        public void RegisterDynamicMethod(string strMethodName, MethodInfo refMethodInfos)
        {
            if (this.Infos.GetMethodByName(this, strMethodName, false) == null)
            {
                ParameterInfo[] tabParameterInfos = refMethodInfos.GetParameters();
                Type typReturnType = refMethodInfos.ReturnType;
                IFWDynamicParameterInfo[] tabDynamicMethodInfos = new IFWDynamicParameterInfo[tabParameterInfos.Length];
                int iIndex = 0;

                foreach(ParameterInfo refParameterInfo in tabParameterInfos)
                {
                    Type typParameterType = refParameterInfo.ParameterType;
                    IFWDynamicParameterInfo refDynamicParameterInfo = new IFWDynamicParameterInfo(this, refParameterInfo.Name, "", null, typParameterType, true);

                    tabDynamicMethodInfos[iIndex++] = refDynamicParameterInfo;
                }

                IFWDynamicMethodInfo refDynamicMethodInfo = new IFWDynamicMethodInfo(this, strMethodName, "", typReturnType, tabDynamicMethodInfos);

                refDynamicMethodInfo.Metadatas["MethodInfos"] = refMethodInfos;
                this.DynamicMethods.Add(refDynamicMethodInfo);

                this.RaiseDynamicMethodAdded(refDynamicMethodInfo);
            }
            else
            {
                throw new Exception("A Method with this name is already referenced");
            }
        }

        public void UnregisterDynamicMethod(string strMethodName)
        {
            IFWMethodInfo refMethodInfos = this.Infos.GetMethodByName(this, strMethodName, false);

            if (refMethodInfos != null && refMethodInfos is IFWDynamicMethodInfo)
            {

                // As with events, handlers run before the descriptor leaves DynamicMethods.
                this.RaiseDynamicMethodRemoved(refMethodInfos as IFWDynamicMethodInfo);
                this.DynamicMethods.Remove(refMethodInfos as IFWDynamicMethodInfo);
            }
            else
            {
                throw new Exception("No Method has been referenced with this name");
            }
        }

        /// <summary>
        /// An unregistered name returns false without adding an entry or raising the event; no
        /// check against the declared type happens, and the event fires even if the value is
        /// unchanged.
        /// </summary>
        public bool SetDynamicPropertyValue(string strPropertyName, Object refValue)
        {
            bool blIsHandled = false;

            if (this.m_mapDynamicPropertyNameToValue.ContainsKey(strPropertyName))
            {
                m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;

                this.RaiseDynamicPropertyValueChanged(strPropertyName);
                blIsHandled = true;
            }

            return blIsHandled;
        }

        /// <summary>
        /// An unregistered name yields false and null, so only the result tells a stored null from
        /// an absent property.
        /// </summary>
        public bool GetDynamicPropertyValue(string strPropertyName, out Object refValue)
        {
            bool blIsHandled = false;

            if (this.m_mapDynamicPropertyNameToValue.ContainsKey(strPropertyName))
            {
                refValue = m_mapDynamicPropertyNameToValue[strPropertyName];
                blIsHandled = true;
            }
            else
            {
                refValue = null;
            }

            return blIsHandled;
        }

        /// <summary>
        /// Compares case-insensitively, unlike the == lookups elsewhere: "price" is reported
        /// present for "Price" even though the value accessors reject "price".
        /// </summary>
        public virtual bool HasDynamicProperty(string strPropertyName)
        {
            return (this.DynamicProperties != null && (from p in this.DynamicProperties where p.Name.Equals(strPropertyName, StringComparison.InvariantCultureIgnoreCase) select p).Any());
        }

        /// <summary>
        /// Resolves the name to its IFWTreeEvent and attaches the delegate via AddTreeEventHandler;
        /// an unregistered name throws.
        /// </summary>
        public void BindToDynamicEvent(string strEventName, Delegate dlgHandler)
        {
            IFWDynamicEventInfo refEventInfos = ((from item in this.DynamicEvents where item.Name == strEventName select item).FirstOrDefault());

            if (refEventInfos != null)
            {
                IFWTreeEvent refTreeEvent = refEventInfos.Metadatas["TreeEvent"] as IFWTreeEvent;

                this.AddTreeEventHandler(refTreeEvent, dlgHandler);
            }
            else
            {
                throw new Exception("Undefined dynamic event !");
            }
        }

        public void UnbindFromDynamicEvent(string strEventName, Delegate dlgHandler)
        {
            IFWDynamicEventInfo refEventInfos = ((from item in this.DynamicEvents where item.Name == strEventName select item).FirstOrDefault());

            if (refEventInfos != null)
            {
                IFWTreeEvent refTreeEvent = refEventInfos.Metadatas["TreeEvent"] as IFWTreeEvent;

                this.RemoveTreeEventHandler(refTreeEvent, dlgHandler);
            }
            else
            {
                throw new Exception("Undefined dynamic event !");
            }
        }

        /// <summary>
        /// Invokes the stored MethodInfo on this instance, with ConvertParameters producing the
        /// argument array from the name-keyed dictionary; the result is returned, null for void
        /// methods.
        /// </summary>
        public object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
        {
            IFWDynamicMethodInfo refMethodInfos = ((from item in this.DynamicMethods where item.Name == strMethodName select item).FirstOrDefault());

            if (refMethodInfos != null)
            {
                MethodInfo refMethodInfo = refMethodInfos.Metadatas["MethodInfos"] as MethodInfo;

                return refMethodInfo.Invoke(this, refMethodInfos.ConvertParameters(dicParameters));
            }
            else
            {
                throw new Exception("Undefined dynamic method !");
            }
        }

        /// <summary>
        /// Searches DynamicMethods only, by exact name, returning the first match or null.
        /// </summary>
        public virtual IFWDynamicMethodInfo GetMethodByName(string strMethodName)
        {
            return ((from methodInfo in this.DynamicMethods where methodInfo.Name == strMethodName select methodInfo).FirstOrDefault());
        }

        #endregion
    }
}
