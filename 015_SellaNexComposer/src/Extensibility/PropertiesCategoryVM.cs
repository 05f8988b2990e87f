/*
 * Holds the state of one property-panel category with change notification: name, icon,
 * description, position, enabled and visible flags, a list of properties and a list of
 * subcategories. Assigning Properties unhooks the old list and hooks the new one. Subscriptions
 * then reach three levels down: from the list to each property's Editor, to that editor's
 * DesignNamedValue, to that named value's Value. Through them BindingsCount tracks how many named
 * values currently hold a DesignBindingValueVM. HasBindings turns false when the count reaches
 * zero and true when a binding is added. Dispose clears Properties, which removes the
 * subscriptions made through it.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// Every setter compares with the stored value first, so assigning an equal value raises no
    /// notification. Position and Properties also raise typed events that carry both the old and
    /// the new value.
    /// </summary>
    public class PropertiesCategoryVM : IFWViewModel
    {
        protected string m_strName;
        public string Name
        {
            get { return m_strName; }
            set
            {
                if (m_strName != value)
                {
                    m_strName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        protected string m_strIcon;
        public string Icon
        {
            get { return m_strIcon; }
            set
            {
                if (m_strIcon != value)
                {
                    m_strIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        protected string m_strDescription;
        public string Description
        {
            get { return m_strDescription; }
            set
            {
                if (m_strDescription != value)
                {
                    m_strDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        protected int m_refPosition;
        public int Position
        {
            get { return m_refPosition; }
            set
            {
                // The old value is captured before the assignment so the event can report it.
                // Moving from 100 to 200 raises PositionChanged with old 100 and new 200.
                int refOldValue = m_refPosition;
                if (m_refPosition != value)
                {
                    m_refPosition = value;
                    NotifyPropertyChanged("Position");

                    RaisePositionChanged(refOldValue, m_refPosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> PositionChanged;
        protected void RaisePositionChanged(int refOldValue, int refNewValue)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected bool m_bIsEnabled = true;
        public bool IsEnabled
        {
            get { return m_bIsEnabled; }
            set
            {
                if (m_bIsEnabled != value)
                {
                    m_bIsEnabled = value;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        protected bool m_bIsVisible = true;
        public bool IsVisible
        {
            get { return m_bIsVisible; }
            set
            {
                if (m_bIsVisible != value)
                {
                    m_bIsVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        protected IFWObservableCollection<NamedValueViewVM> m_refProperties;
        public IFWObservableCollection<NamedValueViewVM> Properties
        {
            get { return m_refProperties; }
            set
            {
                // The old list is kept so HandlePropertiesChanged can detach from it after the
                // field already points to the new list.
                IFWObservableCollection<NamedValueViewVM> refOldValue = m_refProperties;
                if (m_refProperties != value)
                {
                    m_refProperties = value;

                    // Rebinding runs before the notifications, so BindingsCount and HasBindings
                    // already describe the new list when Properties and PropertiesChanged
                    // listeners run.
                    HandlePropertiesChanged(refOldValue, m_refProperties);

                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<NamedValueViewVM>> PropertiesChanged;
        protected void RaisePropertiesChanged(IFWObservableCollection<NamedValueViewVM> refOldValue, IFWObservableCollection<NamedValueViewVM> refNewValue)
        {
            if (PropertiesChanged != null)
            {
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<NamedValueViewVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Unlike Properties, replacing this list attaches no handlers and leaves the binding count
        /// alone, and it has no typed change event.
        /// </summary>
        protected IFWObservableCollection<PropertiesSubCategoryVM> m_refSubCategories;
        public IFWObservableCollection<PropertiesSubCategoryVM> SubCategories
        {
            get { return m_refSubCategories; }
            set
            {
                if (m_refSubCategories != value)
                {
                    m_refSubCategories = value;

                    NotifyPropertyChanged("SubCategories");
                }
            }
        }

        protected bool m_bHasBindings;
        public bool HasBindings
        {
            get { return m_bHasBindings; }
            set
            {
                if (m_bHasBindings != value)
                {
                    m_bHasBindings = value;
                    NotifyPropertyChanged("HasBindings");
                }
            }
        }

        /// <summary>
        /// The bind, unbind and value-change handlers below move this count one step at a time, and
        /// their decrements stop at zero. DesignDataSourcePropertyVM named values are never
        /// counted.
        /// </summary>
        protected int m_nBindingsCount;
        public int BindingsCount
        {
            get { return m_nBindingsCount; }
            set
            {
                if (m_nBindingsCount != value)
                {
                    m_nBindingsCount = value;
                    NotifyPropertyChanged("BindingsCount");
                }
            }
        }

        public PropertiesCategoryVM()
        {
        }

        /// <summary>
        /// Detaches the old list before attaching the new one. The old list's add and remove
        /// handlers are removed first, then each of its items is unbound, which lowers the count
        /// for any binding it holds. Each item of the new list is then bound, and only afterwards
        /// are the new list's handlers attached. Items already present are therefore counted here
        /// once, and later ones through OnItemAdded. Either argument may be null.
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<NamedValueViewVM> refOldValue, IFWObservableCollection<NamedValueViewVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnItemAdded;
                refOldValue.ItemRemoved -= OnItemRemoved;
                List<NamedValueViewVM> oldProperties = refOldValue.ToList();
                foreach (NamedValueViewVM property in oldProperties)
                {
                    UnbindFromProperty(property);
                }
            }

            if (refNewValue != null)
            {
                List<NamedValueViewVM> newProperties = refNewValue.ToList();
                foreach (NamedValueViewVM property in newProperties)
                {
                    BindToProperty(property);
                }
                refNewValue.ItemAdded += OnItemAdded;
                refNewValue.ItemRemoved += OnItemRemoved;
            }
        }

        private void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            // The as cast yields null for any item that is not a NamedValueViewVM, and
            // UnbindFromProperty ignores null.
            UnbindFromProperty(e.Param as NamedValueViewVM);
        }

        private void OnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            BindToProperty(e.Param as NamedValueViewVM);
        }

        /// <summary>
        /// When a property swaps editors, the old editor's named value is unbound, lowering the
        /// count if it held a binding. The new editor's named value is then bound, raising the
        /// count if it holds one.
        /// </summary>
        private void OnPropertyEditorChanged(object sender, IFWPropertyChangedEventArgs<NamedValueEditor> args)
        {
            if (args.OldValue != null)
            {
                UnbindFromPropertyEditor(args.OldValue);
            }
            if (args.NewValue != null)
            {
                BindToPropertyEditor(args.NewValue);
            }
        }

        private void OnEditorDesignNamedValueChanged(object sender, IFWPropertyChangedEventArgs<DesignNamedValueVM> args)
        {
            if (args.OldValue != null)
            {
                UnbindFromDesignNamedValue(args.OldValue);
            }
            if (args.NewValue != null)
            {
                BindToDesignNamedValue(args.NewValue);
            }
        }

        /// <summary>
        /// Adjusts the count when a tracked value is replaced. Replacing one binding with another
        /// is net zero. With a count of 1, the old binding takes it to 0 and clears HasBindings,
        /// then the new one sets HasBindings again and takes it back to 1, so listeners see a brief
        /// false.
        /// </summary>
        private void OnPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (args.OldValue is DesignBindingValueVM)
            {
                // The guard keeps the count from going below zero if more bindings leave than were
                // counted.
                if (BindingsCount > 0)
                {
                    BindingsCount -= 1;
                }
                if (BindingsCount == 0)
                {
                    HasBindings = false;
                }
            }
            if (args.NewValue is DesignBindingValueVM)
            {
                HasBindings = true;
                BindingsCount += 1;
            }
        }

        /// <summary>
        /// Binds the current editor and subscribes to EditorChanged so that a later replacement
        /// editor is tracked too. Null properties are skipped.
        /// </summary>
        private void BindToProperty(NamedValueViewVM property)
        {
            if (property != null)
            {
                BindToPropertyEditor(property.Editor);
                property.EditorChanged += OnPropertyEditorChanged;
            }
        }

        private void UnbindFromProperty(NamedValueViewVM property)
        {
            if (property != null)
            {
                UnbindFromPropertyEditor(property.Editor);
                property.EditorChanged -= OnPropertyEditorChanged;
            }
        }

        /// <summary>
        /// The editor is subscribed even when it has no named value yet, so one assigned later
        /// still reaches BindToDesignNamedValue.
        /// </summary>
        private void BindToPropertyEditor(NamedValueEditor editor)
        {
            if (editor != null)
            {
                if (editor.DesignNamedValue != null)
                {
                    BindToDesignNamedValue(editor.DesignNamedValue);
                }
                editor.DesignNamedValueChanged += OnEditorDesignNamedValueChanged;
            }
        }

        private void UnbindFromPropertyEditor(NamedValueEditor editor)
        {
            if (editor != null)
            {
                if (editor.DesignNamedValue != null)
                {
                    UnbindFromDesignNamedValue(editor.DesignNamedValue);
                }
                editor.DesignNamedValueChanged -= OnEditorDesignNamedValueChanged;
            }
        }

        private void BindToDesignNamedValue(DesignNamedValueVM namedValue)
        {
            // DesignDataSourcePropertyVM values are neither counted nor watched.
            // UnbindFromDesignNamedValue applies the same test, so binding and unbinding stay
            // symmetric.
            if (namedValue != null && !(namedValue is DesignDataSourcePropertyVM))
            {
                if (namedValue.Value != null && namedValue.Value is DesignBindingValueVM)
                {
                    HasBindings = true;
                    BindingsCount += 1;
                }
                namedValue.ValueChanged += OnPropertyValueChanged;
            }
        }

        /// <summary>
        /// Checks the named value's current Value. This matches what was counted, because
        /// OnPropertyValueChanged has adjusted the count for each ValueChanged raised since
        /// binding.
        /// </summary>
        private void UnbindFromDesignNamedValue(DesignNamedValueVM namedValue)
        {
            if (namedValue != null && !(namedValue is DesignDataSourcePropertyVM))
            {
                if (namedValue.Value != null && namedValue.Value is DesignBindingValueVM)
                {
                    if (BindingsCount > 0)
                    {
                        BindingsCount -= 1;
                    }
                    if (BindingsCount == 0)
                    {
                        HasBindings = false;
                    }
                }
                namedValue.ValueChanged -= OnPropertyValueChanged;
            }
        }

        /// <summary>
        /// Setting Properties to null goes through the setter. That unbinds every property and
        /// raises Properties and PropertiesChanged with null before the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            Properties = null;
            base.Dispose();
        }
    }
}
