/*
 * Slider subclass that only redirects its default style key to itself, letting a Strato style
 * target it apart from IFWSlider.
 */
using System.Windows;

using SellaNex.Controls.Common;

namespace SellaNex.Styles.Strato.Controls
{
  public class IFWStratoSlider : IFWSlider
  {
    #region Contructor
    static IFWStratoSlider()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStratoSlider), new FrameworkPropertyMetadata(typeof(IFWStratoSlider)));
    }
    #endregion
  }
}
