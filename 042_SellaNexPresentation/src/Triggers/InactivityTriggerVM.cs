/*
 * Turns a stretch of time with no activity on the attached visual into a trigger firing. On attach
 * to a visual view model, it takes the task scheduler from that visual's services and subscribes
 * to its visibility and activity events. It then schedules a delegate task of TimeoutInSeconds.
 * Every activity notification restarts the countdown, so the trigger fires only after a full
 * timeout with no activity. Hiding the visual, detaching or disposing cancels the pending task.
 * After a firing, the countdown starts again only when RepeatTimer is true and the visual is still
 * visible.
 */
#region Using Directives

using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Attachments;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Presentation.Triggers
{
	#region InactivityTriggerVM

	public class InactivityTriggerVM : AbstractTriggerVM
	{
		#region Fields

		/// <summary>
		/// The pending countdown, or null when none is running. StopTimer cancels it by its ID, and
		/// OnTimerElapsed clears it after a firing.
		/// </summary>
		protected IFWDelegateTask m_refScheduledTriggerTask;
		/// <summary>
		/// Assigned only in HandleAttachmentAttached, from the attached visual's own services
		/// locator. StartTimer and StopTimer use it directly, so they depend on attachment having
		/// already happened.
		/// </summary>
		protected IIFWTasksSchedulerService m_refTasksScheduler;

		#endregion

		#region TimeoutInSeconds Property

		/// <summary>
		/// Seconds, default 60. StartTimer converts it to milliseconds, so 60 becomes 60000.
		/// </summary>
		protected double m_refTimeoutInSeconds = 60;

        public event IFWPropertyChangedEventHandler<double> TimeoutInSecondsChanged;

		public double TimeoutInSeconds
		{
			get { return m_refTimeoutInSeconds; }
			set
			{
				var refOldValue = m_refTimeoutInSeconds;

				// Order matters: the value is stored before the handler runs, so StartTimer
				// schedules with the new timeout before bindings and typed listeners are told.
				if (ValidateTimeoutInSecondsChange(refOldValue, value))
				{
					m_refTimeoutInSeconds = value;
					HandleTimeoutInSecondsChanged(refOldValue, m_refTimeoutInSeconds);
					NotifyPropertyChanged("TimeoutInSeconds");
					RaiseTimeoutInSecondsChanged(refOldValue, m_refTimeoutInSeconds);
				}
			}
		}

		protected void RaiseTimeoutInSecondsChanged(double refOldValue, double refNewValue)
		{
			if (TimeoutInSecondsChanged != null)
			{
				TimeoutInSecondsChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateTimeoutInSecondsChange(double refOldValue, double refRequestedValue)
		{
            // A value that IFWMathHelper.Equal treats as equal to the current one is rejected.
            // Reassigning the same timeout then neither restarts the countdown nor raises either
            // notification.
            return !Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}

		protected virtual void HandleTimeoutInSecondsChanged(double refOldValue, double refNewValue)
		{
			// A new timeout applies at once only while attached to a visible visual. Otherwise the
			// next StartTimer call reads it.
			if (AttachedObject is IFWVisualVM && (AttachedObject as IFWVisualVM).IsVisible)
			{
				StartTimer();
			}
		}

		#endregion

		#region RepeatTimer Property

		protected bool m_bRepeatTimer = true;

        public event IFWPropertyChangedEventHandler<bool> RepeatTimerChanged;

		public bool RepeatTimer
		{
			get { return m_bRepeatTimer; }
			set
			{
				var refOldValue = m_bRepeatTimer;

				if (ValidateRepeatTimerChange(refOldValue, value))
				{
					m_bRepeatTimer = value;
					HandleRepeatTimerChanged(refOldValue, m_bRepeatTimer);
					NotifyPropertyChanged("RepeatTimer");
					RaiseRepeatTimerChanged(refOldValue, m_bRepeatTimer);
				}
			}
		}

		protected void RaiseRepeatTimerChanged(bool refOldValue, bool refNewValue)
		{
			if (RepeatTimerChanged != null)
			{
				RepeatTimerChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateRepeatTimerChange(bool refOldValue, bool refRequestedValue)
		{
			// Every assignment is accepted, even one equal to the current value. Setting
			// RepeatTimer therefore always restarts a visible countdown and raises both
			// notifications.
			return true;
		}

		protected virtual void HandleRepeatTimerChanged(bool refOldValue, bool refNewValue)
		{
			if (AttachedObject is IFWVisualVM && (AttachedObject as IFWVisualVM).IsVisible)
			{
				StartTimer();
			}
		}
		#endregion

		#region Ctors

		public InactivityTriggerVM()
		{ }

		public InactivityTriggerVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, TriggerModel refModel)
			: base(refServicesLocator, refAttachedObject, refModel)
		{ }

		#endregion

		#region Implementation of AbstractAttachmentVM

		protected override void HandleAttachmentAttached(IIFWAttachable refAttachable)
		{
			base.HandleAttachmentAttached(refAttachable);

			if (refAttachable is IFWVisualVM)
			{
				var refVisual = refAttachable as IFWVisualVM;

				// The scheduler comes from the attached visual's locator, while StartTimer checks
				// for design mode through this trigger's own ServicesLocator.
				m_refTasksScheduler = refVisual.ServicesLocator.Resolve<IIFWTasksSchedulerService>();

				refVisual.IsVisibleChanged += OnAssociatedVisualIsVisibleChanged;
				refVisual.ActivityNotified += OnAssociatedVisualActivityNotified;

				// A visual that is already visible when attached starts counting at once, without
				// waiting for a visibility change.
				if (refVisual.IsVisible)
				{
					StartTimer();
				}
			}
		}

		protected override void HandleAttachmentDetached(IIFWAttachable refAttachable)
		{
			base.HandleAttachmentDetached(refAttachable);

			if (refAttachable is IFWVisualVM)
			{
				var refVisual = refAttachable as IFWVisualVM;

				refVisual.IsVisibleChanged -= OnAssociatedVisualIsVisibleChanged;
				refVisual.ActivityNotified -= OnAssociatedVisualActivityNotified;

				// Handlers are removed before cancelling, so no late event can schedule a new task
				// after detach.
				StopTimer();
			}
		}
		#endregion

		#region Private Methods

		private void StartTimer()
		{
            // In design mode, or with no runtime service, nothing is scheduled. Because this check
            // returns before StopTimer, any task already pending is left running.
            if (ServicesLocator == null || !ServicesLocator.HasService<IIFWRuntimeService>() || ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                return;
            }

			// if there is already a timer started, we need to stop it first
			StopTimer();

			// A zero or negative timeout disables the trigger, since StopTimer has already cleared
			// the old task. Example: 1.5 seconds becomes 1500 ms. The long cast drops fractions of
			// a millisecond.
			if (TimeoutInSeconds > 0)
			{
				m_refScheduledTriggerTask = new IFWDelegateTask((long)(TimeoutInSeconds * 1000), () => OnTimerElapsed());
				m_refTasksScheduler.AddTask(m_refScheduledTriggerTask);
			}
		}

		private void StopTimer()
		{
			if(m_refScheduledTriggerTask != null)
			{
				m_refTasksScheduler.CancelTask(m_refScheduledTriggerTask.ID);
				m_refScheduledTriggerTask = null;
			}
		}

		private void OnTimerElapsed()
		{
			Trigger(null);
			// Cleared so that the StopTimer inside the StartTimer call below does not try to
			// cancel the task that has just run.
			m_refScheduledTriggerTask = null;

			// Repetition needs all three: RepeatTimer true, still attached to a visual, and that
			// visual visible.
			if (RepeatTimer && AttachedObject is IFWVisualVM && (AttachedObject as IFWVisualVM).IsVisible)
			{
				StartTimer();
			}
		}

		private void OnAssociatedVisualIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			if (args.NewValue)
			{
				StartTimer();
			}
			else
			{
				StopTimer();
			}
		}

		private void OnAssociatedVisualActivityNotified(IFWTreeViewModel source, IFWActivityNotifiedEventArgs refActivityNotifiedEventArgs)
		{
			// Any activity resets the countdown to the full timeout. With 60 seconds, activity at
			// 45 s moves the firing from 60 s to 105 s.
			StartTimer();
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public override void Dispose()
		{
			// The handlers are detached before the timer stops, so a visibility or activity event
			// cannot restart it during disposal.
			if (AttachedObject is IFWVisualVM)
			{
				(AttachedObject as IFWVisualVM).IsVisibleChanged -= OnAssociatedVisualIsVisibleChanged;
				(AttachedObject as IFWVisualVM).ActivityNotified -= OnAssociatedVisualActivityNotified;
			}

			StopTimer();
			// Clearing Model runs HandleModelChanged with a null new value, which skips
			// synchronisation.
			Model = null;
			base.Dispose();
		}
		#endregion

		#region ITriggerVM

		protected override void HandleModelChanged(TriggerModel refOldValue, TriggerModel refNewValue)
		{
			base.HandleModelChanged(refOldValue, refNewValue);

			if (refNewValue != null)
			{
				// TimeoutInSeconds goes through PresentationHelper with the attached composite,
				// while RepeatTimer is copied directly from the model.
				SynchronizeVMFromModel("TimeoutInSeconds");
				SynchronizeVMFromModel("RepeatTimer");
			}
		}

		/// <summary>
		/// Synchronizes the VM from the model.
		/// </summary>
		/// <param name="strModelPropertyNameToSynchronize">The STR model property name to synch.</param>
		public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
		{
			// A model of another type, or an unrecognised property name, leaves the view model
			// unchanged.
			var refModel = Model as InactivityTriggerModel;

			if (refModel == null)
			{ return; }

			switch (strModelPropertyNameToSynchronize)
			{
				case "TimeoutInSeconds":
					PresentationHelper.SetPropertyFromPropertyValueModel(refModel.TimeoutInSeconds, this, "TimeoutInSeconds", AttachedObject as IIFWComposite);
					break;

				case "RepeatTimer":
					RepeatTimer = refModel.RepeatTimer;
					break;
			}
		}
		#endregion
	}
	#endregion
}
