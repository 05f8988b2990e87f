/*
 * Displays text that the user can switch into an in-place edit box and then commit through
 * EditedCommand. Edit mode starts on a double-click (unless IsContentLibrary is set), on F2, or
 * when IsInEditMode is set. It ends on Enter, on Escape, on loss of keyboard focus when
 * ExitEditModeOnLostFocus is true, or when AllowEdit turns false. SetEditMode handles both
 * directions: entering saves the text in originalValue, and leaving trims and checks the text,
 * then either restores the saved value or calls Rename, which executes the command only for
 * changed text. With IsContentLibrary set, the text is treated as a file or folder name: invalid
 * characters are rejected and the original extension is kept.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Windows.Controls;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

namespace SellaNex.Composer.Controls
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplateVisualState(Name = "NormalMode", GroupName = "EditState")]
    [TemplateVisualState(Name = "EditMode", GroupName = "EditState")]
    public class EditableTextBlock : Control
    {
        public static readonly DependencyProperty EditedCommandProperty = DependencyProperty.Register("EditedCommand", typeof(ICommand), typeof(EditableTextBlock), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Saved text, taken on entering edit mode and cleared by Rename. While it is null, Rename
        /// executes no command, so leaving edit mode without a saved value commits nothing.
        /// </summary>
        string originalValue;
        private TextBox m_refTextBox;
        private bool resourceIsDirectory;

        public ICommand EditedCommand
        {
            get { return (ICommand) GetValue(EditedCommandProperty); }
            set { SetValue(EditedCommandProperty, value); }
        }

        static EditableTextBlock()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableTextBlock), new FrameworkPropertyMetadata(typeof(EditableTextBlock)));
        }

        public EditableTextBlock()
        {
            IsKeyboardFocusWithinChanged += EditableTextBlock_IsKeyboardFocusWithinChanged;
            MouseDown += EditableTextBlock_MouseDown;
            MouseDoubleClick += EditableTextBlock_MouseDoubleClick;
        }

        #region Overrides of FrameworkElement

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refTextBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (m_refTextBox != null)
            {
                // Replaces the text box's own context menu with a new, empty one.
                m_refTextBox.ContextMenu = new ContextMenu();
            }
        }

        #endregion


        void EditableTextBlock_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click editing is off for content-library items, although F2 in OnKeyDown
            // still enters edit mode.
            if (!IsContentLibrary)
                SetEditMode(true);
        }

        void EditableTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the press as handled while editing, so it does not route further up from this
            // control.
            if (IsInEditMode)
                e.Handled = true;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new UIPropertyMetadata(""));

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new UIPropertyMetadata(false, OnIsInEditModeChanged));

        public bool IsContentLibrary
        {
            get { return (bool)GetValue(IsContentLibraryProperty); }
            set { SetValue(IsContentLibraryProperty, value); }
        }

        public static readonly DependencyProperty IsContentLibraryProperty =
            DependencyProperty.Register("IsContentLibrary", typeof(bool), typeof(EditableTextBlock), new UIPropertyMetadata(false, OnIsContentLibraryChanged));

        public bool AllowEdit
        {
            get { return (bool)GetValue(AllowEditProperty); }
            set { SetValue(AllowEditProperty, value); }
        }

        public static readonly DependencyProperty AllowEditProperty =
            DependencyProperty.Register("AllowEdit", typeof(bool), typeof(EditableTextBlock), new UIPropertyMetadata(true, OnAllowEditChanged));


        private static void OnAllowEditChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((EditableTextBlock)o).OnAllowEditChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void OnAllowEditChanged(bool oldValue, bool newValue)
        {
            // Only turning AllowEdit off has an effect: it runs the leave path, which commits or
            // restores the current text.
            if (!newValue)
                SetEditMode(false);
        }

        public bool ExitEditModeOnLostFocus
        {
            get { return (bool) GetValue(ExitEditModeOnLostFocusProperty); }
            set { SetValue(ExitEditModeOnLostFocusProperty, value); }
        }

        public static readonly DependencyProperty ExitEditModeOnLostFocusProperty =
            DependencyProperty.Register("ExitEditModeOnLostFocus", typeof(bool), typeof(EditableTextBlock), new UIPropertyMetadata(true));

        private static void OnIsInEditModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((EditableTextBlock)o).OnIsInEditModeChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void OnIsInEditModeChanged(bool oldValue, bool newValue)
        {
            // Passes force so that an outside set runs the enter steps even though the property
            // already reads true. Setting the property to false runs the leave path.
            SetEditMode(newValue, true);
        }

        private static void OnIsContentLibraryChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((EditableTextBlock)o).OnIsContentLibraryChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void OnIsContentLibraryChanged(bool oldValue, bool newValue)
        {

        }

        void EditableTextBlock_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fires when focus leaves both the control and all its children, such as the template
            // text box.
            if ((!(bool)e.NewValue) && (ExitEditModeOnLostFocus))
                SetEditMode(false);
        }

        void SetEditMode(bool edit, bool force = false)
        {
            if (edit)
            {
                // Without force, a second enter while already editing is ignored, so the saved
                // value is not overwritten. Setting IsInEditMode below re-enters this method
                // through the property callback with force, so the enter steps run once more
                // before this call finishes.
                if (AllowEdit && (!IsInEditMode || force))
                {
                    SaveValue();
                    Keyboard.Focus(this);
                    IsInEditMode = true;
                    VisualStateManager.GoToState(this, "EditMode", true);
                    AsyncSetFocus(0);
                }
            }
            else if (Text != null)
            {
                if (Text != null)
                {
                    // Only spaces are trimmed, so "  a  " becomes "a" while tabs stay. A null Text
                    // skips the whole leave path, and the mode stays as it is.
                    Text = Text.TrimStart(' ');
                    Text = Text.TrimEnd(' ');
                }

                if (!IsContentLibrary)
                {
                    if (Text != null)
                    {
                        // Every % is removed; for example, "50% off" becomes "50 off".
                        Text = Text.Replace("%", "");
                    }

                    // An empty result, for example from input made only of spaces, restores the
                    // saved value instead of committing.
                    if (Text == "")
                    {
                        RestoreValue();
                        VisualStateManager.GoToState(this, "NormalMode", true);
                        IsInEditMode = false;
                        return;
                    }

                    Rename();
                }
                else
                {
                    bool bPatternIsOK = true;

                    string containsABadCharacter = new string(Path.GetInvalidFileNameChars());
                    // Builds a regex character class from the platform's invalid file-name
                    // characters, escaped. Any one of them in Text, as in "a?b", rejects the name.
                    var regex = new Regex("[" + Regex.Escape(containsABadCharacter) + "]");
                    if (regex.IsMatch(Text))
                    {
                        bPatternIsOK = false;
                    }

                    if (bPatternIsOK)
                    {
                        // The name and the two extensions decide the case. For example, original
                        // "a.txt" with input ".txt" leaves an empty name, so the text is restored.
                        string name = Path.GetFileNameWithoutExtension(Text);
                        string originalExt = Path.GetExtension(originalValue);
                        string newExt = Path.GetExtension(Text);

                        if (name == "")
                        {
                            RestoreValue();
                            VisualStateManager.GoToState(this, "NormalMode", true);
                            IsInEditMode = false;
                            return;
                        }

                        // An original without an extension is treated as a folder, so any dot in
                        // the new name is refused. Renaming "Folder" to "New.Folder" restores the
                        // text, shows a message and keeps editing on.
                        if (originalExt == "")
                        {
                            if (Text.Contains("."))
                            {
                                RestoreValue();
                                AsyncSetFocus(0);
                                MessageBox.Show("Folder name can't contain the . character", "Unable to rename folder",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                            else
                            {
                                Rename();
                            }
                        }
                        else if (originalExt != newExt)
                        {
                            // A changed or dropped extension gets the original one appended:
                            // renaming "report.txt" to "summary" gives "summary.txt", and to
                            // "summary.doc" gives "summary.doc.txt".
                            Text = Text + originalExt;
                            Rename();
                        }
                        else
                        {
                            Rename();
                        }
                    }
                    else
                    {
                        string extension = null;
                        try
                        {
                            // Reading the extension of the saved value may throw. The extension
                            // then stays null, and the file message below is shown.
                            extension = Path.GetExtension(originalValue);
                        }
                        catch (Exception)
                        {
                            extension = null;
                        }
                        // The message depends on the saved value's extension. In both branches the
                        // text is restored, focus returns to the box and edit mode stays on.
                        if (extension == "") //an existing folder
                        {
                            RestoreValue();
                            AsyncSetFocus(0);
                            MessageBox.Show("A folder name can't contain any of the following characters:\n\\ / : * ? \" < > |", "Unable to rename folder",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else
                        {
                            RestoreValue();
                            AsyncSetFocus(0);
                            MessageBox.Show("A file name can't contain any of the following characters:\n\\ / : * ? \" < > |", "Unable to rename file",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                    }

                }
            }
        }

        void Rename()
        {
            VisualStateManager.GoToState(this, "NormalMode", true);
            // Setting this to false re-enters SetEditMode(false) through the property callback.
            // That nested pass normally reaches Rename itself, executes the command and clears
            // originalValue, so this outer pass then finds originalValue null and the command runs
            // once.
            IsInEditMode = false;
            // The command runs only when the saved value is non-null and differs from the text,
            // and CanExecute(null) is true. It receives the new text, for example "summary.txt".
            if (((originalValue != Text) && (originalValue != null)) && ((EditedCommand != null) && EditedCommand.CanExecute(null)))
            {
                EditedCommand.Execute(Text);
            }
            originalValue = null;
        }

        void AsyncSetFocus(int calls = 0)
        {
            // Queued at ApplicationIdle, so it runs after pending higher-priority dispatcher work.
            // It requeues itself until the box holds keyboard focus.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_refTextBox != null)
                {
                    calls++;
                    Keyboard.Focus(m_refTextBox);
                    if (IsContentLibrary)
                    {
                        // For file names, only the part before the extension is selected; for
                        // "report.txt", that is the 6 characters of "report".
                        string name = Path.GetFileNameWithoutExtension(m_refTextBox.Text);
                        m_refTextBox.Select(0, name.Length);
                    }
                    else
                        m_refTextBox.SelectAll();
                    // calls counts attempts across the chain. Started from 0, attempts 1 to 4 may
                    // requeue and the fifth stops, so there are at most five tries.
                    if ((Keyboard.FocusedElement != m_refTextBox) && (calls < 5))
                        AsyncSetFocus(calls);
                }


            }), DispatcherPriority.ApplicationIdle);
        }


        void SaveValue()
        {
            originalValue = Text;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.Escape) || (e.Key == Key.Return))
            {
                if (IsInEditMode)
                {
                    if (e.Key == Key.Escape)
                    {
                        // Escape restores the saved value before leaving, so the leave path works
                        // on the original text instead of the edit. Return commits the edited
                        // text.
                        RestoreValue();
                    }
                    SetEditMode(false);
                }
            }
            else if (e.Key == Key.F2)
            {
                // F2 enters edit mode even for content-library items; pressing it again while
                // already editing is ignored by SetEditMode.
                SetEditMode(true);
            }
            base.OnKeyDown(e);
        }


        void RestoreValue()
        {
            // Assigns whatever originalValue holds, including null when no edit session has saved
            // a value.
            Text = originalValue;
        }
    }
}
