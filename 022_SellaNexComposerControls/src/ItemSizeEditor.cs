/*
 * Number editor that tracks whether the user is currently editing by combining two sources into
 * one IsEditing flag. Mouse handlers on the mask set IsInteractorEditing to true on button down,
 * and to false on button up or lost capture. Keyboard focus handlers on the input field set
 * IsTextBoxEditing the same way. Each source's change handler raises IsEditing to true at once but
 * lowers it only when the other source is also false, so IsEditing stays true while either a mask
 * interaction or text entry is under way. Definition is a bindable dependency property whose
 * change hook does nothing here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.MVVM.ViewModel;
using SellaNex.Commands;
using System.Windows.Interactivity;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Controls
{
    public class ItemSizeEditor : IFWNumberTypeEditor
    {
        #region Definition

        public static readonly DependencyProperty DefinitionProperty = DependencyProperty.Register("Definition", typeof (DesignNamedValueDefinitionVM), typeof (ItemSizeEditor), new FrameworkPropertyMetadata(null, OnDefinitionChanged));
        public DesignNamedValueDefinitionVM Definition
        {
            get { return (DesignNamedValueDefinitionVM)GetValue(DefinitionProperty); }
            set { SetValue(DefinitionProperty, value); }
        }
        private static void OnDefinitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (ItemSizeEditor)d;
            var oldDefinition = (DesignNamedValueDefinitionVM)e.OldValue;
            var newDefinition = editor.Definition;
            editor.OnDefinitionChanged(oldDefinition, newDefinition);
        }

        protected virtual void OnDefinitionChanged(DesignNamedValueDefinitionVM oldDefinition, DesignNamedValueDefinitionVM newDefinition)
        {
        } 
        #endregion Definition

        #region IsEditing
        /// <summary>
        /// IsEditing is a plain property backed by this field, and its change handler is empty, so
        /// a change raises no notification in this class.
        /// </summary>
        protected bool m_refIsEditing = false;
        public bool IsEditing
        {
            get
            {
                return m_refIsEditing;
            }
            set
            {
                bool oldIsEditing = m_refIsEditing;
                // This guard runs the change handler only on a real transition, so repeated true
                // or false assignments from the event handlers have no further effect.
                if (m_refIsEditing != value)
                {
                    m_refIsEditing = value;
                    HandleIsEditingChanged(oldIsEditing, m_refIsEditing);
                }
            }
        }

        private void HandleIsEditingChanged(bool oldValue, bool newValue)
        {
            
        }
        #endregion IsEditing

        #region IsInteractorEditing
        protected bool m_refIsInteractorEditing = false;
        public bool IsInteractorEditing
        {
            get
            {
                return m_refIsInteractorEditing;
            }
            set
            {
                bool oldIsInteractorEditing = m_refIsInteractorEditing;
                if (m_refIsInteractorEditing != value)
                {
                    m_refIsInteractorEditing = value;
                    HandleIsInteractorEditingChanged(oldIsInteractorEditing, m_refIsInteractorEditing);
                }
            }
        }

        /// <summary>
        /// Worked case: mouse down sets the interactor flag, so IsEditing becomes true. Focusing
        /// the text box sets the text box flag. Mouse up clears the interactor flag, but
        /// IsTextBoxEditing is still true, so IsEditing stays true. Losing focus then clears the
        /// text box flag while the interactor flag is already false, and only then does IsEditing
        /// turn false.
        /// </summary>
        private void HandleIsInteractorEditingChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                IsEditing = newValue;
            }
            else
            {
                if (!IsTextBoxEditing)
                {
                    IsEditing = newValue;
                }
            }
        }
        #endregion IsInteractorEditing

        #region IsTextBoxEditing
        protected bool m_refIsTextBoxEditing = false;
        public bool IsTextBoxEditing
        {
            get
            {
                return m_refIsTextBoxEditing;
            }
            set
            {
                bool oldIsTextBoxEditing = m_refIsTextBoxEditing;
                if (m_refIsTextBoxEditing != value)
                {
                    m_refIsTextBoxEditing = value;
                    HandleIsTextBoxEditingChanged(oldIsTextBoxEditing, m_refIsTextBoxEditing);
                }
            }
        }

        /// <summary>
        /// This mirrors the interactor rule: turning on always sets IsEditing, while turning off
        /// clears it only when no mask interaction is in progress.
        /// </summary>
        private void HandleIsTextBoxEditingChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                IsEditing = newValue;
            }
            else
            {
                if (!IsInteractorEditing)
                {
                    IsEditing = newValue;
                }
            }

        }
        #endregion IsTextBoxEditing

        public ItemSizeEditor()
            : base()
        {
        }

        protected override void OnMaskMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is set before the base handler runs, so anything the base triggers already
            // sees the editor as editing.
            IsInteractorEditing = true;
            base.OnMaskMouseLeftButtonDown(sender, e);
        }

        protected override void OnMaskMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsInteractorEditing = false;
            base.OnMaskMouseLeftButtonUp(sender, e);
        }

        /// <summary>
        /// Losing capture ends the interaction just like a button release, so an interaction cut
        /// short without a button-up still clears the interactor flag.
        /// </summary>
        protected override void OnMaskLostMouseCapture(object sender, MouseEventArgs e)
        {
            IsInteractorEditing = false;
            base.OnMaskLostMouseCapture(sender, e);
        }

        protected override void OnInputFieldGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsTextBoxEditing = true;
            base.OnInputFieldGotKeyboardFocus(sender, e);
        }

        protected override void OnInputFieldLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsTextBoxEditing = false;
            base.OnInputFieldLostKeyboardFocus(sender, e);
        }
    }
}
