using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
	/// <summary>
	/// This class contains infos inherited of EditionOverlayInfos and more
	/// </summary>
    public abstract class AnimationEditionOverlayInfos : IFWTreeViewModel
    {
        #region Properties

		/// <summary>
		/// Command to stop the edition
		/// </summary>
		public IFWDelegateCommand StopEdition { get; protected set; }
        
		#endregion


		#region Events

		/// <summary>
		/// Event raised when a stop edition is requested
		/// </summary>
		public event EventHandler RequestStopEdition;

		/// <summary>
		/// Raise instance's RequestStopEdition event
		/// </summary>
		protected void RaiseRequestStopEdition()
		{
			// The null check keeps raising the event from throwing when no listener is attached.
			if (RequestStopEdition != null)
			{
				RequestStopEdition(this, new EventArgs());
			}
		}

		#endregion


		#region Initializers
		
		/// <summary>
		/// Initialize the members for this class and its parent
		/// </summary>
		public AnimationEditionOverlayInfos()
		{
			// The command has no can-execute check here, so it is always enabled and only raises
			// RequestStopEdition.
			StopEdition = new IFWDelegateCommand(ExecuteStopEdition);
		}

		#endregion


		#region Commands management

		/// <summary>
		/// Execute the StopEdition command
		/// </summary>
		/// <param name="ojParam">Optionnal parameter</param>
		public void ExecuteStopEdition(Object ojParam)
		{
			// The parameter is ignored; stopping is left entirely to whatever handles
			// RequestStopEdition.
			RaiseRequestStopEdition();
		}

		#endregion
	}
}
