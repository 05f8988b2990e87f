using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Sections;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    /// <summary>
    /// Quick-access variant of the web browser section editor that adds editors for render width
    /// and zoom on top of whatever the base section editor already exposes.
    /// </summary>
    public class WebBrowserQuickAccessEditorVM : WebBrowserSectionEditorVM
    {
        #region Observed Properties
        #region RenderWidthEditor

        /// <summary>
        /// Gets and sets the RenderWidthEditor property.
        /// </summary>
        public NamedValueViewVM RenderWidthEditor
        {
            get { return m_refRenderWidthEditor; }
            set
            {
                // The previous value is captured before assignment so the hook, the notification
                // and the event all receive the same old and new pair.
                NamedValueViewVM refOldValue = m_refRenderWidthEditor;
                // Assigning the same instance again is rejected here, so no hook, notification or
                // event fires and rebinding an unchanged editor costs nothing.
                if (ValidateRenderWidthEditorChange(refOldValue, value))
                {
                    m_refRenderWidthEditor = value;
                    // The hook runs before listeners are told, so a subclass can finish its own
                    // wiring on the new editor before bindings or subscribers read the property.
                    HandleRenderWidthEditorChanged(refOldValue, m_refRenderWidthEditor);
                    NotifyPropertyChanged("RenderWidthEditor");
                    // The typed event comes after the generic property notification, so both kinds
                    // of listener see the new value already stored.
                    RaiseRenderWidthEditorChanged(refOldValue, m_refRenderWidthEditor);
                }
            }
        }
        protected NamedValueViewVM m_refRenderWidthEditor;
        /// <summary>
        /// RenderWidthEditor property changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> RenderWidthEditorChanged;
        /// <summary>
        /// Raises the RenderWidthEditor changed event
        /// </summary>
        /// <remarks>Usefull for inherited classes which need to raise this event</remarks>
        /// <param name="refOldValue">value of RenderWidthEditor before the change</param>
        /// <param name="refNewValue">value of RenderWidthEditor after the change</param>
        protected void RaiseRenderWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Checking for null avoids invoking an event nobody has subscribed to, which would
            // throw.
            if (RenderWidthEditorChanged != null)
            {
                RenderWidthEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Asks for the change of RenderWidthEditor
        /// </summary>
        /// <param name="refOldValue">current value</param>
        /// <param name="refRequestedValue">value requested for assignment</param>
        /// <returns>true by default, false if the new value is the same as the current one</returns>
        protected virtual bool ValidateRenderWidthEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Comparison is by reference, so a different editor instance with equal content still
            // counts as a change.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Handles the changed of RenderWidthEditor
        /// </summary>
        /// <param name="refOldValue">RenderWidthEditor value before the change</param>
        /// <param name="refNewValue">RenderWidthEditor value after the change</param>
        protected virtual void HandleRenderWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        { }
        #endregion
        #region ZoomEditor

        /// <summary>
        /// Gets and sets the ZoomEditor property.
        /// </summary>
        public NamedValueViewVM ZoomEditor
        {
            get { return m_refZoomEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refZoomEditor;
                if (ValidateZoomEditorChange(refOldValue, value))
                {
                    m_refZoomEditor = value;
                    HandleZoomEditorChanged(refOldValue, m_refZoomEditor);
                    NotifyPropertyChanged("ZoomEditor");
                    RaiseZoomEditorChanged(refOldValue, m_refZoomEditor);
                }
            }
        }
        protected NamedValueViewVM m_refZoomEditor;
        /// <summary>
        /// ZoomEditor property changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ZoomEditorChanged;
        /// <summary>
        /// Raises the ZoomEditor changed event
        /// </summary>
        /// <remarks>Usefull for inherited classes which need to raise this event</remarks>
        /// <param name="refOldValue">value of ZoomEditor before the change</param>
        /// <param name="refNewValue">value of ZoomEditor after the change</param>
        protected void RaiseZoomEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ZoomEditorChanged != null)
            {
                ZoomEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Asks for the change of ZoomEditor
        /// </summary>
        /// <param name="refOldValue">current value</param>
        /// <param name="refRequestedValue">value requested for assignment</param>
        /// <returns>true by default, false if the new value is the same as the current one</returns>
        protected virtual bool ValidateZoomEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Handles the changed of ZoomEditor
        /// </summary>
        /// <param name="refOldValue">ZoomEditor value before the change</param>
        /// <param name="refNewValue">ZoomEditor value after the change</param>
        protected virtual void HandleZoomEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        { }
        #endregion
        #endregion

        /// <summary>
        /// Calls the base first so its editors are in place before this class adds its own, then
        /// rebinds each editor from the current properties view.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // With no properties view the editors keep their previous instances and are not
            // cleared.
            if (PropertiesView != null)
            {
                // Each editor is looked up by property name; whatever comes back, including null,
                // is assigned through the setter and raises change notifications only if the
                // instance differs.
                RenderWidthEditor = PropertiesView.GetPropertyEditor("RenderWidth", null);
                ZoomEditor = PropertiesView.GetPropertyEditor("ZoomFactor", null);
            }
        }
    }
}
