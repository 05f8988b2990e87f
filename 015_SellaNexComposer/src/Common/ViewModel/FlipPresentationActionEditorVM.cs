using System;
using System.Linq;
using SellaNex.Presentation.Model.Actions;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Implements the <see cref="IViewModel"/> and the <see cref="IModelTarget"/> interfaces
    /// implementing the view model for an editor used by the <see cref="FlipPresentationModel"/> object.
    /// </summary>
    public class FlipPresentationActionEditorVM : ActionEditorVM<FlipPresentationModel>
    {
        #region Public and protected properties, constructor

        /// <summary>
        /// Gets or sets the duration (in seconds) of <see cref="FlipPresentationModel.Duration"/>.
        /// </summary>
        public double Duration
        {
            get
            {
                return m_refDuration;
            }
            set
            {
                // Exact double comparison works here because a value that round-trips through
                // TimeSpan and comes back equal does not call HandleDurationChanged again.
                if (m_refDuration != value)
                {
                    double refOldValue = m_refDuration;

                    m_refDuration = value;

                    // The model is updated before PropertyChanged is raised, so listeners never
                    // see the editor and the model disagree.
                    HandleDurationChanged(refOldValue, m_refDuration);

                    NotifyPropertyChanged("Duration");

                    RaiseDurationChanged(refOldValue, m_refDuration);
                }
            }
        }

        /// <summary>
        /// Gets raised when <see cref="Duration"/> property value is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DurationChanged;

        /// <summary>
        /// Raises the <see cref="DurationChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The old value of the property from which the event is raised.</param>
        /// <param name="refNewValue">The new value of the property from which the event is raised.</param>
        protected void RaiseDurationChanged(double refOldValue, double refNewValue)
        {
            if (DurationChanged != null)
                DurationChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Stores the value of the <see cref="Duration"/> property.
        /// </summary>
        protected double m_refDuration = 2;

        /// <summary>
        /// Stores the Ignore flag of the changes on <see cref="Duration"/> property.
        /// </summary>
        protected bool m_bIgnoreDurationChanges;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlipPresentationActionEditorVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The <see cref="IIFWServicesLocator"/> to use.</param>
        public FlipPresentationActionEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Called when <see cref="FlipPresentationModel.Duration"/> of the underlying <see cref="FlipPresentationModel"/> object changed.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="args">Arguments of the event being raised.</param>
        protected void OnFlipPresentationActionDurationChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> args)
        {
            // The ignore flag stops a duration that came from the model from being written
            // straight back and recorded as a new undo step.
            m_bIgnoreDurationChanges = true;
            UpdateDuration();
            m_bIgnoreDurationChanges = false;
        }

        /// <summary>
        /// Handles the changes on the underlying <see cref="FlipPresentationModel"/>.
        /// Unregisters from <see cref="FlipPresentationModel">the old model</see> events and
        /// registers for <see cref="FlipPresentationModel">the new model</see> events.
        /// </summary>
        /// <param name="refOldValue">The old <see cref="FlipPresentationModel"/>.</param>
        /// <param name="refNewValue">The new <see cref="FlipPresentationModel"/>.</param>
        protected override void HandleActionModelChanged(FlipPresentationModel refOldValue, FlipPresentationModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.DurationChanged -= OnFlipPresentationActionDurationChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.DurationChanged += OnFlipPresentationActionDurationChanged;

                // The refresh runs only when there is a new model; if the model is set to null,
                // Duration keeps its last value instead of being reset.
                m_bIgnoreDurationChanges = true;
                UpdateDuration();
                m_bIgnoreDurationChanges = false;
            }
        }

        /// <summary>
        /// Handles the changes to the <see cref="Duration"/> property of the underlying <see cref="FlipPresentationModel"/> object.
        /// </summary>
        /// <param name="refOldValue">The old value <see cref="Duration"/>.</param>
        /// <param name="refNewValue">The new value of <see cref="Duration"/>.</param>
        protected virtual void HandleDurationChanged(double refOldValue, double refNewValue)
        {
            if (!m_bIgnoreDurationChanges && ActionModel != null)
            {
                Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Change duration");
                // TimeSpan.FromSeconds rounds to the nearest millisecond, so 1.23456 s is stored
                // as 1.235 s; the echo then sets Duration to 1.235 while the ignore flag is false,
                // but this is a no-op write because the TimeSpan it produces is the same.
                ActionModel.Duration = TimeSpan.FromSeconds(refNewValue);
                Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        /// <summary>
        /// Updates the properties of the editor based on the <see cref="ActionEditorVM{T}.ActionModel">FlipPresentationModel object</see>.
        /// </summary>
        protected void UpdateDuration()
        {
            if (ActionModel != null)
            {
                // TotalSeconds turns the model's TimeSpan into the editor's seconds, for example
                // 00:00:02.500 becomes 2.5.
                Duration = ActionModel.Duration.TotalSeconds;
            }
        }

        #endregion
    }
}
