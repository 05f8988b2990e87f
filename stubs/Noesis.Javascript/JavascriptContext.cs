// Stands in for Noesis.Javascript.JavascriptContext and JavascriptFunction (V8 binding): one
// script engine whose globals are .NET objects; here the engine is Jint. Values coming back to
// .NET are plain .NET values: arrays as object[], objects as Dictionary<string, object>, functions
// as JavascriptFunction.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;

namespace Noesis.Javascript
{
    public class JavascriptContext : IDisposable
    {
        private readonly Engine m_Engine;
        private volatile bool m_Terminated;

        public JavascriptContext()
        {
            m_Engine = new Engine();
            m_Engine.ClrTypeConverter = new JavascriptTypeConverter(m_Engine, this);
        }

        internal Engine Engine { get { return m_Engine; } }

        /// <summary>Makes a .NET object (null removes it) a global of the scripts.</summary>
        public void SetParameter(string name, object value)
        {
            lock (m_Engine)
            {
                if (value == null)
                {
                    m_Engine.SetValue(name, JsValue.Undefined);
                }
                else
                {
                    m_Engine.SetValue(name, JsValue.FromObject(m_Engine, value));
                }
            }
        }

        public object GetParameter(string name)
        {
            lock (m_Engine)
            {
                return ToClr(m_Engine.GetValue(name));
            }
        }

        /// <summary>Runs a script and gives the value of its last statement.</summary>
        public object Run(string script)
        {
            // Only this flag stops scripts here, and it is checked before a run starts. A script
            // that is already running keeps going, unlike the V8 binding, where TerminateExecution
            // stops it.
            if (m_Terminated)
            {
                throw new JavascriptException("Script execution terminated.");
            }
            lock (m_Engine)
            {
                // Script errors leave as the exceptions Jint throws, not as the
                // JavascriptException that the V8 binding raises for them.
                return ToClr(m_Engine.Execute(script).GetCompletionValue());
            }
        }

        /// <summary>After this, scripts are no longer run.</summary>
        public void TerminateExecution()
        {
            m_Terminated = true;
        }

        /// <summary>
        /// Frees nothing: SetParameter, GetParameter and JavascriptFunction.Call still work
        /// afterwards, and only later Run calls throw. The V8 binding releases its native context
        /// here.
        /// </summary>
        public void Dispose()
        {
            m_Terminated = true;
        }

        internal object ToClr(JsValue value)
        {
            if (value == null || value.IsUndefined() || value.IsNull())
            {
                return null;
            }
            if (value.IsArray())
            {
                var array = value.AsArray();
                uint length = (uint)array.Get("length").AsNumber();
                var result = new object[length];
                for (uint i = 0; i < length; i++)
                {
                    result[i] = ToClr(array.Get(i.ToString(CultureInfo.InvariantCulture)));
                }
                return result;
            }
            if (value.IsObject())
            {
                var obj = value.AsObject();
                if (obj is ObjectWrapper)
                {
                    return ((ObjectWrapper)obj).Target;
                }
                if (obj is Jint.Native.Function.FunctionInstance)
                {
                    return new JavascriptFunction(this, value);
                }
                if (obj.Class == "Date" || obj.Class == "RegExp")
                {
                    return value.ToObject();
                }
                var dictionary = new Dictionary<string, object>();
                foreach (var property in obj.GetOwnProperties())
                {
                    if (property.Value.Enumerable == true)
                    {
                        dictionary[property.Key] = ToClr(obj.Get(property.Key));
                    }
                }
                return dictionary;
            }
            if (value.IsNumber())
            {
                double number = value.AsNumber();
                if (number == Math.Floor(number) && number >= int.MinValue && number <= int.MaxValue)
                {
                    return (int)number;
                }
                return number;
            }
            return value.ToObject();
        }
    }

    /// <summary>A JavaScript function handed to .NET; Call runs it in its context.</summary>
    public class JavascriptFunction : IDisposable
    {
        private readonly JavascriptContext m_Context;
        private JsValue m_Function;

        internal JavascriptFunction(JavascriptContext context, JsValue function)
        {
            m_Context = context;
            m_Function = function;
        }

        public object Call(params object[] args)
        {
            if (m_Function == null)
            {
                throw new ObjectDisposedException("JavascriptFunction");
            }
            lock (m_Context.Engine)
            {
                var engine = m_Context.Engine;
                JsValue[] arguments = (args ?? new object[0]).Select(a => JsValue.FromObject(engine, a)).ToArray();
                return m_Context.ToClr(engine.Invoke(m_Function, arguments));
            }
        }

        public void Dispose()
        {
            m_Function = null;
        }
    }

    /// <summary>
    /// Carries only a message, without the line and column details of the V8 binding's exception.
    /// </summary>
    public class JavascriptException : Exception
    {
        public JavascriptException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Hands script values to .NET methods the way the V8 binding did: functions as
    /// JavascriptFunction, objects as Dictionary&lt;string, object&gt;, arrays as typed arrays.
    /// </summary>
    internal class JavascriptTypeConverter : DefaultTypeConverter
    {
        private readonly JavascriptContext m_Context;
        private readonly Engine m_Engine;

        public JavascriptTypeConverter(Engine engine, JavascriptContext context) : base(engine)
        {
            m_Engine = engine;
            m_Context = context;
        }

        public override object Convert(object value, Type type, IFormatProvider formatProvider)
        {
            object converted;
            if (TryConvertScriptValue(value, type, out converted))
            {
                return converted;
            }
            return base.Convert(value, type, formatProvider);
        }

        public override bool TryConvert(object value, Type type, IFormatProvider formatProvider, out object converted)
        {
            if (TryConvertScriptValue(value, type, out converted))
            {
                return true;
            }
            return base.TryConvert(value, type, formatProvider, out converted);
        }

        private bool TryConvertScriptValue(object value, Type type, out object converted)
        {
            converted = null;
            if (value == null)
            {
                return false;
            }
            bool isScriptValue = value is Func<JsValue, JsValue[], JsValue> || value is IDictionary<string, object> && !(value is Dictionary<string, object>) || value is object[];
            if (!isScriptValue)
            {
                return false;
            }
            object clr = ToClrValue(value);
            if (type.IsInstanceOfType(clr))
            {
                converted = clr;
                return true;
            }
            var array = clr as object[];
            if (array != null && type.IsArray)
            {
                Type elementType = type.GetElementType();
                var typed = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    typed.SetValue(array[i] == null || elementType.IsInstanceOfType(array[i]) ? array[i] : base.Convert(array[i], elementType, CultureInfo.InvariantCulture), i);
                }
                converted = typed;
                return true;
            }
            return false;
        }

        private object ToClrValue(object value)
        {
            var function = value as Func<JsValue, JsValue[], JsValue>;
            if (function != null)
            {
                // Script functions reach .NET as their Call method; its target is the function.
                var scriptFunction = function.Target as Jint.Native.Function.FunctionInstance;
                JsValue callable = scriptFunction != null ? (JsValue)scriptFunction : JsValue.FromObject(m_Engine, function);
                return new JavascriptFunction(m_Context, callable);
            }
            var dictionary = value as IDictionary<string, object>;
            if (dictionary != null && !(value is Dictionary<string, object>))
            {
                return dictionary.ToDictionary(p => p.Key, p => ToClrValue(p.Value));
            }
            var array = value as object[];
            if (array != null)
            {
                return array.Select(ToClrValue).ToArray();
            }
            return value;
        }
    }
}
