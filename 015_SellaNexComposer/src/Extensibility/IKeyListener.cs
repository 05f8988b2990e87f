using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Input;

namespace SellaNex.Composer.Extensibility
{
	/// <summary>
	/// Interface to register a key listener to the service KeyShortCut 
	/// </summary>
	public interface IKeyListener
	{
		/// <summary>
		/// Handles the key pressed.
		/// </summary>
		/// <param name="refKey">The ref key.</param>
		void HandleKeyPressed(Key refKey);
		
		/// <summary>
		/// Handles the key released.
		/// </summary>
		/// <param name="refKey">The ref key.</param>
		void HandleKeyReleased(Key refKey);
	}
}
