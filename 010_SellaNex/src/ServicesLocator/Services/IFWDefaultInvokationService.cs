using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.ServicesLocator.Services
{
	/// <summary>
	/// Default implementation of a Invokation Service providing the basic
	/// functions without particular performance optimization.
	/// </summary>
	public class IFWDefaultInvokationService : IIFWInvokationService
	{
		#region IIFWInvokationService Members
		/// <summary>
		/// Invoke an action on the main-thread.
		/// </summary>
		/// <param name="actAction">The action to invoke on the main-thread</param>
		public void InvokeOnMainThread(Action actAction)
		{
			// Runs the action synchronously on the calling thread. No thread switch is made.
			actAction();
		}

		/// <summary>
		/// Invoke an action on the main-thread with a specified invokation priority.
		/// </summary>
		/// <param name="actAction">The action to invoke on the main-thread</param>
		/// <param name="ePriority">The desired priority</param>
		public void InvokeOnMainThread(Action actAction, IFWInvokationPriorities ePriority)
		{
			// The priority is ignored, and the call behaves the same as the overload above.
			actAction();
		}

		/// <summary>
		/// Register an action to be called at rendering time of the current frame
		/// This action will only be called once (unregisteration is automatic).
		/// </summary>
		/// <param name="actAction">The action to invoke on the main-thread at rendering time</param>
		public void RegisterRenderingTimeAction(Predicate<object> actAction)
		{
			// Any caller of rendering time actions gets NotImplementedException from this service.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Remove a rendering time action from the fait.
		/// </summary>
		/// <param name="actAction">The action to remove from the invokation list</param>
		public void UnregisterRenderingTimeAction(Predicate<object> actAction)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Holds no resources, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
		#endregion
	}
}
