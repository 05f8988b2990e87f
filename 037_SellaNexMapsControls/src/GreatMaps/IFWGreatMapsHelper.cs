using System;
using System.Windows;
using GMap.NET;
using GMap.NET.MapProviders;
using System.Reflection;
using System.Collections.Generic;

namespace SellaNex.Maps.Controls.GreatMaps
{
    public static class IFWGreatMapsHelper
    {
        /// <summary>
        /// Removes reference to the map provider by 
        /// removing provided <see cref="GMapProvider"/> instance from internal static cache.
        /// </summary>
        /// <param name="provider">Provider to unreference</param>
        public static void UnreferenceMapProvider(this GMapProvider provider)
        {
            // Use reflection to access internal members
            Type objType = typeof(GMapProvider);
            // MapProviders is a private static list inside GMapProvider. Providers left in it stay
            // reachable for the life of the process.
            FieldInfo fieldInfo = objType.GetField("MapProviders", BindingFlags.Static | BindingFlags.NonPublic);
            if (fieldInfo != null)
            {
                // The field is static, so the instance passed to GetValue is ignored.
                List<GMapProvider> providers = fieldInfo.GetValue(provider) as List<GMapProvider>;
                if (providers != null)
                {
                    // If the field or the list is missing, nothing is removed and no error is
                    // raised.
                    providers.Remove(provider);
                }
            }
        }
    }
}
