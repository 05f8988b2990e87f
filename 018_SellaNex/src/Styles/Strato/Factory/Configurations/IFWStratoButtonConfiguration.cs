using System.Windows.Media;
using SellaNex.Maths;

namespace SellaNex.Styles.Strato.Factory.Configurations
{
	/// <summary>
	/// Look of a Strato button; presets are shared between buttons whose configurations compare
	/// identical through AreIdentical.
	/// </summary>
	public class IFWStratoButtonConfiguration
	{
		/// <summary>
		/// Width of the widget
		/// </summary>
		public double Width { get; set; }

		/// <summary>
		/// Height of the widget
		/// </summary>
		public double Height { get; set; }
		/// <summary>
		/// Is the grey border of the widget visible ?
		/// </summary>
		public bool IsBorderVisible { get; set; }
		/// <summary>
		/// Is the first volume (colored flat button) visible ?
		/// </summary>
		public bool IsVolume1Visible { get; set; }
		/// <summary>
		/// Is the second volume (lower button's volume) visible ?
		/// </summary>
		public bool IsVolume2Visible { get; set; }
		/// <summary>
		/// Color of the first volume
		/// </summary>
		public Color WidgetColor { get; set; }
		/// <summary>
		/// Color of the grey border color
		/// </summary>
		public Color BorderColor { get; set; }
		/// <summary>
		/// Corner radius of the button
		/// </summary>
		public double CornerRadius { get; set; }
		/// <summary>
		/// Color of the veil filling when the button is pressed
		/// </summary>
		public Color PressedVeilColor { get; set; }

		/// <summary>
		/// Check reliability of this configuration against another
		/// </summary>
		/// <param name="obj"> The configuration with whom to check compatibility </param>
		/// <returns> True if compatible </returns>
		public virtual bool AreIdentical(object obj)
		{
			// Any object that is not a button configuration, including null, is never identical.
			if (obj is IFWStratoButtonConfiguration)
			{
				var refConfig = obj as IFWStratoButtonConfiguration;
				// Width and height match within 1.0 and colours must match exactly, so
				// configurations differing by under a unit share one rendered preset. CornerRadius
				// uses the helper's default tolerance.
				if (IFWMathHelper.Equal(Width, refConfig.Width, 1.0) && IFWMathHelper.Equal(Height, refConfig.Height, 1.0) && (IsBorderVisible == refConfig.IsBorderVisible) && (IsVolume1Visible == refConfig.IsVolume1Visible) && (IsVolume2Visible == refConfig.IsVolume2Visible) && WidgetColor.Equals(refConfig.WidgetColor) && BorderColor.Equals(refConfig.BorderColor) && PressedVeilColor.Equals(refConfig.PressedVeilColor) && IFWMathHelper.Equal(CornerRadius, refConfig.CornerRadius))
					return true;
				else
					return false;
			}
			else
				return false;
		}
	}
}
