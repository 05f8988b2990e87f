/*
 * Repeat button that, when it captures a touch, first raises the StopFlicking container command
 * from itself and then runs the base capture handling.
 */
using System.Windows;
using System.Windows.Input;
using SellaNex.Commands;
using Microsoft.Surface.Presentation.Controls.Primitives;

namespace SellaNex.Controls.Common.Primitives
{
	public class IFWRepeatButton : SurfaceRepeatButton
	{

		#region Constructor

		static IFWRepeatButton()
		{
			var type = typeof(IFWRepeatButton);
			DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
		}

	    #endregion

        protected override void OnGotTouchCapture(TouchEventArgs e)
	    {
	        // Raised before the base call, so flicking stops before the button starts repeating.
	        IFWCommandHelper.RaiseCommand(IFWContainerCommands.StopFlicking, null, this, null);
	        base.OnGotTouchCapture(e);
	    }

	}
}
