/*
 * Edits a timer trigger. It builds an editor for the trigger's first argument and mirrors the
 * model's tick count into three bindable properties: NumberOfTicks, IsFiniteNumberOfTicks and
 * IsInfiniteNumberOfTicks. A model count equal to c_nMaxNumberOfTicks is shown as infinite.
 * Changes made through those properties are written to the model, each inside its own undo
 * recording. Changes raised by the model flow back through UpdateNumberOfTicks with
 * m_bDontImpactModel set, so they are not written back again. Initialize attaches the model, and
 * Dispose detaches it before the base class disposes.
 */
using SellaNex.Composer.Common.ViewModels.TriggerEditors;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Common.ViewModel
{
    public class TimerTriggerEditorVM : TriggerEditorVM
    {
        #region Constants

        /// <summary>
        /// A model tick count equal to this value is what UpdateNumberOfTicks shows as infinite,
        /// and it is what choosing infinite writes to the model.
        /// </summary>
        public const int c_nMaxNumberOfTicks = 32767;

        #endregion

        #region DurationEditor

        protected NamedValueViewForEditionVM m_refDurationEditor;

        public NamedValueViewForEditionVM DurationEditor
        {
            get
            {
                return m_refDurationEditor;
            }
            set
            {
                // Every property setter here follows the same order: store the value, run the
                // Handle method, notify bindings, then raise the typed event. Handlers therefore
                // see the new value already stored, and event listeners see the state after the
                // handler's side effects.
                NamedValueViewForEditionVM refOldValue = m_refDurationEditor;

                // If the new value is invalid then skip the data update.
                if (!ValidateDurationEditorChange(refOldValue, value))
                    return;

                m_refDurationEditor = value;

                this.HandleDurationEditorChanged(refOldValue, m_refDurationEditor);
                this.NotifyPropertyChanged("DurationEditor");
                this.RaiseDurationEditorChanged(refOldValue, m_refDurationEditor);
            }
        }

        /// <summary>
        /// Event raised when the <see cref="DurationEditor" /> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> DurationEditorChanged;

        /// <summary>
        /// Raises the <see cref="DurationEditorChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Original value of the property before the change.</param>
        /// <param name="refNewValue">New value of the property after the change.</param>
        protected void RaiseDurationEditorChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (DurationEditorChanged != null)
                DurationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Allows subclasses to cancel the DurationEditor value change.
        /// </summary>
        /// <returns><c>true</c> if the new DurationEditor view-model is accepted, <c>false</c> otherwise.</returns>
        protected virtual bool ValidateDurationEditorChange(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refRequestedValue)
        {
            // Reassigning the same instance is refused; otherwise the change handler would detach
            // and dispose the editor and then attach that disposed instance again.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Allows subclasses to have code being executed when the DurationEditor have been changed.
        /// </summary>
        protected virtual void HandleDurationEditorChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            // The view model owns any editor assigned to it: a replaced editor is detached from
            // its binding client and disposed, so callers must not reuse it.
            if (refOldValue != null)
            {
                refOldValue.BindingServiceClient = null;
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                // The new editor takes the current binding client and view type; later changes to
                // either are passed on by the HandleViewTypeChanged and
                // HandleBindingServiceClientChanged overrides.
                refNewValue.BindingServiceClient = this.BindingServiceClient;
                
                refNewValue.ViewType = this.ViewType;
                refNewValue.ShowCaption = false;
            }
        }

        #endregion

        #region TimerTriggerModel

        protected TimerTriggerModel m_refTimerTriggerModel;

        /// <summary>
        /// Gets or sets the edited timer trigger model.
        /// </summary>
        /// <value>The timer trigger model.</value>
        public TimerTriggerModel TimerTriggerModel
        {
            get
            {
                return m_refTimerTriggerModel;
            }
            protected set
            {
                TimerTriggerModel refOldValue = m_refTimerTriggerModel;
                // Compares by reference, so assigning the same model again neither subscribes
                // twice nor resynchronises.
                if (m_refTimerTriggerModel != value)
                {
                    m_refTimerTriggerModel = value;
                    this.HandleTimerTriggerModelChanged(refOldValue, m_refTimerTriggerModel);
                    this.NotifyPropertyChanged("TimerTriggerModel");
                    this.RaiseTimerTriggerModelChanged(refOldValue, m_refTimerTriggerModel);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="TimerTriggerModel" /> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TimerTriggerModel> TimerTriggerModelChanged;

        /// <summary>
        /// Raises the <see cref="TimerTriggerModelChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Original value of the property before the change.</param>
        /// <param name="refNewValue">New value of the property after the change.</param>
        protected void RaiseTimerTriggerModelChanged(TimerTriggerModel refOldValue, TimerTriggerModel refNewValue)
        {
            if (TimerTriggerModelChanged != null)
                TimerTriggerModelChanged(this, new IFWPropertyChangedEventArgs<TimerTriggerModel>(refOldValue, refNewValue));
        }

        #endregion

        #region IsFiniteNumberOfTicks

        /// <summary>
        /// Despite the prefix this is a plain bool, kept opposite to m_refIsInfiniteNumberOfTicks
        /// whenever UpdateNumberOfTicks or either handler sets one of them to true.
        /// </summary>
        protected bool m_refIsFiniteNumberOfTicks;

        public bool IsFiniteNumberOfTicks
        {
            get
            {
                return this.m_refIsFiniteNumberOfTicks;
            }
            set
            {
                bool refOldValue = m_refIsFiniteNumberOfTicks;
                if (m_refIsFiniteNumberOfTicks != value)
                {
                    this.m_refIsFiniteNumberOfTicks = value;
                    this.HandleIsFiniteNumberOfTicksChanged(refOldValue, this.m_refIsFiniteNumberOfTicks);
                    this.NotifyPropertyChanged("IsFiniteNumberOfTicks");
                    this.RaiseIsFiniteNumberOfTicksChanged(refOldValue, this.m_refIsFiniteNumberOfTicks);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="IsFiniteNumberOfTicks" /> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsFiniteNumberOfTicksChanged;

        /// <summary>
        /// Raises the <see cref="IsFiniteNumberOfTicksChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Original value of the property before the change.</param>
        /// <param name="refNewValue">New value of the property after the change.</param>
        protected void RaiseIsFiniteNumberOfTicksChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsFiniteNumberOfTicksChanged != null)
                this.IsFiniteNumberOfTicksChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region IsInfiniteNumberOfTicks

        protected bool m_refIsInfiniteNumberOfTicks;

        public bool IsInfiniteNumberOfTicks
        {
            get
            {
                return this.m_refIsInfiniteNumberOfTicks;
            }
            set
            {
                bool refOldValue = m_refIsInfiniteNumberOfTicks;
                if (m_refIsInfiniteNumberOfTicks != value)
                {
                    this.m_refIsInfiniteNumberOfTicks = value;
                    this.HandleIsInfiniteNumberOfTicksChanged(refOldValue, this.m_refIsInfiniteNumberOfTicks);
                    this.NotifyPropertyChanged("IsInfiniteNumberOfTicks");
                    this.RaiseIsInfiniteNumberOfTicksChanged(refOldValue, this.m_refIsInfiniteNumberOfTicks);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="IsInfiniteNumberOfTicks" /> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsInfiniteNumberOfTicksChanged;

        /// <summary>
        /// Raises the <see cref="IsInfiniteNumberOfTicksChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Original value of the property before the change.</param>
        /// <param name="refNewValue">New value of the property after the change.</param>
        protected void RaiseIsInfiniteNumberOfTicksChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsInfiniteNumberOfTicksChanged != null)
                this.IsInfiniteNumberOfTicksChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region NumberOfTicks

        /// <summary>
        /// This is the finite count shown in the view. It starts at 1 and is kept while infinite is
        /// selected, so switching back to finite writes the last count again.
        /// </summary>
        protected int m_refNumberOfTicks = 1;

        public int NumberOfTicks
        {
            get
            {
                return this.m_refNumberOfTicks;
            }
            set
            {
                int refOldValue = m_refNumberOfTicks;
                if (m_refNumberOfTicks != value)
                {
                    this.m_refNumberOfTicks = value;
                    this.HandleNumberOfTicksChanged(refOldValue, this.m_refNumberOfTicks);
                    this.NotifyPropertyChanged("NumberOfTicks");
                    this.RaiseNumberOfTicksChanged(refOldValue, this.m_refNumberOfTicks);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="NumberOfTicks" /> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> NumberOfTicksChanged;

        /// <summary>
        /// Raises the <see cref="NumberOfTicksChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Original value of the property before the change.</param>
        /// <param name="refNewValue">New value of the property after the change.</param>
        protected void RaiseNumberOfTicksChanged(int refOldValue, int refNewValue)
        {
            if (this.NumberOfTicksChanged != null)
                this.NumberOfTicksChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        #endregion

        public TimerTriggerEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Raised by the attached model, so any outside change to its tick count updates the three
        /// view properties without being written back.
        /// </summary>
        protected void OnTimerTriggerNumberOfTicksChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            this.UpdateNumberOfTicks();
        }

        /// <summary>
        /// Allows subclasses to have code being executed when ViewType have been changed.
        /// </summary>
        protected override void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            base.HandleViewTypeChanged(refOldValue, refNewValue);
            // Keeps the duration editor's view type in step with this editor's view type.
            if (DurationEditor != null)
            {
                DurationEditor.ViewType = ViewType;
            }
        }

        protected override void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            base.HandleDesignTriggerChanged(refOldValue, refNewValue);

            // Setting DurationEditor to null disposes the old trigger's editor through
            // HandleDurationEditorChanged before the reference taken at the matching AddReference
            // is released.
            if (refOldValue != null)
            {
                DurationEditor = null;

                refOldValue.RemoveReference("TTEd_DT");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("TTEd_DT");

                // Only the first argument gets an editor; a trigger with no arguments leaves
                // DurationEditor null.
                if (refNewValue.Arguments != null  && refNewValue.Arguments.Count > 0)
                {
                    var argument = refNewValue.Arguments[0];
                    DurationEditor = new NamedValueViewForEditionVM(ServicesLocator, argument.CreateTriggerArgumentEditor(), BindingServiceClient);
                }
            }
        }

        protected virtual void HandleModelChanged(VisualModel refOldValue, VisualModel refNewValue)
        {
        }

        /// <summary>
        /// Unsubscribing first means a replaced or cleared model no longer drives this view model.
        /// The sync then runs even for null, in which case the three values stay as they are.
        /// </summary>
        protected virtual void HandleTimerTriggerModelChanged(TimerTriggerModel refOldValue, TimerTriggerModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.NumberOfTicksChanged -= this.OnTimerTriggerNumberOfTicksChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.NumberOfTicksChanged += this.OnTimerTriggerNumberOfTicksChanged;
            }

            UpdateNumberOfTicks();
        }

        /// <summary>
        /// True only while UpdateNumberOfTicks copies model values in. While it is set, the three
        /// Handle methods neither write to the model nor flip the opposite flag.
        /// </summary>
        protected bool m_bDontImpactModel;

        protected virtual void HandleIsFiniteNumberOfTicksChanged(bool refOldValue, bool refNewValue)
        {
            if (!m_bDontImpactModel)
            {
                // Only switching on has an effect; switching finite off does not turn infinite on.
                // Example: NumberOfTicks 5 and model 32767, then finite is ticked, so infinite is
                // cleared and the model becomes 5.
                if (refNewValue)
                {
                    this.IsInfiniteNumberOfTicks = false;

                    if (this.TimerTriggerModel != null && this.TimerTriggerModel.NumberOfTicks != this.NumberOfTicks)
                    {
                        // Each model write has its own start and stop pair, so it becomes one
                        // undoable action named "Change timer number of ticks".
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Change timer number of ticks", null, false);
                        this.TimerTriggerModel.NumberOfTicks = this.NumberOfTicks;
                        UndoHelper.TryStopActionRecording(ServicesLocator, null);
                    }
                }
            }
        }

        protected virtual void HandleIsInfiniteNumberOfTicksChanged(bool refOldValue, bool refNewValue)
        {
            if (!m_bDontImpactModel)
            {
                if (refNewValue)
                {
                    this.IsFiniteNumberOfTicks = false;

                    // Example: count 5 and model 5, then infinite is ticked. Finite is cleared,
                    // and its handler does nothing for false. The model becomes
                    // c_nMaxNumberOfTicks, while NumberOfTicks keeps 5.
                    if (this.TimerTriggerModel != null && this.TimerTriggerModel.NumberOfTicks != c_nMaxNumberOfTicks)
                    {
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Change timer number of ticks", null, false);
                        this.TimerTriggerModel.NumberOfTicks = c_nMaxNumberOfTicks;
                        UndoHelper.TryStopActionRecording(ServicesLocator, null);
                    }
                }
            }
        }

        protected virtual void HandleNumberOfTicksChanged(int refOldValue, int refNewValue)
        {
            if (!m_bDontImpactModel)
            {
                // Editing the count always selects finite mode. If finite was off, its handler has
                // already written the new count, and the comparison below then finds the model
                // equal and records nothing more.
                this.IsFiniteNumberOfTicks = true;

                if (this.TimerTriggerModel != null && this.TimerTriggerModel.NumberOfTicks != refNewValue)
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Change timer number of ticks", null, false);
                    this.TimerTriggerModel.NumberOfTicks = refNewValue;
                    UndoHelper.TryStopActionRecording(ServicesLocator, null);
                }
            }
        }

        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);
            // Keeps the duration editor bound to the same binding client as this editor.
            if (DurationEditor != null)
            {
                DurationEditor.BindingServiceClient = BindingServiceClient;
            }
        }

        protected void UpdateNumberOfTicks()
        {
            // This flag aims to avoid recursive calls
            m_bDontImpactModel = true;
            // Example: model 32767 sets infinite true and finite false and leaves NumberOfTicks as
            // it was; model 12 sets infinite false, finite true and NumberOfTicks 12. A null model
            // changes nothing.
            if (TimerTriggerModel != null)
            {
                if (TimerTriggerModel.NumberOfTicks == c_nMaxNumberOfTicks)
                {
                    IsInfiniteNumberOfTicks = true;
                    IsFiniteNumberOfTicks = false;
                }
                else
                {
                    IsInfiniteNumberOfTicks = false;
                    IsFiniteNumberOfTicks = true;

                    NumberOfTicks = TimerTriggerModel.NumberOfTicks;
                }
            }

            // Cleared unconditionally at the end, so later edits made through the properties reach
            // the model again.
            m_bDontImpactModel = false;
        }

        public override void Initialize(AbstractDesignCompositeVM refDesignComposite, DesignTriggerVM refTrigger)
        {
            base.Initialize(refDesignComposite, refTrigger);

            var triggerModel = refTrigger.Model;

            // A trigger whose model is not a timer model leaves TimerTriggerModel as it was.
            if (triggerModel is TimerTriggerModel)
            {
                TimerTriggerModel = triggerModel as TimerTriggerModel;
            }
        }

        public override void Dispose()
        {
            // Clearing the model runs HandleTimerTriggerModelChanged, which unsubscribes from the
            // model's event before the base class disposes.
            TimerTriggerModel = null;
            base.Dispose();
        }
    }
}
