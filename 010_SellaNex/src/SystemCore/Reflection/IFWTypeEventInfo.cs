/*
 * Wraps a reflected EventInfo so that events can be described and wired by handler name.
 * SetParametersInfo reads the Invoke signature of the handler delegate; when that signature has
 * exactly two parameters, it lists the readable properties of the second parameter's type as
 * Arguments. RegisterEventHandler and UnregisterEventHandler look up a named instance method on
 * the owner, bind it into a delegate of EventHandlerType, and add it to or remove it from the
 * target.
 */
using SellaNex.Common;
using System;
using System.Linq;
using System.Reflection;

namespace SellaNex.SystemCore.Reflection
{
    public class IFWTypeEventInfo : IFWEventInfo
    {
        #region Properties
        public EventInfo SystemInfo { get; protected set; }
        #endregion

        #region Constructors
        public IFWTypeEventInfo(string strName, string strDescription, Type typEventHandlerType, EventInfo refSystemInfo)
            : base(strName, strDescription, typEventHandlerType)
        {
            SystemInfo = refSystemInfo;
        }
        #endregion

        #region MemberInfo Overrides

        protected override void SetParametersInfo()
        {
            //Retrieve Invoke method
            MethodInfo[] arrMethods = EventHandlerType.GetMethods();
            // Every delegate type defines Invoke, and its parameters mirror the handler signature;
            // a type without Invoke returns early and leaves Arguments unset.
            MethodInfo refInvokeMethod = arrMethods.FirstOrDefault(refMemberInfo => refMemberInfo.Name == "Invoke");
            if (refInvokeMethod == null)
                return;

            ParameterInfo[] parameters = refInvokeMethod.GetParameters();
            // Only the sender-and-args shape is handled; for example, EventHandler<T>.Invoke has
            // two parameters, so the readable properties of T become Arguments.
            if (parameters.Count() != 2)
                return;

            //Extract args
            ParameterInfo refArgs = parameters[1];
            var refProperties = IFWReflection.ListAllProperties(refArgs.ParameterType);
            Arguments = refProperties.Where(refProperty => refProperty.HasGetMethod).ToArray();
        }
        #endregion

        #region Public Methods

        public override void RegisterEventHandler(object objTarget, object objEventHandlerOwner, string strEventHandlerName)
        {
            MethodInfo refHandlerMethodInfo = objEventHandlerOwner.GetType().GetMethod(strEventHandlerName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            Delegate refDelegate = Delegate.CreateDelegate(EventHandlerType, objEventHandlerOwner, refHandlerMethodInfo);

            SystemInfo.AddEventHandler(objTarget, refDelegate);
        }

        public override void UnregisterEventHandler(object objTarget, object objEventHandlerOwner, string strEventHandlerName)
        {
            MethodInfo refHandlerMethodInfo = objEventHandlerOwner.GetType().GetMethod(strEventHandlerName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            // Removal works because a delegate built from the same owner and method equals the one
            // added earlier, so RemoveEventHandler can match it.
            Delegate refDelegate = Delegate.CreateDelegate(EventHandlerType, objEventHandlerOwner, refHandlerMethodInfo);

            SystemInfo.RemoveEventHandler(objTarget, refDelegate);
        }
        #endregion
    }
}
