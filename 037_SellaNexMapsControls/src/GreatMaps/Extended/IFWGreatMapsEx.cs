/*
 * Binds a GMap.NET map control to a geodesic map view model, keeping the zoom level in step both
 * ways and mirroring each view-model layer as a wrapper layer whose markers are put on and taken
 * off the map. Setting ViewModel tears down the old model's zoom subscription, layer collection
 * and reference, then references the new model, builds a synchronized collection over its "Layers"
 * property with CreateLayerVM and FinalizeLayerVM, and copies its zoom. Each layer gets its own
 * z-index band from its position in the list. Item containers get a pushpin-touched handler so a
 * touched pushpin can be raised within its layer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GMap.NET.WindowsPresentation;
using SellaNex.Events;
using SellaNex.Maps.Controls.GreatMaps.Extended.ViewModel;
using SellaNex.Maps.ViewModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.Notifiers;
using SellaNex.Styles.Strato.Controls;
using SellaNex.SystemCore;

namespace SellaNex.Maps.Controls.GreatMaps.Extended
{
	/// <summary>
	/// This component is the Pivotal Controls GreatMaps component. This component will manage <see cref="IFWGeodesicMapVM"/> ViewModel.
	/// </summary>
	public class IFWGreatMapsEx : IFWGreatMaps
	{
		#region Constants

		/// <summary>
		/// Width of the z-index band each layer owns: the layer at index i gets i*10000 through
		/// i*10000+9999.
		/// </summary>
		protected const int s_nZINDEX_STEP = 10000;

		#endregion

		#region Fields

		/// <summary>
		/// Watches the map's Zoom dependency property; created in the constructor and released in
		/// Dispose.
		/// </summary>
		protected IFWPropertyChangeNotifier m_refZoomLevelChangeNotifier;

		/// <summary>
		/// Wrapper layers built from the current view model's layers; null while no view model is
		/// set.
		/// </summary>
		protected IFWSynchronizedCollection<IFWGeodesicLayerVM, IFWGreatMapsExLayerVM> m_lstLayers;

		#endregion

		#region Dependency Properties

		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof(IFWGeodesicMapVM), typeof(IFWGreatMapsEx),
										new FrameworkPropertyMetadata(null, OnViewModelChanged));

		/// <summary>
		/// This dependency property indicates the viemwodel of the map component to be displayed.
		/// </summary>
		[Category("IFWGreatMapsEx Properties")]
		[Description("Gets or sets the ViewModel property. " +
		"This dependency property indicates the viemwodel of the map component to be displayed.")]
		public IFWGeodesicMapVM ViewModel
		{
			get { return (IFWGeodesicMapVM)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}
		private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var component = (IFWGreatMapsEx)d;

			var oldVal = (IFWGeodesicMapVM)e.OldValue;
			// Read after the change, so this is the same value as e.NewValue.
			var newVal = component.ViewModel;

			component.OnViewModelChanged(oldVal, newVal);
		}

		/// <summary>
		/// Old model is fully detached before the new one is attached, and each attach calls
		/// AddReference once while each detach calls RemoveReference once.
		/// </summary>
		protected virtual void OnViewModelChanged(IFWGeodesicMapVM refOldViewModel, IFWGeodesicMapVM refNewViewModel)
		{
			if (refOldViewModel != null)
			{
				refOldViewModel.ZoomLevelChanged -= OnViewModelZoomLevelChanged;

				if (m_lstLayers != null)
				{
					m_lstLayers.Dispose();
					m_lstLayers = null;
				}

				refOldViewModel.RemoveReference();
			}

			if (refNewViewModel != null)
			{
				refNewViewModel.AddReference();
				refNewViewModel.ZoomLevelChanged += OnViewModelZoomLevelChanged;

				m_lstLayers = new IFWSynchronizedCollection<IFWGeodesicLayerVM, IFWGreatMapsExLayerVM>(
					refNewViewModel, "Layers", CreateLayerVM, FinalizeLayerVM);

				// Set after subscribing so the map starts at the model's zoom level.
				Zoom = refNewViewModel.ZoomLevel;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// This is the default constructor of the <see cref="IFWGreatMapsEx"/> component.
		/// </summary>
		public IFWGreatMapsEx()
		{
			// Turns every change of Zoom, whether from user input or code, into a ValueChanged
			// event that pushes the level to the view model.
			m_refZoomLevelChangeNotifier = new IFWPropertyChangeNotifier(this, GMapControl.ZoomProperty);
			m_refZoomLevelChangeNotifier.ValueChanged += OnZoomLevelChanged;
		}

		#endregion

		#region Event Handling

		#region View -> ViewModel

		protected virtual void OnZoomLevelChanged(object sender, IFWValueChangedEventArgs e)
		{
			// With no view model, zoom changes stay in the view only.
			if (ViewModel != null)
			{ ViewModel.ZoomLevel = (double)e.NewValue; }
		}

		/// <summary>
		/// The sender is the item container the handler was attached to, while the original source
		/// is the touched pushpin element.
		/// </summary>
		protected void OnPushpinTouched(object sender, RoutedEventArgs e)
		{
			var refPushpinLayer = sender as FrameworkElement;
			if (refPushpinLayer == null) { return; }

			var refPushpin = e.OriginalSource as FrameworkElement;
			if (refPushpin == null) { return; }

			// The owning wrapper is found by asking each one whether it holds this pushpin; if
			// none does, the touch is ignored.
			var refGreatMapsExLayerVM = m_lstLayers.FirstOrDefault(refLayerVM => refLayerVM.HasPushpinControl(refPushpin));
			if (refGreatMapsExLayerVM != null)
			{ refGreatMapsExLayerVM.SetPushpinOnForeground(refPushpinLayer); }
		}

		#endregion

		#region ViewModel -> View

		protected virtual void OnViewModelZoomLevelChanged(object sender, IFWPropertyChangedEventArgs<double> args)
		{ Zoom = args.NewValue; }

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Trace: a layer at index 2 gets 20000 as minimum and 29999 as maximum. Without a view
		/// model or layer list, the range is 0 to int.MaxValue.
		/// </summary>
		protected void ComputeMinAndMaxZIndex(IFWGeodesicLayerVM refLayerVM, out int nMinZIndex, out int nMaxZIndex)
		{
			nMinZIndex = 0;
			nMaxZIndex = int.MaxValue;

			if (ViewModel == null || ViewModel.Layers == null) { return; }

			nMinZIndex = ViewModel.Layers.IndexOf(refLayerVM) * s_nZINDEX_STEP;
			nMaxZIndex = nMinZIndex + s_nZINDEX_STEP - 1;

			if (nMaxZIndex > int.MaxValue) { nMaxZIndex = int.MaxValue; }
		}

		protected virtual IFWGreatMapsExLayerVM CreateLayerVM(IFWGeodesicLayerVM refLayerVM)
		{
			int nMinZIndex, nMaxZIndex;
			ComputeMinAndMaxZIndex(refLayerVM, out nMinZIndex, out nMaxZIndex);

			// A new wrapper starts at the bottom of its band.
			var refGreatMapsExLayerVM = new IFWGreatMapsExLayerVM()
			{
				MinZIndex = nMinZIndex,
				MaxZIndex = nMaxZIndex,
				CurrentZIndex = nMinZIndex,
				ViewModel = refLayerVM
			};

			// Markers that already exist are added here, before subscribing, so later ones arrive
			// only through ItemAdded.
			foreach (var refMarker in refGreatMapsExLayerVM.Markers)
			{ AddMarker(refMarker); }

			refGreatMapsExLayerVM.Markers.ItemAdded += OnLayerMarkerAdded;
			refGreatMapsExLayerVM.Markers.ItemRemoved += OnLayerMarkerRemoved;

			return refGreatMapsExLayerVM;
		}

		protected virtual void OnLayerMarkerAdded(object sender, IFWGenericEventArgs<object> args)
		{
			var refMarker = args.Param as GMapMarker;
			if (refMarker != null)
			{ AddMarker(refMarker); }
		}

		protected virtual void OnLayerMarkerRemoved(object sender, IFWGenericEventArgs<object> args)
		{
			var refMarker = args.Param as GMapMarker;
			if (refMarker != null)
			{ RemoveMarker(refMarker); }
		}

		/// <summary>
		/// Undoes CreateLayerVM: events are detached first, then every marker is taken off the map,
		/// then the wrapper is disposed.
		/// </summary>
		protected virtual void FinalizeLayerVM(IFWGreatMapsExLayerVM refLayerVM)
		{
			refLayerVM.Markers.ItemAdded -= OnLayerMarkerAdded;
			refLayerVM.Markers.ItemRemoved -= OnLayerMarkerRemoved;

			foreach (var refMarker in refLayerVM.Markers)
			{ RemoveMarker(refMarker); }

			refLayerVM.Dispose();
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			var refPushpinLayer = element as FrameworkElement;
			if (refPushpinLayer != null)
			{
				// Each container gets its own handler here and loses it in
				// ClearContainerForItemOverride; removal with a new delegate works because
				// delegates compare equal by target and method.
				refPushpinLayer.AddHandler(IFWStratoPushpinControl.PushpinTouchedEvent,
										   new RoutedEventHandler(OnPushpinTouched));
			}
		}

		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
			var refPushpinLayer = element as FrameworkElement;
			if (refPushpinLayer != null)
			{
				refPushpinLayer.RemoveHandler(IFWStratoPushpinControl.PushpinTouchedEvent,
											  new RoutedEventHandler(OnPushpinTouched));
			}

			base.ClearContainerForItemOverride(element, item);
		}

		#endregion

		#region IDisposable

		public override void Dispose()
		{
			if (m_refZoomLevelChangeNotifier != null)
			{
				m_refZoomLevelChangeNotifier.ValueChanged -= OnZoomLevelChanged;

				m_refZoomLevelChangeNotifier.Dispose();
				m_refZoomLevelChangeNotifier = null;
			}

			// Clearing ViewModel runs the teardown in OnViewModelChanged for the current model.
			ViewModel = null;

			base.Dispose();
		}

		#endregion
	}
}
