using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Composer.Common.ViewModels.TriggerEditors;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Editor for a trigger that fires after inactivity; besides the duration editor it mirrors the
    /// model's RepeatTimer flag and writes changes back as an undoable action.
    /// </summary>
    public class InactivityTriggerEditorVM : TriggerEditorVM
    {
        #region DurationEditor (NamedValueViewForEditionVM)
        protected NamedValueViewForEditionVM m_refDurationEditor;
        /// <summary>
        /// Gets or Sets the DurationEditor.
        /// </summary>
        public NamedValueViewForEditionVM DurationEditor
        {
            get { return m_refDurationEditor; }
            set
            {
                // Save old value
                NamedValueViewForEditionVM refOldValue = m_refDurationEditor;
                // If new value request is valid
                if (ValidateDurationEditorChange(refOldValue, value))
                {
                    // Set new value
                    m_refDurationEditor = value;
                    // Call subclass handle change method
                    HandleDurationEditorChanged(refOldValue, m_refDurationEditor);
                    // Then notify change
                    NotifyPropertyChanged("DurationEditor");
                    // And raise property changed event
                    RaiseDurationEditorChanged(refOldValue, m_refDurationEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> DurationEditorChanged;
        protected void RaiseDurationEditorChanged(NamedValueViewForEditionVM refOldValue,
            NamedValueViewForEditionVM refNewValue)
        {
            if (DurationEditorChanged != null)
            {
                DurationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(
                    refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Called when a new value is assigned to DurationEditor property,
        /// to know if this new value is acceptable or not regarding internal state.
        /// May be overriden when necessary.
        /// </summary>
        /// <returns>
        /// This method should return true when the new value is acceptable for this instance,
        /// false otherwise.
        /// </returns>
        protected virtual bool ValidateDurationEditorChange(NamedValueViewForEditionVM refOldValue,
            NamedValueViewForEditionVM refRequestedValue)
        { return refOldValue != refRequestedValue; }

        /// <summary>
        /// Called when DurationEditor was changed, before DurationEditorChanged is raised.
        /// Override to react internally when DurationEditor has changed.
        /// </summary>
        protected virtual void HandleDurationEditorChanged(NamedValueViewForEditionVM refOldValue,
            NamedValueViewForEditionVM refNewValue)
        {
            // The old editor is owned by this view-model, so it is detached and disposed as soon
            // as it is replaced.
            if (refOldValue != null)
            {
                /// <see cref="NamedValueViewForEditionVM"/> dispose doesn't cascade to its IValueViewModel to not have to
                /// follow the lifetime of the view-model. Clear the binding ref by hand to release it.
                refOldValue.BindingServiceClient = null;
                refOldValue.Dispose();
            }
            if (refNewValue != null)
            {
                // A new editor inherits the current binding client and view type; the caption is
                // hidden because this editor shows its own.
                refNewValue.BindingServiceClient = BindingServiceClient;
                refNewValue.ViewType = ViewType;
                refNewValue.ShowCaption = false;
            }
        }
        #endregion

        #region RepeatTimer (bool)
        protected bool m_refRepeatTimer;
        /// <summary>
        /// Called when RepeatTimer has changed; pushes the new value to the trigger model
        /// within an undoable action.
        /// </summary>
        protected virtual void HandleRepeatTimerChanged(bool refOldValue,
            bool refNewValue)
        {
            
            // With no model attached the value stays local to this view-model and nothing is
            // recorded.
            if (m_refInactivityTriggerModel != null)
            {
                // Opens a recording only when none is already running, so a change made inside a
                // larger action joins that action instead of becoming a separate undo step.
                bool isOpeningTransaction = !UndoHelper.IsRecordingAction(ServicesLocator);

                if (isOpeningTransaction)
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Change inactivity timer repeat option");

                // Setting the model raises its RepeatTimerChanged, which comes back through
                // OnRepeatTimerChanged; the property setter ignores it because the value already
                // matches.
                m_refInactivityTriggerModel.RepeatTimer = refNewValue;
                // Stops only the recording this method opened; an outer recording is left for its
                // owner to close.
                if (isOpeningTransaction)
                    UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }
        /// <summary>
        /// Gets or sets the RepeatTimer.
        /// </summary>
        public bool RepeatTimer
        {
            get { return m_refRepeatTimer; }
            set
            {
                bool refOldValue = m_refRepeatTimer;
                // The equality check stops the round trip between this property and the model's
                // event from looping.
                if (m_refRepeatTimer != value)
                {
                    // Assign new value
                    m_refRepeatTimer = value;
                    // Call HandleRepeatTimerChanged method if property has changed
                    HandleRepeatTimerChanged(refOldValue, m_refRepeatTimer);
                    // Notify change then
                    NotifyPropertyChanged("RepeatTimer");
                    // Finally, raise the associate event
                    RaiseRepeatTimerChanged(refOldValue, m_refRepeatTimer);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> RepeatTimerChanged;
        protected void RaiseRepeatTimerChanged(bool refOldValue, bool refNewValue)
        {
            if (RepeatTimerChanged != null)
            {
                RepeatTimerChanged(this, new IFWPropertyChangedEventArgs<bool>(
                    refOldValue, refNewValue));
            }
        }

        #endregion

        #region InactivityTriggerModel
        protected InactivityTriggerModel m_refInactivityTriggerModel;
        /// <summary>
        /// Gets the InactivityTriggerModel.
        /// </summary>
        public InactivityTriggerModel InactivityTriggerModel
        {
            get { return m_refInactivityTriggerModel; }
            protected set
            {
                // If the is a value change request
                InactivityTriggerModel refOldValue = m_refInactivityTriggerModel;
                if (m_refInactivityTriggerModel != value)
                {
                    // Assign new value
                    m_refInactivityTriggerModel = value;
                    // Call HandlePropertyChanged method if property has changed
                    HandleInactivityTriggerModelChanged(refOldValue, m_refInactivityTriggerModel);
                    // Notify changed then
                    NotifyPropertyChanged("InactivityTriggerModel");
                    // Finally, raise the associate event
                    RaiseInactivityTriggerModelChanged(refOldValue, m_refInactivityTriggerModel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<InactivityTriggerModel> InactivityTriggerModelChanged;
        protected void RaiseInactivityTriggerModelChanged(InactivityTriggerModel refOldValue,
            InactivityTriggerModel refNewValue)
        {
            if (InactivityTriggerModelChanged != null)
            {
                InactivityTriggerModelChanged(this, new IFWPropertyChangedEventArgs<InactivityTriggerModel>(
                    refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors, destructor, initialization
        public InactivityTriggerEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        private void OnRepeatTimerChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Mirrors changes made on the model, for example by undo or redo, into this
            // view-model; because the new value then equals the model's, the write-back inside
            // HandleRepeatTimerChanged does not change it.
            RepeatTimer = args.NewValue;
        }

        protected override void HandleViewTypeChanged(NamedValueViewTypes refOldValue,
            NamedValueViewTypes refNewValue)
        {
            base.HandleViewTypeChanged(refOldValue, refNewValue);

            if (DurationEditor != null)
                DurationEditor.ViewType = ViewType;
        }
        /// <see cref="TriggerEditorVM.HandleDesignTriggerChanged"/>
        protected override void HandleDesignTriggerChanged(DesignTriggerVM refOldValue,
            DesignTriggerVM refNewValue)
        {
            base.HandleDesignTriggerChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Assigning null through the property disposes the old duration editor, so it is
                // released before the new trigger's editor is built.
                DurationEditor = null;          
                // Key must match the AddReference call below so the reference count on the trigger
                // stays balanced.
                refOldValue.RemoveReference("ITEd_DTr");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("ITEd_DTr");
                // A trigger without arguments ends with no duration editor, since the old one was
                // cleared above.
                if (refNewValue.Arguments != null && refNewValue.Arguments.Count>0)
                {
                    // Create the duration editor from the first trigger argument.
                    DesignTriggerArgumentVM argument = refNewValue.Arguments[0];
                    DurationEditor = new NamedValueViewForEditionVM(this.ServicesLocator,argument.CreateTriggerArgumentEditor(), BindingServiceClient);
       
                }               
            }
        }

        /// <summary>
        /// Virtual method to overriden when needed, called when the trigger's InactivityTriggerModel
        /// has changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleInactivityTriggerModelChanged(InactivityTriggerModel refOldValue,
            InactivityTriggerModel refNewValue)
        {            
            if (refOldValue != null)
            {             
                // Unsubscribing from the old model keeps its later changes from reaching this
                // editor.
                refOldValue.RepeatTimerChanged -= OnRepeatTimerChanged;
            }
            if (refNewValue != null) //register
            {               
                refNewValue.RepeatTimerChanged += OnRepeatTimerChanged;  
                // Loads the model's current flag; when it differs this goes through
                // HandleRepeatTimerChanged and writes the same value back to the model inside an
                // undo action.
                RepeatTimer = refNewValue.RepeatTimer;
            
            }


        }
        /// <see cref="EditableVM.HandleBindingServiceClientChanged"/>
        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue,
            BindingServiceClientVM refNewValue)
        {
            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);

            // Forwards a new binding client to the existing duration editor, which only received
            // the old one when it was assigned.
            if (DurationEditor != null)
                DurationEditor.BindingServiceClient = BindingServiceClient;
        }
        /// <summary>
        /// Called to initialize instance with a trigger.
        /// Also initializes all the NamedValueVM of the trigger.
        /// </summary>
        /// <param name="refDesignComposite"></param>
        /// <param name="refTrigger"></param>
        public override void Initialize(AbstractDesignCompositeVM refDesignComposite, DesignTriggerVM refTrigger)
        {
            // Do the common initialization
            base.Initialize(refDesignComposite, refTrigger);

            // If trigger contains a valid AbstractTriggerModel object
            TriggerModel refTriggerModel = refTrigger.Model;
            // For any other model type the previous InactivityTriggerModel and its subscription
            // are kept.
            if (refTriggerModel is InactivityTriggerModel)
            {
                InactivityTriggerModel = refTriggerModel as InactivityTriggerModel;              
            }
        }
     
        public override void Dispose()
        {
            InactivityTriggerModel = null;
            DurationEditor = null;
            base.Dispose();
        }
        #endregion
    }
}
