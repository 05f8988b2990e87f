/*
 * Gives an item for a drawer layout a Position value of type IFWDrawerSections, which defaults to
 * Content, and lets WPF look up its default style by this control's own type.
 */
using System.Windows;
using System.Windows.Controls;
namespace SellaNex.Controls.ItemsCollections
{
	public class IFWDrawerItem : ContentControl
	{
		public static readonly DependencyProperty PositionProperty;

		public IFWDrawerSections Position
		{
			get
			{
				return (IFWDrawerSections)GetValue(PositionProperty);
			}
			set
			{
				SetValue(PositionProperty, value);
			}
		}

		static IFWDrawerItem()
		{
			PositionProperty = DependencyProperty.Register("Position", typeof(IFWDrawerSections), typeof(IFWDrawerItem), new FrameworkPropertyMetadata(IFWDrawerSections.Content));
			// Without this override the control would get ContentControl's default style rather
			// than one keyed to IFWDrawerItem.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDrawerItem), new FrameworkPropertyMetadata(typeof(IFWDrawerItem)));
		}
	}
}
