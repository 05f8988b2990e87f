/*
 * Bridges .NET and a JavaScript context: the context publishes one instance as the script global
 * telvefenWrapperInterface, and .NET callers drive script objects by id through it. Each internal
 * method builds a call on that global from escaped string literals and runs it under a lock on the
 * context. On failure the methods log and return null, false or -1 instead of throwing.
 * ConvertValueFromJavaScript maps script values back, turning id strings into object, array or
 * promise wrappers. The public notify methods raise the three events and, being public on the
 * published object, are reachable from script.
 */
using System;
using System.Collections.Generic;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    /// <summary>
    /// Wrapper interface to manipulate dynamic values created in javascript context.
    /// </summary>
    public class IFWJavaScripWrapperInterface : IDisposable
    {
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        public IFWJavaScriptContext Context { get; protected set; }

        /// <summary>
        /// Must equal the name the context publishes this instance under, and the global name
        /// written literally into every script call below.
        /// </summary>
        public const string INSTANCE_JS_NAME = "telvefenWrapperInterface";

        /// <summary>
        /// The prefixes mark which kind of script value an id refers to. None of them starts
        /// another, so "arrayWrapper_3" does not start with "wrapper_" and the Is...WrapperId
        /// checks cannot confuse kinds.
        /// </summary>
        private const string OBJECT_WRAPPER_PREFIX = "wrapper_";

        private const string ARRAY_WRAPPER_PREFIX = "arrayWrapper_";

        private const string PROMISE_WRAPPER_PREFIX = "promiseWrapper_";

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers receive the wrapper id string as sender, not this instance, so subscribers can
        /// tell which script object changed.
        /// </summary>
        public void notifyPropertyChanged(string warpperId, string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(warpperId, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event IFWJavascriptTriggerEventHandler TriggerDetected;

        /// <summary>
        /// As with property changes, the sender is the wrapper id, and args is whatever array the
        /// caller passes.
        /// </summary>
        public void notifyTrigger(string wrapperId, string triggerName, System.Array args)
        {
            if (TriggerDetected != null)
                TriggerDetected(wrapperId, new IFWJavascriptTriggerEventArgs(triggerName, args));
        }

        public event IFWJavaScriptAsyncEventHandler InvokeTerminated;

        /// <summary>
        /// Raised with this instance as sender. Promise wrappers compare the id with their own to
        /// pick out their completion.
        /// </summary>
        public void notifyPromiseTerminated(string id, object result)
        {
            if (InvokeTerminated != null)
                InvokeTerminated(this, new IFWJavaScriptAsyncEventArgs(id, result, null));

        }

        /// <summary>
        /// Error counterpart of notifyPromiseTerminated: Result is null and Error carries the
        /// message.
        /// </summary>
        public void notifyPromiseError(string id, string error)
        {
            if (InvokeTerminated != null)
                InvokeTerminated(this, new IFWJavaScriptAsyncEventArgs(id, null, error));
        }

        /// <summary>
        /// Caches, per wrapper id, whether the script object is an event emitter. Only bool answers
        /// are stored, and the dictionary is guarded by its own lock.
        /// </summary>
        private Dictionary<string, bool> _eventEmitterInfos = new Dictionary<string, bool>();

        /// <summary>
        /// One counter is shared by all three id kinds, so ids stay distinct across kinds: a fresh
        /// instance hands out "wrapper_0", then "arrayWrapper_1", then "promiseWrapper_2".
        /// </summary>
        private long _lastId = 0;

        public IFWJavaScripWrapperInterface(IIFWServicesLocator servicesLocator, IFWJavaScriptContext context)
        {
            this.ServicesLocator = servicesLocator;
            Context = context;
        }

        public string newObjectWrapperId()
        {
            return OBJECT_WRAPPER_PREFIX + _lastId++;
        }

        public string newArrayWrapperId()
        {
            return ARRAY_WRAPPER_PREFIX + _lastId++;
        }

        public string newInvokeId()
        {
            return PROMISE_WRAPPER_PREFIX + _lastId++;
        }

        /// <summary>
        /// Dropping all subscribers cuts pending promise wrappers off from their completions.
        /// Context is null afterwards, so the internal methods must not be called again.
        /// </summary>
        public void Dispose()
        {
            InvokeTerminated = null;
            PropertyChanged = null;
            TriggerDetected = null;

            Context = null;
            ServicesLocator = null;
        }


        /// <summary>
        /// Replaces every occurrence of the text INSTANCE_JS_NAME in the embedded setup script with
        /// the constant's value, then runs it. The context calls this right after publishing the
        /// instance.
        /// </summary>
        internal void Initialize()
        {
            string content = IFWResourceHelper.GetEmbeddedResource("ExternalAssets/Protocols/JavaScript/Embedded/WrapperInterfaceInitialize.js",
                "SellaNex.Assets");

            content = content.Replace("INSTANCE_JS_NAME", INSTANCE_JS_NAME);

            Context.Run(content);
        }

        internal bool IsObjectWrapperId(string value)
        {
            // Null, empty or whitespace-only values are never ids; for any other value only the
            // prefix is checked.
            return !string.IsNullOrWhiteSpace(value) && value.StartsWith(OBJECT_WRAPPER_PREFIX);
        }


        internal bool IsArrayWrapperId(string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.StartsWith(ARRAY_WRAPPER_PREFIX);
        }


        internal bool IsPromiseWrapperId(string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.StartsWith(PROMISE_WRAPPER_PREFIX);
        }

        /// <summary>
        /// Backslashes are doubled first so the escapes added afterwards are not doubled again.
        /// Quotes and line breaks are then escaped so the value fits in a single-quoted script
        /// literal, for example it's becomes it\'s.
        /// </summary>
        private static string EscapeJavaScriptString(string value)
        {
            if (value == null)
                return null;

            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        internal string CreateJavascriptInstance(string className)
        {
            lock (Context)
            {
                try
                {
                    // Yields the script's id for the new object, or null if the script throws or
                    // returns something other than a string.
                    return Context.Run("telvefenWrapperInterface.createInstance('" + EscapeJavaScriptString(className) + "');") as string;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to create Javascript instance of " + className + ".", ex, IFWLogPriority.High);
                }
                return null;
            }
        }

        internal object GetJavascriptProperty(IFWAbstractExternalAssetProtocol protocol, string wrapperId, string propertyName, IFWTypeDescriptor expectedType = null)
        {
            lock (Context)
            {
                object result = null;
                try
                {
                    // If this call throws, result stays null and the conversion below returns null
                    // as well.
                    result = Context.Run("telvefenWrapperInterface.getProperty('" + EscapeJavaScriptString(wrapperId) + "', '" + EscapeJavaScriptString(propertyName) + "');");
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to get Javascript property " + propertyName + ".", ex, IFWLogPriority.High);
                }
                try
                {
                    // A separate try logs a failed conversion apart from a failed script call; in
                    // either case the caller gets null.
                    result = this.ConvertValueFromJavaScript(protocol, result, expectedType);
                    return result;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to convert Javascript value of property " + propertyName + ".", ex, IFWLogPriority.High);
                }
                return null;
            }
        }

        internal bool SetJavascriptProperty(string wrapperId, string propertyName, object value)
        {
            lock (Context)
            {
                try
                {
                    // The value is not quoted here; it goes in as the script text produced by
                    // IFWJavaScriptHelper.Serialize. The method returns true only when Run did not
                    // throw.
                    Context.Run("telvefenWrapperInterface.setProperty('" + EscapeJavaScriptString(wrapperId) + "', '" + EscapeJavaScriptString(propertyName) + "', " + IFWJavaScriptHelper.Serialize(value) + ");");
                    return true;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to set Javascript property " + propertyName + ".", ex, IFWLogPriority.High);
                }
                return false;
            }
        }

        internal void ListenToJavascriptProperty(string wrapperId, string propertyName)
        {
            lock (Context)
            {
                try
                {
                    // Failures are only logged, so the caller gets no signal that the listener was
                    // not added.
                    Context.Run("telvefenWrapperInterface.addListenerForProperty('" + EscapeJavaScriptString(wrapperId) + "', '" + EscapeJavaScriptString(propertyName) + "');");
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to listen to Javascript property " + propertyName + ".", ex, IFWLogPriority.High);
                }
            }
        }

        internal void ListenToJavascriptEvent(string wrapperId, string eventName)
        {
            lock (Context)
            {
                try
                {
                    Context.Run("telvefenWrapperInterface.addListenerForTrigger('" + EscapeJavaScriptString(wrapperId) + "', '" + EscapeJavaScriptString(eventName) + "');");
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to listen to Javascript event " + eventName + ".", ex, IFWLogPriority.High);
                }
            }
        }

        internal bool IsJavascriptObjectEventEmitter(string wrapperId)
        {
            // Stays false when TryGetValue misses, when the script throws, or when it returns a
            // non-bool. Those outcomes are not cached, so the next call asks the script again.
            bool isEventEmitter;
            // The cache is read and written under its own lock.
            bool cached;
            lock (_eventEmitterInfos)
                cached = _eventEmitterInfos.TryGetValue(wrapperId, out isEventEmitter);
            if (!cached)
            {
                lock (Context)
                {
                    try
                    {
                        object result = Context.Run("telvefenWrapperInterface.isEventEmitter('" + EscapeJavaScriptString(wrapperId) + "');");
                        if (result is bool)
                        {
                            isEventEmitter = (bool)result;
                            // The cache lock is taken again, nested inside the context lock, only
                            // to store a definite answer.
                            lock (_eventEmitterInfos)
                                _eventEmitterInfos[wrapperId] = isEventEmitter;
                        }
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to check if object is event emitter Javascript.", ex, IFWLogPriority.High);
                    }
                }
            }
            return isEventEmitter;
        }

        internal object InvokeJavascriptMethod(IFWAbstractExternalAssetProtocol protocol, string wrapperId, string methodName, object[] args, IFWTypeDescriptor expectedType = null)
        {
            lock (Context)
            {
                object result = null;
                try
                {
                    // All args are serialized into one script argument. A promise id returned here
                    // comes back from the conversion as an IFWJavascriptPromiseWrapper, which
                    // waits for InvokeTerminated with that id.
                    result = Context.Run("telvefenWrapperInterface.invoke('" + EscapeJavaScriptString(wrapperId) + "', '" + EscapeJavaScriptString(methodName) + "', " + IFWJavaScriptHelper.Serialize(args) + ");");
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to invoke Javascript method " + methodName + ".", ex, IFWLogPriority.High);
                }
                try
                {
                    result = this.ConvertValueFromJavaScript(protocol, result, expectedType);
                    return result;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to convert Javascript result of method " + methodName + ".", ex, IFWLogPriority.High);
                }
                return null;
            }
        }

        internal int GetJavascriptArrayLength(string wrappedArrayId)
        {
            lock (Context)
            {
                try
                {
                    object result = Context.Run("telvefenWrapperInterface.getArrayLength('" + EscapeJavaScriptString(wrappedArrayId) + "');");
                    // If the result is not a boxed int, this cast throws inside the try and -1 is
                    // returned. So -1 always marks failure, never a length.
                    return (int)result;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to get length of Javascript array. " + wrappedArrayId + ".", ex, IFWLogPriority.High);
                }
                return -1;
            }
        }

        internal object[] GetJavascriptSubArray(string wrappedArrayId, int minIndex, int maxIndex)
        {
            lock (Context)
            {

                try
                {
                    // The indexes are written as number literals; the "+ " before minIndex is a
                    // unary plus in the script and leaves the number unchanged. A result that is
                    // not an object array is logged and gives null.
                    object result = Context.Run("telvefenWrapperInterface.getSubArray('" + EscapeJavaScriptString(wrappedArrayId) + "', + " + minIndex + ", " + maxIndex + ");");
                    return (object[])result;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to get Javascript array  [" + minIndex + ", " + maxIndex + "]. " + wrappedArrayId + ".", ex, IFWLogPriority.High);
                }
                return null;
            }
        }

        internal void DisposeJavascriptWrapper(string wrapperId)
        {
            lock (Context)
            {
                try
                {
                    Context.Run("telvefenWrapperInterface.disposeWrapper('" + EscapeJavaScriptString(wrapperId) + "');");
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to dispose Javascript object " + wrapperId + ".", ex, IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Null stays null. A string with the promise prefix becomes a promise wrapper, and one
        /// with the object or array prefix goes to protocol.CreateObjectWrapper. Any other value is
        /// typed by expectedType when given, else by its runtime type: primitives go through
        /// IFWReflection.ConvertToType, enums are parsed from the value's text, and everything else
        /// yields null.
        /// </summary>
        private object ConvertValueFromJavaScript(IFWAbstractExternalAssetProtocol protocol, object value, IFWTypeDescriptor expectedType = null)
        {
            if (value == null)
                return null;

            IFWTypeDescriptor valueType = (IFWTypeDescriptor)value.GetType();

            if (expectedType != null)
                valueType = expectedType;

            if (value is string)
            {
                string serializedObject = value as string;

                if (IsPromiseWrapperId(serializedObject))
                {
                    return new IFWJavascriptPromiseWrapper(this, serializedObject);
                }

                if (IsObjectWrapperId(serializedObject) || IsArrayWrapperId(serializedObject))
                {
                    return protocol.CreateObjectWrapper(valueType, value);
                }
            }

            if (valueType.CheckIsPrimitive())
            {
                return IFWReflection.ConvertToType(valueType, value);
            }
            else if (valueType.CheckIsEnum())
            {
                // The enum's .NET type comes from IFWExplicitTypeDescriptor. A script value "Red"
                // is parsed by name; the number 1 is parsed from its text "1".
                return Enum.Parse((valueType as IFWExplicitTypeDescriptor).Type, value.ToString());
            }

            return null;
        }
    }

    /// <summary>
    /// Payload of TriggerDetected: the trigger name and the arguments array passed to
    /// notifyTrigger.
    /// </summary>
    public class IFWJavascriptTriggerEventArgs : EventArgs
    {
        public string TriggerName { get; private set; }
        public Array Arguments { get; private set; }

        public IFWJavascriptTriggerEventArgs(string triggerName, Array arguments)
        {
            TriggerName = triggerName;
            Arguments = arguments;
        }
    }

    /// <summary>
    /// Payload of InvokeTerminated: the invoke id plus either Result on success or Error on
    /// failure.
    /// </summary>
    public class IFWJavaScriptAsyncEventArgs : EventArgs
    {
        public string InvokeId { get; private set; }
        public object Result { get; private set; }
        public string Error { get; private set; }

        public IFWJavaScriptAsyncEventArgs(string invokeId, object result, string error)
        {
            InvokeId = invokeId;
            Result = result;
            Error = error;
        }
    }
}
