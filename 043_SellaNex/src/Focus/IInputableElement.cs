/*
 * Declares an element that accepts injected text and keys and updates its focus visuals.
 */
using System.Windows.Input;

namespace SellaNex.Focus
{
    public interface IInputableElement
    {
        void InjectString(string str);
        void InjectKey(Key key);
        void UpdateFocusVisualState(bool isFocusedInContext);
    }
}
