using SellaNex.Styles.Strato.Factory.Configurations;
using System.Windows.Media.Imaging;

namespace SellaNex.Styles.Strato.Factory.Presets
{
	/// <summary>
	/// Four images of one button look, by state and plane. NormalFrontImage is always null because
	/// the renderer skips that bitmap, so callers must allow for it.
	/// </summary>
	public class IFWStratoButtonPreset : IFWStratoPreset
	{
		/// <summary>
		/// Preset's configuration
		/// </summary>
		public IFWStratoButtonConfiguration Configuration { get; protected set; }
		/// <summary>
		/// //Strato button preset's front image in 'Normal' state
		/// </summary>
		public BitmapSource NormalFrontImage { get; protected set; }
		/// <summary>
		/// //Strato button preset's front image in 'Pressed' state
		/// </summary>
		public BitmapSource PressedFrontImage { get; protected set; }
		/// <summary>
		/// //Strato button preset's back image in 'Normal' state
		/// </summary>
		public BitmapSource NormalBackImage { get; protected set; }
		/// <summary>
		/// //Strato button preset's back image in 'Pressed' state
		/// </summary>
		public BitmapSource PressedBackImage { get; protected set; }

		/// <summary>
		/// Images are stored as given; any of them may be null when rendering failed or the bitmap
		/// was skipped.
		/// </summary>
		public IFWStratoButtonPreset(IFWStratoButtonConfiguration refStratoButtonConfiguration, BitmapSource refNormalFrontImage, BitmapSource refPressedFrontImage, BitmapSource refNormalBackImage, BitmapSource refPressedBackImage)
		{
			Configuration = refStratoButtonConfiguration;
			NormalFrontImage = refNormalFrontImage;
			PressedFrontImage = refPressedFrontImage;
			NormalBackImage = refNormalBackImage;
			PressedBackImage = refPressedBackImage;
		}
	}
}
