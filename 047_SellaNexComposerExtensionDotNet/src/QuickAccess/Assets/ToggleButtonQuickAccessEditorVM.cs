/*
 * Extends the toggle-button trigger section with two more property editors, for "Radius" and
 * "CheckedVeilColor". It looks them up in the same properties view after the base class has
 * fetched its own editors. Each editor property sends an assignment through an overridable
 * validation hook, then an overridable change handler, then the generic property-changed
 * notification, and finally a typed event carrying the old and new editor. Subclasses can veto or
 * react to a swap through the hooks, while outside code listens to the events.
 */
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    public class ToggleButtonQuickAccessEditorVM : Sections.ToggleButtonTriggerSectionEditorVM
    {
        #region RadiusEditor : NamedValueViewVM

        /// <summary>
        /// Backing field for RadiusEditor; assign through the property so the hooks, the
        /// notification and the event all fire.
        /// </summary>
        protected NamedValueViewVM m_refRadiusEditor;
        public NamedValueViewVM RadiusEditor
        {
            get { return m_refRadiusEditor; }
            set
            {
                NamedValueViewVM refOldValue = this.m_refRadiusEditor;
                // Unlike the base section's setters, the equality check is delegated to a virtual
                // method, so a subclass can refuse a change or accept a re-assignment of the same
                // instance.
                if (this.ValidateRadiusEditorChange(refOldValue, value))
                {
                    this.m_refRadiusEditor = value;
                    // The handler runs before NotifyPropertyChanged and the event, so a subclass
                    // can adjust state that listeners will then see.
                    this.HandleRadiusEditorChanged(refOldValue, this.m_refRadiusEditor);
                    this.NotifyPropertyChanged("RadiusEditor");
                    RaiseRadiusEditorChanged(refOldValue, this.m_refRadiusEditor);
                }
            }
        }
        #endregion

        #region CheckedColorEditor : NamedValueViewVM

        protected NamedValueViewVM m_refCheckedColorEditor;
        public NamedValueViewVM CheckedColorEditor
        {
            get { return m_refCheckedColorEditor; }
            set
            {
                NamedValueViewVM refOldValue = this.m_refCheckedColorEditor;
                if (this.ValidateCheckedColorEditorChange(refOldValue, value))
                {
                    this.m_refCheckedColorEditor = value;
                    this.HandleCheckedColorEditorChanged(refOldValue, this.m_refCheckedColorEditor);
                    this.NotifyPropertyChanged("CheckedColorEditor");
                    RaiseCheckedColorEditorChanged(refOldValue, this.m_refCheckedColorEditor);
                }
            }
        }
        #endregion

        /// <summary>
        /// The base call comes first, so TextEditor, BackgroundColorEditor and BorderColorEditor
        /// are set before the two editors here. With no PropertiesView, both editors keep their
        /// previous values rather than being cleared.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (PropertiesView != null)
            {
                RadiusEditor = PropertiesView.GetPropertyEditor("Radius");
                // CheckedColorEditor is bound to the property named "CheckedVeilColor", not to a
                // name matching the editor property.
                CheckedColorEditor = PropertiesView.GetPropertyEditor("CheckedVeilColor");
            }
        }

        #region Events
        #region RadiusEditorChanged

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> RadiusEditorChanged;
        /// <summary>
        /// Raised last in the setter, after the field is updated. The sender is this section, and
        /// the args carry the replaced editor, which is null on the first assignment, and its
        /// replacement.
        /// </summary>
        protected void RaiseRadiusEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.RadiusEditorChanged != null)
            {
                this.RadiusEditorChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Default rule: accept only when the requested editor differs by != from the current one,
        /// so setting the same instance twice does nothing.
        /// </summary>
        protected virtual bool ValidateRadiusEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleRadiusEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {

        }
        #endregion
        #region CheckedColorEditorChanged

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> CheckedColorEditorChanged;
        protected void RaiseCheckedColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.CheckedColorEditorChanged != null)
            {
                this.CheckedColorEditorChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Same default rule as ValidateRadiusEditorChange; override it to add conditions for the
        /// checked-color editor.
        /// </summary>
        protected virtual bool ValidateCheckedColorEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleCheckedColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {

        }
        #endregion
        #endregion
    }
}
