/*
 * Turns a button configuration into frozen bitmaps by drawing one shared, static instance of this
 * control. Render asks RenderState for four state/plane pairs and stores them in a preset.
 * RenderState skips unneeded pairs and locks the shared instance. It then sets the configuration
 * as DataContext and picks the state and plane. Next it copies colours, radii and visibilities
 * onto named elements and fits the size inside 500 by 500. Last it lays the control out and draws
 * it into a RenderTargetBitmap. Any exception is logged, and that bitmap comes back as null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Styles.Strato.Factory.Configurations;
using SellaNex.Styles.Strato.Factory.Presets;
using SellaNex.Maths;

namespace SellaNex.Styles.Strato.Factory.Renderers
{
	/// <summary>
	/// Interaction logic for IFWStratoButtonRenderer.xaml
	/// </summary>
	public partial class IFWStratoButtonRenderer : UserControl
	{
		/// <summary>
		/// This one instance is reused and changed by every render, so each call must set every
		/// property it depends on.
		/// </summary>
		protected static IFWStratoButtonRenderer s_refRenderer;

		static IFWStratoButtonRenderer()
		{
			s_refRenderer = new IFWStratoButtonRenderer();
		}
		public IFWStratoButtonRenderer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Any name other than "Normal" or "Pressed" leaves the veil as the previous render set it.
		/// </summary>
		protected void SetStateProperties(string strStateName)
		{
			switch (strStateName)
			{
				case "Normal":
					{
						VoilePressed.Visibility = Visibility.Collapsed;
						LayoutRoot.Opacity = 1;
						break;
					}
				case "Pressed":
					{
						VoilePressed.Visibility = Visibility.Visible;
						LayoutRoot.Opacity = 1;
						break;
					}
				default:
					break;
			}
		}

		public static IFWStratoButtonPreset Render(IFWStratoButtonConfiguration refConfiguration)
		{
			var refPreset = new IFWStratoButtonPreset(
				refConfiguration,
				RenderState(refConfiguration, "Normal", "Front"),
				RenderState(refConfiguration, "Pressed", "Front"),
				RenderState(refConfiguration, "Normal", "Back"),
				RenderState(refConfiguration, "Pressed", "Back"));

			return refPreset;
		}

		protected static BitmapSource RenderState(IFWStratoButtonConfiguration refConfiguration, string strStateName, string strPlaneName)
		{
			// Only "Normal"/"Front" is skipped, so NormalFrontImage is always null and three
			// bitmaps are drawn.
			if (!IsSignificantStateBitmap(refConfiguration, strStateName, strPlaneName))
				return null;

			// The lock keeps the property changes, layout and capture of one call from
			// interleaving with another call on the shared instance.
			lock (s_refRenderer)
			{
				// This is set before the try so the catch block can log whatever size had been
				// reached.
				Size computedSize = new Size(); //set to avoid warning
				try
				{
					s_refRenderer.DataContext = refConfiguration;
					s_refRenderer.SetStateProperties(strStateName);
					if (strPlaneName == "Front")
					{
						s_refRenderer.Front.Visibility = Visibility.Visible;
						s_refRenderer.Back.Visibility = Visibility.Collapsed;
					}
					else if (strPlaneName == "Back")
					{
						s_refRenderer.Front.Visibility = Visibility.Collapsed;
						s_refRenderer.Back.Visibility = Visibility.Visible;
					}
					var refSize = new Size(refConfiguration.Width, refConfiguration.Height);
					var refUniformRatio = refSize.ComputeUniformRatio(new Size(500, 500));
					// When the ratio is below 1, both sides are multiplied by it; otherwise the
					// configured size is used unchanged.
					if (refUniformRatio.Width < 1)
						computedSize = new Size(refConfiguration.Width * refUniformRatio.Width, refConfiguration.Height * refUniformRatio.Height);
					else
						computedSize = refSize;

					// A side below 1, such as a width of 0.4, is raised to 1, so the bitmap is
					// never zero pixels wide or tall.
					computedSize.Width = System.Math.Max(computedSize.Width, 1);
					computedSize.Height = System.Math.Max(computedSize.Height, 1);

					s_refRenderer.Couleur.RadiusX = refConfiguration.CornerRadius;
					s_refRenderer.Couleur.RadiusY = refConfiguration.CornerRadius;

					s_refRenderer.Couleur.Fill = new SolidColorBrush(refConfiguration.WidgetColor);

					s_refRenderer.Volume2.RadiusX = refConfiguration.CornerRadius;
					s_refRenderer.Volume2.RadiusY = refConfiguration.CornerRadius;
					s_refRenderer.Volume2.Visibility = refConfiguration.IsVolume2Visible ? Visibility.Visible : Visibility.Collapsed;

					// Volume1 sits half a unit inside and the border half a unit outside the base
					// radius: a radius of 4 gives 3.5 for Volume1 and 4.5 for the border.
					s_refRenderer.Volume1.RadiusX = refConfiguration.CornerRadius - 0.5;
					s_refRenderer.Volume1.RadiusY = refConfiguration.CornerRadius - 0.5;
					s_refRenderer.Volume1.Visibility = refConfiguration.IsVolume1Visible ? Visibility.Visible : Visibility.Collapsed;

					s_refRenderer.Cerclage.CornerRadius = new CornerRadius(refConfiguration.CornerRadius + 0.5);
					s_refRenderer.Cerclage.Visibility = refConfiguration.IsBorderVisible ? Visibility.Visible : Visibility.Collapsed;
					s_refRenderer.Cerclage.BorderBrush = new SolidColorBrush(refConfiguration.BorderColor);

					s_refRenderer.VoilePressed.RadiusX = refConfiguration.CornerRadius;
					s_refRenderer.VoilePressed.RadiusY = refConfiguration.CornerRadius;
					s_refRenderer.VoilePressed.Fill = new SolidColorBrush(refConfiguration.PressedVeilColor);

					// Layout is forced by hand at the computed size so the capture reflects the
					// properties just set.
					s_refRenderer.Measure(computedSize);
					s_refRenderer.Arrange(new Rect(0, 0, computedSize.Width, computedSize.Height));
					s_refRenderer.UpdateLayout();

					RenderTargetBitmap refBitmap = null;
					if (computedSize.Width.IsValidNumeric() && computedSize.Height.IsValidNumeric())
					{
						// At 96 dpi one layout unit is one pixel; the int casts truncate, so 120.7
						// becomes 120.
						refBitmap = new RenderTargetBitmap((int)(computedSize.Width), (int)(computedSize.Height), 96d, 96d, PixelFormats.Pbgra32);
					}
					// If either side fails IsValidNumeric, refBitmap is still null here, the call
					// throws, and the catch returns null.
					refBitmap.Render(s_refRenderer);
					// Freezing makes the bitmap read-only, so presets can share it after the
					// renderer is reused.
					refBitmap.Freeze();

					return refBitmap;
				}
				catch (System.Exception e)
				{
					IFWLoggerHelper.WriteErrorEntry(null, "IFWStratoButtonRenderer::RenderState:" +
						"\ncomputedSizeWidth: " + computedSize.Width + ", computedSizeHeight: " + computedSize.Height + "\nstrStateName: " + strStateName + ", strPlaneName: " + strPlaneName +
						"\n" + e.Message, IFWLogPriority.High);
					return null;
				}
			}
		}

		/// <summary>
		/// Not all state's preset are displayed at they are identical to other's state preset
		/// </summary>
		/// <param name="strStateName">State's name</param>
		/// <param name="strPlaneName">Plane's name</param>
		/// <returns>True if this bitmap is significant</returns>
		private static bool IsSignificantStateBitmap(IFWStratoButtonConfiguration refConfiguration, string strStateName, string strPlaneName)
		{
			// Both back planes and the pressed front plane count as significant; the normal front
			// plane does not.
			if (strPlaneName == "Back")
				return true;
			else
			{
				if (strStateName == "Pressed")
					return true;

			}
			return false;
		}
	}
}
