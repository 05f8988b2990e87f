/*
 * View models for the transitions a navigate action can use; each can tell whether it matches a
 * given NavigateModel and can edit that navigate's transition. SimpleTransitionVM stands for a
 * navigate with no transition, while VisualTransitionVM and its subclasses wrap a TransitionModel.
 * Edits to the duration, and for slides the direction, go from the view model through the
 * presentation service to the model. They are wrapped in an undo recording when none is running.
 * The model's PropertyChanged events flow back into the view model, and the equality checks in
 * each setter end the exchange when a value comes back unchanged. Initialize(NavigateModel) swaps
 * a subclass's freshly created model for the navigate's own.
 */
namespace InteractivityPanel.Plugin.Composer.ViewModels.ActionEditors.Transitions
{
    using System;
    using System.ComponentModel;
    
    using SellaNex.Composer.Contracts.Services;

    using SellaNex.Composer.Extensibility.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Model.Actions;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Transitions;
    using SellaNex.ServicesLocator.Interfaces;

    /// <summary>
    /// Common base holding a display name with change notification and the services locator.
    /// Subclasses decide in IsTransitionForNavigate whether they describe a navigate, and load its
    /// settings in Initialize.
    /// </summary>
    public abstract class TransitionVM : IFWViewModel
    {
        #region Properties

        /// <summary>
        /// Set by the constructor; subclasses pass it to UndoHelper.
        /// </summary>
        protected IIFWServicesLocator ServicesLocator { get; set; }

        protected string m_refName = "";
        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        #endregion
        
        #region 'Tors

        public TransitionVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        #endregion

        #region Abstract methods

        public abstract void Initialize(NavigateModel model);

        public abstract bool IsTransitionForNavigate(NavigateModel refNavigateModel);

        #endregion

        #region IDisposable methods

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// Wraps a TransitionModel, keeps DurationInSeconds and Duration in step with it, and routes
    /// edits to the model through the presentation service so they can be undone.
    /// </summary>
    public class VisualTransitionVM : TransitionVM
    {
        /// <summary>
        /// The presentation service
        /// </summary>
        protected IPresentationService refPresentationService;

        #region Properties

        protected string m_refName="";
        /// <summary>
        /// Hides the base Name with its own field and keeps the base field in step, so a
        /// VisualTransitionVM reached through a TransitionVM reference reads the same name.
        /// </summary>
        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    base.m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        protected Type m_refTransitionType;
        public Type TransitionType
        {
            get
            {
                return m_refTransitionType;
            }
            set
            {
                if (m_refTransitionType != value)
                {
                    m_refTransitionType = value;
                    NotifyPropertyChanged("TransitionType");
                }
            }
        }

        #region Duration

        /// <summary>
        /// Min and Max bound DurationInSeconds to 0 through 5 seconds by default. Changing them
        /// notifies but does not re-clamp the current duration.
        /// </summary>
        private double m_refMin;

        public double Min
        {
            get { return m_refMin; }
            set { m_refMin = value; NotifyPropertyChanged("Min"); }
        }

        private double m_refMax = 5;

        public double Max
        {
            get { return m_refMax; }
            set { m_refMax = value; NotifyPropertyChanged("Max"); }
        }

        protected double m_refDurationInSeconds = 0.5;

        /// <summary>
        /// Controls transition duration in seconds
        /// </summary>
        public double DurationInSeconds
        {
            get
            {
                return m_refDurationInSeconds;
            }
            set
            {
                // The comparison uses the raw input, but the stored value is clamped and rounded.
                // Typing 1.23 stores 1.2, and typing 1.23 again re-runs the clamp with no further
                // effect because Duration stays the same.
                if (m_refDurationInSeconds != value)
                {
                    m_refDurationInSeconds = CheckValue(value);
                    NotifyPropertyChanged("DurationInSeconds");
                    // Writing through Duration is what carries the new value to the model.
                    Duration = TimeSpan.FromSeconds(m_refDurationInSeconds);
                }
            }
        }

        /// <summary>
        /// Check the duration value
        /// will return the value between Min and Max
        /// </summary>
        /// <param name="refNewValue"></param>
        /// <returns></returns>
        private double CheckValue(double refNewValue)
        {
            // Out-of-range values return the bound as it is, and only values inside the range are
            // rounded to one decimal. For example, 0.46 gives 0.5 and 7 gives the Max of 5.
            if (refNewValue < Min)
                return Min;
            if (refNewValue > Max)
                return Max;
            return Math.Round(refNewValue, 1);
        }

        protected TimeSpan m_refDuration;
        /// <summary>
        /// Get/Set transition duration value
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return m_refDuration;
            }
            set
            {
                if (m_refDuration != value)
                {
                    m_refDuration = value;
                    // The model is written only when its duration differs, so a value that came
                    // from the model itself is not written back.
                    if (TransitionModel != null && TransitionModel.Duration != value)
                    {
                        bool isRecording = false;

                        // Starts an undo recording only when none is running, so this change joins
                        // an outer recording if there is one. Only a recording started here is
                        // stopped.
                        if (!UndoHelper.IsRecordingAction(ServicesLocator))
                        {
                            isRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Change trigger transition duration", null, false);
                        }

                        refPresentationService.SetModelPropertyValueByName(TransitionModel, "Duration", m_refDuration);

                        if (isRecording)
                        {
                            UndoHelper.TryStopActionRecording(ServicesLocator);
                        }
                    }
                    NotifyPropertyChanged("Duration");

                }
            }
        }

        #endregion Duration

        protected TransitionModel m_refTransitionModel;
        /// <summary>
        /// Controls the instance of associated model
        /// </summary>
        public TransitionModel TransitionModel
        {
            get
            {
                return m_refTransitionModel;
            }
            set
            {
                // Moves the PropertyChanged subscription from the old model to the new one.
                // Setting null, as Dispose does, only detaches.
                if (m_refTransitionModel != value)
                {
                    if (m_refTransitionModel != null)
                    {
                        TransitionModel.PropertyChanged -= OnTransitionModelPropertyChanged;
                    }
                    m_refTransitionModel = value;
                    if (m_refTransitionModel != null)
                    {
                        TransitionModel.PropertyChanged += OnTransitionModelPropertyChanged;
                    }
                    NotifyPropertyChanged("TransitionModel");
                }
            }
        }
        #endregion

        #region 'Tors

        public VisualTransitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The presentation service is resolved once here and used by the Duration and
            // Direction setters.
            this.refPresentationService = refServicesLocator.Resolve<IPresentationService>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adopts the navigate's own transition, replacing the model a subclass constructor
        /// created, then reads its duration. model.Transition must not be null, because its
        /// Duration is read straight away.
        /// </summary>
        public override void Initialize(NavigateModel model)
        {
            TransitionModel = model.Transition;
            DurationInSeconds = TransitionModel.Duration.TotalSeconds;
        }

        public override bool IsTransitionForNavigate(NavigateModel refNavigateModel)
        {
            // Matches on the exact runtime types. A CrossFadeTransitionVM answers true only for a
            // navigate whose transition is a CrossFadeTransitionModel, and a null transition never
            // matches here.
            return refNavigateModel.Transition != null && refNavigateModel.Transition.GetType() == TransitionModel.GetType();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handles a <see cref="PropertyChanged"/> event raised by the associated model
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event args</param>
        protected virtual void OnTransitionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only duration changes are followed. The equality check in DurationInSeconds ends the
            // exchange when the value is one this object just sent.
            if (e.PropertyName == "Duration" && TransitionModel != null)
            {
                DurationInSeconds = TransitionModel.Duration.TotalSeconds;
            }
        }

        #endregion

        #region IDisposable methods

        public override void Dispose()
        {
            TransitionModel = null;
            base.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// Each visual subclass sets its display name and a new model of its own type.
    /// Initialize(NavigateModel) later replaces that model with the navigate's.
    /// </summary>
    public class BlackFadeTransitionVM : VisualTransitionVM
    {
        #region 'Tors

        public BlackFadeTransitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "Black fade";
            TransitionModel = new BlackFadeTransitionModel();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Like the same overloads on the other visual subclasses, this copies only the duration
        /// and writes it straight onto the model. It skips the presentation service and undo
        /// recording that the Duration property uses, and it does not replace
        /// Initialize(NavigateModel).
        /// </summary>
        public void Initialize(BlackFadeTransitionModel model)
        {
            TransitionModel.Duration = model.Duration;
        }
        #endregion
    }

    public class CircularTransitionVM : VisualTransitionVM
    {
        #region 'Tors

        public CircularTransitionVM(IIFWServicesLocator servicesLocator)
            : base(servicesLocator)
        {
            Name = "Circular";
            TransitionModel = new CircularTransitionModel();
        }
        #endregion

        #region Methods

        public void Initialize(CircularTransitionModel model)
        {
            TransitionModel.Duration = model.Duration;
        }

        #endregion
    }

    public class CrossFadeTransitionVM : VisualTransitionVM
    {
        #region 'Tors

        public CrossFadeTransitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "Cross fade";
            TransitionModel = new CrossFadeTransitionModel();
        }

        #endregion

        #region Methods

        public void Initialize(CrossFadeTransitionModel model)
        {
            TransitionModel.Duration = model.Duration;
        }

        #endregion
    }

    /// <summary>
    /// Stands for a navigate with no transition: it holds no model, Initialize loads nothing, and
    /// it matches exactly the navigates whose Transition is null.
    /// </summary>
    public class SimpleTransitionVM : TransitionVM
    {
        #region 'Tors

        public SimpleTransitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "No animation";
        }

        #endregion

        #region Methods

        public override void Initialize(NavigateModel model)
        {
        }

        public override bool IsTransitionForNavigate(NavigateModel refNavigateModel)
        {
            return (refNavigateModel.Transition == null);
        }

        #endregion
    }

    public class SlideTransitionVM : VisualTransitionVM
    {
        #region Properties

        /// <summary>
        /// Defaults to RightToLeft, the same direction the constructor sets on its own model.
        /// </summary>
        protected DirectionEnumType m_refDirection = DirectionEnumType.RightToLeft;

        /// <summary>
        /// Get/Set the slide direction
        /// </summary>
        public DirectionEnumType Direction
        {
            get { return m_refDirection; }
            set 
            {
                if (m_refDirection != value)
                {
                    m_refDirection = value;
                    // Assumes the model is a SlideTransitionModel. The same undo rule as Duration
                    // applies, and the model is written only when its direction differs.
                    if (TransitionModel != null && (TransitionModel as SlideTransitionModel).Direction != value)
                    {
                        bool isRecording = false;

                        if (!UndoHelper.IsRecordingAction(ServicesLocator))
                        {
                            isRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Change 'Slide' transition direction", null, false);
                        }

                        refPresentationService.SetModelPropertyValueByName(TransitionModel, "Direction", value);

                        if (isRecording)
                        {
                            UndoHelper.TryStopActionRecording(ServicesLocator);
                        }
                    }
                    NotifyPropertyChanged("Direction"); 
                } 
            }
        }
        #endregion Properties

        #region 'Tors

        public SlideTransitionVM(IIFWServicesLocator servicesLocator)
            : base(servicesLocator)
        {
            Name = "Slide";
            TransitionModel = new SlideTransitionModel();
            (TransitionModel as SlideTransitionModel).Direction = DirectionEnumType.RightToLeft;
        }
        #endregion

        #region Methods

        /// <summary>
        /// The base call adopts the navigate's transition first, and the cast below throws if it is
        /// not a SlideTransitionModel. Since TransitionModel is then that same object, setting
        /// Direction only updates this object and notifies, with no model write.
        /// </summary>
        public override void Initialize(NavigateModel model)
        {
            base.Initialize(model);

            var slideTransition = (SlideTransitionModel)model.Transition;
            Direction = slideTransition.Direction;
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Direction changes are copied back into the view model; any other property, including
        /// Duration, goes to the base handler.
        /// </summary>
        protected override void OnTransitionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Direction":
                    Direction = (TransitionModel as SlideTransitionModel).Direction;
                    break;
                default:
                    base.OnTransitionModelPropertyChanged(sender, e);
                    break;
            }
        }

        #endregion
    }

    public class WipeTransitionVM : VisualTransitionVM
    {
        #region 'Tors

        public WipeTransitionVM(IIFWServicesLocator servicesLocator)
            : base(servicesLocator)
        {
            Name = "Wipe";
            TransitionModel = new WipeTransitionModel();
        }

        #endregion

        #region Methods

        public void Initialize(WipeTransitionModel model)
        {
            TransitionModel.Duration = model.Duration;
        }

        #endregion
    }

    public class ZoomInTransitionVM : VisualTransitionVM
    {
        #region 'Tors

        public ZoomInTransitionVM(IIFWServicesLocator servicesLocator)
            : base(servicesLocator)
        {
            Name = "Zoom in";
            TransitionModel = new ZoomInTransitionModel();
        }
        #endregion

        #region Methods

        public void Initialize(ZoomInTransitionModel model)
        {
            TransitionModel.Duration = model.Duration;
        }
        #endregion
    }

    public class ZoomOutTransitionVM : VisualTransitionVM
    {
        #region 'Tors

        public ZoomOutTransitionVM(IIFWServicesLocator servicesLocator)
            : base(servicesLocator)
        {
            Name = "Zoom out";
            TransitionModel = new ZoomOutTransitionModel();
        }

        #endregion

        #region Methods

        public void Initialize(ZoomOutTransitionModel model)
        {
            TransitionModel.Duration = model.Duration;
        }
        #endregion
    }
}
