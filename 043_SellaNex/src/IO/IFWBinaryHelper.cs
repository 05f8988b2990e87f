using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SellaNex.Helpers;

namespace SellaNex.IO
{
    /// <summary>
    /// Binary serialization helpers. Reads are limited by a binder to the target type's namespace
    /// and simple core types.
    /// </summary>
    internal static class IFWBinaryHelper
    {
        /// <summary>
        /// An overridden SerializationBinder for deserializing objects from
        /// one type to another.
        /// </summary>
        private sealed class BinaryBinder : SerializationBinder
        {
            // The full-name of the current assembly, namespace and type we are dealing with.
            private string AssemblyName;
            private string NameSpace;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type">The type of object we will be deserializing</param>
            public BinaryBinder(Type type)
            {
                type = ElementSource(type);
                NameSpace = type.Namespace;
                AssemblyName = type.Assembly.FullName;
            }

            /// <summary>
            /// For core generic collections and arrays, returns the first element type that is
            /// not from the core library; otherwise returns the type itself.
            /// </summary>
            private static Type ElementSource(Type type)
            {
                if (type.IsArray)
                    return ElementSource(type.GetElementType());
                if (type.IsGenericType && type.Assembly == typeof(object).Assembly)
                {
                    var own = type.GetGenericArguments().Select(ElementSource)
                        .FirstOrDefault(a => a.Assembly != typeof(object).Assembly);
                    if (own != null)
                        return own;
                }
                return type;
            }

            /// <summary>
            /// This method is called when deserializing objects. It will return
            /// the Type object of the passed assembly and type definitions.
            /// </summary>
            /// <param name="assemblyName">The assembly the object was originaly
            /// from</param>
            /// <param name="typeName">The full type-name of the object to
            /// deserialize</param>
            /// <returns>Type of the deserialized object</returns>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type typeToDeserialize = null;

                // Core library types are allowed only if IsAllowedCoreType accepts them. Any other
                // type is rejected with an exception.
                if (assemblyName.Contains("mscorlib"))
                {
                    typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
                    if (typeToDeserialize == null || !IsAllowedCoreType(typeToDeserialize))
                    {
                        throw new SerializationException("Type '" + typeName + "' is not allowed for deserialization.");
                    }
                }
                else
                {
                    // Non-core types are rebound by short name into the target type's namespace
                    // and assembly. This lets data written from another assembly or namespace
                    // still load.
                    var split = typeName.Split('.');
                    var TypeName = split[split.Length - 1];
                    typeToDeserialize = Type.GetType(String.Format("{0}.{1}, {2}",
                        NameSpace, TypeName, AssemblyName));
                    if (typeToDeserialize == null)
                    {
                        throw new SerializationException("Type '" + typeName + "' cannot be resolved for deserialization.");
                    }
                }

                return typeToDeserialize;
            }

            /// <summary>
            /// Restricts core library types to plain values, strings, arrays and
            /// collections built from such types or from the target assembly.
            /// </summary>
            private bool IsAllowedCoreType(Type type)
            {
                // Types from the target assembly, such as generic arguments, are allowed.
                if (type.Assembly.FullName == AssemblyName && type.Assembly != typeof(object).Assembly)
                    return true;
                if (type.IsArray)
                    return IsAllowedCoreType(type.GetElementType());
                // Delegates are excluded, and so are all assemblies other than the core library
                // and the target assembly.
                if (type.Assembly != typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(type))
                    return false;
                if (type.IsGenericType)
                {
                    if (!type.GetGenericArguments().All(IsAllowedCoreType))
                        return false;
                    // After the arguments are checked, the open generic definition is tested, so
                    // List<int> passes as a System.Collections.Generic type.
                    type = type.GetGenericTypeDefinition();
                }
                return type.IsValueType || type == typeof(string)
                    || type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic";
            }
        }

        /// <summary>
        /// Never throws. Any failure, including a type the binder rejects, is logged and default(T)
        /// is returned.
        /// </summary>
        public static T ReadFromBytes<T>(this byte[] data)
        {
            T data1 = default(T);
            try
            {
                using (MemoryStream serializationStream = new MemoryStream(data))
                    data1 = (T)new BinaryFormatter() { Binder = new BinaryBinder(typeof(T)) }.Deserialize(serializationStream);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteDebugEntry(null, "[BinaryHelper] Error while reading bytes: " + ex, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Low);
            }
            return data1;
        }

        /// <summary>
        /// Not wrapped in try. Serialization errors, for example from a type not marked
        /// serializable, reach the caller.
        /// </summary>
        public static byte[] GetBytes<T>(this T binary)
        {
            byte[] array;

            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, binary);
                array = ms.ToArray();
                ms.Close();
            }
            return array;
        }
    }
}
