using System.Windows.Input;
using System.Windows;
using SellaNex.Composer.Extensibility;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Threading;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extensibility
{
	/// <summary>
	/// This interface provides informations about custom shortcuts registered
    /// between presentation model part and composer.
	/// </summary>
	public interface IKeyShortCutService: IIFWService
	{

		#region Properties

		#region FocusedPanel (object)

		/// <summary>
        /// Gets or sets the specific panel where shortcut will be or not available
		/// </summary>
		/// <value></value>
		object FocusedPanel
		{
			// Panel that shortcuts registered with a specific panel are tied to.
			get;
			// Set as focus moves between panels so panel-specific shortcuts apply only while their
			// panel has focus.
			set;
		}

		#endregion

        #endregion

		#region IKeyShortCutService Members

		/// <summary>
		/// Registers the key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="modifier">The modifier.</param>
		/// <param name="command">The command.</param>
		/// <param name="specificPanel">The specific panel.</param>
		void RegisterKey(Key key, ModifierKeys modifier, System.Windows.Input.ICommand command, object specificPanel = null);

		/// <summary>
		/// Registers the key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="command">The command.</param>
		/// <param name="specificPanel">The specific panel.</param>
		void RegisterKey(Key key, System.Windows.Input.ICommand command, object specificPanel = null);
		
		/// <summary>
		/// Registers the frame work element.
		/// </summary>
		/// <param name="elt">The elt.</param>
		void RegisterFrameworkElement(FrameworkElement elt);
		
		/// <summary>
		/// Un registers the frame work element.
		/// </summary>
		/// <param name="elt">The elt.</param>
		void UnRegisterFrameworkElement(FrameworkElement elt);

		/// <summary>
		/// Raises the command from key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="modifier">The modifier.</param>
		void RaiseCommandFromKey(Key key, ModifierKeys modifier);
		
		/// <summary>
		/// Determines whether this instance [can execute command from key] the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="modifier">The modifier.</param>
		/// <returns>
		/// 	<c>true</c> if this instance [can execute command from key] the specified key; otherwise, <c>false</c>.
		/// </returns>
		bool CanExecuteCommandFromKey(Key key, ModifierKeys modifier);

        #endregion

        /// <summary>
        /// Gets a command that simulates a keyboard combination press.
        /// </summary>
        /// <param name="key">the keyboard combination's key</param>
        /// <param name="modifiers">the keyboard combination's modifiers</param>
        /// <returns>the command</returns>
        IFWDelegateCommand GetSimulateShortcutCommand(Key key, ModifierKeys modifiers);
    }
}
