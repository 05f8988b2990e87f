using System;
using System.Reflection;

namespace LandeRa
{
    public class Version
    {
        static public string ToString()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The fully qualified name is needed because this class is itself called Version.
            System.Version fileVersion = assembly.GetName().Version;
            return fileVersion.ToString();
        }
    }
}
