using System.Linq;
using SellaNex.Presentation.Model.Actions;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Implements the <see cref="IViewModel"/> and the <see cref="IModelTarget"/> interfaces
    /// implementing the view model for an editor used by the <see cref="CallUrlActionModel"/> object.
    /// </summary>
    public class CallUrlActionEditorVM : ActionEditorVM<CallUrlActionModel>
    {
        #region Public and protected properties, constructor

        /// <summary>
        /// Gets or sets the URL of the <see cref="CallUrlActionEditorVM.ActionModel">CallUrlActionModel object</see>.
        /// </summary>
        public string Url
        {
            get
            {
                return m_refUrl;
            }
            set
            {
                // Comparing before storing keeps a model echo that carries the same value from
                // starting a second undo recording, and it also blocks a feedback loop between the
                // editor and the model.
                if (m_refUrl != value)
                {
                    string refOldValue = m_refUrl;

                    m_refUrl = value;

                    // The model is written before listeners are told, so handlers of
                    // PropertyChanged or UrlChanged always see the model already holding the new
                    // value.
                    HandleUrlChanged(refOldValue, m_refUrl);

                    NotifyPropertyChanged("Url");

                    RaiseUrlChanged(refOldValue, m_refUrl);
                }
            }
        }

        /// <summary>
        /// Gets raised when <see cref="Url"/> property value is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> UrlChanged;

        /// <summary>
        /// Raises the <see cref="UrlChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The old value of the property from which the event is raised.</param>
        /// <param name="refNewValue">The new value of the property from which the event is raised.</param>
        protected void RaiseUrlChanged(string refOldValue, string refNewValue)
        {
            if (UrlChanged != null)
                UrlChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Stores the value of the <see cref="Url"/> property.
        /// </summary>
        protected string m_refUrl = "";

        /// <summary>
        /// Stores the Ignore flag of the changes on <see cref="Url"/> property.
        /// </summary>
        protected bool m_bIgnoreUrlChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallUrlActionEditorVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The <see cref="IIFWServicesLocator"/> to use.</param>
        public CallUrlActionEditorVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Called when the Url of the underlying <see cref="CallUrlActionModel"/> object changed.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="args">Arguments of the event being raised.</param>
        protected void OnActionModelUrlChanged(object sender, IFWPropertyChangedEventArgs<Presentation.Model.Properties.PropertyValueModel> args)
        {
            // The flag marks this update as coming from the model, so HandleUrlChanged does not
            // write the value back and record an undo step for a change that someone else made.
            m_bIgnoreUrlChanged = true;
            UpdateUrl();
            m_bIgnoreUrlChanged = false;
        }

        /// <summary>
        /// Handles the changes on the underlying <see cref="CallUrlActionModel"/>.
        /// Unregisters from <see cref="CallUrlActionModel">the old model</see> events and
        /// registers for <see cref="CallUrlActionModel">the new model</see> events.
        /// </summary>
        /// <param name="refOldValue">The old <see cref="CallUrlActionModel"/>.</param>
        /// <param name="refNewValue">The new <see cref="CallUrlActionModel"/>.</param>
        protected override void HandleActionModelChanged(CallUrlActionModel refOldValue, CallUrlActionModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.UrlChanged -= OnActionModelUrlChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.UrlChanged += OnActionModelUrlChanged;
            }

            // The editor is refreshed even when the new model is null, so Url resets to null
            // instead of still showing the previous action's address.
            m_bIgnoreUrlChanged = true;
            UpdateUrl();
            m_bIgnoreUrlChanged = false;
        }

        /// <summary>
        /// Updates the properties of the editor based on the <see cref="CallUrlActionEditorVM.ActionModel"/> object.
        /// </summary>
        protected void UpdateUrl()
        {
            // When there is no model, the Url is missing, or it is some other kind of property
            // value, the editor shows null instead of failing.
            if (ActionModel != null && ActionModel.Url != null)
            {
                if (ActionModel.Url is Presentation.Model.Properties.ValuePropertyValueModel)
                    Url = (ActionModel.Url as Presentation.Model.Properties.ValuePropertyValueModel).ExplicitValue;
                else
                    Url = null;
            }
            else Url = null;
        }

        /// <summary>
        /// Handles the changes to the <see cref="Url"/> property of the underlying <see cref="CallUrlActionModel"/> object.
        /// </summary>
        /// <param name="refOldValue">The old value <see cref="Url"/>.</param>
        /// <param name="refNewValue">The new value of <see cref="Url"/>.</param>
        protected virtual void HandleUrlChanged(string refOldValue, string refNewValue)
        {
            if (!m_bIgnoreUrlChanged && ActionModel != null)
            {
                // The swap is wrapped in one undo recording, so an undo puts back the whole
                // previous property value object rather than only the text inside it.
                Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Update Url actions");
                // A fresh value object is assigned instead of editing the existing one, so the
                // model raises UrlChanged; the ignore flag is false here, but the equality check
                // in the setter stops the echo.
                ActionModel.Url = new Presentation.Model.Properties.ValuePropertyValueModel()
                {
                    ExplicitValue = Url
                };
                Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        #endregion
    }
}
