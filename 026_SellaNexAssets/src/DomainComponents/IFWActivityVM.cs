using System.ComponentModel;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.DomainComponents
{
	/// <summary>
	/// Abstract activity domain component view model.
	/// </summary>
	[IFWViewModelInterface(Description = "IFWActivityVM", IsGenerated = true)]
	public class IFWActivityVM : IFWDomainComponentVM, IIFWActivityContract
	{
		#region Members

		protected IFWActivityStates m_eActivityStates;

		#endregion

		#region Properties
		
		/// <summary>
		/// Activity state.
		/// </summary>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Activity state", IsBrowsable = false, Description = "State of the activity")]
		public IFWActivityStates ActivityState
		{
			get { return m_eActivityStates; }
			set
			{
				// The old state is captured before the field changes so the handler sees both
				// values.
				IFWActivityStates eOldValue = m_eActivityStates;

				// Assigning the current state again does nothing: no handler, no notification and
				// no tree event.
				if (m_eActivityStates != value)
				{
					m_eActivityStates = value;

					// Order matters: subclasses react first, then bindings are notified, then the
					// tree event is raised, so listeners see the already updated state.
					HandleActivityStateChanged(eOldValue, m_eActivityStates);

					NotifyPropertyChanged("ActivityState");

					// Only Running and Stopped raise tree events; any other state changes silently
					// apart from the property notification.
					if (ActivityState == IFWActivityStates.Running)
					{
						RaiseActivityStarted();
					}
					else if (ActivityState == IFWActivityStates.Stopped)
					{
						RaiseActivityStopped();
					}
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Activity started.
		/// </summary>
		public static IFWTreeEvent ActivityStartedTreeEvent = new IFWTreeEvent(
			"ActivityStarted", IFWRoutingMode.Cascading);

		/// <summary>
		/// Activity started.
		/// </summary>
		[IFWViewModelInterfaceEvent]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
		public event IFWTreeEventHandler ActivityStarted
		{
			add { AddTreeEventHandler(ActivityStartedTreeEvent, value); }
			remove { RemoveTreeEventHandler(ActivityStartedTreeEvent, value); }
		}

		/// <summary>
		/// Raise ActivityStarted event.
		/// </summary>
		protected void RaiseActivityStarted()
		{
			// The event tunnels down from this activity through its tree, as set when the tree
			// event was created.
			RaiseEvent(new IFWTreeEventArgs(ActivityStartedTreeEvent, this));
		}

		/// <summary>
		/// Activity stopped.
		/// </summary>
		public static IFWTreeEvent ActivityStoppedTreeEvent = new IFWTreeEvent(
			"ActivityStopped", IFWRoutingMode.Cascading);

		/// <summary>
		/// Activity stopped.
		/// </summary>
		[IFWViewModelInterfaceEvent]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
		public event IFWTreeEventHandler ActivityStopped
		{
			add { AddTreeEventHandler(ActivityStoppedTreeEvent, value); }
			remove { RemoveTreeEventHandler(ActivityStoppedTreeEvent, value); }
		}

		/// <summary>
		/// Raise ActivityStopped event.
		/// </summary>
		protected void RaiseActivityStopped()
		{
			RaiseEvent(new IFWTreeEventArgs(ActivityStoppedTreeEvent, this));
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// Start the activity.
		/// </summary>
		[IFWViewModelInterfaceMethod(Description = "Starts the activity.")]
		public virtual void Start()
		{
			// Calling Start on an activity that is already running raises nothing, because the
			// setter ignores unchanged values.
			ActivityState = IFWActivityStates.Running;
		}

		/// <summary>
		/// Stop the activity.
		/// </summary>
		[IFWViewModelInterfaceMethod(Description = "Stops the activity.")]
		public virtual void Stop()
		{
			ActivityState = IFWActivityStates.Stopped;
		}

		/// <summary>
		/// Occurs when the activity state changes.
		/// </summary>
		/// <param name="eOldValue">The old activity state.</param>
		/// <param name="eNewValue">The new activity state.</param>
		protected virtual void HandleActivityStateChanged(IFWActivityStates eOldValue, IFWActivityStates eNewValue)
		{
		}

		#endregion
	}
}
