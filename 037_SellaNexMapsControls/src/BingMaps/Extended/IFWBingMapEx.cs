/*
 * Binds a Bing map control to a geodesic map view model and keeps the zoom level in step both
 * ways. It mirrors the view model's Layers collection as layer controls in the map's Children.
 * Setting ViewModel releases the previous view model first: it disposes the layer sync, unhooks
 * the zoom event and removes the reference, and only then references the new one and builds a new
 * sync. Map zoom changes reach the view model through a property-change notifier, and view model
 * zoom events flow back into ZoomLevel. Cleanup runs from Dispose or from dispatcher shutdown, and
 * a null check on the capture helper keeps its disposal from repeating.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using SellaNex.Controls.Common;
using SellaNex.Maps.ViewModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Notifiers;
using Microsoft.Maps.MapControl.WPF;

namespace SellaNex.Maps.Controls.BingMaps.Extended
{
	/// <summary>
	/// Represent the extended implementation of an "SellaNex" BingMap.
	/// It must be data bound to a IFWGeodesicMapVM.
	/// </summary>
	public class IFWBingMapEx : IFWBingMap
	{
		#region Fields
		/// <summary>
		/// Changing this property runs OnViewModelChanged, which swaps the layer sync and the zoom
		/// subscriptions.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IFWGeodesicMapVM), typeof(IFWBingMapEx), new FrameworkPropertyMetadata(null, OnViewModelChanged));

		/// <summary>
		/// Holds one layer control per item in the view model's Layers collection, and is null
		/// while no view model is set.
		/// </summary>
		protected IFWSynchronizedCollection<IFWGeodesicLayerVM, IFWBingMapExLayer> m_lstLayers;
		/// <summary>
		/// Watches the map's ZoomLevel dependency property; it is created in the constructor and
		/// released in Dispose.
		/// </summary>
		protected IFWPropertyChangeNotifier m_refZoomLevelChangeNotifier;
		/// <summary>
		/// Created for each instance and disposed on either Dispose or dispatcher shutdown; it
		/// becomes null once disposed, and both paths check for that.
		/// </summary>
		protected IFWCaptureThief m_refCaptureThief;
		#endregion

		#region Dependency Properties methods

		[Category("IFWBingMapEx Properties")]
		[Description("Gets or sets the ViewModel property. This dependency property indicates the viemwodel of the map component to be displayed.")]
		public IFWGeodesicMapVM ViewModel
		{
			get { return (IFWGeodesicMapVM)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}


		private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWBingMapEx me = (IFWBingMapEx)d;

			IFWGeodesicMapVM oldViewModel = (IFWGeodesicMapVM)e.OldValue;
			IFWGeodesicMapVM newViewModel = me.ViewModel;
			me.OnViewModelChanged(oldViewModel, newViewModel);
		}
		#endregion

		#region Constructors/Destructors
		public IFWBingMapEx()
		{
			m_refZoomLevelChangeNotifier = new IFWPropertyChangeNotifier(this, MapCore.ZoomLevelProperty);
			m_refZoomLevelChangeNotifier.ValueChanged += OnZoomLevelChanged;

			IsManipulationEnabled = true;
			m_refCaptureThief = new IFWCaptureThief(this);
			Dispatcher.ShutdownStarted += OnDispatcherShutdownStarted;
		}


		void OnDispatcherShutdownStarted(object sender, EventArgs e)
		{
			// Unsubscribing first means this handler runs at most once for this instance.
			Dispatcher.ShutdownStarted -= OnDispatcherShutdownStarted;

			if (m_refCaptureThief != null)
			{
				m_refCaptureThief.Dispose();
				m_refCaptureThief = null;
				// Clearing ViewModel runs the change handler with a null new value, which disposes
				// the layer sync and releases the view model's reference.
				ViewModel = null;
			}
		}
		#endregion

		#region Methods
		protected virtual void OnZoomLevelChanged(object sender, IFWValueChangedEventArgs e)
		{
			// With no view model bound, map zoom changes are not recorded anywhere.
			if (ViewModel != null)
			{
				ViewModel.ZoomLevel = (double)e.NewValue;
			}
		}


		protected virtual void OnViewModelZoomLevelChanged(object sender, IFWPropertyChangedEventArgs<double> args)
		{
			// Writing ZoomLevel triggers the notifier, which writes the same value back to
			// ViewModel.ZoomLevel.
			ZoomLevel = args.NewValue;
		}


		protected virtual void OnViewModelChanged(IFWGeodesicMapVM refOldViewModel, IFWGeodesicMapVM refNewViewModel)
		{
			// The old layer sync is disposed while the old view model still holds this control's
			// reference, and only afterwards is that reference dropped.
			if (refOldViewModel != null)
			{
				if (m_lstLayers != null)
				{
					m_lstLayers.Dispose();
					m_lstLayers = null;
				}

				refOldViewModel.ZoomLevelChanged -= OnViewModelZoomLevelChanged;
				refOldViewModel.RemoveReference();
			}

			if (refNewViewModel != null)
			{
				refNewViewModel.AddReference();
				// The sync reads the "Layers" property of the new view model and is given
				// CreateLayerControl and FinalizeLayerControl as its add and remove callbacks.
				m_lstLayers = new IFWSynchronizedCollection<IFWGeodesicLayerVM, IFWBingMapExLayer>(refNewViewModel, "Layers", CreateLayerControl, FinalizeLayerControl);
				refNewViewModel.ZoomLevelChanged += OnViewModelZoomLevelChanged;
				// Pushes the view model's stored zoom into the map; the notifier then echoes the
				// same value back into the view model.
				ZoomLevel = refNewViewModel.ZoomLevel;
			}
		}

		protected virtual IFWBingMapExLayer CreateLayerControl(IFWGeodesicLayerVM refLayerVM)
		{
			// The new layer receives the layer view model through its own ViewModel property,
			// whose change handler takes a reference on it.
			IFWBingMapExLayer refBingMapLayerControl = new IFWBingMapExLayer { ViewModel = refLayerVM };
			Children.Add(refBingMapLayerControl);
			return refBingMapLayerControl;
		}


		protected void FinalizeLayerControl(IFWBingMapExLayer refLayerControl)
		{
			// Clearing the layer's view model first lets the layer dispose its item sync and
			// release its reference before it leaves Children.
			refLayerControl.ViewModel = null;
			Children.Remove(refLayerControl);
		}


		protected override void Dispose(bool disposing)
		{
			if (m_refZoomLevelChangeNotifier != null)
			{
				m_refZoomLevelChangeNotifier.ValueChanged -= OnZoomLevelChanged;
				m_refZoomLevelChangeNotifier.Dispose();
				m_refZoomLevelChangeNotifier = null;
			}

			// Once shutdown has begun, the shutdown handler does the capture helper cleanup
			// instead.
			if (!Dispatcher.HasShutdownStarted)
			{
				Dispatcher.ShutdownStarted -= OnDispatcherShutdownStarted;

				if (m_refCaptureThief != null)
				{
					m_refCaptureThief.Dispose();
					m_refCaptureThief = null;
					ViewModel = null;
				}
			}

			// Queued on the dispatcher, so the view model is cleared after this call returns.
			Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() => { ViewModel = null; }));
			base.Dispose(disposing);
		}
		#endregion
	}
}
