/*
 * A view model for a properties section that adds a single FormatEditor reference, which
 * UpdateEditors fills by asking PropertiesView for the editor labelled "CharacterType".
 * FormatEditor follows a fixed sequence on each set: it validates the new value, stores it, runs a
 * subclass hook, sends the untyped NotifyPropertyChanged and then raises a typed event that
 * carries both the old and the new value.
 */
using System;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    public class TextInputQuickAccessEditorVM : PropertiesSectionEditorVM
    {
        #region Properties
        
        /// <summary>
        /// FormatEditor
        /// </summary>
        protected NamedValueViewVM m_refFormatEditor;
        /// <summary>
        /// Unlike the alignment flags in the sibling view model, this setter is public, so outside
        /// code can replace the editor reference.
        /// </summary>
        public NamedValueViewVM FormatEditor
        {
            get
            {
                return m_refFormatEditor;
            }
            set
            {
                NamedValueViewVM refOldValue = m_refFormatEditor;
                // By default the reference is replaced only when it differs. Assigning the same
                // editor instance again stores nothing and raises no notification.
                if(ValidateFormatEditorChange(refOldValue, value))
                {
                    m_refFormatEditor = value;
                    HandleFormatEditorChanged(refOldValue, m_refFormatEditor);
                    NotifyPropertyChanged("FormatEditor");
                    RaiseFormatEditorChanged(refOldValue, m_refFormatEditor);
                }
            }
        }

        /// <summary>
        /// Subscriber list for FormatEditorChanged, which is null when there are no subscribers.
        /// </summary>
        private IFWPropertyChangedEventHandler<NamedValueViewVM> FormatEditorChangedEvent;
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> FormatEditorChanged
        {
            add
            {
                // Adds the handler with a compare-and-retry loop. CompareExchange publishes the
                // combined list only if no other thread changed the field since it was read, and
                // otherwise the loop tries again.
                IFWPropertyChangedEventHandler<NamedValueViewVM> lInitialEventValue = FormatEditorChangedEvent;
                IFWPropertyChangedEventHandler<NamedValueViewVM> lCurrentEventValue;
                do
                {
                    lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<NamedValueViewVM> lFinaleEventValue = (IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Combine(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref FormatEditorChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<NamedValueViewVM> lInitialEventValue = FormatEditorChangedEvent;
                IFWPropertyChangedEventHandler<NamedValueViewVM> lCurrentEventValue;
                do
                {
                    lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<NamedValueViewVM> lFinaleEventValue = (IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Remove(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref FormatEditorChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
            }
        }
        
        protected void RaiseFormatEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The local copy keeps a concurrent unsubscribe from turning the null check into a
            // null invocation.
            IFWPropertyChangedEventHandler<NamedValueViewVM> lInitialEventValue = FormatEditorChangedEvent;
            if (lInitialEventValue != null)
            {
                lInitialEventValue(
                    this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue)
                );
            }
        }
        
        protected virtual bool ValidateFormatEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        
        /// <summary>
        /// An empty hook that runs after the new editor is stored and before any notification.
        /// Override it to attach to or detach from the old and new editors.
        /// </summary>
        protected virtual void HandleFormatEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion Properties

        protected override void UpdateEditors()
        {           
            base.UpdateEditors();
            // When PropertiesView is null, FormatEditor keeps its previous reference instead of
            // being cleared.
            if (PropertiesView != null)
            {
                // Looks up the editor by the label "CharacterType". The assignment goes through
                // the FormatEditor setter, so listeners are notified only when a different editor
                // is returned.
                FormatEditor = this.PropertiesView.GetPropertyEditor("CharacterType");
            }
        }
    }
}
