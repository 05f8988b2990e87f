/*
 * Fires a trigger when the attached visual reports activity, throttled so firings are at least
 * DelayInSeconds apart. It subscribes to the visual's ActivityNotified event on attach and
 * unsubscribes on detach or dispose. Each notification compares the current time with the last
 * firing and fires only if enough time has passed. No task is scheduled; the throttle rests only
 * on the stored timestamp.
 */
#region Using Directives

using System;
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

	#region UserActivityTriggerVM

	public class UserActivityTriggerVM : AbstractTriggerVM
	{
		#region Fields

		/// <summary>
		/// Time of the last firing. Its default of DateTime.MinValue makes the gap huge, so the
		/// first notification always fires.
		/// </summary>
		protected DateTime m_refLastEventDate;

		#endregion

		#region Overriden Methods from TriggerVM

		protected override void HandleModelChanged(TriggerModel refOldValue, TriggerModel refNewValue)
		{
			base.HandleModelChanged(refOldValue, refNewValue);

			if (refNewValue != null)
			{
				// DelayInSeconds is the only model value this trigger copies.
				SynchronizeVMFromModel("DelayInSeconds");
			}
		}

		#endregion

		#region DelayInSeconds Property

		/// <summary>
		/// Minimum seconds between firings, default 10.
		/// </summary>
		protected double m_refDelayInSeconds = 10;

        public event IFWPropertyChangedEventHandler<double> DelayInSecondsChanged;

		public double DelayInSeconds
		{
			get { return m_refDelayInSeconds; }
			set
			{
				var refOldValue = m_refDelayInSeconds;

				if (ValidateDelayInSecondsChange(refOldValue, value))
				{
					m_refDelayInSeconds = value;
					HandleDelayInSecondsChanged(refOldValue, m_refDelayInSeconds);
					NotifyPropertyChanged("DelayInSeconds");
					RaiseDelayInSecondsChanged(refOldValue, m_refDelayInSeconds);
				}
			}
		}

		protected void RaiseDelayInSecondsChanged(double refOldValue, double refNewValue)
		{
			if (DelayInSecondsChanged != null)
			{
				DelayInSecondsChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateDelayInSecondsChange(double refOldValue, double refRequestedValue)
		{
		    // A value that IFWMathHelper.Equal treats as equal to the current one is rejected, so
		    // no notifications are raised for it.
		    return !Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}

		/// <summary>
		/// Nothing to restart here, because the handler reads DelayInSeconds on each notification,
		/// so a new value applies to the next one.
		/// </summary>
		protected virtual void HandleDelayInSecondsChanged(double refOldValue, double refNewValue)
		{ }
		#endregion

		#region Ctors

		public UserActivityTriggerVM()
		{ }

		public UserActivityTriggerVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, TriggerModel refModel)
			: base(refServicesLocator, refAttachedObject, refModel)
		{ }

		#endregion

		#region Interface ITriggerVM Implementation

		/// <summary>
		/// Synchronizes the VM from the model.
		/// </summary>
		/// <param name="strModelPropertyNameToSynchronize">The STR model property name to synch.</param>
		public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
		{
			// A model of another type, or an unrecognised property name, leaves the delay
			// unchanged.
			var refModel = Model as UserActivityTriggerModel;

			if (refModel == null)
			{ return; }

			switch (strModelPropertyNameToSynchronize)
			{
				case "DelayInSeconds":
					PresentationHelper.SetPropertyFromPropertyValueModel(refModel.DelayInSeconds, this, "DelayInSeconds", AttachedObject as IIFWComposite);
					break;
			}
		}
		#endregion

		#region Implementation of AbstractAttachmentVM

		protected override void HandleAttachmentAttached(IIFWAttachable refAttachable)
		{
			base.HandleAttachmentAttached(refAttachable);

			if (refAttachable is IFWVisualVM)
			{
				var refVisual = refAttachable as IFWVisualVM;

				refVisual.ActivityNotified += OnAssociatedVisualActivityNotified;
			}
		}

		protected override void HandleAttachmentDetached(IIFWAttachable refAttachable)
		{
			base.HandleAttachmentDetached(refAttachable);

			if (refAttachable is IFWVisualVM)
			{
				var refVisual = refAttachable as IFWVisualVM;

				refVisual.ActivityNotified -= OnAssociatedVisualActivityNotified;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Called when [associated visual activity notified].
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="refActivityNotifiedEventArgs">The ref activity notified event args.</param>
		private void OnAssociatedVisualActivityNotified(IFWTreeViewModel source, IFWActivityNotifiedEventArgs refActivityNotifiedEventArgs)
        {
			// Local wall-clock time, so a system clock change can lengthen or shorten the measured
			// gap.
			var refActivityNotificationCurrentTime = DateTime.Now;

			// A zero or negative delay turns off throttling, and every notification fires.
			if (DelayInSeconds > 0)
			{
				// Example with a 10 second delay and the last firing at t=100 s: a notification at
				// t=104 gives a gap of 4, which is under 10, so it is dropped. One at t=111 fires.
				// Dropped notifications do not move the timestamp.
				if ((refActivityNotificationCurrentTime - m_refLastEventDate).TotalSeconds < DelayInSeconds)
				{
					return;
				}
			}

			// The timestamp is stored before Trigger runs, so any activity raised during the
			// firing is measured against this firing.
			m_refLastEventDate = refActivityNotificationCurrentTime;
            Trigger(null);
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public override void Dispose()
		{		
			// The handler is removed first so no notification can fire the trigger while its model
			// is being cleared.
			if (AttachedObject is IFWVisualVM)
			{
				(AttachedObject as IFWVisualVM).ActivityNotified -= OnAssociatedVisualActivityNotified;
			}

			// Clearing Model runs HandleModelChanged with null, which skips synchronisation.
			Model = null;
			base.Dispose();
		}
		#endregion
	}
	#endregion
}
