using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SellaNex.Composer.View.Controls
{
	/// <summary>
	/// Represents a combo box used as a Tool in the toolbar
	/// </summary>
	public class ToolComboBox : ComboBox
	{
		private Boolean bIgnoreFirstMouseEvent = true;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ToolComboBox()
			: base()
		{
			this.DropDownOpened += OnDropDownOpened;
			this.DropDownClosed += OnDropDownClosed;
		}

		/// <summary>
		/// Called when drop down opened
		/// </summary>
		private void OnDropDownOpened(object sender, EventArgs e)
		{
			// Reset on every opening, since the mouse-up ending the opening click must not close
			// the list.
			bIgnoreFirstMouseEvent = true;
			if (Application.Current != null && Application.Current.MainWindow != null)
			{
				// Registered with handledEventsToo so mouse-ups that other controls handled still
				// count.
				Application.Current.MainWindow.AddHandler(UIElement.MouseLeftButtonUpEvent,
														   new MouseButtonEventHandler(OnApplicationMouseUp), true);
			}
		}

		/// <summary>
		/// Called when drop down closed
		/// </summary>
        private void OnDropDownClosed(object sender, EventArgs e)
		{
            if (Application.Current != null && Application.Current.MainWindow != null)
			{
				// A new delegate of the same target and method matches the one added, so it is
				// removed.
				Application.Current.MainWindow.RemoveHandler(UIElement.MouseLeftButtonUpEvent,
														   new MouseButtonEventHandler(OnApplicationMouseUp));
			}
		}

		/// <summary>
		/// Called when application mouse button is up
		/// </summary>
		private void OnApplicationMouseUp(object sender, MouseButtonEventArgs e)
		{
			// The first mouse-up after opening only clears the flag; the next one closes the
			// drop-down.
			if (!bIgnoreFirstMouseEvent) 
            {   // Make sure to close the drop down box only at the second click
                this.IsDropDownOpen = false;
			}
			else
			{
				bIgnoreFirstMouseEvent = false;
			}
		}
	}
}
