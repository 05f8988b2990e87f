/*
 * Keeps five editor view-models for a helix-shaped collection's orientation, angular pace,
 * diameter, vertical offset and depth properties, on top of the editors the base collection class
 * provides. Each editor is exposed through a property whose setter runs the same sequence:
 * validate, store, subclass hook, NotifyPropertyChanged, then a typed event carrying the old and
 * new editor. UpdateEditors refreshes the base editors first and then looks up all five editors by
 * property key on PropertiesView, so a single refresh can raise up to five change notifications in
 * a fixed order.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
    /// <summary>
    /// Extends the collection quick-access editor with helix-specific editors; all five follow the
    /// identical property, event and hook pattern shown for OrientationEditor.
    /// </summary>
    public class HelixQuickAccessEditorVM : CollectionWithItemSizeQuickAccessEditorVM
    {
        /// <summary>
        /// Protected backing field; a subclass that writes it directly skips validation, the hook
        /// and both notifications.
        /// </summary>
        protected NamedValueViewVM m_refOrientationEditor;
        public NamedValueViewVM OrientationEditor
        {
            get { return m_refOrientationEditor; }

            set
            {
                // The previous editor is captured before the overwrite so the hook and the event
                // can both report it.
                NamedValueViewVM refOldValue = this.m_refOrientationEditor;
                // By default this rejects a request that passes the same reference, so reassigning
                // the current editor, or null over null, raises nothing at all.
                if (this.ValidateOrientationEditorChange(refOldValue, value))
                {
                    this.m_refOrientationEditor = value;
                    // The hook runs before any listener is told, so overrides see the new field
                    // value first and can prepare state that listeners may read.
                    this.HandleOrientationEditorChanged(refOldValue, this.m_refOrientationEditor);
                    this.NotifyPropertyChanged("OrientationEditor");
                    // The typed event fires last, after the generic property-changed notification,
                    // so its subscribers see the binding update already sent.
                    this.RaiseOrientationEditorChanged(refOldValue, this.m_refOrientationEditor);
                }
            }
        }
        protected void RaiseOrientationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // With no subscribers the event is null and nothing is raised; otherwise the sender is
            // this view-model and the args hold old then new.
            if (OrientationEditorChanged != null)
            {
                OrientationEditorChanged.Invoke(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> OrientationEditorChanged;
        protected virtual bool ValidateOrientationEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Compares with ==, so a change counts only when the requested editor differs from the
            // stored one.
            return (refOldValue == refRequestedValue) == false;
        }
        /// <summary>
        /// Empty by default; an override is the place to react to an editor swap, such as detaching
        /// from the old editor.
        /// </summary>
        protected virtual void HandleOrientationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refItemAngleEditor;
        public NamedValueViewVM ItemAngleEditor
        {
            get { return m_refItemAngleEditor; }

            set
            {
                NamedValueViewVM refOldValue = this.m_refItemAngleEditor;
                // Same validate, store, hook, notify and raise order as OrientationEditor, applied
                // to the angular pace editor.
                if (this.ValidateItemAngleEditorChange(refOldValue, value))
                {
                    this.m_refItemAngleEditor = value;
                    this.HandleItemAngleEditorChanged(refOldValue, this.m_refItemAngleEditor);
                    this.NotifyPropertyChanged("ItemAngleEditor");
                    this.RaiseItemAngleEditorChanged(refOldValue, this.m_refItemAngleEditor);
                }
            }
        }
        protected void RaiseItemAngleEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ItemAngleEditorChanged != null)
            {
                ItemAngleEditorChanged.Invoke(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ItemAngleEditorChanged;
        protected virtual bool ValidateItemAngleEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue == refRequestedValue) == false;
        }
        protected virtual void HandleItemAngleEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refItemOffsetEditor;
        public NamedValueViewVM ItemOffsetEditor
        {
            get { return m_refItemOffsetEditor; }

            set
            {
                NamedValueViewVM refOldValue = this.m_refItemOffsetEditor;
                // Same sequence again; this editor is filled from the vertical offset key, not
                // from a key named after the property.
                if (this.ValidateItemOffsetEditorChange(refOldValue, value))
                {
                    this.m_refItemOffsetEditor = value;
                    this.HandleItemOffsetEditorChanged(refOldValue, this.m_refItemOffsetEditor);
                    this.NotifyPropertyChanged("ItemOffsetEditor");
                    this.RaiseItemOffsetEditorChanged(refOldValue, this.m_refItemOffsetEditor);
                }
            }
        }
        protected void RaiseItemOffsetEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ItemOffsetEditorChanged != null)
            {
                ItemOffsetEditorChanged.Invoke(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ItemOffsetEditorChanged;
        protected virtual bool ValidateItemOffsetEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue == refRequestedValue) == false;
        }
        protected virtual void HandleItemOffsetEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refDiameterEditor;
        public NamedValueViewVM DiameterEditor
        {
            get { return m_refDiameterEditor; }

            set
            {
                NamedValueViewVM refOldValue = this.m_refDiameterEditor;
                // Same sequence for the diameter editor.
                if (this.ValidateDiameterEditorChange(refOldValue, value))
                {
                    this.m_refDiameterEditor = value;
                    this.HandleDiameterEditorChanged(refOldValue, this.m_refDiameterEditor);
                    this.NotifyPropertyChanged("DiameterEditor");
                    this.RaiseDiameterEditorChanged(refOldValue, this.m_refDiameterEditor);
                }
            }
        }
        protected void RaiseDiameterEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (DiameterEditorChanged != null)
            {
                DiameterEditorChanged.Invoke(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> DiameterEditorChanged;
        protected virtual bool ValidateDiameterEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue == refRequestedValue) == false;
        }
        protected virtual void HandleDiameterEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refDepthEditor;
        public NamedValueViewVM DepthEditor
        {
            get { return m_refDepthEditor; }

            set
            {
                NamedValueViewVM refOldValue = this.m_refDepthEditor;
                // Same sequence for the depth editor.
                if (this.ValidateDepthEditorChange(refOldValue, value))
                {
                    this.m_refDepthEditor = value;
                    this.HandleDepthEditorChanged(refOldValue, this.m_refDepthEditor);
                    this.NotifyPropertyChanged("DepthEditor");
                    this.RaiseDepthEditorChanged(refOldValue, this.m_refDepthEditor);
                }
            }
        }
        protected void RaiseDepthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (DepthEditorChanged != null)
            {
                DepthEditorChanged.Invoke(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> DepthEditorChanged;
        protected virtual bool ValidateDepthEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue == refRequestedValue) == false;
        }
        protected virtual void HandleDepthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        /// <summary>
        /// Refreshes the five helix editors whenever the base class refreshes its editors.
        /// </summary>
        protected override void UpdateEditors()
        {
            // Base editors are refreshed before the helix lookups run.
            base.UpdateEditors();

            // Without a properties view the five editors keep whatever they held before, rather
            // than being cleared.
            if (PropertiesView != null)
            {
                // Each editor is looked up by a fixed property key, passing null as the second
                // argument; events fire in assignment order: orientation, item angle, diameter,
                // item offset, depth.
                OrientationEditor = base.PropertiesView.GetPropertyEditor("HelixOrientation", null);
                // The item angle editor is bound to the AngularPace key.
                ItemAngleEditor   = base.PropertiesView.GetPropertyEditor("AngularPace", null);
                DiameterEditor    = base.PropertiesView.GetPropertyEditor("Diameter", null);
                // The item offset editor is bound to the VerticalOffset key.
                ItemOffsetEditor  = base.PropertiesView.GetPropertyEditor("VerticalOffset", null);
                DepthEditor       = base.PropertiesView.GetPropertyEditor("Depth", null);
            }
        }
    }
}
