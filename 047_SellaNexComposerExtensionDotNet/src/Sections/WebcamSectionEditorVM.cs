using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Section editor for a webcam that exposes editors for mirroring and delay and notifies the
    /// panel whenever either editor instance is replaced.
    /// </summary>
    public class WebcamSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Observed Properties
        #region MirroredEditor

        /// <summary>
        /// Gets and sets the MirroredEditor property.
        /// </summary>
        public NamedValueViewVM MirroredEditor
        {
            get { return m_refMirroredEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refMirroredEditor;
                // Unlike the other editors, there is no virtual validation step here; the
                // reference check is fixed and subclasses cannot veto a change.
                if (ReferenceEquals(m_refMirroredEditor, value) == false)
                {
                    m_refMirroredEditor = value;
                    // The hook runs before the property notification and the typed event, so a
                    // subclass sees the change first.
                    HandleMirroredEditorChanged(refOldValue, m_refMirroredEditor);
                    NotifyPropertyChanged("MirroredEditor");
                    RaiseMirroredEditorChanged(refOldValue, m_refMirroredEditor);
                }
            }
        }
        protected NamedValueViewVM m_refMirroredEditor;
        /// <summary>
        /// MirroredEditor property changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> MirroredEditorChanged;
        /// <summary>
        /// Raises the MirroredEditor changed event
        /// </summary>
        /// <remarks>Usefull for inherited classes which need to raise this event</remarks>
        /// <param name="refOldValue">value of MirroredEditor before the change</param>
        /// <param name="refNewValue">value of MirroredEditor after the change</param>
        protected void RaiseMirroredEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Without subscribers the event field is null, and invoking it would throw.
            if (MirroredEditorChanged != null)
            {
                MirroredEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handles the changed of MirroredEditor
        /// </summary>
        /// <param name="refOldValue">MirroredEditor value before the change</param>
        /// <param name="refNewValue">MirroredEditor value after the change</param>
        protected virtual void HandleMirroredEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        { }
        #endregion
        #region DelayEditor

        /// <summary>
        /// Gets and sets the DelayEditor property.
        /// </summary>
        public NamedValueViewVM DelayEditor
        {
            get { return m_refDelayEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refDelayEditor;
                if (ReferenceEquals(m_refDelayEditor, value) == false)
                {
                    m_refDelayEditor = value;
                    HandleDelayEditorChanged(refOldValue, m_refDelayEditor);
                    NotifyPropertyChanged("DelayEditor");
                    RaiseDelayEditorChanged(refOldValue, m_refDelayEditor);
                }
            }
        }
        protected NamedValueViewVM m_refDelayEditor;
        /// <summary>
        /// DelayEditor property changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> DelayEditorChanged;
        /// <summary>
        /// Raises the DelayEditor changed event
        /// </summary>
        /// <remarks>Usefull for inherited classes which need to raise this event</remarks>
        /// <param name="refOldValue">value of DelayEditor before the change</param>
        /// <param name="refNewValue">value of DelayEditor after the change</param>
        protected void RaiseDelayEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (DelayEditorChanged != null)
            {
                DelayEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handles the changed of DelayEditor
        /// </summary>
        /// <param name="refOldValue">DelayEditor value before the change</param>
        /// <param name="refNewValue">DelayEditor value after the change</param>
        protected virtual void HandleDelayEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        { }
        #endregion
        #endregion

        public WebcamSectionEditorVM()
        { }

        /// <summary>
        /// Base editors are bound first; the mirroring and delay editors are then refreshed from
        /// the current properties view.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // When no properties view is present the previous editors stay assigned.
            if (PropertiesView != null)
            {
                // Reassigning through the setters means only editors whose instance actually
                // changed send notifications.
                MirroredEditor = PropertiesView.GetPropertyEditor("Mirrored", null);
                DelayEditor = PropertiesView.GetPropertyEditor("Delay", null);
            }
        }
    }
}
