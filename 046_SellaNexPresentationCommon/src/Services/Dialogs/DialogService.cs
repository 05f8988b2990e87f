/*
 * Creates and manages the WPF windows behind the application's dialogs: folder, open and save
 * pickers, chromeless message boxes built around a MessageBoxDialogVM, generic windows that host
 * an IWindowContent, and the two startup panels. Generic dialogs are tracked in a
 * content-to-window map. The content's position, size, visibility, submit and cancel events drive
 * its window, and when the window closes its final geometry is written back into the content.
 * Message boxes are either modal, returning the chosen action's string, or modeless, returning
 * null. The composer startup window is shown or hidden only through its view model's visibility,
 * and is re-centred whenever the main window moves, resizes or changes state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using SellaNex.Controls.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Controls;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using Microsoft.WindowsAPICodePack.Dialogs;
using Screen = System.Windows.Forms.Screen;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// Stateful service: it holds the startup windows, the open generic dialogs, session-only
    /// message box suppressions and a cached set of resource dictionaries. Use one instance for the
    /// lifetime of those windows so that handlers added here can find their entries again.
    /// </summary>
    public class DialogService : IDialogService, IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Set by ShowComposerStartupPanel and set back to null in its Closed handler. Every later
        /// handler checks for null, so main-window events that arrive after the close do nothing.
        /// </summary>
        private Window m_refComposerStartupWindow;
        /// <summary>
        /// Set by ShowPlayerStartupPanel. OnPanelIsVisibleChanged uses it to show or hide the
        /// player panel. Nothing here clears it.
        /// </summary>
        private Window m_refPlayerStartupWindow;
        // Dictionnaire pour associer les différents types de windows à des contenus (le contenu est la clé).
        private readonly ConcurrentDictionary<IWindowContent, Window> m_mapWindowsByContent = new ConcurrentDictionary<IWindowContent, Window>();

        /// <summary>
        /// CheckBox identifiers that the user chose to skip for this service instance only.
        /// ShowMessageBoxWithCheckBox uses this list when bStoreUserPreference is false, so these
        /// choices are lost when the process ends, unlike the persisted MessageBoxList setting.
        /// </summary>
        private List<string> m_lstCheckBoxOptions = new List<string>();

        #region IIFWService interface

        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// Starts at -1 and is replaced by the value passed to the constructor.
        /// </summary>
        protected int m_refApiNumber = -1;

        public int ApiNumber
        {
            get { return m_refApiNumber; }
            set
            {
                // The comparison only skips a redundant write. The effect is the same as a plain
                // assignment.
                if (m_refApiNumber != value)
                    m_refApiNumber = value;
            }
        }

        /// <summary>
        /// The number goes through the ApiNumber setter. ServicesLocator is not set here, so it
        /// must be assigned before any Show method runs, because each of them writes a debug entry
        /// through it first.
        /// </summary>
        public DialogService(int apiNumber)
        {
            ApiNumber = apiNumber;
        }

        #endregion

        #region IDialogService interface

        /// <summary>
        /// Uses the Windows API Code Pack common dialog in folder-picker mode. It returns a
        /// FolderBrowserResult whose Result and SelectedPath are set only when the user confirms.
        /// On cancel or close, the object keeps whatever defaults FolderBrowserResult has.
        /// </summary>
        public IFolderBrowserResult ShowFolderBrowserDialog(string description, string location, bool newFolder = true)
        {
            
            this.ServicesLocator.WriteDebugEntry("Open folder browser dialog to '" + location + "'. Dialog title='" + description + "'.", IFWLogPriority.Medium);
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();

            dialog.IsFolderPicker = true;
            dialog.Title = description;
            dialog.RestoreDirectory = true;

            // The start folder is applied only if it is non-empty and exists on disk, for example
            // "C:\\Temp" when that directory is present. Otherwise the dialog chooses its own
            // starting directory.
            if (!String.IsNullOrEmpty(location) && Directory.Exists(location))
            {
                dialog.InitialDirectory = location;
            }
            
            // Blocks until the user confirms or cancels.
            CommonFileDialogResult refRes = dialog.ShowDialog();

            IFolderBrowserResult result = new FolderBrowserResult();

            if (refRes == CommonFileDialogResult.Ok)
            {
                result.Result = DialogResult.OK;
                // For a folder picker, FileName holds the full path of the chosen folder.
                result.SelectedPath = dialog.FileName;
            }

            return result;
        }

        /// <summary>
        /// Wraps the settings in this library's OpenFileDialog, which returns a Windows Forms
        /// DialogResult. IFWTypeHelper.Convert then maps that into this library's DialogResult.
        /// Application.Current.MainWindow is used without a null check, so a main window must
        /// exist.
        /// </summary>
        public DialogResult ShowOpenFileDialog(IOpenFileDialogSettings info)
        {
            this.ServicesLocator.WriteDebugEntry("Open file dialog '" + info.Title + "'. File filters='" + info.Filters + "'.", IFWLogPriority.Medium);
            OpenFileDialog dialog = new OpenFileDialog(info);

            // Focus is given to the main window before the dialog opens and again after it closes,
            // so that keyboard focus returns to the application once the picker goes away.
            System.Windows.Application.Current.MainWindow.Focus();

            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            System.Windows.Application.Current.MainWindow.Focus();

            return IFWTypeHelper.Convert<DialogResult>(result);
        }

        /// <summary>
        /// Same flow as ShowOpenFileDialog but with the save dialog. Only the focus call after
        /// closing is made here.
        /// </summary>
        public DialogResult ShowSaveFileDialog(ISaveFileDialogSettings info)
        {
            this.ServicesLocator.WriteDebugEntry("Open save file dialog '" + info.Title + "'.", IFWLogPriority.Medium);
            SaveFileDialog dialog = new SaveFileDialog(info);

            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            System.Windows.Application.Current.MainWindow.Focus();

            return IFWTypeHelper.Convert<DialogResult>(result);
        }

        /// <summary>
        /// Shortest overload. It shows a modal, non-topmost box with no details and a single OK
        /// action, and returns that action's result string.
        /// </summary>
        public string ShowMessageBox(string title, string message, string icon)
        {
            return ShowMessageBox(title, message, icon, null, new[] { MessageBoxAction.OK });
        }

        /// <summary>
        /// Core message box builder. isModal chooses between a blocking call that returns the view
        /// model's Result and a modeless display that returns null at once. isTopMost sets
        /// Window.Topmost.
        /// </summary>
        public string ShowMessageBox(string title, string message, string icon, bool isModal, bool isTopMost, MessageBoxDetails details, params MessageBoxAction[] actions)
        {
            // An empty array is rejected with the same ArgumentNullException as a null one, so at
            // least one action is always present for the view model.
            if (actions == null || actions.Length == 0)
                throw new ArgumentNullException("actions");
            this.ServicesLocator.WriteDebugEntry("Show message box '" + title + "'. message='" + message + "'.", IFWLogPriority.Medium);
            // Create the dialog window
            var messageBox = new Window();
            // The window has no border, no chrome and a null background with transparency enabled,
            // so the only visible part is what the view model's visual draws. The size follows
            // that content.
            messageBox.SizeToContent = SizeToContent.WidthAndHeight;
            messageBox.Title = title;
            messageBox.ShowInTaskbar = false;
            messageBox.WindowStyle = WindowStyle.None;
            messageBox.ResizeMode = ResizeMode.NoResize;
            messageBox.AllowsTransparency = true;
            messageBox.Topmost = isTopMost;
            messageBox.Background = null;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Owning the box by the main window keeps it above that window. Without a main window
            // the box has no owner but is still centred on the screen.
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
                messageBox.Owner = System.Windows.Application.Current.MainWindow;

            // The window is created outside the application's visual tree, so the application
            // control's dictionaries are merged in here to make the same resources available to
            // the view model's content.
            MergeResourcesDictionaries(messageBox);

            Uri iconUri = null;
            // A malformed or null icon string throws in the Uri constructor. The exception is
            // swallowed and Icon stays null, so a bad icon path never stops the message box from
            // appearing.
            try
            {
                iconUri = new Uri(icon, UriKind.RelativeOrAbsolute);
            }
            catch (Exception)
            {
            }

            var dlgWindowContent = new MessageBoxDialogVM
            {
                Title = title,
                Icon = iconUri,
                Message = message,
                Details = details,
                Actions = actions.ToList()
            };

            // The view model asks to close and the window closes. Nothing in this method closes
            // the window otherwise, so the view model decides when the box ends.
            dlgWindowContent.CloseRequested += (sender, args) => { messageBox.Close(); };
            
            messageBox.Content = dlgWindowContent;

            if (isModal)
            {
                // ShowDialog blocks until the CloseRequested handler closes the window. Result is
                // therefore read only after the user has picked an action, and the view model is
                // disposed once the value has been taken.
                messageBox.ShowDialog();
                var result = dlgWindowContent.Result;
                dlgWindowContent.Dispose();
                if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
                {
                    System.Windows.Application.Current.MainWindow.Focus();
                }
                return result;
            }
            else
            {
                // In the modeless case this second handler is added after the close handler, so
                // when the view model requests closing, the window is closed first and the view
                // model is then disposed.
                dlgWindowContent.CloseRequested += (sender, args) => dlgWindowContent.Dispose();
                messageBox.Show();
            }

            // Modeless boxes give the caller no result, because the user has not chosen yet.
            return null;
        }

        public string ShowMessageBox(string title, string message, string icon, MessageBoxDetails details, params MessageBoxAction[] actions)
        {
            // Modal and not topmost.
            return ShowMessageBox(title, message, icon,  true, false, details, actions);
        }

        // Show Topmost messageBox
        public string ShowTopMostMessageBox(string title, string message, string icon, MessageBoxDetails details, params MessageBoxAction[] actions)
        {
            // Modal and topmost, so the box stays above all non-topmost windows, including those
            // of other applications.
            return ShowMessageBox(title, message, icon, true, true, details, actions);
        }

    
        /// <summary>
        /// Show a message box with a checkbox option to hide the message box in the next application launch
        /// </summary>
        /// <param name="refMessageBoxCheckBoxInfos">Checkbox information: the identifier of the message box (CheckBoxId) and the checkbox message (CheckBoxMessage).
        /// </param>
        /// <param name="title">MessageBox title</param>
        /// <param name="message"> MessageBox message</param>
        /// <param name="icon">Path to icon file</param>
        /// <param name="details">Message box details</param>
        /// <param name="bStoreUserPreference">Flag indicating if the user preference must be stored or not</param>
        /// <param name="actions">Message box actions</param>
        /// <returns>Result of the messagebox choice</returns>
        public string ShowMessageBoxWithCheckBox(MessageBoxCheckBoxInfos refMessageBoxCheckBoxInfos,string title, string message, string icon, MessageBoxDetails details, bool bStoreUserPreference, params MessageBoxAction[] actions)
        {

            // Without checkbox information nothing is shown and null is returned, the same value
            // as a suppressed box.
            if (refMessageBoxCheckBoxInfos == null)
            {
                return null;
            }

            this.ServicesLocator.WriteDebugEntry("Check message box withcheckbox '" + title + "'. message='" + message + "'. CheckboxId='" + refMessageBoxCheckBoxInfos.CheckBoxId + "'", IFWLogPriority.Medium);

            //Test if messageboxlist is initialized
            if (Properties.Settings.Default.MessageBoxList == null)
            {
                Properties.Settings.Default.MessageBoxList = new StringCollection();
                SaveSettings();
            }

            // Suppression check. With bStoreUserPreference the persisted MessageBoxList is
            // searched, otherwise the in-memory m_lstCheckBoxOptions. An empty CheckBoxId can
            // never match, so such a box is always shown. For example, id "WarnOnExit" already in
            // the list returns null without showing anything.
            if (bStoreUserPreference && !string.IsNullOrEmpty(refMessageBoxCheckBoxInfos.CheckBoxId) && Properties.Settings.Default.MessageBoxList.Contains(refMessageBoxCheckBoxInfos.CheckBoxId))
            {
                return null;
            }
            else if (!bStoreUserPreference && !string.IsNullOrEmpty(refMessageBoxCheckBoxInfos.CheckBoxId) && m_lstCheckBoxOptions.Contains(refMessageBoxCheckBoxInfos.CheckBoxId))
            {
                return null;
            }

            // Validation comes after the suppression check, so a suppressed box with no actions
            // returns null instead of throwing.
            if (actions == null || actions.Length == 0)
                throw new ArgumentNullException("actions");

            this.ServicesLocator.WriteDebugEntry("Show message box withcheckbox '" + title + "'. message='" + message + "'.", IFWLogPriority.Medium);


            // Create the dialog window
            var messageBox = new Window();
            messageBox.SizeToContent = SizeToContent.WidthAndHeight;
            messageBox.Title = title;
            messageBox.ShowInTaskbar = false;
            messageBox.WindowStyle = WindowStyle.None;
            messageBox.ResizeMode = ResizeMode.NoResize;
            messageBox.AllowsTransparency = true;
            messageBox.Topmost = false;
            messageBox.Background = null;
            // Unlike the plain message box, this one is centred on its owner rather than on the
            // screen.
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
                messageBox.Owner = System.Windows.Application.Current.MainWindow;

            MergeResourcesDictionaries(messageBox);
            
            Uri iconUri = null;
            try
            {
                iconUri = new Uri(icon, UriKind.RelativeOrAbsolute);
            }
            catch (Exception)
            {
            }

            var dlgWindowContent = new MessageBoxDialogVM
            {
                Title = title,
                Icon = iconUri,
                Message = message,
                Details = details,
                Actions = actions.ToList(),
                CheckBoxMessage=refMessageBoxCheckBoxInfos.CheckBoxMessage
            };

            dlgWindowContent.CloseRequested += (sender, args) => { messageBox.Close(); };
            
            // Each toggle is applied at once, not when the box closes. Checking adds the id to the
            // chosen store and unchecking removes it again. The Contains guards keep the store
            // free of duplicates, and an empty id is never stored.
            dlgWindowContent.SkipMessageBoxChanged += (sender, args) =>
                                                      {

                                                          //Checkbox message box checked
                                                          if (args.NewValue == true)
                                                          {

                                                              if (bStoreUserPreference)
                                                              {
                                                                  if (!string.IsNullOrEmpty(refMessageBoxCheckBoxInfos.CheckBoxId) && !Properties.Settings.Default.MessageBoxList.Contains(refMessageBoxCheckBoxInfos.CheckBoxId))
                                                                  {
                                                                      // The persisted list is saved on every change, so
                                                                      // the choice survives a crash or an abnormal exit
                                                                      // after the toggle.
                                                                      Properties.Settings.Default.MessageBoxList.Add(refMessageBoxCheckBoxInfos.CheckBoxId);
                                                                      SaveSettings();
                                                                  }
                                                              }
                                                              else
                                                              {
                                                                  if (!string.IsNullOrEmpty(refMessageBoxCheckBoxInfos.CheckBoxId) && !m_lstCheckBoxOptions.Contains(refMessageBoxCheckBoxInfos.CheckBoxId))
                                                                  {
                                                                      m_lstCheckBoxOptions.Add(refMessageBoxCheckBoxInfos.CheckBoxId);
                                                                  }
                                                              }
                                                          }
                                                          else //Checkbox message box unchecked
                                                          {
                                                              if (bStoreUserPreference)
                                                              {
                                                                  if (!string.IsNullOrEmpty(refMessageBoxCheckBoxInfos.CheckBoxId) && Properties.Settings.Default.MessageBoxList.Contains(refMessageBoxCheckBoxInfos.CheckBoxId))
                                                                  {
                                                                      Properties.Settings.Default.MessageBoxList.Remove(refMessageBoxCheckBoxInfos.CheckBoxId);
                                                                      SaveSettings();
                                                                  }
                                                              }
                                                              else
                                                              {
                                                                  if (!string.IsNullOrEmpty(refMessageBoxCheckBoxInfos.CheckBoxId) && m_lstCheckBoxOptions.Contains(refMessageBoxCheckBoxInfos.CheckBoxId))
                                                                  {
                                                                      m_lstCheckBoxOptions.Remove(refMessageBoxCheckBoxInfos.CheckBoxId);
                                                                  }
                                                              }

                                                          }

                                                      };

            messageBox.Content = dlgWindowContent;

            // Always modal. The result is read after the window closes, and the view model is
            // disposed before focus goes back to the main window.
            messageBox.ShowDialog();
            var result = dlgWindowContent.Result;
            dlgWindowContent.Dispose();
            
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
            {
                System.Windows.Application.Current.MainWindow.Focus();
            }
            return result;
        }

        /// <summary>
        /// Save user settings
        /// </summary>
        private void SaveSettings()
        {
            // A failed save is only logged. The in-memory settings keep the change for the rest of
            // the session, and a later successful save will write it.
            try
            {
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                this.ServicesLocator.WriteErrorEntry("An error has occured while trying to save user settings" + e.StackTrace, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Same flow as the modal message box, with BottomGuidance passed to the view model for
        /// text shown under the main content. It is always modal, not topmost and centred on the
        /// screen.
        /// </summary>
        public string ShowMessageBoxWithGuidance(string title, string message, string icon, MessageBoxDetails details, string bottomGuidance, params MessageBoxAction[] actions)
        {
            if (actions == null || actions.Length == 0)
                throw new ArgumentNullException("actions");

            this.ServicesLocator.WriteDebugEntry("Show message box with guidance '" + title + "'. message='" + message + "'.", IFWLogPriority.Medium);


            // Create the dialog window
            var messageBox = new Window();
            messageBox.SizeToContent = SizeToContent.WidthAndHeight;
            messageBox.Title = title;
            messageBox.ShowInTaskbar = false;
            messageBox.WindowStyle = WindowStyle.None;
            messageBox.ResizeMode = ResizeMode.NoResize;
            messageBox.AllowsTransparency = true;
            messageBox.Topmost = false;
            messageBox.Background = null;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
                messageBox.Owner = System.Windows.Application.Current.MainWindow;

            MergeResourcesDictionaries(messageBox);

            Uri iconUri = null;
            try
            {
                iconUri = new Uri(icon, UriKind.RelativeOrAbsolute);
            }
            catch (Exception)
            {
            }

            var dlgWindowContent = new MessageBoxDialogVM
            {
                Title = title,
                Icon = iconUri,
                Message = message,
                Details = details,
                BottomGuidance = bottomGuidance,
                Actions = actions.ToList()
            };

            dlgWindowContent.CloseRequested += (sender, args) => { messageBox.Close(); };

            messageBox.Content = dlgWindowContent;

            messageBox.ShowDialog();
            var result = dlgWindowContent.Result;
            dlgWindowContent.Dispose();
            
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
            {
                System.Windows.Application.Current.MainWindow.Focus();
            }
            return result;
        }

        /// <summary>
        /// Hosts any IWindowContent in a window class chosen by content.Type, applies the size,
        /// limits and position the content carries, and links the two through m_mapWindowsByContent
        /// and a set of event handlers. The link is undone by OnDialogContentSubmitEvent when the
        /// content submits or cancels, or by OnDialogClosing when the window itself is closed.
        /// </summary>
        public void ShowDialog(IWindowContent content, bool isModal, bool transparentWindow = true)
        {
            this.ServicesLocator.WriteDebugEntry("Show dialog '" + content.GetType() + "'. IsModel=" + isModal, IFWLogPriority.Medium);
            Window window;
            // An unknown WindowType throws before any event is wired or any map entry is made, so
            // nothing is left half-registered.
            switch (content.Type)
            {
                case WindowType.Normal:
                    window = new Window();
                    break;
                case WindowType.Floating:
                    window = new FloatingWindow();
                    break;
                case WindowType.TitledFloating:
                    window = new TitledFloatingWindow();
                    break;
                case WindowType.FloatingPseudoPanel:
                    window = new FloatingPseudoPanelWindow();
                    break;
                case WindowType.FloatingPanel:
                    window = new FloatingPanelWindow();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            window.Title = content.Title;
            window.ShowInTaskbar = false;
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            // Transparency is optional here because a window type may draw its own background or
            // chrome.
            window.AllowsTransparency = transparentWindow;
            window.Topmost = false;
            window.Background = null;
            bool hasFixedWidth = false;
            bool hasFixedHeight = false;

            // On détermine si la fenêtre à une taille fixe (auquel cas on utilise cette taille au lieu d'adapter en fonction du contenu).
            if (IFWMathHelper.IsPositiveNumeric(content.Width))
            {
                window.Width = content.Width;
                hasFixedWidth = true;
            }
            if (IFWMathHelper.IsPositiveNumeric(content.Height))
            {
                window.Height = content.Height;
                hasFixedHeight = true;
            }

            // Application des tailles min et/ou max si elles sont définies dans le contenu.
            if (IFWMathHelper.IsPositiveNumeric(content.MinWidth))
            {
                window.MinWidth = content.MinWidth;

            }
            if (IFWMathHelper.IsPositiveNumeric(content.MinHeight))
            {
                window.MinHeight = content.MinHeight;
            }
            if (IFWMathHelper.IsPositiveNumeric(content.MaxWidth))
            {
                window.MaxWidth = content.MaxWidth;
            }
            if (IFWMathHelper.IsPositiveNumeric(content.MaxHeight))
            {
                window.MaxHeight = content.MaxHeight;
            }

            // On applique le comportement de taille en fonction des tailles fixes.
            if (hasFixedWidth && hasFixedHeight)
            {
                window.SizeToContent = SizeToContent.Manual;
            }
            else if (hasFixedWidth && !hasFixedHeight)
            {
                window.SizeToContent = SizeToContent.Height;
            }
            else if (!hasFixedWidth && hasFixedHeight)
            {
                window.SizeToContent = SizeToContent.Width;
            }
            else
            {
                window.SizeToContent = SizeToContent.WidthAndHeight;
            }

            // On met la fenêtre à la position indiquée par les coordonnées du contenu si elles sont valides et bien 
            // présentes sur l'écran. Sinon, on la centre sur la fenêtre principale
            if (IFWMathHelper.IsValidNumeric(content.Top) && IFWMathHelper.IsValidNumeric(content.Left))
            {
                // The rectangle tested for visibility uses the fixed size where there is one and
                // 30 otherwise, which matches IsVisibleOnScreens' default of 30 visible pixels.
                // For example, Left -500, Top 100 and fixed Width 400 give a rectangle spanning x
                // -500 to -100. On a single screen starting at x 0 that overlap is empty, so the
                // window is centred on its owner.
                System.Drawing.Rectangle bounds = new System.Drawing.Rectangle((int)content.Left                                                                  ,
                                                                (int)content.Top,
                                                                (int)(hasFixedWidth ? content.Width : 30),
                                                                (int)(hasFixedHeight ? content.Height : 30));
                if (IsVisibleOnScreens(bounds))
                {
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Top = content.Top;
                    window.Left = content.Left;

                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // These handlers push later changes of the content's geometry onto the window. They
            // find the window through m_mapWindowsByContent, which is filled a few lines below and
            // before the window is shown.
            content.TopChanged += OnDialogContentTopChanged;
            content.LeftChanged += OnDialogContentLeftChanged;
            content.WidthChanged += OnDialogContentWidthChanged;
            content.HeightChanged += OnDialogContentHeightChanged;

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
                window.Owner = System.Windows.Application.Current.MainWindow;

            MergeResourcesDictionaries(window);

            // On attache le callback de la fermeture du dialogue.
            content.SubmitEvent += OnDialogContentSubmitEvent;
            content.CancelEvent += OnDialogContentSubmitEvent;
            // On ajoute l'association contenu<=>window.
            m_mapWindowsByContent[content] = window;

            window.Content = content;
            // Closing catches closes that do not come from the content, for example from the
            // window itself. It is detached in OnDialogContentSubmitEvent before that handler
            // closes the window.
            window.Closing += OnDialogClosing;

            if (isModal)
            {
                // ShowDialog blocks this call until the window closes. The visibility handler is
                // only added in the modeless branch, so a modal dialog's IsVisible is never
                // followed.
                window.ShowDialog();
            }
            else
            {
                // A modeless dialog whose content starts hidden is created but not shown. It
                // appears later when the content's IsVisible turns true.
                if (content.IsVisible)
                {
                    window.Show();
                }
                content.IsVisibleChanged += OnDialogContentIsVisibleChanged;
            }
        }

        /// <summary>
        /// Hiding keeps the window alive instead of closing it. Its current position and actual
        /// size are first copied into the content, so a later show, or a caller reading the
        /// content, sees where the user left it. Showing also focuses the window, and hiding gives
        /// focus back to the main window.
        /// </summary>
        private void OnDialogContentIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            IWindowContent content = sender as IWindowContent;
            Window window;
            if (content != null && m_mapWindowsByContent.TryGetValue(content, out window))
            {
                if (args.NewValue)
                {
                    window.Show();
                    window.Focus();
                }
                else
                {
                    // Reading window geometry or writing it into the content can throw. Such
                    // failures are only logged, so the window is still hidden.
                    try
                    {
                        content.Top = window.Top;
                        content.Left = window.Left;
                        content.Width = window.ActualWidth;
                        content.Height = window.ActualHeight;
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Unable to get position of dialog.", ex);
                    }
                    window.Hide();
                    if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
                    {
                        System.Windows.Application.Current.MainWindow.Focus();
                    }
                }
            }
        }
        
        /// <summary>
        /// This handler and the three after it mirror one content property onto the tracked window.
        /// Content that is not in the map, for example after it has been unlinked, is ignored.
        /// </summary>
        private void OnDialogContentTopChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            IWindowContent content = sender as IWindowContent;
            Window window;
            if (content != null && m_mapWindowsByContent.TryGetValue(content, out window))
            {
                window.Top = args.NewValue;
            }
        }
        private void OnDialogContentLeftChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            IWindowContent content = sender as IWindowContent;
            Window window;
            if (content != null && m_mapWindowsByContent.TryGetValue(content, out window))
            {
                window.Left = args.NewValue;
            }
        }
        private void OnDialogContentWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            IWindowContent content = sender as IWindowContent;
            Window window;
            if (content != null && m_mapWindowsByContent.TryGetValue(content, out window))
            {
                window.Width = args.NewValue;
            }
        }
        private void OnDialogContentHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            IWindowContent content = sender as IWindowContent;
            Window window;
            if (content != null && m_mapWindowsByContent.TryGetValue(content, out window))
            {
                window.Height = args.NewValue;
            }
        }

        // Fermeture de la fenêtre depuis le contenu.
        private void OnDialogContentSubmitEvent(object sender, IFWGenericEventArgs<object> ifwGenericEventArgs)
        {
            // Ends a dialog from the content side. Every handler this service added to the content
            // is removed first, so nothing here reacts to the geometry writes below or to later
            // events from the same content.
            IWindowContent content = sender as IWindowContent;
            if (content != null)
            {
                content.SubmitEvent -= OnDialogContentSubmitEvent;
                content.CancelEvent -= OnDialogContentSubmitEvent;
                content.IsVisibleChanged -= OnDialogContentIsVisibleChanged;

                content.TopChanged -= OnDialogContentTopChanged;
                content.LeftChanged -= OnDialogContentLeftChanged;
                content.WidthChanged -= OnDialogContentWidthChanged;
                content.HeightChanged -= OnDialogContentHeightChanged;

                Window window;
                // TryRemove makes the window close only once: a second submit or cancel finds no
                // entry and skips it. Its geometry is saved into the content before closing, while
                // the window still reports its final size.
                if (m_mapWindowsByContent.TryRemove(content, out window))
                {
                    try
                    {
                        content.Top = window.Top;
                        content.Left = window.Left;
                        content.Width = window.ActualWidth;
                        content.Height = window.ActualHeight;
                    }
                    catch(Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Unable to get position of dialog.", ex);
                    }

                    // Closing is detached before Close so that OnDialogClosing does not run for
                    // this close and execute the content's CancelCommand after a submit.
                    window.Closing -= OnDialogClosing;
                    window.Close();
                }
                if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
                {
                    System.Windows.Application.Current.MainWindow.Focus();
                }
            }
        }

        // Fermeture de la fenêtre depuis la fenêtre (clic sur la croix : on remonte l'info dans le contenu).
        private void OnDialogClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            // Ends a dialog from the window side. The window's last geometry is copied into the
            // content and the map entry is removed. The content's CancelCommand is then run so
            // that the content learns the dialog was dismissed. Setting nothing on args lets the
            // close go ahead.
            Window window = sender as Window;
            if (window != null)
            {
                // Detaching itself first means this handler runs at most once per window.
                window.Closing -= OnDialogClosing;

                IWindowContent content = window.Content as IWindowContent;
                if (content != null)
                {
                    try
                    {
                        content.Top = window.Top;
                        content.Left = window.Left;
                        content.Width = window.ActualWidth;
                        content.Height = window.ActualHeight;
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Unable to get position of dialog.", ex);
                    }
                    m_mapWindowsByContent.TryRemove(content, out window);
                    
                    if (content.CancelCommand != null)
                    {
                        content.CancelCommand.Execute(null);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the composer startup window but does not show it. It becomes visible only when
        /// the returned view model's IsVisible changes, through OnPanelIsVisibleChanged.
        /// Application.Current.MainWindow must exist, because it is dereferenced directly to set
        /// the owner and attach the location, state and size handlers that keep this window
        /// centred.
        /// </summary>
        public StartupPanelVM ShowComposerStartupPanel()
        {

            this.ServicesLocator.WriteDebugEntry("Show Composer Startup Panel.", IFWLogPriority.Medium);
            m_refComposerStartupWindow = new Window();
            m_refComposerStartupWindow.Owner = System.Windows.Application.Current.MainWindow;
            System.Windows.Application.Current.MainWindow.LocationChanged += OnMainWindowLocationChanged;
            System.Windows.Application.Current.MainWindow.StateChanged += OnMainWindowStateChanged;
            System.Windows.Application.Current.MainWindow.SizeChanged += OnMainWindowSizeChanged;
            m_refComposerStartupWindow.Topmost = false;
            m_refComposerStartupWindow.SizeToContent = SizeToContent.Manual;
            // The size is fixed at 1024 by 708 with Manual sizing. UpdateComposerStartupLocation
            // falls back to these values while ActualWidth and ActualHeight are still zero, before
            // the first layout.
            m_refComposerStartupWindow.Width = 1024;
            m_refComposerStartupWindow.Height = 708;
            m_refComposerStartupWindow.ShowInTaskbar = false;
            m_refComposerStartupWindow.WindowStyle = WindowStyle.None;
            m_refComposerStartupWindow.ResizeMode = ResizeMode.NoResize;
            m_refComposerStartupWindow.AllowsTransparency = true;
            m_refComposerStartupWindow.Background = null;
            MergeResourcesDictionaries(m_refComposerStartupWindow);

            var startupPanelVM = new StartupPanelVM(ServicesLocator);
            m_refComposerStartupWindow.Content = startupPanelVM;

            startupPanelVM.IsVisibleChanged += OnPanelIsVisibleChanged;
            // Window visibility is also watched, so a show or hide of the window from elsewhere is
            // brought back in line with the view model's IsVisible.
            m_refComposerStartupWindow.IsVisibleChanged+=OnComposerStartupWindowIsVisibleChanged;

            //Destroy consistency in close management
            m_refComposerStartupWindow.Closed+=m_refComposerStartupWindow_Closed;
            // Handler that swallows Alt+F4, so this window cannot be closed from the keyboard.
            m_refComposerStartupWindow.KeyDown += m_refComposerStartupWindow_KeyDown;

            // Easter egg: press the multiply key on the numeric keypad to see... 
            m_refComposerStartupWindow.KeyDown += (sender, e) =>
                {
                    if (e.Key == System.Windows.Input.Key.Multiply)
                        Nudge();
                };

            return startupPanelVM;
        }

        /// <summary>
        /// Builds the player startup window, maximized and centred on the main window, but does not
        /// show it. OnPanelIsVisibleChanged shows it with ShowDialog when the panel becomes
        /// visible. Application.Current.MainWindow is used as owner without a null check.
        /// </summary>
        public PlayerStartupPanelVM ShowPlayerStartupPanel()
        {

            this.ServicesLocator.WriteDebugEntry("Show Player Startup Panel.", IFWLogPriority.Medium);
            m_refPlayerStartupWindow = new Window();
            m_refPlayerStartupWindow.Owner = System.Windows.Application.Current.MainWindow;
            m_refPlayerStartupWindow.Topmost = false;
            m_refPlayerStartupWindow.SizeToContent = SizeToContent.Manual;
            m_refPlayerStartupWindow.Width = 1024;
            m_refPlayerStartupWindow.Height = 708;
            m_refPlayerStartupWindow.ShowInTaskbar = false;
            m_refPlayerStartupWindow.WindowStyle = WindowStyle.None;
            m_refPlayerStartupWindow.ResizeMode = ResizeMode.NoResize;
            m_refPlayerStartupWindow.AllowsTransparency = true;
            m_refPlayerStartupWindow.Background = null;
            m_refPlayerStartupWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            m_refPlayerStartupWindow.WindowState = WindowState.Maximized;
            MergeResourcesDictionaries(m_refPlayerStartupWindow);

            // When the window loads, the main window and then this window are activated, so the
            // player panel ends up active in front of its owner.
            m_refPlayerStartupWindow.Loaded += StartUpWindow_Loaded;
            
            var startupPanelVM = new PlayerStartupPanelVM(ServicesLocator);
            m_refPlayerStartupWindow.Content = startupPanelVM;

            startupPanelVM.IsVisibleChanged += OnPanelIsVisibleChanged;

            return startupPanelVM;
        }

        /// <summary>
        /// Shared by both startup view models. A visibility change from either panel is applied to
        /// the composer window first and then to the player window, each only if that window
        /// exists.
        /// </summary>
        private void OnPanelIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.ServicesLocator.WriteDebugEntry("Startup Panel visibility changed. IsVisible=" + args.NewValue, IFWLogPriority.Medium);
            
            SetComposerWindowVisibilityFromPanel(args.NewValue);

            //Launch player stratup window
            if (m_refPlayerStartupWindow != null)
            {
                if (args.NewValue && !m_refPlayerStartupWindow.IsVisible)
                {
                    // ShowDialog makes the player panel modal to the main window and blocks this
                    // handler until the dialog ends.
                    m_refPlayerStartupWindow.ShowDialog();
                }
                else if (!args.NewValue && m_refPlayerStartupWindow.IsVisible)
                {
                    m_refPlayerStartupWindow.Hide();
                }
            }
        }

        /// <summary>
        /// Shows or hides the composer startup window to match newValue. bIgnoreVisibilityChanges
        /// is set around the Show and Hide calls because they raise the window's IsVisibleChanged,
        /// which calls back into this method. Without the flag that call would re-enter here during
        /// the change.
        /// </summary>
        private void SetComposerWindowVisibilityFromPanel(bool newValue)
        {
            if (!bIgnoreVisibilityChanges && (m_refComposerStartupWindow != null))
            {
                bIgnoreVisibilityChanges = true;
                if (newValue && !m_refComposerStartupWindow.IsVisible)
                {
                    // The window is positioned before Show, so it appears already centred on the
                    // main window instead of jumping there.
                    UpdateComposerStartupLocation(System.Windows.Application.Current.MainWindow);
                    m_refComposerStartupWindow.Show();
                    
                    //Pass the auto update window back of the modal dialog
                    if (System.Windows.Application.Current.MainWindow != null && System.Windows.Application.Current.MainWindow.OwnedWindows != null && System.Windows.Application.Current.MainWindow.OwnedWindows.Count > 0)
                    {
                        // After the startup window appears, any owned window whose title is
                        // exactly "Auto-Update Window" is activated so it is brought back in
                        // front. Other owned windows are left alone.
                        foreach (Window winItem in System.Windows.Application.Current.MainWindow.OwnedWindows)
                        {
                            if (winItem.Title == "Auto-Update Window")
                            {
                                winItem.Activate();
                            }
                        }
                    }
                }
                else if (!newValue && m_refComposerStartupWindow.IsVisible)
                {
                    m_refComposerStartupWindow.Hide();
                }
                bIgnoreVisibilityChanges = false;
            }
        }

        /// <summary>
        /// Re-entrancy guard used only by SetComposerWindowVisibilityFromPanel.
        /// </summary>
        private bool bIgnoreVisibilityChanges = false;
        /// <summary>
        /// Non-null while the nudge timer runs. It is stopped and cleared by Nudge's second call or
        /// by the composer window's Closed handler.
        /// </summary>
        private DispatcherTimer m_refDispatcherTimer;

        /// <summary>
        /// Whenever the window's own visibility changes outside the guard, it is forced back to the
        /// state the StartupPanelVM reports. For example, if the window is hidden while the view
        /// model still says visible, it is shown again.
        /// </summary>
        private void OnComposerStartupWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_refComposerStartupWindow != null)
            {
                if(m_refComposerStartupWindow.Content is StartupPanelVM)
                {
                    SetComposerWindowVisibilityFromPanel((m_refComposerStartupWindow.Content as StartupPanelVM).IsVisible);
                }
            }
        }

        private void StartUpWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_refPlayerStartupWindow != null && System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
            {
                System.Windows.Application.Current.MainWindow.Activate();
                m_refPlayerStartupWindow.Activate();
            }
        }

        /// <summary>
        /// This handler and the next two re-centre the composer startup window on the main window
        /// that raised the event. They do nothing once the composer window has been closed and its
        /// field is null.
        /// </summary>
        private void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateComposerStartupLocation(sender as Window);
        }

        private void OnMainWindowStateChanged(object sender, EventArgs e)
        {
            UpdateComposerStartupLocation(sender as Window);
        }

        private void OnMainWindowLocationChanged(object sender, EventArgs e)
        {
            UpdateComposerStartupLocation(sender as Window);
        }

        /// <summary>
        /// Removes the handlers attached to the composer window and stops a running nudge timer.
        /// The field is then cleared, which turns the main-window handlers and the nudge tick into
        /// no-ops for this window.
        /// </summary>
        private void m_refComposerStartupWindow_Closed(object sender, EventArgs e)
        {
            //Destroy consistency in close management
            if (m_refComposerStartupWindow != null)
            {
                m_refComposerStartupWindow.IsVisibleChanged -= OnComposerStartupWindowIsVisibleChanged;
                m_refComposerStartupWindow.KeyDown -= m_refComposerStartupWindow_KeyDown;
                m_refComposerStartupWindow.Closed -= m_refComposerStartupWindow_Closed;

                if (m_refDispatcherTimer != null)
                {
                    m_refDispatcherTimer.Stop();
                    m_refDispatcherTimer = null;
                }

                m_refComposerStartupWindow = null;
            }
        }

        private void m_refComposerStartupWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // With Alt held, WPF reports the key as Key.System and puts the real key in SystemKey.
            // Marking Alt+F4 handled keeps the window from closing.
            if (e.Key == System.Windows.Input.Key.System && e.SystemKey == System.Windows.Input.Key.F4)
            {
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// Lazily built list of the application control's merged dictionaries. It stays null until
        /// at least one dictionary has been found.
        /// </summary>
        private List<ResourceDictionary> _dictionariesToMerge;

        private void MergeResourcesDictionaries(Window window)
        {
            // The lookup runs only while the cache is empty and a main window exists. An empty
            // result is turned back into null so the search is tried again on the next window, for
            // example when the first dialog opens before the application's resources are loaded.
            if (_dictionariesToMerge == null && System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
            {
                var ifwApp = System.Windows.Application.Current.MainWindow.FindDescendants<IFWApplicationControl>();
                if (ifwApp != null)
                {
                    _dictionariesToMerge = new List<ResourceDictionary>();
                    foreach (var resourceDictionary in ifwApp.Resources.MergedDictionaries)
                    {
                        _dictionariesToMerge.Add(resourceDictionary);
                    }
                    if (_dictionariesToMerge.Count == 0)
                    {
                        _dictionariesToMerge = null;
                    }
                }
            }

            if (_dictionariesToMerge != null)
            {
                foreach (var resourceDictionary in _dictionariesToMerge)
                {
                    // The same ResourceDictionary objects are merged into every window, not
                    // copies, so each window sees the same resources as the application control.
                    window.Resources.MergedDictionaries.Add(resourceDictionary);
                }
            }
        }

        /// <summary>
        /// True when the rectangle overlaps at least one screen by minPixelsVisible in both width
        /// and height. For example, a 30 by 30 rectangle at (1900, 100) on one 1920-pixel-wide
        /// screen overlaps by only 20 pixels of width, so the result is false. Any exception while
        /// listing screens gives false, so the caller falls back to centring.
        /// </summary>
        private static bool IsVisibleOnScreens(Rectangle bounds, double minPixelsVisible = 30)
        {
            try
            {
                foreach (Screen screen in Screen.AllScreens)
                {
                    // Intersect changes the rectangle in place, so a fresh copy of bounds is made
                    // for every screen.
                    Rectangle intersection = new Rectangle(bounds.Location, bounds.Size);
                    intersection.Intersect(screen.Bounds);
                    if (intersection.Width >= minPixelsVisible && intersection.Height >= minPixelsVisible)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Permet de faire un return false si on rencontre une Exception.
                return false;
            }

            return false;
        }

        // Easteregg! Nudges the window around a random pattern!
        private void Nudge()
        {
            // Each call toggles the timer. The first call starts a one-second tick that runs
            // NudgeMe on the composer window, and the next call stops it and clears the field.
            if (m_refDispatcherTimer == null)
            {
                m_refDispatcherTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                m_refDispatcherTimer.Tick += (sender, e) => NudgeMe(m_refComposerStartupWindow);
                m_refDispatcherTimer.Start();
            }
            else
            {
                m_refDispatcherTimer.Stop();
                m_refDispatcherTimer = null;
            }
        }

        /// <summary>
        /// Each tick sets the window's Left and Top 501 times to random offsets from its starting
        /// point, then puts it back. Random.Next's upper bound is exclusive, so with Left 100 each
        /// new Left is between 101 and 114. The window ends every tick at its starting position.
        /// </summary>
        private void NudgeMe(Window window)
        {
            int initialX = (int)window.Left;
            int initialY = (int)window.Top;
            int randomX = 0;
            Random ranX = new Random();

            // Maximum horizontal and vertical offsets of the window movement.
            int MAXRIGHT = 16; 
            int MAXDOWN = 16;

            for (int index = 0; index <= 500; index++)
            {
                // Random left/up/right/down movement.
                randomX = ranX.Next(initialX+1, initialX+MAXRIGHT-1);
                window.Left = randomX;
                randomX = ranX.Next(initialY + 1, initialY + MAXDOWN - 1);
                window.Top = randomX;
            }
            // Move back.
            window.Left = initialX;
            window.Top = initialY;
        }

        /// <summary>
        /// Centres the composer startup window on refOwner. When the owner is maximized, it uses
        /// the centre of the screen holding it, converted through
        /// IFWVisualHelper.GetDpiSafeLocation. Otherwise it uses the owner's Left, Top, Width and
        /// Height. In both cases the top edge is then clamped to at least 21 below the reference
        /// top.
        /// </summary>
        private void UpdateComposerStartupLocation(Window refOwner)
        {
            if (m_refComposerStartupWindow != null && refOwner != null)
            {
                if (refOwner.WindowState == WindowState.Maximized)
                {
                    Screen screen = GetCurrentScreen(refOwner);
                    if (screen != null)
                    {
                        double width = screen.Bounds.Width;
                        double height = screen.Bounds.Height;
                        var refPoint = new System.Windows.Point(screen.Bounds.X + width / 2, screen.Bounds.Y + height / 2);
                        System.Windows.Point centerPoint = IFWVisualHelper.GetDpiSafeLocation(refPoint);

                        // Before the first layout ActualWidth and ActualHeight are 0, so the fixed
                        // Width and Height (1024 by 708) are used instead.
                        double composerWidth = (m_refComposerStartupWindow.ActualWidth > 0) ? m_refComposerStartupWindow.ActualWidth : m_refComposerStartupWindow.Width;
                        double composerHeight = (m_refComposerStartupWindow.ActualHeight > 0) ? m_refComposerStartupWindow.ActualHeight : m_refComposerStartupWindow.Height;

                        m_refComposerStartupWindow.Left = centerPoint.X - (composerWidth / 2);
                        m_refComposerStartupWindow.Top = centerPoint.Y - (composerHeight / 2);

                        // If the centred Top falls above screen top + 21, or above 21, it is moved
                        // to screen top + 21.
                        if (m_refComposerStartupWindow.Top < 21 || m_refComposerStartupWindow.Top < screen.Bounds.Y + 21)
                        {
                            m_refComposerStartupWindow.Top = screen.Bounds.Y + 21;
                        }
                    }
                }
                else
                {
                    double composerWidth = (m_refComposerStartupWindow.ActualWidth > 0) ? m_refComposerStartupWindow.ActualWidth : m_refComposerStartupWindow.Width;
                    double composerHeight = (m_refComposerStartupWindow.ActualHeight > 0) ? m_refComposerStartupWindow.ActualHeight : m_refComposerStartupWindow.Height;

                    // Compute composer left and top position
                    double computedLeft = refOwner.Left + ((refOwner.Width - composerWidth) / 2);
                    double computedTop = refOwner.Top + ((refOwner.Height - composerHeight) / 2);

                    // Apply composer left and top position
                    m_refComposerStartupWindow.Left = computedLeft;
                    m_refComposerStartupWindow.Top = computedTop;

                    // Continuing the example: 56 is less than 50 + 21, so Top becomes 71. The
                    // composer window always starts at least 21 below the owner's top edge.
                    if (m_refComposerStartupWindow.Top < 21 || m_refComposerStartupWindow.Top < refOwner.Top + 21)
                    {
                        m_refComposerStartupWindow.Top = refOwner.Top + 21;
                    }
                }
            }
        }

        private Tuple<double, double> GetTruePosition(double leftValue, double topValue)
        {
            WindowInteropHelper interop = new WindowInteropHelper(m_refComposerStartupWindow);
            if (interop != null)
            {
                Graphics g = Graphics.FromHwnd(interop.Handle);
                float dpimX = g.DpiX;
                float dpimY = g.DpiY;

                double pixelRatioX = (dpimX / 96f);
                double pixelRatioY = (dpimY / 96f);

                if (pixelRatioX == 1.25)
                {
                    leftValue = leftValue * 0.25;
                }
                else if (pixelRatioX == 1.50)
                {
                    leftValue = leftValue * 0.25 * 0.25;
                }
                if (pixelRatioY == 1.25)
                {
                    topValue = topValue * 0.25;
                }
                else if (pixelRatioY == 1.50)
                {
                    topValue = topValue * 0.25 * 0.25;
                }
            }
            return new Tuple<double, double>(leftValue, topValue);
        }

        /// <summary>
        /// Returns the screen that Windows Forms associates with the window's handle.
        /// UpdateComposerStartupLocation uses its Bounds to centre the composer window when the
        /// owner is maximized.
        /// </summary>
        private static Screen GetCurrentScreen(Window window)
        {
            WindowInteropHelper interop = new WindowInteropHelper(window);
            return (interop != null) ? Screen.FromHandle(interop.Handle) : null;
        }
    }
}
