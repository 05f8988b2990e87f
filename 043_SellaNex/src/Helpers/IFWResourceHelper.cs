using System.IO;
using System.Reflection;

namespace SellaNex.Helpers
{
    public static class IFWResourceHelper
    {
        /// <summary>
        /// Helper to access embedded resources.
        /// Use callingAssembly to not forget the resource path.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <returns>The resource content as a string.</returns>
        public static string GetEmbeddedResource(string resourceName)
        {
            // GetCallingAssembly must be called here, not in the overload, or the helper's own
            // assembly would be searched.
            return IFWResourceHelper.GetEmbeddedResource(resourceName, Assembly.GetCallingAssembly(), null);
        }

        /// <summary>
        /// Helper to access embedded resources.
        /// Use callingAssembly to not forget the resource path.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <returns>The resource content as a string.</returns>
        public static string GetEmbeddedResource(string resourceName, string strAssemblyNamespace)
        {
            return IFWResourceHelper.GetEmbeddedResource(resourceName, Assembly.GetCallingAssembly(), strAssemblyNamespace);
        }

        /// <summary>
        /// Helper to access embedded resources.
        /// Use callingAssembly to not forget the resource path.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <returns>The resource content as a bytes array.</returns>
        public static byte[] GetEmbeddedResourceAsBytes(string resourceName)
        {
            return IFWResourceHelper.GetEmbeddedResourceAsBytes(resourceName, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Name is formatted first; returns null when no such resource exists. Example: "Data/My
        /// file.txt" in assembly Foo becomes "Foo.Data.My_file.txt".
        /// </summary>
        public static string GetEmbeddedResource(string resourceName, Assembly assembly, string strAssemblyNamespace = null)
        {
            // Retrieves file resource name
            resourceName = IFWResourceHelper.FormatResourceName(assembly, resourceName, strAssemblyNamespace);

            // Gets content file
            using (Stream ressourceStream = assembly.GetManifestResourceStream(resourceName))
            {
                if (ressourceStream == null)
                    return null;

                using (StreamReader stream = new StreamReader(ressourceStream))
                    return stream.ReadToEnd();
            }
        }

        /// <summary>
        /// Unlike the string overload, the name is used as given and must already be the full
        /// manifest name.
        /// </summary>
        public static byte[] GetEmbeddedResourceAsBytes(string resourceName, Assembly assembly)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;

                byte[] buffer = new byte[stream.Length];
                // A single Read call may return fewer bytes than requested; the return value is
                // not checked.
                stream.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        private static string FormatResourceName(Assembly assembly, string resourceName, string strAssemblyNamespace = null)
        {
            // Defaults to the assembly name, which matches the default namespace only when the two
            // are the same.
            if (strAssemblyNamespace == null)
                strAssemblyNamespace = assembly.GetName().Name;

            // Mirrors how resource names are built from folder paths: separators become dots and
            // spaces become underscores.
            return strAssemblyNamespace + "." + resourceName.Replace(" ", "_")
                                                     .Replace("\\", ".")
                                                     .Replace("/", ".");
        }
    }
}
