/*
 * Describes one entry of a WPF menu: its text, icon, check state, shortcut key and nested child
 * entries. It also exposes one bindable command that forwards to every command in the Commands
 * list. That command is built on first read and prefers CommandParameter over the parameter
 * supplied by the caller. GetKeyboardShortcut turns the key and modifier settings into display
 * text. One subclass adds a main-menu category and the other adds nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Contracts.Services
{
    public class MenuItemInfos
    {
        /// <summary>
        /// Stays null until Command is first read, so each later read returns the same instance.
        /// </summary>
        private IFWDelegateCommand m_refCommand = null;

        public String Token
        {
            get;
            set;
        }

        public String Header
        {
            get;
            set;
        }

        public String Icon
        {
            get;
            set;
        }

        public bool IsCheckable
        {
            get;
            set;
        }

        public bool IsChecked
        {
            get;
            set;
        }

        public bool IsSeparator
        {
            get;
            set;
        }

        public int IndexInMenu
        {
            get;
            set;
        }

        public object Context
        {
            get;
            set;
        }

        public bool IsSubmenuOpen
        {
            get;
            set;
        }

        public bool IsTextInput
        {
            get;
            set;
        }

        public String ToolTip
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }

        public System.Windows.Input.Key InputKey
        {
            get;
            set;
        }

        public System.Windows.Input.ModifierKeys InputModifierKeys
        {
            get;
            set;
        }

        public bool UseShortcutAsCommand
        {
            get;
            set;
        }

        public bool AutoRegisterShortcut
        {
            get;
            set;
        }

        public object Data
        {
            get;
            set;
        }

        public IFWDelegateCommand Command
        {
            get
            {
                if (m_refCommand == null)
                {
                    m_refCommand = new IFWDelegateCommand(OnCommand, CanExecuteCommand);
                }

                return m_refCommand;
            }
        }

        /// <summary>
        /// Runs each command in Commands in list order, passing CommandParameter when it is set and
        /// param otherwise. With an empty list it does nothing.
        /// </summary>
        private void OnCommand(object param)
        {
            object realParam = (CommandParameter != null) ? CommandParameter : param;

            Commands.ForEach(x => x.Execute(CommandParameter ?? realParam));
        }

        /// <summary>
        /// Returns true only if every registered command accepts the chosen parameter. It stops at
        /// the first refusal, and an empty list yields true.
        /// </summary>
        private bool CanExecuteCommand(object param)
        {
            object realParam = (CommandParameter != null) ? CommandParameter : param;

            foreach (IFWDelegateCommand command in Commands)
            {
                if (!command.CanExecute(realParam))
                {
                    return false;
                }
            }
            return true;
        }
        
        public object CommandParameter
        {
            get;
            set;
        }

        public ObservableCollection<MenuItemInfos> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Starts empty and is shared by OnCommand and CanExecuteCommand, so commands added here
        /// change what the single Command property does.
        /// </summary>
        public List<IFWDelegateCommand> Commands = new List<IFWDelegateCommand>();

        public MenuItemInfos()
        {
            // Starts empty, so child entries can be added without a null check.
            Items = new ObservableCollection<MenuItemInfos>();
            CommandParameter = null;
        }

        public string GetKeyboardShortcut()
        {
            // Key.None gives an empty key part, and "Oem" is removed from key names, so OemPlus
            // becomes "Plus".
            string strKeyboardShortcut = ((InputKey == Key.None) ? "" : InputKey.ToString().Replace("Oem", ""));

            // Digit keys are named D0 to D9, so a two-character name starting with D drops the D
            // and D5 becomes "5". Longer names such as Delete keep their D.
            if (strKeyboardShortcut.StartsWith("D") && strKeyboardShortcut.Length == 2)
                strKeyboardShortcut = strKeyboardShortcut.Substring(1, 1);

            // Modifiers are always written in Ctrl, Shift, Alt order, so Shift|Control with D1
            // yields "Ctrl+Shift+1". Other modifier flags are left out.
            String strModifiersKeys = ((InputModifierKeys & ModifierKeys.Control) == ModifierKeys.Control) ? "Ctrl+" : "";
            if ((InputModifierKeys & ModifierKeys.Shift) == ModifierKeys.Shift)
                strModifiersKeys += "Shift+";
            if ((InputModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
                strModifiersKeys += "Alt+";

            // With modifiers but Key.None, the result ends in a plus sign, for example "Ctrl+".
            return strModifiersKeys + strKeyboardShortcut;
        }
    }

    public class MainMenuItemInfos : MenuItemInfos
    {
        /// <summary>
        /// Each category has a fixed numeric value from 0 to 6.
        /// </summary>
        public enum MenuCategories
        {
            FileMenu = 0,
            EditMenu = 1,
            PresentationMenu = 2,
            InsertMenu = 3,
            ViewMenu = 4,
            WindowMenu = 5,
            HelpMenu = 6
        }

        public MenuCategories MenuCategory
        {
            get;
            set;
        }
    }

    public class PopUpMenuItemInfos : MenuItemInfos
    {
    }
}
