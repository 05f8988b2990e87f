using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Sections;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    /// <summary>
    /// Model to manage the Quick Access editor of the Media
    /// </summary>
    public class MediaQuickAccessEditorVM : AssetWithSourceSectionEditorVM
    {
        #region Properties

        #region AutoPlayEditor

        /// <summary>
        /// Represents the field backing the AutoPlayEditor property.
        /// </summary>
        protected NamedValueViewVM m_refAutoPlayEditor;

        /// <summary>
        /// Occurs just after the AutoPlayEditorChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> AutoPlayEditorChanged;
		
        /// <summary>
        /// Gets or sets the AutoPlayEditor.
        /// </summary>
        public NamedValueViewVM AutoPlayEditor
        {
            get { return m_refAutoPlayEditor; }
            set
            {
                //Update property
                var refOldValue = m_refAutoPlayEditor;
                // An unchanged reference, including null over null, skips the store, the handler,
                // the notification and the event.
                if(this.ValidateAutoPlayEditorChange(refOldValue, value))
                {
                    m_refAutoPlayEditor = value;
                    // Subclasses react here, after the field holds the new editor but before
                    // bindings and listeners are told.
                    this.HandleAutoPlayEditorChanged(refOldValue, m_refAutoPlayEditor);
                    // The string must stay equal to the property name for bindings to update.
                    this.NotifyPropertyChanged("AutoPlayEditor");
                    this.RaiseAutoPlayEditorChanged(refOldValue, m_refAutoPlayEditor);
                }
            }
        }

        /// <summary>
        /// Raises the AutoPlayEditorChanged event.
        /// </summary>
        protected void RaiseAutoPlayEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if(this.AutoPlayEditorChanged != null)
            {
                this.AutoPlayEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the refRequestedValue to change the AutoPlayEditor property value.
        /// </summary>
        /// <returns>True if value change is allowed otherwise false.</returns>
        protected virtual bool ValidateAutoPlayEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Hepls to handle the changes of the AutoPlayEditor property.
        /// </summary>
        protected virtual void HandleAutoPlayEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #region PlayLoopEditor

        /// <summary>
        /// Represents the field backing the PlayLoopEditor property.
        /// </summary>
        protected NamedValueViewVM m_refPlayLoopEditor;

        /// <summary>
        /// Occurs just after the PlayLoopEditorChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> PlayLoopEditorChanged;
		
        /// <summary>
        /// Gets or sets the PlayLoopEditor.
        /// </summary>
        public NamedValueViewVM PlayLoopEditor
        {
            get { return m_refPlayLoopEditor; }
            set
            {
                //Update property
                var refOldValue = m_refPlayLoopEditor;
                // Same rule as the autoplay editor: an unchanged reference changes nothing and
                // raises nothing.
                if(this.ValidatePlayLoopEditorChange(refOldValue, value))
                {
                    m_refPlayLoopEditor = value;
                    this.HandlePlayLoopEditorChanged(refOldValue, m_refPlayLoopEditor);
                    // The string must stay equal to the property name for bindings to update.
                    this.NotifyPropertyChanged("PlayLoopEditor");
                    this.RaisePlayLoopEditorChanged(refOldValue, m_refPlayLoopEditor);
                }
            }
        }

        /// <summary>
        /// Raises the PlayLoopEditorChanged event.
        /// </summary>
        protected void RaisePlayLoopEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if(this.PlayLoopEditorChanged != null)
            {
                this.PlayLoopEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the refRequestedValue to change the PlayLoopEditor property value.
        /// </summary>
        /// <returns>True if value change is allowed otherwise false.</returns>
        protected virtual bool ValidatePlayLoopEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Hepls to handle the changes of the PlayLoopEditor property.
        /// </summary>
        protected virtual void HandlePlayLoopEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #endregion

        #region QuickAccessSectionEditorVM

        /// <summary>
        /// Refreshes the autoplay and loop editors from the current properties view each time the
        /// base class asks for an editor update.
        /// </summary>
        protected override void UpdateEditors()
        {
            // The base update runs first so PropertiesView is current before it is queried.
            base.UpdateEditors();

            // Without a properties view the existing editors are kept rather than cleared.
            if(this.PropertiesView != null)
            {
                // The lookup key is spelled "Autoplay" while the property is AutoPlayEditor; the
                // key must match the name the properties view uses, not the property name.
                this.AutoPlayEditor = this.PropertiesView.GetPropertyEditor("Autoplay");
                this.PlayLoopEditor = this.PropertiesView.GetPropertyEditor("PlayLoop");
            }
        }

        #endregion
    }
}
