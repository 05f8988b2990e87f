/*
 * Holds the five editors of a properties section: X, Y, Orientation, Width and Height. The
 * constructor registers those five names. Each UpdateEditors pass fetches the matching
 * NamedValueViewVM for each name from PropertiesView and assigns it through the property setters.
 * Every setter follows the same path: store the new reference, call a virtual Handle hook, send
 * the name-based NotifyPropertyChanged, then raise a typed changed event carrying the old and new
 * values. Subscriptions to those typed events live in private delegate fields that are updated
 * with a compare-and-swap loop, so concurrent add and remove calls do not lose handlers.
 */
using System;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Each of the five regions below repeats one pattern: a protected backing field, a public
    /// property, a typed event with hand-written accessors, a Raise method and an empty virtual
    /// Handle hook. A change to the pattern has to be made in all five regions to keep them
    /// consistent.
    /// </summary>
    public class GroupContainerSectionEditorVM : PropertiesSectionEditorVM
    {
        #region properties section data objects
        #region XEditor
        /// <summary>
        /// Protected so subclasses can read the X editor. Writing this field directly skips the
        /// hook, the notification and the event that the XEditor setter performs.
        /// </summary>
        protected NamedValueViewVM m_refXEditor;
        public NamedValueViewVM XEditor
        {
            get { return m_refXEditor; }
            set
            {
                // The old reference is captured before the assignment, so both the hook and the
                // event receive the value being replaced.
                NamedValueViewVM refOldValue = m_refXEditor;
                // Assigning the instance already held does nothing: no hook, no notification and
                // no event. Null is accepted and counts as a change when an editor was held, for
                // example when UpdateEditors gets a null lookup result.
                if (m_refXEditor != value)
                {
                    m_refXEditor = value;
                    // The hook runs before any notification. An override therefore sees the new
                    // value in the field and can adjust state before bindings or subscribers
                    // react.
                    this.HandleXEditorChanged(refOldValue, m_refXEditor);

                    // The string must match the property name exactly. A rename that misses it
                    // would silently stop name-based updates.
                    this.NotifyPropertyChanged("XEditor");
                    // The typed event comes after the name-based notification and carries both the
                    // old and the new editor.
                    this.RaiseXEditorChanged(refOldValue, m_refXEditor);
                }
            }
        }

        /// <summary>
        /// Invocation list for XEditorChanged. It is null while nobody subscribes and is changed
        /// only through the accessors below.
        /// </summary>
        private SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> m_refXEditorChanged;
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> XEditorChanged
        {
            // Lock-free subscribe: build a combined delegate from a snapshot, and store it only if
            // the field still holds that snapshot.
            add
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refXEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    // Delegate.Combine returns a new delegate and leaves the snapshot unchanged,
                    // so a failed attempt leaves nothing to undo. Combining null with value yields
                    // just value.
                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Combine(comparandValue, value);
                    // CompareExchange returns what the field held before the call. If that differs
                    // from the snapshot, another thread changed the list in between. The loop then
                    // retries from that newer list instead of overwriting its handler.
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refXEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
            // Lock-free unsubscribe, using the same snapshot-and-retry loop as add.
            remove
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refXEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    // Delegate.Remove drops the last occurrence of value. Removing a handler that
                    // was never added leaves the list as it is, and the loop ends after one pass.
                    // Removing the only handler returns null, so the field goes back to null.
                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Remove(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refXEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
        }

        /// <summary>
        /// Invokes the XEditorChanged subscribers with this as sender. With no subscribers it does
        /// nothing.
        /// </summary>
        protected void RaiseXEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.m_refXEditorChanged != null)
            {
                this.m_refXEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty extension point, called from the setter after the field is updated but before
        /// either notification. Subclasses override it to react to a new X editor.
        /// </summary>
        protected virtual void HandleXEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }
        #endregion

        #region YEditor
        protected NamedValueViewVM m_refYEditor;
        /// <summary>
        /// Same flow as XEditor for the Y editor: reference check, hook, name notification, then
        /// typed event.
        /// </summary>
        public NamedValueViewVM YEditor
        {
            get { return m_refYEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refYEditor;
                if (m_refYEditor != value)
                {
                    m_refYEditor = value;
                    this.HandleYEditorChanged(refOldValue, m_refYEditor);

                    this.NotifyPropertyChanged("YEditor");
                    this.RaiseYEditorChanged(refOldValue, m_refYEditor);
                }
            }
        }

        private SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> m_refYEditorChanged;
        /// <summary>
        /// Same compare-and-swap accessors as XEditorChanged, over m_refYEditorChanged.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> YEditorChanged
        {
            add
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refYEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Combine(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refYEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
            remove
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refYEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Remove(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refYEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
        }

        protected void RaiseYEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.m_refYEditorChanged != null)
            {
                this.m_refYEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleYEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }
        #endregion

        #region OrientationEditor
        protected NamedValueViewVM m_refOrientationEditor;
        /// <summary>
        /// Same flow as XEditor. UpdateEditors fills this one from the Orientation lookup that is
        /// qualified with "Container".
        /// </summary>
        public NamedValueViewVM OrientationEditor
        {
            get { return m_refOrientationEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refOrientationEditor;
                if (m_refOrientationEditor != value)
                {
                    m_refOrientationEditor = value;
                    this.HandleOrientationEditorChanged(refOldValue, m_refOrientationEditor);

                    this.NotifyPropertyChanged("OrientationEditor");
                    this.RaiseOrientationEditorChanged(refOldValue, m_refOrientationEditor);
                }
            }
        }

        private SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> m_refOrientationEditorChanged;
        /// <summary>
        /// Same compare-and-swap accessors as XEditorChanged, over m_refOrientationEditorChanged.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> OrientationEditorChanged
        {
            add
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refOrientationEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Combine(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refOrientationEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
            remove
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refOrientationEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Remove(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refOrientationEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
        }

        protected void RaiseOrientationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.m_refOrientationEditorChanged != null)
            {
                this.m_refOrientationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleOrientationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }
        #endregion

        #region WidthEditor
        protected NamedValueViewVM m_refWidthEditor;
        /// <summary>
        /// Same flow as XEditor for the Width editor.
        /// </summary>
        public NamedValueViewVM WidthEditor
        {
            get { return m_refWidthEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refWidthEditor;
                if (m_refWidthEditor != value)
                {
                    m_refWidthEditor = value;
                    this.HandleWidthEditorChanged(refOldValue, m_refWidthEditor);

                    this.NotifyPropertyChanged("WidthEditor");
                    this.RaiseWidthEditorChanged(refOldValue, m_refWidthEditor);
                }
            }
        }

        private SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> m_refWidthEditorChanged;
        /// <summary>
        /// Same compare-and-swap accessors, over m_refWidthEditorChanged.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> WidthEditorChanged
        {
            add
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refWidthEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Combine(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refWidthEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
            remove
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refWidthEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Remove(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refWidthEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
        }

        protected void RaiseWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.m_refWidthEditorChanged != null)
            {
                this.m_refWidthEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }
        #endregion

        #region HeightEditor
        protected NamedValueViewVM m_refHeightEditor;
        /// <summary>
        /// Same flow as XEditor for the Height editor.
        /// </summary>
        public NamedValueViewVM HeightEditor
        {
            get { return m_refHeightEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refHeightEditor;
                if (m_refHeightEditor != value)
                {
                    m_refHeightEditor = value;
                    this.HandleHeightEditorChanged(refOldValue, m_refHeightEditor);

                    this.NotifyPropertyChanged("HeightEditor");
                    this.RaiseHeightEditorChanged(refOldValue, m_refHeightEditor);
                }
            }
        }

        private SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> m_refHeightEditorChanged;
        /// <summary>
        /// Same compare-and-swap accessors, over m_refHeightEditorChanged.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> HeightEditorChanged
        {
            add
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refHeightEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Combine(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refHeightEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
            remove
            {
                SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> originalValue, comparandValue;

                originalValue = this.m_refHeightEditorChanged;
                do
                {
                    comparandValue = originalValue;

                    SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> newValue = (SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM>)System.Delegate.Remove(comparandValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref this.m_refHeightEditorChanged, newValue, comparandValue);

                } while (originalValue != comparandValue);
            }
        }

        protected void RaiseHeightEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.m_refHeightEditorChanged != null)
            {
                this.m_refHeightEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleHeightEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }
        #endregion
        #endregion

        /// <summary>
        /// Registers the five property names with the base class. Orientation is the only one given
        /// "Container", the same value UpdateEditors passes when fetching its editor, so the two
        /// lists have to change together.
        /// </summary>
        public GroupContainerSectionEditorVM()
        {
            AddViewNameToRegister("X", "");
            AddViewNameToRegister("Y", "");
            AddViewNameToRegister("Orientation", "Container");
            AddViewNameToRegister("Width", "");
            AddViewNameToRegister("Height", "");
        }

        /// <summary>
        /// The base refresh runs first. Then, when PropertiesView is set, each editor is fetched
        /// again and assigned through its setter. A lookup that returns the same instance fires
        /// nothing. A different or null result fires the hook, the notification and the event for
        /// that slot.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();
            // While PropertiesView is null, all five editors keep their previous values rather
            // than being cleared.
            if (PropertiesView != null)
            {
                // The order of these assignments sets the order of the change notifications: X
                // first, Height last.
                XEditor = PropertiesView.GetPropertyEditor("X", null);
                YEditor = PropertiesView.GetPropertyEditor("Y", null);
                // Orientation is looked up with "Container" as its second argument, matching its
                // registration. The other four pass null where the constructor passed an empty
                // string.
                OrientationEditor = PropertiesView.GetPropertyEditor("Orientation", "Container");
                WidthEditor = PropertiesView.GetPropertyEditor("Width", null);
                HeightEditor = PropertiesView.GetPropertyEditor("Height", null);
            }
        }
    }
}
