/*
 * Extension methods on Type classify a type by reflection: inheritance, generic collection or
 * dictionary, or simple value. A further helper converts one enum value into another enum type by
 * its numeric value. Each method works alone, and none keeps state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System
{
    public static class IFWTypeHelper
    {
        /// <summary>
        /// Only interface and class pairs can match. A struct child such as int tested against
        /// IComparable returns false, even though int implements it. An interface child matches an
        /// interface it extends or itself; a class child matches an interface it implements, a base
        /// class, or itself.
        /// </summary>
        public static bool IsInheritingType(this Type typTestedChildrenType, Type typTestedParentType)
        {
            if (typTestedChildrenType.IsInterface)
            {
                if (typTestedParentType.IsInterface)
                {
                    if(typTestedChildrenType.GetInterfaces().Contains(typTestedParentType) || typTestedParentType == typTestedChildrenType)
                        return true;
                }
            }
            else if(typTestedChildrenType.IsClass)
            {
                if (typTestedParentType.IsInterface)
                {
                    if (typTestedChildrenType.GetInterfaces().Contains(typTestedParentType))
                        return true;
                }
                else if(typTestedParentType.IsClass)
                {
                    if (typTestedChildrenType.IsSubclassOf(typTestedParentType) || typTestedParentType == typTestedChildrenType)
                        return true;
                }
            }

            return false;
        }


        public static bool CheckIsCollection(this Type refType)
        {
            // string is excluded because it implements IEnumerable<char>.
            if(refType == typeof(string))
                return false;

            // Arrays such as int[] match through IEnumerable<int>. An interface type like
            // IEnumerable<int> is not in its own GetInterfaces list, so it returns false.
            return refType.GetInterfaces()
                        .Any(iface =>
                             iface.IsGenericType
                           && iface.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>));
        }

        public static bool CheckIsDictionary(this Type refType)
        {
            return refType.GetInterfaces()
                        .Any(iface =>
                             iface.IsGenericType
                           && iface.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IDictionary<,>));
        }

        public static bool CheckIsPrimitive(this Type refType)
        {
            // decimal, DateTime and enums are not IsPrimitive, so they return false here.
            return refType.IsPrimitive || refType == typeof(string) || refType == typeof(Uri);
        }

        /// <summary>
        /// Cast an enum to another. Note, that each enum are based on an integral type.
        /// </summary>
        /// <typeparam name="TDest">Type to which cast</typeparam>
        /// <param name="value">Value to convert</param>
        /// <returns>Value converted</returns>
        public static TDest Convert<TDest>(this Enum value) where TDest : struct, IComparable, IFormattable, IConvertible
        {
            if (!typeof(TDest).IsEnum)
                throw new Exception("This method can only convert to an enumerations.");
            try
            {
                // Enum.ToObject carries over the underlying number, not the name, and does not
                // check that TDest defines that number. Any failure is reported as a new Exception
                // naming both the value and the target type.
                return (TDest)Enum.ToObject(typeof(TDest), value);
            }
            catch
            {
                throw new Exception(string.Format("Error converting enumeration {0} to enumeration {1} ",value,typeof(TDest)));
            }
        }
    }
}
