/*
 * List box item that forwards its ServicesLocator, its ShowIcon and its Content, cast to a visual
 * model, to a renderer template part named PART_Thumbnail. Any change of the three, and applying
 * the template, pushes all three values at once. Before the template is applied there is no part,
 * and the pushes do nothing.
 */
using System.Windows;
using SellaNex.Controls.ItemsCollections;
using SellaNex.DataModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Medias.Controls.DataModel
{
	[TemplatePart(Name="PART_Thumbnail", Type=typeof(IFWVisualModelThumbnailRendererControl))]
	public class IFWVisualModelThumbnailsListItem : IFWListBoxItem
	{
		protected IFWVisualModelThumbnailRendererControl m_PARTThumbnail;
		public static readonly DependencyProperty ServicesLocatorProperty;
		public static readonly DependencyProperty ShowIconProperty;

		#region Services locator property

		public IIFWServicesLocator ServicesLocator
		{
			get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
			set { SetValue(ServicesLocatorProperty, value); }
		}


		private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailsListItem) d;
			var oldValue = (IIFWServicesLocator) e.OldValue;
			var newValue = thisInstance.ServicesLocator;
			thisInstance.OnServicesLocatorChanged(oldValue, newValue);
		}

		protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
		{
			UpdateThumbnailControl();
		}

		#endregion

		#region Show icon property

		public bool ShowIcon
		{
			get { return (bool) GetValue(ShowIconProperty); }
			set { SetValue(ShowIconProperty, value); }
		}


		private static void OnShowIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailsListItem) d;
			var oldValue = (bool) e.OldValue;
			var newValue = thisInstance.ShowIcon;
			thisInstance.OnShowIconChanged(oldValue, newValue);
		}

		protected virtual void OnShowIconChanged(bool oldShowIcon, bool newShowIcon)
		{
			UpdateThumbnailControl();
		}

		#endregion

		static IFWVisualModelThumbnailsListItem()
		{
			ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWVisualModelThumbnailsListItem), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));
			ShowIconProperty	= DependencyProperty.Register("ShowIcon", typeof(bool), typeof(IFWVisualModelThumbnailsListItem), new FrameworkPropertyMetadata(false, OnShowIconChanged));

			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(IFWVisualModelThumbnailsListItem),
				new FrameworkPropertyMetadata(
					typeof(IFWVisualModelThumbnailsListItem)));
		}

		public IFWVisualModelThumbnailsListItem()
		{
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// An absent part, or one of another type, leaves the field null and disables
			// forwarding.
			m_PARTThumbnail = GetTemplateChild("PART_Thumbnail") as IFWVisualModelThumbnailRendererControl;

			UpdateThumbnailControl();
		}

		/// <summary>
		/// Content that is not an IFWVisualModel gives the renderer a null Visual. The locator is
		/// set before Visual so that the Visual assignment resolves its domain with the current
		/// locator. If the renderer's own VisualsCollectionSource and Role already picked a visual,
		/// assigning a different Visual here throws InvalidOperationException from the renderer.
		/// </summary>
		protected void UpdateThumbnailControl()
		{
			if (m_PARTThumbnail != null)
			{
				m_PARTThumbnail.ServicesLocator = this.ServicesLocator;
				m_PARTThumbnail.ShowIcon = this.ShowIcon;
				m_PARTThumbnail.Visual = this.Content as IFWVisualModel;
			}
		}

		/// <summary>
		/// The base handler runs first, then the renderer gets the new content together with the
		/// current locator and icon setting.
		/// </summary>
		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);

			UpdateThumbnailControl();
		}
	}
}
