using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Contracts.Services {
	#region interface IExtensionCommandService
	/// <summary>
	/// Service which allow one plugin to expose a command which can be used by other external object (like View).
	/// </summary>
	public interface IExtensionCommandService : IIFWService {
		/// <summary>
		/// Expose a command with a given name
		/// </summary>
		/// <param name="strName">Name of the command, which will be used by external object to retreive it.</param>
		/// <param name="refCommandToBeAdded">Command contained by this extension command service.</param>
		void AddCommand(string strName, IFWDelegateCommand refCommandToBeAdded);
		
		/// <summary>
		/// Gets a command that another object, presumably a plugin, has exposed.
		/// </summary>
		/// <param name="strName">Name of the requested command in the extension command service.</param>
		/// <returns>Requested command or nul if there is none.</returns>
		IFWDelegateCommand GetCommand(string strName);
		

		/// <summary>
		/// Raised each time a command is added through AddCommand.
		/// </summary>
		event EventHandler<CommandEventArgs> CommandAdded;

	}
	#endregion
}
