/*
 * Mirrors a geodesic layer view model's Items collection as pushpin controls inside a map layer
 * and brings a touched pushpin to the front. Setting ViewModel disposes the old item sync and
 * drops the old reference, then references the new view model. It then builds a sync whose create
 * and finalize callbacks add pushpins to Children and remove them. Each touch hands out a growing
 * ZIndex, so the most recently touched pushpin sits on top.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Maps.ViewModel;
using SellaNex.SystemCore;
using Microsoft.Maps.MapControl.WPF;

namespace SellaNex.Maps.Controls.BingMaps.Extended
{
	/// <summary>
	/// Represents a layer in the Bing Maps control.
	/// It appends and maintain synchronized the controls to the layer given.
	/// </summary>
	public partial class IFWBingMapExLayer : MapLayer
	{
		#region Fields
		/// <summary>
		/// Changes run OnViewModelChanged, which rebuilds the item sync.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IFWGeodesicLayerVM), typeof(IFWBingMapExLayer), new FrameworkPropertyMetadata(null, OnViewModelChanged));

		/// <summary>
		/// Holds one control per entry in the view model's Items; these are also the controls reset
		/// to ZIndex 0 when the counter wraps.
		/// </summary>
		protected IFWSynchronizedCollection<IIFWLayerItemVM, Control> m_lstMapControlsList;
		/// <summary>
		/// Last ZIndex handed out; it starts at 0, so the first touched pushpin gets 1.
		/// </summary>
		protected int m_nCurrentPushpinZIndex;
		#endregion

		#region Dependency Properties methods

		[Description("Gets or sets the ViewModel property. This dependency property indicates the viewmodel of the layer.")]
		[Category("IFWBingMapExLayer Properties")]
		public IFWGeodesicLayerVM ViewModel
		{
			get { return (IFWGeodesicLayerVM)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}


		private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWBingMapExLayer me = (IFWBingMapExLayer)d;

			IFWGeodesicLayerVM oldViewModel = (IFWGeodesicLayerVM)e.OldValue;
			IFWGeodesicLayerVM newViewModel = me.ViewModel;
			me.OnViewModelChanged(oldViewModel, newViewModel);
		}
		#endregion

		#region Methods
		protected virtual void OnViewModelChanged(IFWGeodesicLayerVM refOldViewModel, IFWGeodesicLayerVM refNewViewModel)
		{
			if (refOldViewModel != null)
			{
				m_lstMapControlsList.Dispose();
				m_lstMapControlsList = null;

				refOldViewModel.RemoveReference();
			}

			if (refNewViewModel != null)
			{
				refNewViewModel.AddReference();
				// The sync is given CreateLayerItemControl and FinalizeLayerItemControl as
				// callbacks for the "Items" property.
				m_lstMapControlsList = new IFWSynchronizedCollection<IIFWLayerItemVM, Control>(refNewViewModel, "Items", CreateLayerItemControl, FinalizeLayerItemControl);
			}
		}


		/// <summary>
		/// Each layer item is shown by a pushpin control, added to Children and listened to so a
		/// touched pushpin comes to the front.
		/// </summary>
		protected virtual Control CreateLayerItemControl(IIFWLayerItemVM refLayerItemVM)
		{
			// Because of the as cast, an item that is not an IFWAbstractGeodesicPushpinVM yields a
			// pushpin with a null view model.
			IFWBingMapExPushpin refLayerItem = new IFWBingMapExPushpin { ViewModel = refLayerItemVM as IFWAbstractGeodesicPushpinVM };
			refLayerItem.PushpinTouched += OnPushpinTouched;
			Children.Add(refLayerItem);
			return refLayerItem;
		}


		protected virtual void FinalizeLayerItemControl(Control refLayerItemControl)
		{
			// Only pushpins are unhooked and removed; controls of any other type are left as they
			// are.
			if (refLayerItemControl is IFWBingMapExPushpin)
			{
				IFWBingMapExPushpin refLayerItem = refLayerItemControl as IFWBingMapExPushpin;
				refLayerItem.PushpinTouched -= OnPushpinTouched;
				refLayerItem.ViewModel = null;
				Children.Remove(refLayerItem);
			}
		}


		protected void SetPushpinOnForeground(FrameworkElement refGeodesicPushpinControl)
		{
			if (refGeodesicPushpinControl == null)
			{
				return;
			}

			m_nCurrentPushpinZIndex++;
			// The counter is never allowed to overflow. When it reaches Int32.MaxValue, every item
			// control is reset to ZIndex 0 and the counter restarts at 1, so the touched pushpin
			// gets 1, all others get 0, and it stays on top.
			if (m_nCurrentPushpinZIndex == Int32.MaxValue)
			{
				foreach (Control refMapControl in m_lstMapControlsList)
				{
					Panel.SetZIndex(refMapControl, 0);
				}

				m_nCurrentPushpinZIndex = 1;
			}

			Panel.SetZIndex(refGeodesicPushpinControl, m_nCurrentPushpinZIndex);
		}


		protected void OnPushpinTouched(object sender, RoutedEventArgs e)
		{
			// A sender that is not a FrameworkElement becomes null and is ignored by the null
			// check.
			SetPushpinOnForeground(sender as FrameworkElement);
		}
		#endregion
	}
}
