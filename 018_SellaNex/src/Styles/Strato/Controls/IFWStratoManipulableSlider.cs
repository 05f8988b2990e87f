/*
 * Slider type whose only addition is its own default style key, so a Strato style can target it
 * separately from IFWSlider.
 */
using System.Windows;

using SellaNex.Controls.Common;

namespace SellaNex.Styles.Strato.Controls
{
  public class IFWStratoManipulableSlider : IFWSlider
  {
    #region Contructor
    static IFWStratoManipulableSlider()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStratoManipulableSlider), new FrameworkPropertyMetadata(typeof(IFWStratoManipulableSlider)));
    }
    #endregion
  }
}
