/*
 * Keeps a per-type registry of TypeConverter instances that takes precedence over the framework's
 * TypeDescriptor lookup. Uri is registered with UriTypeConverter at type initialization, and more
 * types can be added through RegisterConverter. GetConverter checks the registry before falling
 * back to TypeDescriptor.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;

#endregion

namespace SellaNex.Helpers
{
    public static class IFWTypeConverter
    {
        #region Private fields

        private static Dictionary<Type, TypeConverter> s_mapTypeToConverterType;

        #endregion

        #region Constructors and destructors

        static IFWTypeConverter()
        {
            s_mapTypeToConverterType = new Dictionary<Type, TypeConverter>();

            RegisterConverter(typeof(Uri), typeof(UriTypeConverter));
        }

        #endregion

        #region Public methods

        public static void RegisterConverter(Type type, Type converterType, bool forceReplace = false)
        {
            // Duplicates are rejected before any instance is created, unless forceReplace is set;
            // in that case the new converter overwrites the old one.
            if (s_mapTypeToConverterType.ContainsKey(type) && !forceReplace)
                throw new InvalidOperationException("A converter for this type has already been registered");

            // Needs a public parameterless constructor. A type that is not a TypeConverter is
            // still instantiated, then rejected by the null check below.
            TypeConverter converter = Activator.CreateInstance(converterType) as TypeConverter;

            if (converter == null)
                throw new InvalidCastException("The given converter type is not a TypeConverter");

            s_mapTypeToConverterType[type] = converter;
        }

        public static bool HasCustomConverter(Type t)
        {
            return s_mapTypeToConverterType.ContainsKey(t);
        }

        public static TypeConverter GetConverter(Type type)
        {
            if (s_mapTypeToConverterType.ContainsKey(type))
                return s_mapTypeToConverterType[type];

            return System.ComponentModel.TypeDescriptor.GetConverter(type);
        }

        #endregion
    }
}
