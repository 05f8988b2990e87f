// Stands in for Microsoft.WindowsAPICodePack.Shell.PropertySystem.IShellProperty of the Windows
// API Code Pack: one property of a shell item.
namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public interface IShellProperty
    {
        string CanonicalName { get; }

        /// <summary>
        /// The value, null when the item has none.
        /// </summary>
        object ValueAsObject { get; }
    }

    internal class ShellProperty : IShellProperty
    {
        internal ShellProperty(string canonicalName, object value)
        {
            CanonicalName = canonicalName;
            ValueAsObject = value;
        }

        public string CanonicalName { get; private set; }
        public object ValueAsObject { get; private set; }
    }
}
