/*
 * Abstract base for event descriptions: stores the handler type and description, then lets the
 * subclass fill Arguments during construction through SetParametersInfo.
 */
using System;

namespace SellaNex.SystemCore.Reflection
{
    public abstract class IFWEventInfo : IFWItemInfo
    {
        public Type EventHandlerType { get; protected set; }
        public string Description { get; set; }
        public IFWPropertyInfo[] Arguments { get; protected set; }
        
        protected abstract void SetParametersInfo();
        public abstract void RegisterEventHandler(object objTarget, object objEventHandlerOwner, string strEventHandlerName);
        public abstract void UnregisterEventHandler(object objTarget, object objEventHandlerOwner, string strEventHandlerName);

        protected IFWEventInfo(string strName, string strDescription, Type typEventHandlerType)
            : base(strName) 
        {
            Description = strDescription;
            EventHandlerType = typEventHandlerType;

            // EventHandlerType is assigned before this call because the override reads it; the
            // override runs before any derived constructor body.
            SetParametersInfo();
        }
    }
}
