/*
 * Text box that mirrors an IPasswordEditor's TextToDisplay and reports each user edit back as an
 * offset with added and removed lengths. User edits flow from OnTextChanged to
 * UpdateTextToDisplayFromTextChanges, which records a caret target and calls
 * Editor.UpdateTextToDisplay. The editor's TextToDisplayChanged event then writes the resulting
 * text into Text. Each write to Text from the editor is wrapped in m_bIgnoreTextChanges so it is
 * not reported back as an edit. Load and unload reattach and detach the event, and keyboard focus
 * is copied into Editor.IsFocused.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using SellaNex.Composer.Common;
using System.Collections.ObjectModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Utilities;

namespace SellaNex.Composer.Controls
{
    public class PasswordEditorControl : TextBox
    {
        #region Editor property

        // Using a DependencyProperty as the backing store for Editor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EditorProperty = DependencyProperty.Register("Editor", typeof(IPasswordEditor), typeof(PasswordEditorControl), new FrameworkPropertyMetadata(null, OnEditorChanged));
        public IPasswordEditor Editor
        {
            get { return (IPasswordEditor)GetValue(EditorProperty); }
            set { SetValue(EditorProperty, value); }
        }
        private static void OnEditorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { 
            var passwordEditorControl = (PasswordEditorControl)d;
            var oldEditor = (IPasswordEditor)e.OldValue;
            var newEditor = passwordEditorControl.Editor;
            passwordEditorControl.OnEditorChanged(oldEditor, newEditor);
        }
        protected virtual void OnEditorChanged(IPasswordEditor oldEditor, IPasswordEditor newEditor)
        { 
            if (oldEditor != null)
                oldEditor.TextToDisplayChanged -= OnEditorTextToDisplayChanged;
            if (newEditor != null)
            {
                // Setting Text raises OnTextChanged, so the flag must be on around the assignment;
                // otherwise the editor's own text would be sent back to it as a user edit.
                m_bIgnoreTextChanges = true;
                Text = newEditor.TextToDisplay;
                m_bIgnoreTextChanges = false;
                newEditor.TextToDisplayChanged += OnEditorTextToDisplayChanged;
            }
        }

        #endregion Editor property
        
        /// <summary>
        /// Guard for writes to Text from the editor; it is true only between the set and reset
        /// lines around each assignment.
        /// </summary>
        private bool m_bIgnoreTextChanges = false;
        // This field manage the offset used in OnEditorTextToDisplayChanged method to restore caret position
        private int m_nLastTextChangeOffset = -1;

        public PasswordEditorControl()
            : base()
        {
            // Unloading detaches from the editor and loading attaches again (see OnUnloaded and OnLoaded).
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Editor != null)
                Editor.IsFocused = (bool)e.NewValue;
            // Resetting to -1 means a display update that arrives after focus moves will not place
            // the caret at a stale position.
            m_nLastTextChangeOffset = -1;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (m_bIgnoreTextChanges)
                return;

            // Only the first change in the batch is reported. With no changes the call becomes (0,
            // 0, 0), which sets the caret target to 0.
            ReadOnlyCollection<TextChange> collection = e.Changes as System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Controls.TextChange>;

            TextChange change = null;
            if (collection != null && collection.Count > 0)
                change = collection[0];

            if (change != null)
                UpdateTextToDisplayFromTextChanges(change.Offset, change.AddedLength, change.RemovedLength);
            else
                UpdateTextToDisplayFromTextChanges(0, 0, 0);
        }

        #region Private methodes

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The editor is kept so that a binding on Editor survives; only its event is detached.
            if (Editor != null)
            {
                Editor.IsFocused = false;
                Editor.TextToDisplayChanged -= OnEditorTextToDisplayChanged;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (Editor == null)
                return;
            // Removing the handler first keeps a single subscription even if OnEditorChanged
            // already attached it before the control loaded.
            Editor.TextToDisplayChanged -= OnEditorTextToDisplayChanged;
            m_bIgnoreTextChanges = true;
            Text = Editor.TextToDisplay;
            m_bIgnoreTextChanges = false;
            Editor.TextToDisplayChanged += OnEditorTextToDisplayChanged;
        }

        private void OnEditorTextToDisplayChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            m_bIgnoreTextChanges = true;
            Text = args.NewValue;
            m_bIgnoreTextChanges = false;
            // Restore caret position (this method is called by the vm so IsKeyboardFocused doesn't answer to the tuple)
            // The lastTextChangeOffset is set by OnTextChanged method
            if (m_nLastTextChangeOffset != -1)
                CaretIndex = m_nLastTextChangeOffset;
        }

        /// <summary>
        /// The caret target is the end of the inserted text, or the deletion point. Typing one
        /// character at offset 3 gives 3 + 1 = 4, deleting two characters at offset 5 gives 5, and
        /// replacing three characters at offset 2 with one gives 2 + 1 = 3.
        /// </summary>
        protected void UpdateTextToDisplayFromTextChanges(int nOffset = 0, int nAddedLength = 0, int nRemovedLength = 0)
        {
            // While the editor reports IsInternalChangeTextToDisplay, nothing is forwarded and the
            // caret target is left unchanged.
            if (Editor == null || Editor.IsInternalChangeTextToDisplay) return;

            if (nAddedLength != 0 && nRemovedLength != 0)
            {
                // Text replacing
                if (nAddedLength > nRemovedLength)
                    m_nLastTextChangeOffset = nOffset + nAddedLength;
                else
                    m_nLastTextChangeOffset = nOffset + nAddedLength;
            }
            else if (nAddedLength == 0 || nRemovedLength == 0)
            {
                // Deleting or insertion
                if (nAddedLength != 0)
                    m_nLastTextChangeOffset = nOffset + nAddedLength;
                else
                    m_nLastTextChangeOffset = nOffset;
            }

            // Sends the whole current text along with the change description. The editor's answer
            // arrives through OnEditorTextToDisplayChanged, which applies the recorded caret
            // target unless it is -1.
            Editor.UpdateTextToDisplay(Text, nOffset, nAddedLength, nRemovedLength);
        }

        #endregion Private methodes
    }
}
