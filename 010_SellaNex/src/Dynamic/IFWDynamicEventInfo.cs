/*
 * Describes an event that belongs to a dynamic type instance, its Owner. The argument list is
 * built from the handler delegate's Invoke signature, using the readable properties of the second
 * parameter's type. Registering or unregistering finds the handler method by name on the handler
 * owner and wraps it in a delegate of EventHandlerType. It then forwards the delegate to the
 * owner's dynamic bind or unbind call, rejecting any other target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Dynamic
{
    public class IFWDynamicEventInfo : IFWEventInfo
    {
        public IIFWDynamicType Owner { get; protected set; }

        public IFWDynamicEventInfo(IIFWDynamicType refOwner, string strName, string strDescription, Type typEventHandlerType)
            : base(strName, strDescription, typEventHandlerType)
        {
            Owner = refOwner;
        }

        /// <summary>
        /// Called from the base constructor, which runs before this class's constructor body, so
        /// Owner is still null while this executes.
        /// </summary>
        protected override void SetParametersInfo()
        {
            MethodInfo[] refMethodInfos = EventHandlerType.GetMethods();

            // Every delegate type exposes an Invoke method whose parameters match the handler
            // signature.
            MethodInfo refInvokeMethodInfo = refMethodInfos.FirstOrDefault(refMemberInfo => refMemberInfo.Name == "Invoke");
            
            if(refInvokeMethodInfo == null)
            {
                return;
            }

            ParameterInfo[] refParameterInfos = refInvokeMethodInfo.GetParameters();

            // Only two-parameter (sender, args) handlers are described; for any other shape
            // Arguments is left unset.
            if(refParameterInfos.Count() != 2)
            {
                return;
            }

            ParameterInfo refArgsParameterInfo = refParameterInfos[1];

            List<IFWTypePropertyInfo> listProperties = IFWReflection.ListAllProperties(refArgsParameterInfo.ParameterType);

            // Only properties with a getter become arguments, since the handler can only read
            // values from the args object.
            Arguments = listProperties.Where(refProperty => refProperty.HasGetMethod).ToArray();
        }

        public override void RegisterEventHandler(object objTarget, object objEventHandlerOwner, string strEventHandlerName)
        {
            // The lookup covers public and non-public instance methods, so private handlers can be
            // bound by name.
            MethodInfo method = objEventHandlerOwner.GetType().GetMethod(strEventHandlerName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            Delegate delEventDelegate = Delegate.CreateDelegate(EventHandlerType, objEventHandlerOwner, method);

            // The target must be the very owner instance, compared by reference; any other object
            // throws after the delegate is built.
            if(objTarget == Owner)
            {
                (objTarget as IIFWDynamicType).BindToDynamicEvent(Name, delEventDelegate);
            }
            else
            {
                throw new Exception("Cannot register a dynamic event on something else than the dynamic event owner !");
            }
            

        }

        public override void UnregisterEventHandler(object objTarget, object objEventHandlerOwner, string strEventHandlerName)
        {
            MethodInfo method = objEventHandlerOwner.GetType().GetMethod(strEventHandlerName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            // A fresh delegate is built here. Delegates with the same target and method compare
            // equal, so it can match the one bound earlier.
            Delegate delEventDelegate = Delegate.CreateDelegate(EventHandlerType, objEventHandlerOwner, method);

            if (objTarget == Owner)
            {
                (objTarget as IIFWDynamicType).UnbindFromDynamicEvent(Name, delEventDelegate);
            }
            else
            {
                throw new Exception("Cannot unregister a dynamic event from other something else than the dynamic event owner !");
            }
        }

        /// <summary>
        /// Copies the current arguments into a list, appends one, and stores a new array. Null
        /// Arguments is treated as empty, so two existing arguments become three and none becomes
        /// one.
        /// </summary>
        public void AddArgument(IFWPropertyInfo refArgument)
        {
            List<IFWPropertyInfo> listArguments = null;

            if (Arguments != null)
            {
                listArguments = Arguments.ToList();
            }
            else
            {
                listArguments = new List<IFWPropertyInfo>();
            }

            listArguments.Add(refArgument);

            Arguments = listArguments.ToArray();
        }
    }
}
