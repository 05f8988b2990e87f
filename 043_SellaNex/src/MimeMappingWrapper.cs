using System;
using System.Reflection;

/// <summary>
/// This wrapper is responsible to get MIME Mapping for a given file.
/// </summary>
internal class MimeMappingWrapper
{
    private static MethodInfo getMimeMappingMethod;

    /// <summary>
    /// The lookup method is found once, here, and reused by every call; if System.Web or its
    /// MimeMapping type cannot be loaded, the type initializer throws and the class is unusable for
    /// the process.
    /// </summary>
    static MimeMappingWrapper()
    {
        Assembly a = Assembly.LoadWithPartialName("System.Web");
        Type t = a.GetType("System.Web.MimeMapping");

        getMimeMappingMethod = t.GetMethod("GetMimeMapping", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    }

    /// <summary>
    /// Get MIME Mapping for a given file.
    /// </summary>
    public static String GetMimeMapping(String fileName)
    {
        // The method is static, so the target is null; the file name is passed as the single
        // argument.
        return (String)getMimeMappingMethod.Invoke(null, new[] { fileName });
    }
}
