using System.Linq;
using SellaNex.Presentation.Model.Actions;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Implements the <see cref="IViewModel"/> and the <see cref="IModelTarget"/> interfaces
    /// implementing the view model for an editor used by the <see cref="LaunchApplicationModel"/> object.
    /// </summary>
    public class LaunchApplicationActionEditorVM : ActionEditorVM<LaunchApplicationModel>
    {
        #region Public and protected properties, constructor

        /// <summary>
        /// Gets or sets the application path of the <see cref="LaunchApplicationActionEditorVM.ActionModel">LaunchApplicationModel object</see>.
        /// </summary>
        public string ApplicationPath
        {
            get
            {
                return m_refApplicationPath;
            }
            set
            {
                // Assigning the same path again, for example picking the same file twice, does
                // nothing, so no empty undo step is recorded.
                if (m_refApplicationPath != value)
                {
                    string refOldValue = m_refApplicationPath;

                    m_refApplicationPath = value;

                    // The model is written first, then the UI is told, so the model already holds
                    // the new path when bindings and listeners react.
                    HandleApplicationPathChanged(refOldValue, m_refApplicationPath);

                    NotifyPropertyChanged("ApplicationPath");

                    RaiseApplicationPathChanged(refOldValue, m_refApplicationPath);
                }
            }
        }

        /// <summary>
        /// Gets raised when <see cref="ApplicationPath"/> property value is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ApplicationPathChanged;

        /// <summary>
        /// Raises the <see cref="ApplicationPathChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The old value of the property from which the event is raised.</param>
        /// <param name="refNewValue">The new value of the property from which the event is raised.</param>
        protected void RaiseApplicationPathChanged(string refOldValue, string refNewValue)
        {
            if (ApplicationPathChanged != null)
                ApplicationPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Stores the value of the <see cref="ApplicationPath"/> property.
        /// </summary>
        protected string m_refApplicationPath = "";

        /// <summary>
        /// Stores the Ignore flag of the changes on <see cref="ApplicationPath"/> property.
        /// </summary>
        protected bool m_bIgnoreApplicationPathChanged;

        /// <summary>
        /// Gets or sets the parameters which are used when launching the application in program.
        /// </summary>
        public string ApplicationParameters
        {
            get
            {
                return m_refApplicationParameters;
            }
            set
            {
                // Ordinal string inequality decides whether anything changes; null and "" count as
                // different values and each one is written through.
                if (m_refApplicationParameters != value)
                {
                    string refOldValue = m_refApplicationParameters;

                    m_refApplicationParameters = value;

                    // The parameters are pushed to the model before the change is announced, which
                    // keeps the same order as ApplicationPath.
                    HandleApplicationParametersChanged(refOldValue, m_refApplicationParameters);

                    NotifyPropertyChanged("ApplicationParameters");

                    RaiseApplicationParametersChanged(refOldValue, m_refApplicationParameters);
                }
            }
        }

        /// <summary>
        /// Gets raised when <see cref="ApplicationParameters"/> property value is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ApplicationParametersChanged;

        /// <summary>
        /// Raises the <see cref="ApplicationParametersChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The old value of the property from which the event is raised.</param>
        /// <param name="refNewValue">The new value of the property from which the event is raised.</param>
        protected void RaiseApplicationParametersChanged(string refOldValue, string refNewValue)
        {
            if (ApplicationParametersChanged != null)
                ApplicationParametersChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Stores the value of the <see cref="ApplicationParameters"/> property.
        /// </summary>
        protected string m_refApplicationParameters = "";

        /// <summary>
        /// Stores the Ignore flag of the changes on <see cref="ApplicationParameters"/> property.
        /// </summary>
        protected bool m_bIgnoreApplicationParametersChanged;

        /// <summary>
        /// Gets or sets a command to select application from OpenFileDiaolg.
        /// </summary>
        public IFWDelegateCommand SelectApplicationCommand
        {
            get
            {
                return m_refSelectApplicationCommand;
            }
            set
            {
                // The old command is captured so that the changed event can report it after the
                // field is overwritten.
                IFWDelegateCommand refOldValue = m_refSelectApplicationCommand;
                if (m_refSelectApplicationCommand != value)
                {
                    m_refSelectApplicationCommand = value;
                    NotifyPropertyChanged("SelectApplicationCommand");
                    RaiseSelectApplicationCommandChanged(refOldValue, m_refSelectApplicationCommand);
                }
            }
        }

        /// <summary>
        /// Stores the value of the <see cref="SelectApplicationCommand"/> property.
        /// </summary>
        protected IFWDelegateCommand m_refSelectApplicationCommand;

        /// <summary>
        /// Gets raised when <see cref="SelectApplicationCommand"/> property value is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> SelectApplicationCommandChanged;

        /// <summary>
        /// Raises the <see cref="SelectApplicationCommandChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The old value of the property from which the event is raised.</param>
        /// <param name="refNewValue">The new value of the property from which the event is raised.</param>
        protected void RaiseSelectApplicationCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (SelectApplicationCommandChanged != null)
                SelectApplicationCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchApplicationActionEditorVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The <see cref="IIFWServicesLocator"/> to use.</param>
        public LaunchApplicationActionEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The command is assigned in the constructor so a bound button can run it before any
            // model is attached; with no model, a picked path only updates the editor.
            SelectApplicationCommand = new IFWDelegateCommand(OnSelectApplicationCommand);
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Called when the ApplicationUri of the underlying <see cref="LaunchApplicationModel"/> object changed.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="args">Arguments of the event being raised.</param>
        protected void OnActionModelApplicationUriChanged(object sender, IFWPropertyChangedEventArgs<Presentation.Model.Properties.PropertyValueModel> args)
        {
            // Only the path's ignore flag is set, so a model URI change cannot send the path back
            // into the model or record undo.
            m_bIgnoreApplicationPathChanged = true;
            UpdateApplicationPath();
            m_bIgnoreApplicationPathChanged = false;
        }

        /// <summary>
        /// Called when the application parameters of the underlying <see cref="LaunchApplicationModel"/> object changed.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="args">Arguments of the event being raised.</param>
        protected void OnActionModelParametersChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // The parameters ignore flag is separate from the path flag, so a model change to one
            // property never mutes edits to the other.
            m_bIgnoreApplicationParametersChanged = true;
            UpdateApplicationParameters();
            m_bIgnoreApplicationParametersChanged = false;
        }
        
        /// <summary>
        /// Called when the SelectApplicationCommand command is executed.
        /// </summary>
        /// <param name="param">Additional parameters to the command. Not used.</param>
        private void OnSelectApplicationCommand(object param)
        {
            // Multiselection is off, so FileNames holds at most the one chosen file;
            // CheckFileExists is false, so a name that does not exist can still be typed and
            // accepted.
            OpenFileDialogSettings myFileSettings = new OpenFileDialogSettings
            {
                Title = "Select external application",
                Multiselection = false,
                RestoreDirectory = true,
                CheckFileExists = false,
            };

            IDialogService browser = this.ServicesLocator.Resolve<IDialogService>();
            // If the dialog is cancelled, ApplicationPath and the model stay as they were.
            if (browser.ShowOpenFileDialog(myFileSettings) == DialogResult.OK)
            {
                // The first entry is read without checking the count, on the basis that an Ok
                // result with single selection returns exactly one name.
                string filename = myFileSettings.FileNames[0];
                // Going through the property setter records the dialog choice as an undoable
                // change to the model, just like typed input.
                this.ApplicationPath = filename;
            }

        }

        /// <summary>
        /// Handles the changes on the underlying <see cref="LaunchApplicationModel"/>.
        /// Unregisters from <see cref="LaunchApplicationModel">the old model</see> events and
        /// registers for <see cref="LaunchApplicationModel">the new model</see> events.
        /// </summary>
        /// <param name="refOldValue">The old <see cref="LaunchApplicationModel"/>.</param>
        /// <param name="refNewValue">The new <see cref="LaunchApplicationModel"/>.</param>
        protected override void HandleActionModelChanged(LaunchApplicationModel refOldValue, LaunchApplicationModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ApplicationUriChanged -= OnActionModelApplicationUriChanged;
                refOldValue.ParametersChanged -= OnActionModelParametersChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ApplicationUriChanged += OnActionModelApplicationUriChanged;
                refNewValue.ParametersChanged += OnActionModelParametersChanged;
            }

            // Both flags are raised before either update, so loading a new model does not write
            // its own values back or add undo steps.
            m_bIgnoreApplicationPathChanged = true;
            m_bIgnoreApplicationParametersChanged = true;
            UpdateApplicationPath();
            UpdateApplicationParameters();
            m_bIgnoreApplicationPathChanged = false;
            m_bIgnoreApplicationParametersChanged = false;
        }

        /// <summary>
        /// Updates the <see cref="ApplicationPath"/> property of the editor 
        /// based on the <see cref="LaunchApplicationActionEditorVM.ActionModel">LaunchApplicationModel object</see>.
        /// </summary>
        protected void UpdateApplicationPath()
        {
            // If there is no model, no URI, or a property value that is not a
            // ValuePropertyValueModel, the editor shows null instead of trying to show an
            // expression it cannot edit.
            if (ActionModel != null && ActionModel.ApplicationUri != null)
            {
                if (ActionModel.ApplicationUri is Presentation.Model.Properties.ValuePropertyValueModel)
                    ApplicationPath = (ActionModel.ApplicationUri as Presentation.Model.Properties.ValuePropertyValueModel).ExplicitValue;
                else
                    ApplicationPath = null;
            }
            else ApplicationPath = null;
        }

        /// <summary>
        /// Updates the <see cref="ApplicationParameters"/> property of the editor 
        /// based on the <see cref="LaunchApplicationActionEditorVM.ActionModel">LaunchApplicationModel object</see>.
        /// </summary>
        protected void UpdateApplicationParameters()
        {
            // With no model the parameters become null rather than "", which differs from the
            // field's starting value.
            if (ActionModel != null)
                ApplicationParameters = ActionModel.Parameters;
            else ApplicationParameters = null;
        }

        /// <summary>
        /// Handles the changes to the <see cref="ApplicationPath"/> property of the underlying <see cref="LaunchApplicationModel"/> object.
        /// </summary>
        /// <param name="refOldValue">The old value <see cref="ApplicationPath"/>.</param>
        /// <param name="refNewValue">The new value of <see cref="ApplicationPath"/>.</param>
        protected virtual void HandleApplicationPathChanged(string refOldValue, string refNewValue)
        {
            if (!m_bIgnoreApplicationPathChanged && ActionModel != null)
            {
                // Each edit is wrapped in its own recording, so an undo reverts a single path
                // change.
                Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Change application Url");

                // A new value object is assigned so the model raises ApplicationUriChanged; the
                // echo that comes back matches the current text, so the setter stops it.
                ActionModel.ApplicationUri = new Presentation.Model.Properties.ValuePropertyValueModel()
                {
                    ExplicitValue = ApplicationPath
                };

                Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        /// <summary>
        /// Handles the changes to the <see cref="ApplicationParameters"/> property of the underlying <see cref="LaunchApplicationModel"/> object.
        /// </summary>
        /// <param name="refOldValue">The old value <see cref="ApplicationParameters"/>.</param>
        /// <param name="refNewValue">The new value of <see cref="ApplicationParameters"/>.</param>
        protected virtual void HandleApplicationParametersChanged(string refOldValue, string refNewValue)
        {
            if (!m_bIgnoreApplicationParametersChanged && ActionModel != null)
            {
                // The parameters are stored as plain text, not wrapped in a property value object
                // like the application path.
                Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Change application arguments");

                ActionModel.Parameters = ApplicationParameters;

                Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        #endregion
    }
}
