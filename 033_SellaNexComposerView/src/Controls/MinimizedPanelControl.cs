/*
 * Mirrors the Panel dependency property into Content. Each change of Panel goes through the static
 * callback into the virtual OnPanelChanged, and by default that method shows the new panel as the
 * control's content.
 */
using SellaNex.Composer.Common.Workspace.Panels;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.View.Controls
{
	public class MinimizedPanelControl : ContentControl
	{
		#region Panel

		public IPanel Panel
		{
			get { return (IPanel)GetValue(PanelProperty); }
			set { SetValue(PanelProperty, value); }
		}

		public static readonly DependencyProperty PanelProperty =
			DependencyProperty.Register("Panel", typeof(IPanel), typeof(MinimizedPanelControl),
				new FrameworkPropertyMetadata(
					null,
					OnPanelChanged
				)
			);

		private static void OnPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var minimizedPanelControl = (MinimizedPanelControl)d;

			var oldPanel = (IPanel)e.OldValue;
			// At callback time the property already holds the new value, so this read equals
			// e.NewValue.
			var newPanel = minimizedPanelControl.Panel;

			minimizedPanelControl.OnPanelChanged(oldPanel, newPanel);
		}

		/// <summary>
		/// Derived classes can override this to react to the old panel; the base version ignores
		/// it.
		/// </summary>
		protected virtual void OnPanelChanged(IPanel oldPanel, IPanel newPanel)
		{
			Content = newPanel;
		}

		#endregion
	}
}
