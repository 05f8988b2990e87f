namespace TelveFenComposerApp
{
    /// <summary>
    /// Win32 window message identifiers (WM_*), as handed to a <see cref="NativeMethods.MessageHandler"/>.
    /// </summary>
    internal enum WM
    {
    }
}
