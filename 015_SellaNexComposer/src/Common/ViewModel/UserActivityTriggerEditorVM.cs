using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Composer.Common.ViewModels.TriggerEditors;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Editor for a trigger that fires on user activity; it exposes one duration editor built from
    /// the trigger's first argument and tracks the trigger model when it is a
    /// UserActivityTriggerModel.
    /// </summary>
    public class UserActivityTriggerEditorVM : TriggerEditorVM
    {
        #region DurationEditor (NamedValueViewForEditionVM)
        protected NamedValueViewForEditionVM m_refDurationEditor;
        /// <summary>
        /// Gets or Sets the DurationEditor.
        /// </summary>
        public NamedValueViewForEditionVM DurationEditor
        {
            get{return m_refDurationEditor;}
            set
            {
                // Save old value
                NamedValueViewForEditionVM refOldValue = m_refDurationEditor;
                // If new value request is valid
                if( ValidateDurationEditorChange( refOldValue, value))
                {
                    // Set new value
                    m_refDurationEditor = value;
                    // Call subclass handle change method
                    HandleDurationEditorChanged( refOldValue, m_refDurationEditor);
                    // Then notify change
                    NotifyPropertyChanged( "DurationEditor");
                    // And raise property changed event
                    RaiseDurationEditorChanged( refOldValue, m_refDurationEditor);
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
        protected virtual bool ValidateDurationEditorChange( NamedValueViewForEditionVM refOldValue,
            NamedValueViewForEditionVM refRequestedValue)
        { return refOldValue != refRequestedValue;}

        /// <summary>
        /// Called when DurationEditor was changed, before DurationEditorChanged is raised.
        /// Override to react internally when DurationEditor has changed.
        /// </summary>
        protected virtual void HandleDurationEditorChanged( NamedValueViewForEditionVM refOldValue,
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
                // A new editor inherits the current binding client and view type so it matches
                // this editor; the caption is hidden because this editor shows its own.
                refNewValue.BindingServiceClient = BindingServiceClient;
                refNewValue.ViewType = ViewType;
                refNewValue.ShowCaption = false;
            }
        }
        #endregion

        #region UserActivityTriggerModel
        protected UserActivityTriggerModel m_refUserActivityTriggerModel;
        /// <summary>
        /// Gets the UserActivityTriggerModel.
        /// </summary>
        public UserActivityTriggerModel UserActivityTriggerModel
        {
            get { return m_refUserActivityTriggerModel; }
            protected set
            {
                // If the is a value change request
                UserActivityTriggerModel refOldValue = m_refUserActivityTriggerModel;
                // Equal references do nothing, so the handler, notification and event run only on
                // a real change.
                if (m_refUserActivityTriggerModel != value)
                {
                    // Assign new value
                    m_refUserActivityTriggerModel = value;
                    // Call HandlePropertyChanged method if property has changed
                    HandleUserActivityTriggerModelChanged(refOldValue, m_refUserActivityTriggerModel);
                    // Notify changed then
                    NotifyPropertyChanged("UserActivityTriggerModel");
                    // Finally, raise the associate event
                    RaiseUserActivityTriggerModelChanged(refOldValue, m_refUserActivityTriggerModel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<UserActivityTriggerModel> UserActivityTriggerModelChanged;
        protected void RaiseUserActivityTriggerModelChanged(UserActivityTriggerModel refOldValue,
            UserActivityTriggerModel refNewValue)
        {
            if (UserActivityTriggerModelChanged != null)
            {
                UserActivityTriggerModelChanged(this, new IFWPropertyChangedEventArgs<UserActivityTriggerModel>(
                    refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors, destructor, initialization
        public UserActivityTriggerEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        protected override void HandleViewTypeChanged(NamedValueViewTypes refOldValue,
            NamedValueViewTypes refNewValue)
        {
            base.HandleViewTypeChanged(refOldValue, refNewValue);

            // Keeps the duration editor's view type in step with this editor's after construction.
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
                // The old duration editor is disposed here but the field keeps pointing to it, so
                // the next DurationEditor assignment passes the disposed instance to
                // HandleDurationEditorChanged, which disposes it again.
                if (DurationEditor != null)
                    DurationEditor.Dispose();
                // Releases the reference taken under the same key when this trigger was attached;
                // the key must match the AddReference call below.
                refOldValue.RemoveReference("UATEd_DTr");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("UATEd_DTr");
                // A trigger with no arguments leaves DurationEditor unchanged rather than null.
                if (refNewValue.Arguments != null && refNewValue.Arguments.Count > 0)
                {
                    // Create the duration editor from the first trigger argument.
                    DesignTriggerArgumentVM argument = refNewValue.Arguments[0];
                    // Assigning through the property runs HandleDurationEditorChanged, which
                    // disposes the previous editor and pushes the current binding client and view
                    // type onto the new one.
                    DurationEditor = new NamedValueViewForEditionVM(this.ServicesLocator, argument.CreateTriggerArgumentEditor(), BindingServiceClient);
                   
                }

           
            }
        }

        /// <summary>
        /// Virtual method to overriden when needed, called when the trigger's UserActivityTriggerModel
        /// has changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleUserActivityTriggerModelChanged(UserActivityTriggerModel refOldValue,
            UserActivityTriggerModel refNewValue)
        {
            // Nothing to do in default implementation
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
            // For any other model type the property keeps its previous value; it is not reset to
            // null.
            if (refTriggerModel is UserActivityTriggerModel)
            {
                UserActivityTriggerModel = refTriggerModel as UserActivityTriggerModel;
            }
        }
        public override void Dispose()
        {
            // Clearing the trigger first runs HandleDesignTriggerChanged with a null new value,
            // which releases the reference taken on the trigger before the base dispose.
            DesignComposite = null;
            DesignTrigger = null;
            base.Dispose();
        }
        #endregion
    }
}
