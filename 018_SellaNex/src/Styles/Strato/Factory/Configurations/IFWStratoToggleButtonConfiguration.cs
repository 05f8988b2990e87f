using System.Windows.Controls;
using System.Windows.Media;

namespace SellaNex.Styles.Strato.Factory.Configurations
{
	/// <summary>
	/// Toggle look; adds arrow and checked-veil settings to the base button look.
	/// </summary>
	public class IFWStratoToggleButtonConfiguration : IFWStratoButtonConfiguration
	{
		/// <summary>
		/// Is the arrow visible ?
		/// </summary>
		public bool IsArrowVisible { get; set; }
		/// <summary>
		/// Direction of the arrow
		/// </summary>
		public Dock ArrowDirection { get; set; }
		/// <summary>
		/// Color of the veil if the button is checked
		/// </summary>
		public Color CheckedVeilColor { get; set; }

		/// <summary>
		/// Check reliability of this configuration against another
		/// </summary>
		/// <param name="obj"> The configuration with whom to check compatibility </param>
		/// <returns> True if compatible </returns>
		public override bool AreIdentical(object obj)
		{
			// The type test keeps a toggle preset from matching a plain button configuration
			// passed in.
			if (obj is IFWStratoToggleButtonConfiguration)
			{
				var refConfig = obj as IFWStratoToggleButtonConfiguration;
				// Base comparison runs first so size, colours and visibility flags must also
				// match; a plain button configuration never matches a toggle one.
				if (base.AreIdentical(obj) && (IsArrowVisible == refConfig.IsArrowVisible) && (ArrowDirection == refConfig.ArrowDirection) && CheckedVeilColor.Equals(refConfig.CheckedVeilColor))
					return true;
				else
					return false;
			}
			else
				return false;
		}
	}
}
