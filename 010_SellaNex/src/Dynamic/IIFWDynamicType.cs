using System;
using System.Collections.Generic;
using SellaNex.Events;

namespace SellaNex.Dynamic
{
    /// <summary>
    /// Represents a type that defines dynamic properties and events.
    /// </summary>
    public interface IIFWDynamicType
    {
        /// <summary>
        /// Retrieves the list of dynamic properties defined by the type.
        /// </summary>
        List<IFWDynamicPropertyInfo> DynamicProperties { get; }

        /// <summary>
        /// Retrieves the list of dynamic events defined by the type.
        /// </summary>
        List<IFWDynamicEventInfo> DynamicEvents { get; }

        /// <summary>
        /// Retrieves the list of dynamic methods defined by the type.
        /// </summary>
        List<IFWDynamicMethodInfo> DynamicMethods { get; }

        /// <summary>
        /// Raises after any dynamic property is added.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<IFWDynamicPropertyInfo>> DynamicPropertyAdded;

        /// <summary>
        /// Raises after any dynamic property is removed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<IFWDynamicPropertyInfo>> DynamicPropertyRemoved;

        /// <summary>
        /// Raises after any dynamic property value changed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<string>> DynamicPropertyValueChanged;

        /// <summary>
        /// Raises after any dynamic event is added.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<IFWDynamicEventInfo>> DynamicEventAdded;

        /// <summary>
        /// Raises after any dynamic event is removed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<IFWDynamicEventInfo>> DynamicEventRemoved;

        /// <summary>
        /// Raises after any dynamic method is added.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<IFWDynamicMethodInfo>> DynamicMethodAdded;

        /// <summary>
        /// Raises after any dynamic method is removed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<IFWDynamicMethodInfo>> DynamicMethodRemoved;

        /// <summary>
        /// Sets the value of a dynamic property.
        /// </summary>
        /// <param name="strPropertyName">The name of the dynamic property to be updated.</param>
        /// <param name="refValue">The new value of the property.</param>
        /// <returns>True if the value has been set properly, false otherwise.</returns>
        bool SetDynamicPropertyValue(string strPropertyName, object refValue);

        /// <summary>
        /// Gets the value of a dynamic property.
        /// </summary>
        /// <param name="strPropertyName">Tthe name of the dynamic property to be updated.</param>
        /// <param name="refValue">The value of the property.</param>
        /// <returns><c>true</c> if the value has been retrieved properly, false otherwise.</returns>
        bool GetDynamicPropertyValue(string strPropertyName, out object refValue);

        /// <summary>
        /// Determines whether a dynamic property exists.
        /// </summary>
        /// <param name="strPropertyName">Name of the property to verify.</param>
        /// <returns>true if dynamic property retrieved.</returns>
        bool HasDynamicProperty(string strPropertyName);

        /// <summary>
        /// Binds a delegate to a specific dynamic event.
        /// </summary>
        /// <param name="strEventName">Name of the mirrored dynamic event.</param>
        /// <param name="dlgHandler">Handler to execute when the event is raised.</param>
        void BindToDynamicEvent(string strEventName, Delegate dlgHandler);

        /// <summary>
        /// Unbinds a delegate from a specific dynamic event.
        /// </summary>
        /// <param name="strEventName">Name of the dynamic event to unbind.</param>
        /// <param name="dlgHandler">Handler to remove from the event.</param>
        void UnbindFromDynamicEvent(string strEventName, Delegate dlgHandler);

        /// <summary>
        /// Invoke a dynamic method.
        /// </summary>
        /// <param name="strMethodName">Name of the method to invoke.</param>
        /// <param name="dicParameters">Dictionnary of ordered arguments</param>
        object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters);

        /// <summary>
        /// Retrieves a dynamic method by name
        /// </summary>
        /// <param name="strMethodName">Name of the method</param>
        /// <returns>Dynamic method or null if not found</returns>
        IFWDynamicMethodInfo GetMethodByName(string strMethodName);
    }
}
