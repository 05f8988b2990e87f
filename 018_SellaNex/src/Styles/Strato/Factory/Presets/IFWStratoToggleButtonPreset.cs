using SellaNex.Styles.Strato.Factory.Configurations;
using System.Windows.Media.Imaging;

namespace SellaNex.Styles.Strato.Factory.Presets
{
	/// <summary>
	/// Eight images of one toggle look, by checked state, pressed state and plane. Configuration is
	/// typed as the base class although the factory stores a toggle configuration in it, so callers
	/// needing arrow or checked settings must cast.
	/// </summary>
	public class IFWStratoToggleButtonPreset : IFWStratoPreset
	{
		/// <summary>
		/// Strato preset's configuration
		/// </summary>
		public IFWStratoButtonConfiguration Configuration { get; protected set; }
		/// <summary>
		/// Strato preset's front image unchecked in 'Normal' state
		/// </summary>
		public BitmapSource NormalUncheckedFrontImage { get; protected set; }
		/// <summary>
		/// Strato preset's front image unchecked in 'Pressed' state
		/// </summary>
		public BitmapSource PressedUncheckedFrontImage { get; protected set; }
		/// <summary>
		/// Strato preset's back image unchecked in 'Normal' state
		/// </summary>
		public BitmapSource NormalUncheckedBackImage { get; protected set; }
		/// <summary>
		/// Strato preset's back image unchecked in 'Pressed' state
		/// </summary>
		public BitmapSource PressedUncheckedBackImage { get; protected set; }
		/// <summary>
		/// Strato preset's front image checked in 'Normal' state
		/// </summary>
		public BitmapSource NormalCheckedFrontImage { get; protected set; }
		/// <summary>
		/// Strato preset's front image checked in 'Pressed' state
		/// </summary>
		public BitmapSource PressedCheckedFrontImage { get; protected set; }
		/// <summary>
		/// Strato preset's back image checked in 'Normal' state
		/// </summary>
		public BitmapSource NormalCheckedBackImage { get; protected set; }
		/// <summary>
		/// Strato preset's back image checked in 'Pressed' state
		/// </summary>
		public BitmapSource PressedCheckedBackImage { get; protected set; }

		/// <summary>
		/// Images are stored as given and any may be null, either because rendering failed or
		/// because the renderer skipped an unchanging plane.
		/// </summary>
		public IFWStratoToggleButtonPreset(IFWStratoButtonConfiguration refStratoButtonConfiguration, BitmapSource refNormalUncheckedFrontImage, BitmapSource refPressedUncheckedFrontImage, BitmapSource refNormalUncheckedBackImage, BitmapSource refPressedUncheckedBackImage, BitmapSource refNormalCheckedFrontImage, BitmapSource refPressedCheckedFrontImage, BitmapSource refNormalCheckedBackImage, BitmapSource refPressedCheckedBackImage)
		{
			Configuration = refStratoButtonConfiguration;
			NormalUncheckedFrontImage = refNormalUncheckedFrontImage;
			PressedUncheckedFrontImage = refPressedUncheckedFrontImage;
			NormalUncheckedBackImage = refNormalUncheckedBackImage;
			PressedUncheckedBackImage = refPressedUncheckedBackImage;
			NormalCheckedFrontImage = refNormalCheckedFrontImage;
			PressedCheckedFrontImage = refPressedCheckedFrontImage;
			NormalCheckedBackImage = refNormalCheckedBackImage;
			PressedCheckedBackImage = refPressedCheckedBackImage;
		}
	}
}
