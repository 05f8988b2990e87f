/*
 * Receives a pressed key with its modifier keys and returns a bool.
 */
using System.Windows.Input;

namespace Scene.Plugin.Composer.Controls
{
    public interface IKeyShortcutClient
    {
        bool NotifyShortcut(Key refKey, ModifierKeys refModifier);
    }
}
