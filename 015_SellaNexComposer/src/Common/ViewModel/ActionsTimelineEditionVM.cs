using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Common.Services;
using SellaNex.Events;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model;
using SellaNex.SystemCore;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common.ViewModel
{
	/// <summary>
	/// Class representing all model data to display a user interface
	/// to basic edit the actions timeline of a given trigger.
	/// </summary>
	public class ActionsTimelineEditionVM : IFWViewModel
	{
		#region Attributes

		/// <summary>
		/// Gets the services interfaces locator.
		/// </summary>
		public IIFWServicesLocator ServicesLocator { get; protected set; }

		/// <summary>
		/// Command delegate for "ZoomIn".
		/// </summary>
		protected IFWDelegateCommand m_cmdZoomInCommand;
		/// <summary>
		/// Gets the ZoomIn command.
		/// </summary>
		public virtual IFWDelegateCommand ZoomInCommand
		{
			get { return m_cmdZoomInCommand; }
		}

		/// <summary>
		/// Command delegate for "ZoomOut".
		/// </summary>
		protected IFWDelegateCommand m_cmdZoomOutCommand;
		/// <summary>
		/// Gets the ZoomOut command.
		/// </summary>
		public virtual IFWDelegateCommand ZoomOutCommand
		{
			get { return m_cmdZoomOutCommand; }
		}

		/// <summary>
		/// Holds a reference to the design composite.
		/// </summary>
		protected DesignLocalCompositeVM m_refDesignComposite;
		/// <summary>
		/// Gets or sets the design composite.
		/// </summary>
		public DesignLocalCompositeVM DesignComposite
		{
			get
			{
				return m_refDesignComposite;
			}
			set
			{
				DesignLocalCompositeVM refOldValue = m_refDesignComposite;

				if (m_refDesignComposite != value)
				{
					m_refDesignComposite = value;

					HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);

					NotifyPropertyChanged("DesignComposite");

                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
				}
			}
		}
        /// <summary>
        /// The PropertyChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;

        /// <summary>
        /// Raise DesignCompositeChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
            {
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		/// Holds a reference to the current trigger.
		/// </summary>
		protected DesignTriggerVM m_refTrigger;
		/// <summary>
		/// Gets or sets the current trigger.
		/// </summary>
		public DesignTriggerVM Trigger
		{
			get
			{
				return m_refTrigger;
			}
			set
			{
				DesignTriggerVM refOldValue = m_refTrigger;

				if (m_refTrigger != value)
				{
					m_refTrigger = value;

					HandleTriggerChanged(refOldValue, m_refTrigger);

					NotifyPropertyChanged("Trigger");

					RaiseTriggerChanged(refOldValue, m_refTrigger);
				}
			}
		}
        /// <summary>
        /// The PropertyChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTriggerVM> TriggerChanged;

        /// <summary>
        /// Raise TriggerChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (TriggerChanged != null)
            {
                TriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		/// Holds the trigger's actions timeline.
		/// </summary>
		protected IFWObservableCollection<DesignActionVM> m_refActions;
		/// <summary>
		/// Gets or sets the trigger's actions timeline.
		/// </summary>
		public IFWObservableCollection<DesignActionVM> Actions
		{
			get
			{
				return m_refActions;
			}
			set
			{
				IFWObservableCollection<DesignActionVM> refOldValue = m_refActions;

				if (m_refActions != value)
				{
					m_refActions = value;

					HandleActionsChanged(refOldValue, m_refActions);

					NotifyPropertyChanged("Actions");

                    RaiseActionsChanged(refOldValue, m_refActions);
				}
			}
		}
        /// <summary>
        /// The PropertyChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignActionVM>> ActionsChanged;

        /// <summary>
        /// Raise ActionsChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseActionsChanged(IFWObservableCollection<DesignActionVM> refOldValue, IFWObservableCollection<DesignActionVM> refNewValue)
        {
            if (ActionsChanged != null)
            {
                ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignActionVM>>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		/// Holds the trigger's actions timeline view model objects.
		/// </summary>
		protected IFWObservableCollection<AbstractActionTimelineVM> m_refActionsTimeline;
		/// <summary>
		/// Gets or sets the trigger's actions timeline view model objects.
		/// </summary>
		public IFWObservableCollection<AbstractActionTimelineVM> ActionsTimeline
		{
			get
			{
				return m_refActionsTimeline;
			}
			set
			{
				IFWObservableCollection<AbstractActionTimelineVM> refOldValue = m_refActionsTimeline;

				if (m_refActionsTimeline != value)
				{
					m_refActionsTimeline = value;

					HandleActionsTimelineChanged(refOldValue, m_refActionsTimeline);

					NotifyPropertyChanged("ActionsTimeline");

                    RaiseActionsTimelineChanged(refOldValue, m_refActionsTimeline);
				}
			}
		}
        /// <summary>
        /// The PropertyChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<AbstractActionTimelineVM>> ActionsTimelineChanged;

        /// <summary>
        /// Raise ActionsTimelineChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseActionsTimelineChanged(IFWObservableCollection<AbstractActionTimelineVM> refOldValue, IFWObservableCollection<AbstractActionTimelineVM> refNewValue)
        {
			if (ActionsTimelineChanged != null)
            {
				ActionsTimelineChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<AbstractActionTimelineVM>>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		/// This method is invoked when the ActionsTimeline property has changed.
		/// </summary>
		protected virtual void HandleActionsTimelineChanged(IFWObservableCollection<AbstractActionTimelineVM> refOldValue, IFWObservableCollection<AbstractActionTimelineVM> refNewValue)
		{
		}

		/// <summary>
		/// Holds a reference to the current action property editor.
		/// </summary>
		protected ActionsEditionVM m_refActionsEditor;
		/// <summary>
		/// Gets or sets the current action property editor.
		/// </summary>
		public ActionsEditionVM ActionsEditor
		{
			get
			{
				return m_refActionsEditor;
			}
			set
			{
				ActionsEditionVM refOldValue = m_refActionsEditor;
				
				if (m_refActionsEditor != value)
				{
					m_refActionsEditor = value;
					
					HandleActionsEditorChanged(refOldValue, m_refActionsEditor);
					
					NotifyPropertyChanged("ActionsEditor");
				}
			}
		}
        /// <summary>
        /// Holds the timeline start reference.
        /// </summary>
        protected DateTime m_refTimelineStart = DateTime.Now;
        /// <summary>
        /// Gets or sets the timeline start reference.
        /// </summary>
        public DateTime TimelineStart
        {
            get
            {
                return m_refTimelineStart;
            }
            set
            {
                if (m_refTimelineStart != value)
                {
                    m_refTimelineStart = value;

                    NotifyPropertyChanged("TimelineStart");
                }
            }
        }

		/// <summary>
		/// Holds the timeline duration.
		/// </summary>
		protected TimeSpan m_refTimelineDuration;
		/// <summary>
		/// Gets or sets the timeline duration.
		/// </summary>
		public TimeSpan TimelineDuration
		{
			get
			{
				return m_refTimelineDuration;
			}
			set
			{
				if (m_refTimelineDuration != value)
				{
					m_refTimelineDuration = value;

					NotifyPropertyChanged("TimelineDuration");
				}
			}
		}

		/// <summary>
		/// Holds the time frame duration.
		/// </summary>
		protected TimeSpan m_refTimeFrameDuration;
		/// <summary>
		/// Gets or sets the time frame duration.
		/// </summary>
		public TimeSpan TimeFrameDuration
		{
			get
			{
				return m_refTimeFrameDuration;
			}
			set
			{
				if (m_refTimeFrameDuration != value)
				{
					m_refTimeFrameDuration = value;

					NotifyPropertyChanged("TimeFrameDuration");
				}
			}
		}

		/// <summary>
		/// Holds the time frame start date.
		/// </summary>
		protected DateTime m_refTimeFrameStart;
		/// <summary>
		/// Gets or sets the time frame start date.
		/// </summary>
		public DateTime TimeFrameStart
		{
			get
			{
				return m_refTimeFrameStart;
			}
			set
			{
				if (m_refTimeFrameStart != value)
				{
					m_refTimeFrameStart = value;
					
					NotifyPropertyChanged("TimeFrameStart");
				}
			}
		}

		/// <summary>
		/// Holds a reference to the action preview watcher.
		/// </summary>
		protected RuntimeActionPreviewWatcher m_refActionPreviewWatcher;
		/// <summary>
		/// Gets or sets the current action preview watcher.
		/// </summary>
		public RuntimeActionPreviewWatcher ActionPreviewWatcher
		{
			get
			{
				return m_refActionPreviewWatcher;
			}
			set
			{
				if (m_refActionPreviewWatcher != value)
				{
					m_refActionPreviewWatcher = value;
					
					NotifyPropertyChanged("ActionPreviewWatcher");
				}
			}
		}

		/// <summary>
		/// Holds a value wether a preview is currently running or not.
		/// </summary>
		protected bool m_refIsRunningPreview;
		/// <summary>
		/// Gets or sets the IsRunningPreview property, which represents
		/// a value wether a preview is currently running or not.
		/// </summary>
		public bool IsRunningPreview
		{
			get
			{
				return m_refIsRunningPreview;
			}
			set
			{
                bool bOldValue = m_refIsRunningPreview;

				if (m_refIsRunningPreview != value)
				{
					m_refIsRunningPreview = value;
					
					HandleIsRunningPreviewChanged(bOldValue, m_refIsRunningPreview);
					
					NotifyPropertyChanged("IsRunningPreview");

                    RaiseIsRunningPreviewChanged(bOldValue, m_refIsRunningPreview);
				}
			}
		}
        /// <summary>
        /// The PropertyChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsRunningPreviewChanged;

        /// <summary>
        /// Raise IsRunningPreviewChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseIsRunningPreviewChanged(bool refOldValue, bool refNewValue)
        {
            if (IsRunningPreviewChanged != null)
            {
                IsRunningPreviewChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		/// Holds the cursor time position in the timeline.
		/// </summary>
		protected DateTime m_refCursorTimePosition;
		/// <summary>
		/// Gets or sets the cursor time position in the timeline.
		/// </summary>
		public DateTime CursorTimePosition
		{
			get
			{
				return m_refCursorTimePosition;
			}
			set
			{
				if (m_refCursorTimePosition != value)
				{
					m_refCursorTimePosition = value;
					
					NotifyPropertyChanged("CursorTimePosition");
				}
			}
		}

		/// <summary>
		/// Indicates if the ActionsTimeline must be updated or not.
		/// </summary>
		protected bool m_bIgnoreTriggerActionsChanges;

        /// <summary>
        /// Holds a reference to the CursorTimelineVM object.
        /// </summary>
        protected CursorTimelineVM m_refCursorTimelineVM;

        /// <summary>
        /// If is true, execution of UpdateActionsTimeline() method is pending.
        /// </summary>
        protected bool m_bIsUpdatePending;

        /// <summary>
        /// Reference date for timeline.
        /// </summary>
        public static DateTime TIMELINE_DATE_REFERENCE = new DateTime(1983, 9, 11, 0, 0, 0);
		#endregion Attributes

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the ActionsTimelineEditionVM class.
		/// </summary>
		public ActionsTimelineEditionVM(IIFWServicesLocator refServicesLocator, ActionsEditionVM refActionsEditor)
		{
			ServicesLocator = refServicesLocator;
			
			ActionsTimeline = new IFWObservableCollection<AbstractActionTimelineVM>();

			ActionsEditor = refActionsEditor;

			// At this point the timeline is still empty, so this call sets nothing. Rows built
			// later take the editor's offset when they are built.
			UpdateActionTimelineVerticalOffset();

            //Commands
            m_cmdZoomInCommand = new IFWDelegateCommand(ExecuteZoomInCommand, CanExecuteZoomInCommand);
			m_cmdZoomOutCommand = new IFWDelegateCommand(ExecuteZoomOutCommand, CanExecuteZoomOutCommand);

			// The whole timeline is laid out against the fixed reference date. The window starts
			// there, is 2.5 s wide, and the timeline spans 1 hour.
			TimelineStart = TIMELINE_DATE_REFERENCE;
			TimelineDuration = new TimeSpan(1, 0, 0);

			TimeFrameStart = TimelineStart;
			TimeFrameDuration = new TimeSpan(0, 0, 0, 2, 500);

			ActionPreviewWatcher = new RuntimeActionPreviewWatcher();
			ActionPreviewWatcher.ProgressNotificationDelegate = (double dTimeInMs) => 
			{
				// Preview progress is given in milliseconds from the start of the preview and is
				// mapped onto the fixed reference date. For example, 1200 ms becomes the reference
				// date plus 1.2 s.
				CursorTimePosition = TIMELINE_DATE_REFERENCE + TimeSpan.FromMilliseconds(dTimeInMs);

                if (m_refCursorTimelineVM != null)
                {
                    m_refCursorTimelineVM.TimePosition = this.CursorTimePosition;

                    // When the cursor passes the right edge of the visible window, the window
                    // jumps so that it starts at the cursor. With a 2.5 s window starting at the
                    // reference date, a cursor at 2.6 s moves the start to 2.6 s.
                    if (m_refCursorTimelineVM.TimePosition > this.TimeFrameStart + this.TimeFrameDuration)
                    {
                        this.TimeFrameStart = this.CursorTimePosition;
                    }
                }

				// Every progress tick marks the preview as running. The setter only reacts to an
				// actual change, so repeated ticks do nothing further.
				IsRunningPreview = true; 
			};
			ActionPreviewWatcher.CompletedNotificationDelegate = (() =>
			{
				// Completion is marshalled to the main thread before it touches bound properties.
				// The progress callback sets them directly.
				ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
                {
                    // The cursor and the window are reset to the reference date only when a cursor
                    // row exists. IsRunningPreview is cleared in every case.
                    if (m_refCursorTimelineVM != null)
                    {
                        this.CursorTimePosition = TIMELINE_DATE_REFERENCE;
                        m_refCursorTimelineVM.TimePosition = this.CursorTimePosition;

                        this.TimeFrameStart = TIMELINE_DATE_REFERENCE;
                    }

                    IsRunningPreview = false;
                });
			});

            // The handler is attached to the selection service here, and Dispose detaches it.
            ServicesLocator.Resolve<ISelectionService>().ItemSelected += ActionsTimelineEditionVM_ItemSelected;
        }
		#endregion Constructors


		#region Methods
		#region EventHandlers

		/// <summary>
		/// This method is executed in order to handle the triggerActionsChanged event on Trigger
		/// </summary>
		protected void OnTriggerActionsChanged(object sender, IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ActionModel, DesignActionVM>> args)
		{
			// Replacing the whole actions collection moves the item event subscriptions through
			// the Actions setter, then rebuilds the timeline for the new actions.
			Actions = args.NewValue;

			UpdateActionsTimeline();
		}

		/// <summary>
		/// This method is executed in order to handle the triggerActionsItemAdded event on Trigger's actions
		/// </summary>
		protected void OnTriggerActionsItemAdded(object sender, IFWGenericEventArgs<object> e)
		{
			// While m_bIgnoreTriggerActionsChanges is set, additions leave the timeline as it is.
			if (!m_bIgnoreTriggerActionsChanges)
			{
				UpdateActionsTimeline(true);
			}
		}

		/// <summary>
		/// This method is executed in order to handle the triggerActionsItemRemoved event on Trigger's actions
		/// </summary>
		protected void OnTriggerActionsItemRemoved(object sender, IFWGenericEventArgs<object> e)
		{
			if (!m_bIgnoreTriggerActionsChanges)
			{
				UpdateActionsTimeline(true);
			}
		}

		/// <summary>
		/// This method is invoked when the "ActionsScrollingOffset" property of the ActionsEditor has changed.
		/// </summary>
		protected void OnActionsScrollingOffsetChanged(object sender, IFWPropertyChangedEventArgs<double> args)
		{
			UpdateActionTimelineVerticalOffset();
		}
		#endregion EventHandlers

		#region Commands Implementation
		/// <summary>
		/// This method is the execution method for the "ZoomIn" command.
		/// </summary>
		protected void ExecuteZoomInCommand(object objArguments)
		{
			// The steps test only the Seconds component of the duration, not the total. For
			// example, 2500 ms has Seconds equal to 2, so it goes to 1500 ms. Any value not
			// listed, including 1500 ms (Seconds equal to 1), also ends at 1500 ms.
			if(TimeFrameDuration.Seconds == 30)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(25);
			}
			else if(TimeFrameDuration.Seconds == 25)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(20);
			}
			else if(TimeFrameDuration.Seconds == 20)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(16);
			}
			else if(TimeFrameDuration.Seconds == 16)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(12);
			}
			else if(TimeFrameDuration.Seconds == 12)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(8);
			}
			else if(TimeFrameDuration.Seconds == 10)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(8);
			}
			else if(TimeFrameDuration.Seconds == 8)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(6);
			}
			else if(TimeFrameDuration.Seconds == 6)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(4);
			}
			else if(TimeFrameDuration.Seconds == 4)
			{
				TimeFrameDuration = TimeSpan.FromMilliseconds(2500);
			}
			else if(TimeFrameDuration.Seconds == 2)
			{
				TimeFrameDuration = TimeSpan.FromMilliseconds(1500);
			}
			else
			{
				TimeFrameDuration = TimeSpan.FromMilliseconds(1500);
			}
		}

		/// <summary>
		/// This method is the status method for the "ZoomIn" command.
		/// </summary>
		protected virtual bool CanExecuteZoomInCommand(object objArguments) 
		{
			// This compares the Seconds component. 2500 ms (Seconds 2) can still zoom in, while
			// 1500 ms (Seconds 1) cannot.
			return TimeFrameDuration.Seconds > 1;
		}

		/// <summary>
		/// This method is the execution method for the "ZoomOut" command.
		/// </summary>
		protected void ExecuteZoomOutCommand(object objArguments)
		{
			// This is the reverse of the zoom-in ladder. 1500 ms has Seconds equal to 1 and goes
			// to 2500 ms, which has Seconds equal to 2 and goes to 4 s. Any value not listed jumps
			// to the 30 s maximum.
			if(TimeFrameDuration.Seconds == 1)
			{
				TimeFrameDuration = TimeSpan.FromMilliseconds(2500);
			}
			else if(TimeFrameDuration.Seconds == 2)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(4);
			}
			else if(TimeFrameDuration.Seconds == 4)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(6);
			}
			else if(TimeFrameDuration.Seconds == 6)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(8);
			}
			else if(TimeFrameDuration.Seconds == 8)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(12);
			}
			else if(TimeFrameDuration.Seconds == 12)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(16);
			}
			else if(TimeFrameDuration.Seconds == 16)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(20);
			}
			else if(TimeFrameDuration.Seconds == 20)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(25);
			}
			else if(TimeFrameDuration.Seconds == 25)
			{
				TimeFrameDuration = TimeSpan.FromSeconds(30);
			}
			else
			{
				TimeFrameDuration = TimeSpan.FromSeconds(30);
			}
		}

		/// <summary>
		/// This method is the status method for the "ZoomOut" command.
		/// </summary>
		protected virtual bool CanExecuteZoomOutCommand(object objArguments) 
		{
			// Unlike zoom in, this compares the whole TimeSpan, so zooming out stops exactly at 30
			// s.
			return TimeFrameDuration < TimeSpan.FromSeconds(30);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// This method is invoked when the DesignComposite property has changed.
		/// </summary>
		protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
		{
			if (refOldValue != null)
			{
				// The reference key "AsTLE_DC" must match the one given to AddReference, so that
				// each composite gets one add and one remove.
				refOldValue.RemoveReference("AsTLE_DC");
			}

			if (refNewValue != null)
			{
				refNewValue.AddReference("AsTLE_DC");
			}
		}

		/// <summary>
		/// This method is invoked when the trigger has changed.
		/// </summary>
		protected virtual void HandleTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
		{
			if (refOldValue != null)
			{
				// Actions is cleared first, so that the item events of the old collection are
				// unhooked through HandleActionsChanged.
				Actions = null;

				refOldValue.ActionsChanged -= OnTriggerActionsChanged;
				refOldValue.RemoveReference("AsTLE_Tr");
			}

			if (refNewValue != null)
			{
				// The reference key "AsTLE_Tr" must match the one given to RemoveReference for the
				// old trigger.
				refNewValue.AddReference("AsTLE_Tr");

				Actions = refNewValue.Actions;

				refNewValue.ActionsChanged += OnTriggerActionsChanged;
			}

			// This runs for every trigger change, including a change to null, which leaves the
			// timeline empty on the next pass.
			UpdateActionsTimeline();
		}

		/// <summary>
		/// This method is invoked when the actions List has changed.
		/// </summary>
		protected virtual void HandleActionsChanged(IFWObservableCollection<DesignActionVM> refOldValue, IFWObservableCollection<DesignActionVM> refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.ItemAdded -= OnTriggerActionsItemAdded;
                refOldValue.ItemRemoved -= OnTriggerActionsItemRemoved;
			}

			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnTriggerActionsItemAdded;
                refNewValue.ItemRemoved += OnTriggerActionsItemRemoved;
			}
		}

		/// <summary>
		/// This method is invoked when the action editor has changed.
		/// </summary>
		protected void HandleActionsEditorChanged(ActionsEditionVM refOldValue, ActionsEditionVM refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.ActionsScrollingOffsetChanged -= OnActionsScrollingOffsetChanged;
			}
			
			if (refNewValue != null)
			{
				refNewValue.ActionsScrollingOffsetChanged += OnActionsScrollingOffsetChanged;
			}

			UpdateActionTimelineVerticalOffset();
		}

		/// <summary>
		/// This method is invoked when the IsRunningPreview property has changed.
		/// </summary>
		protected virtual void HandleIsRunningPreviewChanged(bool refOldValue, bool refNewValue) 
		{
			// Asks WPF to re-evaluate CanExecute for every command, so buttons that depend on the
			// preview state refresh.
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Updates the action timeline by using the model information.
		/// Erases and rebuild the list of action timeline VM.
		/// </summary>
		protected void UpdateActionsTimeline(bool bUpdateSelectedAction = false)
		{
            if (!m_bIsUpdatePending)
            {
                m_bIsUpdatePending = true;
                // The rebuild is queued at DataBind priority and m_bIsUpdatePending collapses
                // every request made before it runs into one pass, so several actions added or
                // removed in a row trigger a single rebuild rather than one per change.
                ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(UpdateTimeLineDeferred, IFWInvokationPriorities.eNormal);
            }
		}

        public void UpdateTimeLineDeferred()
        {
            // A rebuild queued before Dispose runs after the timeline is gone, so it has nothing
            // to rebuild.
            if (ActionsTimeline == null)
            {
                return;
            }

            // Items are disposed and removed before the rebuild, because every pass creates fresh
            // timeline objects for the current actions.
            ActionsTimeline.ClearDisposingItems();

            try
            {
                if (DesignComposite != null && Trigger != null && Trigger.Actions != null)
                {
                    if (Trigger.Actions.Count() != 0)
                    {
                        int iOrder = 0;

                        foreach (DesignActionVM refActionVM in Trigger.Actions)
                        {
                            ActionTimelineVM refActionTimeline = new ActionTimelineVM(ServicesLocator, DesignComposite);

                            refActionTimeline.Action = refActionVM;
                            // Order follows the position of the action in Trigger.Actions,
                            // starting at 0.
                            refActionTimeline.Order = iOrder;
                            refActionTimeline.SelectionRequested += refActionTimeline_SelectionRequested;

                            // Any change reported by one row asks for a full rebuild of the
                            // timeline. Because of the pending flag, this costs one deferred pass
                            // at most.
                            refActionTimeline.Changed += (object sender, EventArgs args) =>
                                {
                                    UpdateActionsTimeline();
                                };

                            ActionsTimeline.Add(refActionTimeline);

                            ++iOrder;
                        }
                    }

                    // The cursor is created and added after the action rows, so it is always the
                    // last item. It is added even when the trigger has no actions, as long as a
                    // composite and a trigger are set.
                    m_refCursorTimelineVM = new CursorTimelineVM(ServicesLocator, DesignComposite);
                    ActionsTimeline.Add(m_refCursorTimelineVM);

                    UpdateActionTimelineVerticalOffset();
                }
            }
            catch (Exception)
            {
                // On any failure the timeline is left empty rather than half built, and
                // m_refCursorTimelineVM may still refer to the cursor from an earlier pass.
                ActionsTimeline.ClearDisposingItems();
            }

            // The flag is cleared only after the rebuild, so any request raised during the
            // rebuild, such as an item's Changed event, is dropped rather than queued again.
            m_bIsUpdatePending = false;
        }

        void refActionTimeline_SelectionRequested(object sender, EventArgs e)
        {
            ActionTimelineVM refTimeline = sender as ActionTimelineVM;

            // Selection is requested only when the row's action is not already selected, which
            // avoids a needless selection round trip.
            if (!refTimeline.Action.IsSelected)
            {
                ServicesLocator.Resolve<ISelectionService>().Select(refTimeline.Action, true);
            }
        }

        void ActionsTimelineEditionVM_ItemSelected(object sender, IFWGenericEventArgs<Composer.Contracts.Services.ISelectableObject> e)
        {
            if (e.Param is DesignActionVM)
            {
                DesignActionVM refActionVM = e.Param as DesignActionVM;
            }
        }

		/// <summary>
		/// Updates the vertical offset of the Action timeline
		/// </summary>
		protected void UpdateActionTimelineVerticalOffset()
		{
			if (ActionsTimeline != null)
			{
				// Only action rows follow the editor's scroll offset. The cursor row is skipped.
				// With no editor, the offset is 0.
				foreach (ActionTimelineVM util in ActionsTimeline.OfType<ActionTimelineVM>())
				{
					util.VerticalOffset = ActionsEditor != null ? ActionsEditor.ActionsScrollingOffset : 0;
				}
			}
		}

		/// <summary>
		/// Releases all resources used by this IFWViewModel.
		/// </summary>
		public override void Dispose()
		{
			// Clearing DesignComposite and Trigger through their setters releases their references
			// and unhooks events before the timeline items are disposed.
			DesignComposite = null;
			Trigger = null;

			ServicesLocator.Resolve<ISelectionService>().ItemSelected -= ActionsTimelineEditionVM_ItemSelected;

			ActionsTimeline.ClearDisposingItems();
			ActionsTimeline = null;

			base.Dispose();
		}
		#endregion InternalMethods
		#endregion Methods
	}
}
