/*
 * Routed event arguments carrying a storyboard player's previous and new state, which cannot be
 * changed after construction. The parameterless constructor leaves the defaults Stopped to
 * Playing, and the copy constructor used by Clone copies only the two states.
 */
using System.Windows;
using SellaNex.Common;

namespace SellaNex.Controls.Advanced.Events
{
	public class IFWXamlStoryboardPlayerStateChangedRoutedEventArgs : RoutedEventArgs
	{
		#region Properties
		public IFWXamlStoryboardPlayerState OldState
		{
			get
			{
				return m_eOldState;
			}
		}

		public IFWXamlStoryboardPlayerState NewState
		{
			get
			{
				return m_eNewState;
			}
		}
		#endregion

		#region Members
		protected IFWXamlStoryboardPlayerState m_eOldState = IFWXamlStoryboardPlayerState.Stopped;
		protected IFWXamlStoryboardPlayerState m_eNewState = IFWXamlStoryboardPlayerState.Playing;
		#endregion

		#region Constructors
		/// <summary>
		/// No constructor sets RoutedEvent or Source, so the raiser must assign RoutedEvent before
		/// raising these args.
		/// </summary>
		public IFWXamlStoryboardPlayerStateChangedRoutedEventArgs()
		{ }

		public IFWXamlStoryboardPlayerStateChangedRoutedEventArgs(IFWXamlStoryboardPlayerState eOldState,
			IFWXamlStoryboardPlayerState eNewState)
		{
			m_eOldState = eOldState;
			m_eNewState = eNewState;
		}

		public IFWXamlStoryboardPlayerStateChangedRoutedEventArgs(IFWXamlStoryboardPlayerStateChangedRoutedEventArgs refEventArgs)
		{
			// refEventArgs must not be null, since its properties are read directly.
			m_eOldState = refEventArgs.OldState;
			m_eNewState = refEventArgs.NewState;
		}

		private IFWXamlStoryboardPlayerStateChangedRoutedEventArgs Clone()
		{
			return new IFWXamlStoryboardPlayerStateChangedRoutedEventArgs(this);
		}
		#endregion
	}
}
