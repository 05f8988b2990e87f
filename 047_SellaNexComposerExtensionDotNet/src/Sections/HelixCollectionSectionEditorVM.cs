/*
 * Exposes three property editors of a helix collection section (angular, vertical and depth) as
 * bindable properties on top of the collection-with-item-size section editor. UpdateEditors runs
 * the base refresh first, then looks up each editor by name in PropertiesView and assigns it
 * through its property. Each setter checks the change, stores it, calls a hook, notifies bindings
 * and raises a typed event with the old and new editor. Dispose sets all three back to null before
 * the base class disposes, so listeners see each editor leave.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    public class HelixCollectionSectionEditorVM : CollectionWithItemSizeSectionEditorVM
    {
        #region Properties.
        
        #region AngularOffsetEditor.
        
        /// <summary>
        /// The setter runs in a fixed order: Validate decides whether anything happens, the field
        /// is written before the Handle hook so the hook and all listeners read the new value, and
        /// NotifyPropertyChanged reaches bindings before the typed event fires. For example,
        /// assigning the same instance that is already held makes the default Validate return
        /// false, so no hook, notification or event runs.
        /// </summary>
        public PropertyEditor AngularOffsetEditor
        {
            get
            {
                return this.m_refAngularOffsetEditor;
            }
            set
            {
                PropertyEditor refOldValue = this.m_refAngularOffsetEditor;
                if (this.ValidateAngularOffsetEditorChange(refOldValue, value))
                {
                    this.m_refAngularOffsetEditor = value;
                    this.HandleAngularOffsetEditorChanged(refOldValue, this.m_refAngularOffsetEditor);
                    base.NotifyPropertyChanged("AngularOffsetEditor");
                    this.RaiseAngularOffsetEditorChanged(refOldValue, this.m_refAngularOffsetEditor);
                }
            }
        }

        /// <summary>
        /// Backing field; writing it directly instead of through the property skips the hook, the
        /// notification and the event.
        /// </summary>
        protected PropertyEditor m_refAngularOffsetEditor;
        
        #region Events.
        
        public event IFWPropertyChangedEventHandler<PropertyEditor> AngularOffsetEditorChanged;

        protected void RaiseAngularOffsetEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            // Reading the event into a local means the null check and the call use the same
            // handler list, even if handlers are removed in between.
            IFWPropertyChangedEventHandler<PropertyEditor> local0_refDelegate = this.AngularOffsetEditorChanged;
            if (local0_refDelegate != null)
            {
                local0_refDelegate(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }
        
        #endregion
        
        #region Callbacks.

        /// <summary>
        /// By default this is a reference comparison: it is true only for a different instance,
        /// including a change to or from null. An override can return false to refuse a change.
        /// </summary>
        protected virtual bool ValidateAngularOffsetEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty by default; it runs after the field holds the new value and before any
        /// notification, so an override can react to the change first.
        /// </summary>
        protected virtual void HandleAngularOffsetEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }
        
        #endregion
        
        #endregion AngularOffsetEditor

        #region VerticalOffsetEditor.
        
        /// <summary>
        /// The string passed to NotifyPropertyChanged must match the property name exactly, or
        /// bound views will not refresh.
        /// </summary>
        public PropertyEditor VerticalOffsetEditor
        {
            get
            {
                return this.m_refVerticalOffsetEditor;
            }
            set
            {
                PropertyEditor refOldValue = this.m_refVerticalOffsetEditor;
                if (this.ValidateVerticalOffsetEditorChange(refOldValue, value))
                {
                    this.m_refVerticalOffsetEditor = value;
                    this.HandleVerticalOffsetEditorChanged(refOldValue, this.m_refVerticalOffsetEditor);
                    base.NotifyPropertyChanged("VerticalOffsetEditor");
                    this.RaiseVerticalOffsetEditorChanged(refOldValue, this.m_refVerticalOffsetEditor);
                }
            }
        }

        protected PropertyEditor m_refVerticalOffsetEditor;
        
        #region Events.
        
        public event IFWPropertyChangedEventHandler<PropertyEditor> VerticalOffsetEditorChanged;

        protected void RaiseVerticalOffsetEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            IFWPropertyChangedEventHandler<PropertyEditor> local0_refDelegate = this.VerticalOffsetEditorChanged;
            if (local0_refDelegate != null)
            {
                local0_refDelegate(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }
        
        #endregion
        
        #region Callbacks.

        protected virtual bool ValidateVerticalOffsetEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleVerticalOffsetEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }
        
        #endregion
        
        #endregion VerticalOffsetEditor

        #region DepthEditor.
        
        /// <summary>
        /// Same validate, store, hook, notify and raise order as the other two editor properties.
        /// </summary>
        public PropertyEditor DepthEditor
        {
            get
            {
                return this.m_refDepthEditor;
            }
            set
            {
                PropertyEditor refOldValue = this.m_refDepthEditor;
                if (this.ValidateDepthEditorChange(refOldValue, value))
                {
                    this.m_refDepthEditor = value;
                    this.HandleDepthEditorChanged(refOldValue, this.m_refDepthEditor);
                    base.NotifyPropertyChanged("DepthEditor");
                    this.RaiseDepthEditorChanged(refOldValue, this.m_refDepthEditor);
                }
            }
        }

        protected PropertyEditor m_refDepthEditor;
        #region Events.
        
        public event IFWPropertyChangedEventHandler<PropertyEditor> DepthEditorChanged;

        protected void RaiseDepthEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            IFWPropertyChangedEventHandler<PropertyEditor> local0_refDelegate = this.DepthEditorChanged;
            if (local0_refDelegate != null)
            {
                local0_refDelegate(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }
        
        #endregion
        
        #region Callbacks.

        protected virtual bool ValidateDepthEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleDepthEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }
        
        #endregion
        #endregion DepthEditor
        #endregion
        #region Methods.

        /// <summary>
        /// If PropertiesView is null, all three editors keep whatever they held before. The lookup
        /// key for AngularOffsetEditor is "AngularPace", not the property's own name, so a rename
        /// on either side must keep the two in step.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (base.PropertiesView != null)
            {
                NamedValueViewVM angularOffsetView = base.PropertiesView.GetPropertyEditor("AngularPace", null);
                NamedValueViewVM verticalOffsetView = base.PropertiesView.GetPropertyEditor("VerticalOffset", null);
                NamedValueViewVM depthView = base.PropertiesView.GetPropertyEditor("Depth", null);

                // A missing named view leaves the previous editor in place. A view whose Editor is
                // not a PropertyEditor yields null through "as", which clears the property and
                // raises its change events.
                if (angularOffsetView != null)
                    AngularOffsetEditor = angularOffsetView.Editor as PropertyEditor;

                if (verticalOffsetView != null)
                    VerticalOffsetEditor = verticalOffsetView.Editor as PropertyEditor;

                if (depthView != null)
                    DepthEditor = depthView.Editor as PropertyEditor;
            }
        }
        
        #endregion
        
        #region Constructors.

        public HelixCollectionSectionEditorVM()
        {
        }

        #endregion

        /// <summary>
        /// Each null assignment goes through the full setter, so hooks and listeners get a change
        /// to null for every editor that was set; an editor already null raises nothing. This
        /// happens before base.Dispose, so the base object is still intact while listeners run.
        /// </summary>
        public override void Dispose()
        {
            AngularOffsetEditor = null;
            VerticalOffsetEditor = null;
            DepthEditor = null;
            base.Dispose();
        }
    }
}
