/*
 * Fires a trigger at a fixed interval while the attached visual is visible, ending after
 * NumberOfTicks firings. On attach, if the visual's locator offers a task scheduler, it stores it,
 * subscribes to visibility changes and schedules a delegate task of Interval seconds. Each elapsed
 * task fires the trigger, counts the firing and reschedules until the count reaches NumberOfTicks
 * or the visual is hidden. Cancelling a pending task resets the count, so hiding and showing the
 * visual begins a new run.
 */
#region Using Directives


using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Assets.Attachments;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Visuals.Common;

#endregion

namespace SellaNex.Presentation.Triggers
{
	#region TimerTriggerVM

	public class TimerTriggerVM : AbstractTriggerVM
	{
		#region Fields

		protected IFWDelegateTask m_refScheduledTriggerTask;
		protected IIFWTasksSchedulerService m_refTasksScheduler;
		/// <summary>
		/// Firings in the current run. It is reset when StopTimer cancels a pending task and after
		/// the final firing of a run.
		/// </summary>
		protected int m_nTriggeringTimes;

		#endregion

		#region Interval Property

		/// <summary>
		/// Seconds between firings, default 60. StartTimer multiplies it by 1000 for the task
		/// delay.
		/// </summary>
		protected double m_refInterval = 60;

        public event IFWPropertyChangedEventHandler<double> IntervalChanged;

		public double Interval
		{
			get { return m_refInterval; }
			set
			{
				var refOldValue = m_refInterval;

				if (ValidateIntervalChange(refOldValue, value))
				{
					m_refInterval = value;
					HandleIntervalChanged(refOldValue, m_refInterval);
					NotifyPropertyChanged("Interval");
					RaiseIntervalChanged(refOldValue, m_refInterval);
				}
			}
		}

		protected void RaiseIntervalChanged(double refOldValue, double refNewValue)
		{
			if (IntervalChanged != null)
			{
				IntervalChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateIntervalChange(double refOldValue, double refRequestedValue)
		{
            return !Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}

		protected virtual void HandleIntervalChanged(double refOldValue, double refNewValue)
		{
			// The scheduler check matters: a visual whose locator had no scheduler was never
			// subscribed, and StartTimer would have nothing to schedule on.
			if (m_refTasksScheduler != null && AttachedObject is IFWVisualVM && (AttachedObject as IFWVisualVM).IsVisible)
			{
				StartTimer();
			}
		}
		#endregion

		#region NumberOfTicks Property

		/// <summary>
		/// The default of 1 gives a single firing per run. Changing the value does not restart the
		/// timer; OnTimerElapsed reads it at the next firing.
		/// </summary>
		protected int m_nNumberOfTicks = 1;

		public int NumberOfTicks
		{
			get { return m_nNumberOfTicks; }
			set
			{
				if (m_nNumberOfTicks != value)
				{
					m_nNumberOfTicks = value;
					NotifyPropertyChanged("NumberOfTicks");
				}
			}
		}
		#endregion

		#region Ctors

		public TimerTriggerVM()
		{ }

		public TimerTriggerVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject,
			TimerTriggerModel refModel)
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

				// Without a scheduler the trigger stays inert: there is no subscription and no
				// timer.
				if (refVisual.ServicesLocator.HasService<IIFWTasksSchedulerService>())
				{
					m_refTasksScheduler = refVisual.ServicesLocator.Resolve<IIFWTasksSchedulerService>();

					refVisual.IsVisibleChanged += OnAssociatedVisualIsVisibleChanged;

					if (refVisual.IsVisible)
					{
						StartTimer();
					}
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

				StopTimer();
			}
		}
		#endregion

		#region Private Methods

		private void StartTimer()
		{
            // In design mode, or with no runtime service, nothing is scheduled. Any pending task
            // is left untouched because StopTimer has not run yet.
            if (ServicesLocator == null || !ServicesLocator.HasService<IIFWRuntimeService>() || ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                return;
            }

			// if there is already a timer started, we need to stop it first
			StopTimer();

			// A zero or negative interval schedules nothing. Example: 2.5 seconds becomes a 2500
			// ms delay.
			if (Interval > 0)
			{
				m_refScheduledTriggerTask = new IFWDelegateTask((long)(Interval * 1000), () => OnTimerElapsed());
				m_refTasksScheduler.AddTask(m_refScheduledTriggerTask);
			}
		}

		private void StopTimer()
		{
			if (m_refScheduledTriggerTask != null)
			{
				m_refTasksScheduler.CancelTask(m_refScheduledTriggerTask.ID);
				m_refScheduledTriggerTask = null;
				// Resetting here means any restart of a pending task, such as an Interval change
				// or the visual being shown again, begins a fresh count.
				m_nTriggeringTimes = 0;
			}
		}

		private void OnTimerElapsed()
		{
			Trigger(null);
			// Cleared before StartTimer runs. Its StopTimer then finds no task and keeps
			// m_nTriggeringTimes, so the count carries over to the next firing.
			m_refScheduledTriggerTask = null;
			m_nTriggeringTimes++;

			// Example: with NumberOfTicks 3, firings one and two reschedule and the third ends the
			// run; with short.MaxValue it never ends. A hidden visual ends the run.
			if ((m_nTriggeringTimes < NumberOfTicks || NumberOfTicks == short.MaxValue) && AttachedObject is IFWVisualVM && (AttachedObject as IFWVisualVM).IsVisible)
			{
				StartTimer();
				return;
			}

			// The run has ended, by tick limit or hidden visual, so the next run starts counting
			// from zero.
			m_nTriggeringTimes = 0;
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
		#endregion

		#region Dispose

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public override void Dispose()
		{
			if (AttachedObject is IFWVisualVM)
			{
				(AttachedObject as IFWVisualVM).IsVisibleChanged -= OnAssociatedVisualIsVisibleChanged;
			}

			StopTimer();

			Model = null;
			m_refScheduledTriggerTask = null;

			base.Dispose();
		}
		#endregion

		#region ITriggerVM

		protected override void HandleModelChanged(TriggerModel refOldValue, TriggerModel refNewValue)
		{
			base.HandleModelChanged(refOldValue, refNewValue);

			if (refNewValue != null)
			{
				// Interval goes through PresentationHelper with the attached composite, while
				// NumberOfTicks is copied directly.
				SynchronizeVMFromModel("Interval");
				SynchronizeVMFromModel("NumberOfTicks");
			}
		}

		/// <summary>
		/// Synchronizes the VM from the model.
		/// </summary>
		/// <param name="strModelPropertyNameToSynchronize">The STR model property name to synch.</param>
		public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
		{
			// A model of another type, or an unrecognised property name, changes nothing.
			var refModel = Model as TimerTriggerModel;

			if (refModel == null)
			{ return; }

			switch (strModelPropertyNameToSynchronize)
			{
				case "Interval":
					PresentationHelper.SetPropertyFromPropertyValueModel(refModel.Interval, this, "Interval", AttachedObject as IIFWComposite);
					break;

				case "NumberOfTicks":
					NumberOfTicks = refModel.NumberOfTicks;
					break;
			}
		}
		#endregion
	}
	#endregion
}
