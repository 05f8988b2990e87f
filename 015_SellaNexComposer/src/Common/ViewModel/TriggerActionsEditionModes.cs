using System;

using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.ViewModel {
	/// <summary>
	/// Defines TriggerAction panel edition mode.
	/// </summary>
    public enum TriggerActionsEditionModes {
		/// <summary>
		/// Edition of a Trigger
		/// </summary>
		eEditTrigger,

		/// <summary>
		/// Edition of an Action
		/// </summary>
		eEditAction	
	}
}
