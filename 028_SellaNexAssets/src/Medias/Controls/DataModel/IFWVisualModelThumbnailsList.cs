/*
 * List box whose containers are IFWVisualModelThumbnailsListItem controls. Each container receives
 * the list's ServicesLocator and ShowIcons when it is created, and again whenever either list
 * property changes. Items that already are such list items serve as their own containers, so
 * GetContainerForItemOverride does not initialize them.
 */
using System.Windows;
using SellaNex.Controls.ItemsCollections;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Medias.Controls.DataModel
{
	public partial class IFWVisualModelThumbnailsList : IFWListBox, IIFWServicesClient
	{
		/// <summary>
		/// Both fields are assigned in the static constructor, which also overrides the default
		/// style key.
		/// </summary>
		public static readonly DependencyProperty ServicesLocatorProperty;
		public static readonly DependencyProperty ShowIconsProperty;

		#region Services locator property

		public IIFWServicesLocator ServicesLocator
		{
			get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
			set { SetValue(ServicesLocatorProperty, value); }
		}

		#endregion

		private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailsList)(d);
			thisInstance.OnServicesLocatorChanged((IIFWServicesLocator)e.OldValue, (IIFWServicesLocator)e.NewValue);
		}

		/// <summary>
		/// Only realized containers are reached, since ContainerFromIndex returns null for items
		/// without a generated container. Those items get the current locator when
		/// GetContainerForItemOverride later creates their container.
		/// </summary>
		protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
		{
			for(int i = 0; i < Items.Count; ++i)
			{
				var item = ItemContainerGenerator.ContainerFromIndex(i) as IFWVisualModelThumbnailsListItem;
				if (item != null)
				{
					item.ServicesLocator = this.ServicesLocator;
				}
			}
		}

		#region Show icons property
		
		public bool ShowIcons
		{
			get { return (bool)GetValue(ShowIconsProperty); }
			set { SetValue(ShowIconsProperty, value); }
		}

		private static void OnShowIconsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailsList)(d);
			var oldValue = (bool) e.OldValue;
			var newValue = thisInstance.ShowIcons;
			thisInstance.OnShowIconsChanged(oldValue, newValue);
		}

		protected virtual void OnShowIconsChanged(bool oldShowIcons, bool newShowIcons)
		{
			for (int i = 0; i < Items.Count; ++i)
			{
				var item = ItemContainerGenerator.ContainerFromIndex(i) as IFWVisualModelThumbnailsListItem;
				if (item != null)
				{
					item.ShowIcon = newShowIcons;
				}
			}
		}

		#endregion

		/// <summary>
		/// Overriding DefaultStyleKey makes WPF look up the theme style keyed by this type rather
		/// than the base list box's style.
		/// </summary>
		static IFWVisualModelThumbnailsList()
		{
			ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWVisualModelThumbnailsList), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));
			ShowIconsProperty		= DependencyProperty.Register("ShowIcons", typeof(bool), typeof(IFWVisualModelThumbnailsList), new FrameworkPropertyMetadata(false, OnShowIconsChanged));

			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(IFWVisualModelThumbnailsList),
				new FrameworkPropertyMetadata(
					typeof(IFWVisualModelThumbnailsList)));
		}

		public IFWVisualModelThumbnailsList()
			: base()
		{
		}

		/// <summary>
		/// Copies the current values at creation, so containers generated after a change already
		/// carry it without the update loops.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			var item = new IFWVisualModelThumbnailsListItem
			{
				ServicesLocator = this.ServicesLocator,
				ShowIcon = this.ShowIcons
			};
			return item;
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return (item is IFWVisualModelThumbnailsListItem);
		}
	}
}
