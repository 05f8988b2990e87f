/*
 * Holds three PropertyEditor slots for a slideshow collection section. They are filled by
 * unwrapping the editors that PropertiesView returns for TotalDuration, FadeDuration and
 * TransitionMode. Each setter first asks a virtual Validate hook whether to accept the value, then
 * stores it, calls a virtual Handle hook, sends NotifyPropertyChanged and raises a typed event
 * with the old and new values. Event subscriptions use compare-and-swap accessors on private
 * delegate fields. UpdateEditors refreshes the slots after the base refresh, and Dispose clears
 * two of them before the base disposal.
 */
using System;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Slot names differ from the view names they are read from. DisplayDuration comes from
    /// TotalDuration, TransitionDuration from FadeDuration, and TypeOfZoom from TransitionMode.
    /// </summary>
    public class SlideShowCollectionSectionEditorVM : PropertiesSectionEditorVM
    {
        #region DisplayDurationEditor
        /// <summary>
        /// Writing this field directly skips validation, the hook, the notification and the event.
        /// </summary>
        protected PropertyEditor m_refDisplayDurationEditor;
        public PropertyEditor DisplayDurationEditor
        {
            get { return m_refDisplayDurationEditor; }
            set
            {
                // Captured before any change, so Validate, Handle and the event all see the value
                // being replaced.
                PropertyEditor refOldValue = m_refDisplayDurationEditor;

                // The decision goes through an overridable Validate method, so a subclass can
                // reject a value. When it returns false, the field, hook, notification and event
                // are all skipped.
                if (this.ValidateDisplayDurationEditorChange(refOldValue, value))
                {
                    m_refDisplayDurationEditor = value;
                    // The hook runs with the field already updated and before any subscriber or
                    // binding hears of the change.
                    this.HandleDisplayDurationEditorChanged(refOldValue, m_refDisplayDurationEditor);

                    NotifyPropertyChanged("DisplayDurationEditor");
                    this.RaiseDisplayDurationEditorChanged(refOldValue, m_refDisplayDurationEditor);
                }
            }
        }

        /// <summary>
        /// Invocation list for DisplayDurationEditorChanged. It is null until the first
        /// subscription.
        /// </summary>
        private SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> m_refDisplayDurationEditorChanged;
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> DisplayDurationEditorChanged
        {
            // Subscribe loop: combine from a snapshot, and publish only if the field still equals
            // that snapshot.
            add
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> originalValue, comparandValue;

                originalValue = this.m_refDisplayDurationEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor>)System.Delegate.Combine(comparandValue, value);
                    // When another thread replaced the list in between, CompareExchange returns
                    // that newer list. The loop retries from it, so neither handler is lost.
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refDisplayDurationEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
            remove
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> originalValue, comparandValue;

                originalValue = this.m_refDisplayDurationEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    // Removing a handler that is absent leaves the list unchanged. Removing the
                    // last one sets the field back to null.
                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor>)System.Delegate.Remove(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refDisplayDurationEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
        }

        /// <summary>
        /// Raises with this as sender. With no subscribers it does nothing.
        /// </summary>
        protected void RaiseDisplayDurationEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            if (this.m_refDisplayDurationEditorChanged != null)
            {
                this.m_refDisplayDurationEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default rule accepts any reference that differs from the current one. Re-assigning
        /// the same editor is a no-op, while null against non-null counts as a change. An override
        /// that returns true for equal values would raise events each time the same editor is
        /// assigned.
        /// </summary>
        protected virtual bool ValidateDisplayDurationEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty extension point between the store and the notifications.
        /// </summary>
        protected virtual void HandleDisplayDurationEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }
        #endregion

        #region TransitionDurationEditor
        protected PropertyEditor m_refTransitionDurationEditor;
        /// <summary>
        /// Same flow as DisplayDurationEditor: validate, store, hook, name notification, typed
        /// event.
        /// </summary>
        public PropertyEditor TransitionDurationEditor
        {
            get { return m_refTransitionDurationEditor; }
            set
            {
                PropertyEditor refOldValue = m_refTransitionDurationEditor;

                if (this.ValidateTransitionDurationEditorChange(refOldValue, value))
                {
                    m_refTransitionDurationEditor = value;
                    this.HandleTransitionDurationEditorChanged(refOldValue, m_refTransitionDurationEditor);

                    NotifyPropertyChanged("TransitionDurationEditor");
                    this.RaiseTransitionDurationEditorChanged(refOldValue, m_refTransitionDurationEditor);
                }
            }
        }

        private SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> m_refTransitionDurationEditorChanged;
        /// <summary>
        /// Same compare-and-swap accessors as DisplayDurationEditorChanged, over
        /// m_refTransitionDurationEditorChanged.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> TransitionDurationEditorChanged
        {
            add
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> originalValue, comparandValue;

                originalValue = this.m_refTransitionDurationEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor>)System.Delegate.Combine(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refTransitionDurationEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
            remove
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> originalValue, comparandValue;

                originalValue = this.m_refTransitionDurationEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor>)System.Delegate.Remove(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refTransitionDurationEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
        }

        protected void RaiseTransitionDurationEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            if (this.m_refTransitionDurationEditorChanged != null)
            {
                this.m_refTransitionDurationEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateTransitionDurationEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleTransitionDurationEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }
        #endregion

        #region TypeOfZoomEditor

        protected PropertyEditor m_refTypeOfZoomEditor;
        /// <summary>
        /// Same flow as DisplayDurationEditor. UpdateEditors fills it from the TransitionMode
        /// lookup.
        /// </summary>
        public PropertyEditor TypeOfZoomEditor
        {
            get { return m_refTypeOfZoomEditor; }
            set
            {
                PropertyEditor refOldValue = m_refTypeOfZoomEditor;

                if (this.ValidateTypeOfZoomEditorChange(refOldValue, value))
                {
                    m_refTypeOfZoomEditor = value;
                    this.HandleTypeOfZoomEditorChanged(refOldValue, m_refTypeOfZoomEditor);

                    NotifyPropertyChanged("TypeOfZoomEditor");
                    this.RaiseTypeOfZoomEditorChanged(refOldValue, m_refTypeOfZoomEditor);
                }
            }
        }

        private SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> m_refTypeOfZoomEditorChanged;
        /// <summary>
        /// Same compare-and-swap accessors, over m_refTypeOfZoomEditorChanged.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> TypeOfZoomEditorChanged
        {
            add
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> originalValue, comparandValue;

                originalValue = this.m_refTypeOfZoomEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor>)System.Delegate.Combine(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refTypeOfZoomEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
            remove
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> originalValue, comparandValue;

                originalValue = this.m_refTypeOfZoomEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyEditor>)System.Delegate.Remove(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refTypeOfZoomEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
        }

        protected void RaiseTypeOfZoomEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            if (this.m_refTypeOfZoomEditorChanged != null)
            {
                this.m_refTypeOfZoomEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateTypeOfZoomEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleTypeOfZoomEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// After the base refresh, looks up three named-value wrappers. It then assigns each
        /// wrapper's Editor, cast to PropertyEditor, to the matching slot.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();
            if (PropertiesView != null)
            {
                NamedValueViewVM displayDurationEditor =
                    PropertiesView.GetPropertyEditor("TotalDuration", null);

                NamedValueViewVM transitionDurationEditor =
                    PropertiesView.GetPropertyEditor("FadeDuration", null);

                NamedValueViewVM typeOfZoomEditor =
                    PropertiesView.GetPropertyEditor("TransitionMode", null);

                // When a lookup returns null, the slot keeps its previous editor rather than being
                // set to null.
                if (displayDurationEditor != null)
                {
                    // assumes that all the editors use a PropertyEditor
                    DisplayDurationEditor = displayDurationEditor.Editor as PropertyEditor;

                }

                if (transitionDurationEditor != null)
                {
                    // The as cast yields null when Editor is some other type. The setter then
                    // counts that null as a change if an editor was held.
                    TransitionDurationEditor = transitionDurationEditor.Editor as PropertyEditor;
                }
                // Same unwrap for the TransitionMode wrapper into TypeOfZoomEditor.
                if (typeOfZoomEditor != null)
                {
                    TypeOfZoomEditor = typeOfZoomEditor.Editor as PropertyEditor;
                }
            }
        }

        /// <summary>
        /// Clears the display and transition editors through their setters. Subscribers therefore
        /// get a change to null, if the Validate hooks accept it, before base.Dispose runs. The
        /// type-of-zoom slot is not changed here.
        /// </summary>
        public override void Dispose()
        {
            DisplayDurationEditor = null;
            TransitionDurationEditor = null;

            base.Dispose();
        }
        #endregion
    }
}
