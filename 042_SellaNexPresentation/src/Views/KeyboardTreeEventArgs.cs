/*
 * Tree event arguments for a key press, keeping the pressed key, its modifier keys and a readable
 * shortcut text built from them by GetKeyboardShortcut.
 */
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using System.Windows.Input;

namespace SellaNex.Presentation.Views
{
    public class KeyboardTreeEventArgs : IFWTreeEventArgs
    {
        [IFWComposerAttribute(Description = "Key or keyboard shortcut", DisplayedName = "Key or keyboard shortcut", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfacePropertyAttribute()]
        public string Keys { get; protected set; }

        public Key PressedKey { get; protected set; }

        public ModifierKeys Modifiers { get; protected set; }

        public KeyboardTreeEventArgs(IFWTreeEvent treeEvent, ScreenViewVM refViewModel, Key key, ModifierKeys modifiers)
            : base(treeEvent, refViewModel)
        {
            Keys = GetKeyboardShortcut(key, modifiers);
            this.PressedKey = key;
            this.Modifiers = modifiers;
        }

        public static String GetKeyboardShortcut(Key key, ModifierKeys modifiers)
        {
            // Key.None gives an empty key part; "Oem" is removed from the name, so OemPlus becomes
            // "Plus". A two-character name starting with D drops the D, so D5 becomes "5" while
            // the letter key D stays "D".
            String keyStr = key == Key.None ? "" : key.ToString().Replace("Oem", "");
            if (keyStr.StartsWith("D") && keyStr.Length == 2)
            {
                keyStr = keyStr.Substring(1, 1);
            }
            // Modifiers are always listed as Ctrl, Shift, Alt; for example, Control and Shift with
            // D5 give "Ctrl+Shift+5". Other modifier flags add no text.
            String modifiersStr = (modifiers & ModifierKeys.Control) == ModifierKeys.Control ? "Ctrl+" : "";
            if ((modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                modifiersStr += "Shift+";
            }
            if ((modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                modifiersStr += "Alt+";
            }

            return modifiersStr + keyStr;
        }

        /// <summary>
        /// Shared event descriptor, created once when the type is first used, named "KeyPressed"
        /// with direct routing and broadcast dispatching.
        /// </summary>
        public static IFWTreeEvent KeyPressedTreeEvent = new IFWDispatchableTreeEvent("KeyPressed", IFWRoutingMode.Direct, IFWDispatchingModes.Broadcast);
     
    }
}
