/*
 * Panel item exposing three settable delegate commands, one each for click, double-click and
 * right-click.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.Workspace.Panels {
	public interface IMouseListenerPanelItemVM : IPanelItemVM {
		IFWDelegateCommand DoubleClickedCommand {
			get;
			set;
		}

		IFWDelegateCommand ClickedCommand {
			get;
			set;
		}

		IFWDelegateCommand RightClickedCommand {
			get;
			set;
		}
	}
}
