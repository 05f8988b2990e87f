using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Extensibility;
using SellaNex.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SellaNex.Composer.ViewServices
{
    /// <summary>
    /// Implementation of the IKeyShortCutService interface.
    /// </summary>
    public class KeyShortCutService : IKeyShortCutService, SellaNex.ServicesLocator.Interfaces.IIFWService
    {
        #region private fields
        private object m_refFocusedPanel;
        private bool m_bIsCtrlPressed;
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the panel with focus. The previously focused panel loses its focus.
        /// </summary>
        public object FocusedPanel
        {
            get
            {
                return m_refFocusedPanel;
            }
            set
            {
                // Only a real change clears the old panel's IsFocused, so setting the same panel
                // again does nothing. The new panel's IsFocused flag is not set here.
                if (value != m_refFocusedPanel)
                {
                    if (m_refFocusedPanel != null)
                    {
                        IPanel panel = m_refFocusedPanel as IPanel;
                        // The field is cleared before IsFocused is set to false, so a handler
                        // reacting to that change sees no focused panel.
                        m_refFocusedPanel = null;
                        if(panel != null)
                           panel.IsFocused = false;
                    }

                    m_refFocusedPanel = value;                                                         
                }
            }
        }
        #endregion

        #region KeyShortCutService

        /// <summary>
        /// Constructor of the key shortcut service.
        /// </summary>
        public KeyShortCutService()
        {
            // The service only binds to the main window if it exists when the service is built; a
            // service created earlier never receives key events.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                CommandBinding binding = new CommandBinding(KeybindingCommand, ExecuteKeybindingCommand);
                Application.Current.MainWindow.CommandBindings.Add(binding);
                Application.Current.MainWindow.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
                Application.Current.MainWindow.PreviewKeyUp += new KeyEventHandler(OnPreviewKeyUp);
            }
        }
        #endregion

        #region private methods
        private void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.LeftCtrl || args.Key == Key.RightCtrl)
            {
                m_bIsCtrlPressed = true;
            }

            // Only auto-repeated key presses are blocked, so holding Delete or a Ctrl shortcut
            // does not repeat the edit, while text boxes keep their normal repeat.
            if (args.IsRepeat)
            {
                if (!(args.OriginalSource is TextBoxBase))
                {
                    if((args.Key == Key.Delete) ||
                        (args.Key == Key.Back) ||
                        (args.Key == Key.X && m_bIsCtrlPressed) ||
                        (args.Key == Key.C && m_bIsCtrlPressed) ||
                        (args.Key == Key.V && m_bIsCtrlPressed) ||
                        (args.Key == Key.D && m_bIsCtrlPressed) ||
                        (args.Key == Key.Z && m_bIsCtrlPressed) ||
                        (args.Key == Key.Y && m_bIsCtrlPressed))
                    {
                        args.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The Ctrl flag is only updated from this window's key events, so releasing Ctrl in
        /// another window leaves it set.
        /// </summary>
        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                m_bIsCtrlPressed = false;
            }
        }

        private readonly Dictionary<string, List<KeyShortCut>> m_mapBindingCommand = new Dictionary<string, List<KeyShortCut>>();
        private readonly RoutedCommand KeybindingCommand = new RoutedCommand();

        /// <summary>
        /// Class defining a key shortcut.
        /// </summary>
        public class KeyShortCut
        {
            /// <summary>
            /// The key code.
            /// </summary>
            public Key Key
            {
                get;
                set;
            }

            /// <summary>
            /// Other keys pressed together, to enlarge the possibilities.
            /// </summary>
            public ModifierKeys Modifier
            {
                get;
                set;
            }

            /// <summary>
            /// The command linked to the key.
            /// </summary>
            public ICommand Command
            {
                get;
                set;
            }

            /// <summary>
            /// The panel must be focused to execute the shortcut command.
            /// </summary>
            public object Panel
            {
                get;
                set;
            }

            /// <summary>
            /// Convert key pressures to string.
            /// </summary>
            /// <returns>A string.</returns>
            public override string ToString()
            {
                // This text is the dictionary key, so two shortcuts with the same key and
                // modifiers share one entry whatever their panel or command.
                return Key.ToString() + " - " + Modifier.ToString();
            }
        }

        readonly List<FrameworkElement> m_lstShorcutableWindows = new List<FrameworkElement>();
        #endregion

        #region Public methods

        /// <summary>
        /// Bind a command with a key.
        /// </summary>
        /// <param name="key">The key code.</param>
        /// <param name="modifier">Other keys pressed together, to enlarge the possibilities.</param>
        /// <param name="command">The command linked to the key.</param>
        /// <param name="specificPanel">The panel must be focused to execute the shortcut command.</param>
        public void RegisterKey(Key key, ModifierKeys modifier, ICommand command, object specificPanel = null)
        {
           RegisterShortcut(new KeyShortCut() { Key = key, Modifier = modifier, Command = command, Panel = specificPanel });
        }

        /// <summary>
        /// Bind a command with a key.
        /// </summary>
        /// <param name="key">The key code.</param>
        /// <param name="command">The command linked to the key.</param>
        /// <param name="specificPanel">The panel must be focused to execute the shortcut command.</param>
        public void RegisterKey(Key key, ICommand command, object specificPanel = null)
        {
            RegisterShortcut(new KeyShortCut() { Key = key, Modifier = ModifierKeys.None, Command = command, Panel = specificPanel });
        }

        /// <summary>
        /// Register a framework element.
        /// </summary>
        /// <param name="elt">The framework rement to register.</param>
        public void RegisterFrameworkElement(FrameworkElement elt)
        {
            // The element is replaced by the window that holds it, and that window gets copies of
            // the main window's bindings so shortcuts also work there.
            elt = Window.GetWindow(elt);

            // The main window itself and windows already in the list are skipped, so bindings are
            // never added twice.
            if (Application.Current != null && Application.Current.MainWindow != null && !m_lstShorcutableWindows.Contains(elt) && elt != Application.Current.MainWindow)
            {
                foreach (CommandBinding binding in Application.Current.MainWindow.CommandBindings)
                {                    
                    if (elt != null)
                        elt.CommandBindings.Add(binding);
                }

                foreach (InputBinding binding in Application.Current.MainWindow.InputBindings)
                {
                    if (elt != null)
                        elt.InputBindings.Add(binding);
                }

                if (elt != null)
                    m_lstShorcutableWindows.Add(elt);
            }
        }

        /// <summary>
        /// UnRegister a framework element.
        /// </summary>
        /// <param name="elt">The framework element to unregister.</param>
        public void UnRegisterFrameworkElement(FrameworkElement elt)
        {
            // Unregistering only stops future shortcuts from being added; bindings already copied
            // to the window stay in place.
            if (m_lstShorcutableWindows.Contains(elt))
            {
                m_lstShorcutableWindows.Remove(elt);
            }
        }

        private void RegisterShortcut(KeyShortCut refShortcut)
        {
            //RegisterTheKey in myList of Key
            if (!m_mapBindingCommand.ContainsKey(refShortcut.ToString()))
            {
                // The key binding is created only for the first shortcut with a given gesture;
                // later ones just join the list for that gesture.
                m_mapBindingCommand[refShortcut.ToString()] = new List<KeyShortCut>();

                // KeyGesture throws for some key and modifier pairs, such as a letter key with no
                // modifier.
                KeyBinding binding = new KeyBinding(KeybindingCommand, new KeyGesture(refShortcut.Key, refShortcut.Modifier));
                binding.CommandParameter = refShortcut;                
                
                if (Application.Current != null && Application.Current.MainWindow != null)
                {                    
                    Application.Current.MainWindow.InputBindings.Add(binding);
                }

                foreach (FrameworkElement elt in m_lstShorcutableWindows)
                {
                    // A new command binding is added for every new gesture, so registered windows
                    // collect one duplicate command binding per gesture.
                    CommandBinding comBinding = new CommandBinding(KeybindingCommand, ExecuteKeybindingCommand);
                    elt.CommandBindings.Add(comBinding);
                    KeyBinding keyBinding = new KeyBinding(KeybindingCommand, new KeyGesture(refShortcut.Key, refShortcut.Modifier));
                    keyBinding.CommandParameter = refShortcut;
                    elt.InputBindings.Add(keyBinding);
                }
            }

            //Add the command to my key
            List<KeyShortCut> lstOfCurrentKey = m_mapBindingCommand[refShortcut.ToString()];
            lstOfCurrentKey.Add(refShortcut);
        }

        /// <summary>
        /// Execute the command defined for the specified shortcut.
        /// </summary>
        /// <param name="key">The key code.</param>
        /// <param name="modifier">Other keys pressed together, to enlarge the possibilities.</param>
        public void RaiseCommandFromKey(Key key, ModifierKeys modifier)
        {
            var currentKey = new KeyShortCut() { Key = key, Modifier = modifier };
            ExecuteCommandsForShortcut(currentKey.ToString());
        }

        /// <summary>
        /// Check the command defined for the specified shortcut is executable.
        /// </summary>
        /// <param name="key">The key code.</param>
        /// <param name="modifier">Other keys pressed together, to enlarge the possibilities.</param>
        /// <returns>A boolean.</returns>
        public bool CanExecuteCommandFromKey(Key key, ModifierKeys modifier)
        {
            var currentKey = new KeyShortCut() { Key = key, Modifier = modifier };
            List<KeyShortCut> refKeys;
            if (m_mapBindingCommand.TryGetValue(currentKey.ToString(), out refKeys))
            {
                foreach (KeyShortCut refShortcut in refKeys)
                {
                    // Shortcuts with no panel apply everywhere; shortcuts with a panel apply only
                    // while that panel is focused.
                    if (refShortcut.Panel == null || refShortcut.Panel == FocusedPanel)
                    {
                        ICommand refCommand = refShortcut.Command;
                        // CanExecute is checked with a null parameter, while Execute below
                        // receives the shortcut itself as its parameter.
                        if (refCommand.CanExecute(null))
                        {
                            return true;
                        }

                    }
                }
            }
            return false;
        }
        #endregion

        #region Command simulation 

        /// <summary>
        /// Create a command to simulate a shortcut.
        /// </summary>
        /// <param name="key">The key code.</param>
        /// <param name="modifiers">Other keys pressed together, to enlarge the possibilities.</param>
        /// <returns>A command in SellaNex.MVVM.ViewModel type.</returns>
        public IFWDelegateCommand GetSimulateShortcutCommand(Key key, ModifierKeys modifiers)
        {
            return new SimulateShortcutCommand(this, key, modifiers);
        }
        #endregion

        #region private methods

        private void ExecuteKeybindingCommand(object target, ExecutedRoutedEventArgs e)
        {
            var refShortcut = e.Parameter as KeyShortCut;
            if (refShortcut != null)
            {
                ExecuteCommandsForShortcut(refShortcut.ToString());
            }
        }

        /// <summary>
        /// This command executes the right command on a command + registered key combinaison.
        /// </summary>
        /// <param name="strShortcut">The shortcut, as a string.</param>
        private void ExecuteCommandsForShortcut(string strShortcut)
        {
            if (m_mapBindingCommand.ContainsKey(strShortcut))
            {
                List<KeyShortCut> lstCommands = m_mapBindingCommand[strShortcut];

                if (lstCommands != null)
                {
                    foreach (KeyShortCut shortCut in lstCommands)
                    {
                        if (shortCut.Panel == null || shortCut.Panel == FocusedPanel)
                        {
                            ICommand refCommand = shortCut.Command;
                            if (refCommand.CanExecute(null))
                            {
                                refCommand.Execute(shortCut);
                                // Only the first executable command in registration order runs, so
                                // shortcuts registered earlier take priority on a shared gesture.
                                break; // We just execute it for one thing
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
