/*
 * Shows the realized items of a map collection view model as markers on a GMap.NET map part, and
 * keeps the map and the view model's viewport in step in both directions. A synchronized
 * collection creates one marker per realized item and queues a deferred action for each; when that
 * action runs it builds the item's control and puts the marker on the map, and removing a marker
 * first cancels its pending action. Map moves are copied into the viewport under the
 * m_bIsUserInput flag, so the viewport handlers do not push the same values back to the map.
 * Provider, display mode and language changes pick a GMapProvider from a static pool and wrap it
 * for the map together with the services locator and the image configuration. They also switch the
 * credential and warning overlays. PART_Map is required, and markers that exist before the
 * template is applied are added to the map once the part is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Visuals;
using SellaNex.Base.Deferring;
using SellaNex.Controls.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Maps.Common;
using SellaNex.Maps.Controls.GreatMaps;
using SellaNex.Maps.Controls.GreatMaps.Cache.Services;
using SellaNex.Maps.Controls.GreatMaps.Providers;
using SellaNex.Maps.Controls.GreatMaps.TileProxy;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Controls.Control;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using TouchEventArgs = System.Windows.Input.TouchEventArgs;
using TextBox = System.Windows.Controls.TextBox;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Only PART_Map is required: GetTemplateParts throws without it, while every other part is
    /// checked for null before each use and may be missing from the template.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWMapCollectionViewVM))]
    [TemplatePart(Name = "PART_Map", Type = typeof(IFWGreatMaps))]
    [TemplatePart(Name = "PART_BingMapsCredentials", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_MapQuestCredentials", Type = typeof(Grid))]
	[TemplatePart(Name = "PART_NoCredentialsMessage", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_GoogleWarningMessage", Type = typeof(FrameworkElement))]
    public class IFWGreatMapsCollectionViewControl : IFWAbstractViewportCollectionViewControl<IFWMapCollectionViewVM, IFWMapViewport>
    {

        #region Fields

        /// <summary>
        /// The map part is null until GetTemplateParts finds it and again after ClearTemplateParts,
        /// so code that can run outside that window checks it first.
        /// </summary>
        private IFWGreatMaps m_refPARTMap;
        private Grid m_refPARTBingMapsCredentials;
        private Grid m_refPARTMapQuestCredentials;
        private UIElement m_refPARTNoCredentialsMessage;
        private FrameworkElement m_refPARTGoogleWarningMessage;

        /// <summary>
        /// True only while OnPARTMapViewportChanged writes the map's position into the viewport;
        /// the latitude, longitude and zoom handlers skip their update during that time, so the
        /// values are not echoed back to the map.
        /// </summary>
        protected bool m_bIsUserInput;
        /// <summary>
        /// True only around UpdateAll in InitializeTemplatePartsFromAssetViewVM. It makes
        /// UpdateZoom use the two-step initial zoom and makes OnPARTMapViewportChanged ignore map
        /// changes.
        /// </summary>
        protected bool m_bIsInitializing;

        /// <summary>
        /// Holds one marker per realized item that MarkerCreationEvaluationDelegate accepts. It is
        /// created in PrepareCollectionControls only when TypedInterface is set, and disposed and
        /// set to null in CleanUpCollectionControls.
        /// </summary>
        protected IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IFWMapCollectionMarker> m_refMarkers;
        protected Storyboard m_refViewportAnimation;
        /// <summary>
        /// The provider whose overlays were last shown by UpdateCredentials, which reworks the
        /// overlays only when this differs from the current provider; it is null until the first
        /// call gets past its guards.
        /// </summary>
        protected IFWMapProvider? m_refLastProviderCredited;
        /// <summary>
        /// Wraps the current Provider for the map. HandleProviderChanged rebuilds it on every
        /// provider change and disposes the previous one.
        /// </summary>
        protected IFWGreatMapsProviderWrapper m_refProviderWrapper;
        protected GMapProvider m_refProvider;

        #endregion

        #region Properties
        
		#region Provider
        /// <summary>
        /// Static, so every instance of this control shares these provider objects. Keys join the
        /// provider and display mode, and for Bing also the language, with underscores; MapQuest
        /// with Satellite gives "MapQuest_Satellite".
        /// </summary>
        protected static Dictionary<string, GMapProvider> s_refProvidersPool = new Dictionary<string, GMapProvider>();

        #endregion


		#region Pure image configuration

        /// <summary>
        /// Defaults to a visible, fully opaque memory cache. UpdateCacheType overwrites CacheType,
        /// every wrapper built by HandleProviderChanged is given this object, and Dispose disposes
        /// it.
        /// </summary>
        protected IFWGreatMapsPureImageConfiguration m_refPureImageConfiguration = new IFWGreatMapsPureImageConfiguration()
        {
            IsVisisble = true,
            CacheType = IFWTileCacheType.Memory,
            Opacity = 1f
        };
		#endregion

        #endregion

        #region Constructors

        public IFWGreatMapsCollectionViewControl()
        {

            // Registers NullReferenceException, for each of the two GMap.NET assemblies, with
            // IFWIgnoredExceptionsHelper against this control's Dispatcher.
            IFWIgnoredExceptionsHelper.AddIgnoredException(Dispatcher, typeof(NullReferenceException), "GMap.NET.Core", true);
            IFWIgnoredExceptionsHelper.AddIgnoredException(Dispatcher, typeof(NullReferenceException), "GMap.NET.WindowsPresentation", true);
        }
        #endregion

        #region Collection Controls management

        protected override void PrepareCollectionControls()
        {
            if (TypedInterface != null)
            {
                // Follows the collection's "RealizedItems": the first delegate decides whether an
                // item gets a marker, the second creates it, and the third tears it down when the
                // item leaves.
                m_refMarkers = new IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IFWMapCollectionMarker>(Collection, "RealizedItems",
                MarkerCreationEvaluationDelegate,
                CreateMarkerForCollectionItem, FinalizeRemoveMarker);

                // Starts with an empty control list; FinalizeRemoveMarker takes each removed
                // marker's container back out of it.
                SetCollectionControls(new IFWObservableCollection<Control>());
            }

            // Runs even when TypedInterface is null and no markers were set up.
            UpdateLoadingState();
        }

        protected override void OnUpdateControlForItemRequested(object sender, IFWGenericEventArgs<IFWCollectionRealizedItemVM> args)
        {
            // Requests that arrive before PrepareCollectionControls or after
            // CleanUpCollectionControls are ignored.
            if (m_refMarkers == null)
                return;

            m_refMarkers.UpdateItemSynchronisation(args.Param);
        }

        /// <summary>
        /// Tell if we need to create a marker for a collection item
        /// </summary>
        /// <param name="refSource">The realized item</param>
        /// <returns>True if we need to create a marker, false otherwise</returns>
        protected virtual bool MarkerCreationEvaluationDelegate(IFWCollectionRealizedItemVM refSource)
        {
            // Accepts every realized item; derived controls can override this to filter which
            // items appear on the map.
            return true;
        }

        /// <summary>
        /// Create a marker with a specific collection item
        /// </summary>
        /// <param name="refSource">The collection item</param>
        /// <returns>Returns the collection marker</returns>
        protected virtual IFWMapCollectionMarker CreateMarkerForCollectionItem(IFWCollectionRealizedItemVM refSource)
        {
            var refNewMarker = new IFWMapCollectionMarker();

            // Recorded so that OnSourceRealizedItemVisualChanged can find this item's marker;
            // creating a marker again for the same item overwrites the entry.
            m_mapRealizedItemToMarkers[refSource] = refNewMarker;

	        // When it runs, the action drops its own pending entry and then calls the
	        // visual-changed handler with the item's current visual as both old and new value,
	        // which builds the control and adds the marker to the map.
	        Action refAction = delegate
	        {
		        m_mapLoadingMarkerToPendingAction.Remove(refNewMarker);
		        OnSourceRealizedItemVisualChanged(refSource, new IFWPropertyChangedEventArgs<IFWContainableVisualVM>(refSource.Visual, refSource.Visual));
	        };

	        var refDeferredAction = new IFWDeferredActionDelegate(this, refAction);
	        m_mapLoadingMarkerToPendingAction[refNewMarker] = refDeferredAction;
	        // Paired with one RemoveDeferredAction: at the end of
	        // OnSourceRealizedItemVisualChanged when the action runs, or in FinalizeRemoveMarker
	        // if the marker is removed before the action runs.
	        AddDeferredAction();

	        // The action runs later through the dispatcher's "DEFAULT" pool, so the marker is
	        // returned here without a control and stays off the map.
	        IFWDeferredActionsPool.GetPoolForDispatcher(Dispatcher, "DEFAULT").Add(refDeferredAction);
            return refNewMarker;
        }

        /// <summary>
        /// Remove all link between given marker to associated GMap and UI, then remove it from the map
        /// </summary>
        /// <param name="refMarker">Marker to remove</param>
        protected virtual void FinalizeRemoveMarker(IFWMapCollectionMarker refMarker)
        {
	        // If the marker's deferred action has not run yet, it is taken out of the pool and its
	        // pending count is released, so that m_mapLoadingMarkerToPendingAction is empty once
	        // every marker is gone.
	        if (m_mapLoadingMarkerToPendingAction.ContainsKey(refMarker))
	        {
		        var refDeferredAction = m_mapLoadingMarkerToPendingAction[refMarker];
                IFWDeferredActionsPool.GetPoolForDispatcher(Dispatcher, "DEFAULT").Remove(refDeferredAction);
                RemoveDeferredAction();

		        m_mapLoadingMarkerToPendingAction.Remove(refMarker);
	        }

            // Read before Dispose so the container can still be taken out of CollectionControls
            // and cleaned up afterwards.
            var refOldContainer = refMarker.ContainerControl;

            if (m_refPARTMap != null)
                m_refPARTMap.RemoveMarker(refMarker);

            refMarker.Dispose();

            if (refOldContainer != null)
            {
                if (CollectionControls != null)
                    CollectionControls.Remove(refOldContainer);

                CleanupCollectionControl(refOldContainer);
            }
        }

        protected override void CleanUpCollectionControls()
        {

            // Controls are disposed first, then the markers collection. The check below throws if
            // any marker still has a pending deferred action after the markers collection has been
            // disposed.
            if (CollectionControls != null)
            {
                CollectionControls.Dispose();
                SetCollectionControls(null);
            }

            //clear the markers
            if (m_refMarkers != null)
            {
                m_refMarkers.Dispose();
                m_refMarkers = null;
            }

            if(m_mapLoadingMarkerToPendingAction.Count() != 0)
                throw new Exception("Shouldn't be any pending item after internal collection disposing !");

            m_mapLoadingMarkerToPendingAction.Clear();
            // Also takes out of the shared "DEFAULT" pool any remaining entries that belong to
            // this control.
            IFWDeferredActionsPool.GetPoolForDispatcher(Dispatcher, "DEFAULT").RemoveListItems(this);
        }


        /// <summary>
        /// Marker to its deferred action that has not run yet. An entry leaves either when the
        /// action runs or in FinalizeRemoveMarker.
        /// </summary>
        protected Dictionary<IFWMapCollectionMarker, IFWDeferredActionDelegate> m_mapLoadingMarkerToPendingAction = new Dictionary<IFWMapCollectionMarker, IFWDeferredActionDelegate>();
        /// <summary>
        /// Realized item to its marker. Entries are only overwritten or cleared in Dispose, never
        /// removed when a marker is finalized.
        /// </summary>
        protected Dictionary<IFWCollectionRealizedItemVM, IFWMapCollectionMarker> m_mapRealizedItemToMarkers = new Dictionary<IFWCollectionRealizedItemVM, IFWMapCollectionMarker>();


        /// <summary>
        /// Create items controls when the realized items are loaded (their visuals are known)
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="args">Event args</param>
        protected override void OnSourceRealizedItemVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            //controls management
            var refSource = sender as IFWCollectionRealizedItemVM;

            if (refSource == null)
                return;

            // Detaches this handler from the item on the first call, whether that call came from
            // the event or from the deferred action.
            refSource.VisualChanged -= OnSourceRealizedItemVisualChanged;

            //check the state of visual dpendency
            var bIsLoaded = args.NewValue != null;

            // A null new visual builds no control and adds no marker, but the pending count below
            // is still released.
            if (bIsLoaded) //we add a control representing the realized item
            {
                // If the created object is not a Control, the cast yields null and the marker gets
                // a null container.
                var refContentControl = CreateControlForLoadedCollectionItem(refSource) as Control;

                IFWMapCollectionMarker refMarker;
                // Only items that went through CreateMarkerForCollectionItem have an entry. If the
                // map part is missing at this point, GetTemplateParts adds the existing markers
                // later.
                if (m_mapRealizedItemToMarkers.TryGetValue(refSource, out refMarker))
                {
                    refMarker.ContainerControl = refContentControl;

                    if (m_refPARTMap != null)
                        m_refPARTMap.AddMarker(refMarker);
                }
            }

            // Balances the AddDeferredAction made when the marker was created.
            RemoveDeferredAction();
        }
        #endregion

        #region Capture thief management

        protected override void UpdateCaptureThiefProperties()
        {
            if (m_refPARTMap == null)
                return;

            // Parents of the map are not allowed to steal input capture from it.
            IFWCaptureThief.SetAllowsParentToStealCapture(m_refPARTMap, false);
        }


        #endregion

        #region Template overriding

        protected override void GetTemplateParts()
        {
            //templates
		    m_refPARTBingMapsCredentials = GetTemplateChild("PART_BingMapsCredentials") as Grid;
            m_refPARTMapQuestCredentials = GetTemplateChild("PART_MapQuestCredentials") as Grid;
			m_refPARTNoCredentialsMessage = GetTemplateChild("PART_NoCredentialsMessage") as UIElement;
            m_refPARTGoogleWarningMessage = GetTemplateChild("PART_GoogleWarningMessage") as FrameworkElement;
            m_refPARTMap = GetTemplateChild("PART_Map") as IFWGreatMaps;

            if (m_refPARTMap == null)
                throw new Exception("An " + GetType().Name + " must have a PART_Map with IFWGreatMapsEx type");

            m_refPARTMap.UseDeferredCollection = false;

            if (m_refMarkers != null)
            {
                // Copies the markers into a list before adding them, so the map gets the markers
                // created before the template was applied and the loop does not enumerate the live
                // collection.
                var refExistingMarkers = new List<IFWMapCollectionMarker>(m_refMarkers);

                foreach (var marker in refExistingMarkers)
                    m_refPARTMap.AddMarker(marker);
            }
        }

        protected override void ClearTemplateParts()
        {
            m_refPARTBingMapsCredentials = null;
            m_refPARTMapQuestCredentials = null;
			m_refPARTNoCredentialsMessage = null;

            if (m_refPARTMap != null)
            {
                // The map is disposed only when its visual parent is a Grid, after it is removed
                // from that parent. Exceptions from Dispose are logged at medium priority and not
                // rethrown, and the reference is cleared in every case.
                var refParent = VisualTreeHelper.GetParent(m_refPARTMap) as Grid;
                if (refParent != null)
                {
                    refParent.Children.Remove(m_refPARTMap);
                    try
                    {
                        m_refPARTMap.Dispose();
                    }
                    catch (Exception e)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Disposing GreatMap throw a exception :" + e.Message, IFWLogPriority.Medium);
                    }
                }
                m_refPARTMap = null;
            }
        }

        protected override void BindToTemplateParts()
        {
            if (m_refPARTMap != null)
            {
                // Before any provider has been chosen, the map uses GMap.NET's EmptyProvider.
                if (m_refProviderWrapper != null)
                    m_refPARTMap.MapProvider = m_refProviderWrapper;
                else
                    m_refPARTMap.MapProvider = GMapProviders.EmptyProvider;

                // Map-side moves reach the view model's viewport through this handler;
                // UnbindFromTemplateParts detaches it.
                m_refPARTMap.ViewportChanged += OnPARTMapViewportChanged;
            }
        }

        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTMap != null)
            {
                m_refPARTMap.ViewportChanged -= OnPARTMapViewportChanged;
            }
        }

        /// <summary>
        /// Scroll to the visual represented by the given name
        /// </summary>
        /// <param name="strVisualName">The name of the wanted visual</param>
        public override void ScrollToVisual(string strVisualName)
        {
            // Nothing happens without a collection and a view model; a name that matches no visual
            // is logged at high priority.
            if (Collection == null || TypedInterface == null)
                return;

            IFWContainableVisualVM refVisual = Collection.GetVisualByName(strVisualName);

            if (refVisual == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "ScrollToVisual: can't perform this action because there is no visual called '" + strVisualName + "'"
                + " in the collection '" + Collection.Name + "' !", IFWLogPriority.High);
                return;
            }

            ScrollToVisual(refVisual);
        }

        /// <summary>
        /// Scroll to the given visual
        /// </summary>
        /// <param name="refVisual">The wanted visual</param>
        public override void ScrollToVisual(IFWVisualVM refVisual)
        {
            var refContainerVisual = refVisual as IFWContainableVisualVM;

            if (refContainerVisual == null)
                return;

            // Only visuals held by a map container family are centered, through the view model's
            // CenterOnCoordinate; other visuals are ignored.
            var refMapFamilly = refContainerVisual.ContainerInterface as IIFWMapContainerFamily;

            if (refMapFamilly != null)
                TypedInterface.CenterOnCoordinate(refMapFamilly.Latitude.Value, refMapFamilly.Longitude.Value);

        }

        #endregion

        #region Assets initialization

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWMapCollectionViewVM refAssetViewVM)
        {
            // Base initialization runs first. The flag is then held across UpdateAll so UpdateZoom
            // takes the initial two-step path and map viewport events raised meanwhile are not
            // copied back.
            base.InitializeTemplatePartsFromAssetViewVM(refAssetViewVM);

            m_bIsInitializing = true;

            UpdateAll();

            m_bIsInitializing = false;
        }


        protected override void OnTypedInterfaceChanged(IFWMapCollectionViewVM refOldValue, IFWMapCollectionViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Handlers are detached from the old view model before the base call and attached
                // to the new one after it, so only one view model drives this control at a time.
                refOldValue.MapProviderChanged -= OnTypedInterfaceMapProviderChanged;
                refOldValue.CacheTypeChanged -= OnCacheTypeChanged;
                refOldValue.DisplayModeChanged -= OnDisplayModeChanged;
                refOldValue.LanguageChanged -= OnLanguageChanged;
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
                refOldValue.ViewportChangeRequested -= OnTypedInterfaceViewportChangeRequested;
            }

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.MapProviderChanged += OnTypedInterfaceMapProviderChanged;
                refNewValue.CacheTypeChanged += OnCacheTypeChanged;
                refNewValue.DisplayModeChanged += OnDisplayModeChanged;
                refNewValue.LanguageChanged += OnLanguageChanged;
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
                refNewValue.ViewportChangeRequested += OnTypedInterfaceViewportChangeRequested;
            }
        }

        protected override void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);

            // Adds a default tile caching service to the new locator when it has none, then hands
            // the new locator to the current provider wrapper.
            if (newServicesLocator != null && !newServicesLocator.HasService<IIFWTileCachingService>())
            {
                newServicesLocator.Add<IIFWTileCachingService>(new IFWTileCachingService());
            }

            if (m_refProviderWrapper != null)
                m_refProviderWrapper.ServicesLocator = newServicesLocator;
        }

        #endregion


        #region Diplay info updating
        #region Container relation state

        #region Handlers

        private void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            UpdateContainerRelationState(args.NewValue);
        }
        #endregion

        #region Updates

        /// <summary>
        /// Update the state of the linked control and assets link (for example : PART_Map or TypedInterface)
        /// </summary>
        /// <param name="state">The container state</param>
        protected void UpdateContainerRelationState(ContainerContentRelations state)
        {
            if (m_refPARTMap != null)
            {
                // Background, simple content and floating relations make the map ignore hit
                // testing; the two direct-content relations let it take input. Any other value
                // leaves the setting as it was.
                switch (state)
                {
                    case ContainerContentRelations.Backgroung:
                    case ContainerContentRelations.SimpleContent:
                    case ContainerContentRelations.Floating:
                        m_refPARTMap.IsHitTestVisible = false;
                        break;
                    case ContainerContentRelations.DirectAndIndirectContent:
                    case ContainerContentRelations.DirectContent:
                        m_refPARTMap.IsHitTestVisible = true;
                        break;
                }
            }
        }

        #endregion
        #endregion


        /// <summary>
        /// Tap recognition management
        /// </summary>
        /// <param name="refCapturedElement">Interaction input element</param>
        /// <param name="localPosition">Local position</param>
        /// <param name="screenPosition">Screen position</param>
        protected override void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            //store the tap coordinates for add coordinates/visual functionalities
            if (m_refPARTMap != null && TypedInterface != null)
            {
                // The integer casts truncate fractional pixels, so a local X of 10.7 is converted
                // as 10.
                PointLatLng refLatLong = m_refPARTMap.FromLocalToLatLng((int)localPosition.X, (int)localPosition.Y);
                TypedInterface.StoreLastTappedCoordinates(refLatLong.Lat, refLatLong.Lng);
            }

            base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
        }

        /// <summary>
        /// Double tap recognition management
        /// </summary>
        /// <param name="refCapturedElement">Interaction input element</param>
        /// <param name="localPosition">Local position</param>
        /// <param name="screenPosition">Screen position</param>
        protected override void ManageDoubleTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            //we manage the zoom to tap behavior
            if (m_refPARTMap != null && TypedInterface != null)
            {
                //control tap to zoom native behavior
                if (TypedInterface.IsDoubleTapToZoomEnabled)
                {
                    if (TypedInterface.AllowScaleMap)
                    {
                        // Zooms in by one level around the tapped point, converted from screen to
                        // map coordinates. This happens only when both double-tap zoom and map
                        // scaling are allowed, while the stored coordinates below use the local
                        // position.
                        var refPoint = m_refPARTMap.PointFromScreen(screenPosition);
                        m_refPARTMap.SetZoom(m_refPARTMap.Zoom + 1, (int)refPoint.X, (int)refPoint.Y);
                    }
                }

                //storing tapped coordinates
                PointLatLng refLatLong = m_refPARTMap.FromLocalToLatLng((int)localPosition.X, (int)localPosition.Y);
                TypedInterface.StoreLastTappedCoordinates(refLatLong.Lat, refLatLong.Lng);
            }

            base.ManageDoubleTapRecognition(refCapturedElement, localPosition, screenPosition);
        }

        #region Viewport binding

        protected override void BindToViewport(IFWMapViewport refViewport)
        {
            if (refViewport == null)
                return;

            // Each subscription here has a matching unsubscription in UnbindFromViewport.
            refViewport.LatitudeChanged += OnViewportLatitudeChanged;
            refViewport.LongitudeChanged += OnViewportLongitudeChanged;
            refViewport.HeadingChanged += OnViewportHeadingChanged;
            refViewport.ZoomChanged += OnViewportZoomChanged;
            refViewport.ChangeViewportRequested += OnChangeViewportRequested;
        }

        protected override void UnbindFromViewport(IFWMapViewport refViewport)
        {
            if (refViewport == null)
                return;

            refViewport.LatitudeChanged -= OnViewportLatitudeChanged;
            refViewport.LongitudeChanged -= OnViewportLongitudeChanged;
            refViewport.HeadingChanged -= OnViewportHeadingChanged;
            refViewport.ZoomChanged -= OnViewportZoomChanged;
            refViewport.ChangeViewportRequested -= OnChangeViewportRequested;
        }

        #endregion

        #region Zoom

        #region Handlers

        protected void OnPARTMapViewportChanged(object sender, RoutedEventArgs e)
        {
            var refMap = sender as IFWGreatMaps;

            // Copies map moves into the viewport, but not during initialization or while the map's
            // viewport animation runs, so intermediate animated positions are not written. The
            // flag around the writes stops the viewport handlers from sending the values back.
            if (TypedInterface != null && TypedInterface.Viewport != null && !m_bIsInitializing && refMap != null && !refMap.IsViewportAnimationRunning)
            {
                m_bIsUserInput = true;
                TypedInterface.Viewport.Latitude = refMap.Latitude;
                TypedInterface.Viewport.Longitude = refMap.Longitude;
                TypedInterface.Viewport.Zoom = refMap.Zoom;
                m_bIsUserInput = false;
            }
        }

        private void OnPARTMapTileLoadStart()
        {
            // Runs once: it detaches itself on the first tile load start, then applies the
            // viewport's real zoom that UpdateZoom held back during initialization.
            m_refPARTMap.OnTileLoadStart -= OnPARTMapTileLoadStart;

            m_refPARTMap.SetCenteredZoom(TypedInterface.Viewport.Zoom);
        }

        protected void OnViewportZoomChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Skipped while OnPARTMapViewportChanged is writing, because the map already has this
            // zoom.
            if (!m_bIsUserInput)
            {
                UpdateZoom();
            }
        }
        #endregion

        #endregion



        #region Heading

        #region Handlers

        protected void OnViewportHeadingChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
        }
        #endregion

        #endregion

        #region Longitude

        #region Handlers

        protected void OnViewportLongitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Skipped while OnPARTMapViewportChanged is writing, because the map already has this
            // longitude.
            if (!m_bIsUserInput)
            {
                UpdateLongitude();
            }
        }
        #endregion

        #endregion

        #region Latitude

        #region Handlers

        protected void OnViewportLatitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Skipped while OnPARTMapViewportChanged is writing, because the map already has this
            // latitude.
            if (!m_bIsUserInput)
            {
                UpdateLatitude();
            }
        }

        #endregion


        /// <summary>
        /// Context location requested event handler
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="args">Event args</param>
        protected void OnChangeViewportRequested(object sender, IFWChangeMapViewportRequestedEventArgs args)
        {
            //we redirect the action to framework element or we update the co-domain asset viewvm
            if (IsVisible)
            {
                // When visible, the map animates to the target; map events during the animation
                // are not copied into the viewport.
                if (m_refPARTMap == null)
                    return;

                m_refPARTMap.AnimateTo(args.Latitude, args.Longitude, args.Zoom);
            }
            else
            {
                if (m_refPARTMap != null)
                {
                    // When hidden, there is no animation: the map part, if present, and the view
                    // model's viewport are both set directly to the requested values.
                    m_refPARTMap.Latitude = args.Latitude;
                    m_refPARTMap.Longitude = args.Longitude;
                    m_refPARTMap.Zoom = args.Zoom;
                }

                TypedInterface.Viewport.Latitude = args.Latitude;
                TypedInterface.Viewport.Longitude = args.Longitude;
                TypedInterface.Viewport.Zoom = args.Zoom;
            }
        }
        #endregion

        #region Provider

        #region Handlers

        protected virtual void OnTypedInterfaceMapProviderChanged(object sender, IFWPropertyChangedEventArgs<IFWMapProvider> args)
        {
            // All three handlers rebuild the provider choice, because the pool key depends on the
            // provider, the display mode and, for Bing, the language.
            UpdateProvider();
        }

        protected virtual void OnDisplayModeChanged(IFWTreeViewModel refSource, IFWMapDisplayModeChangedTreeEventArgs ifwMapDisplayModeChangedTreeEventArgs)
        {
            UpdateProvider();
        }

        protected virtual void OnLanguageChanged(object sender, IFWPropertyChangedEventArgs<IFWMapLanguage> args)
        {
            UpdateProvider();
        }
        #endregion

        #endregion

        #region Cache

        #region Handlers

        private void OnCacheTypeChanged(object sender, IFWPropertyChangedEventArgs<IFWTileCacheType> args)
        {
            UpdateCacheType();
        }
        #endregion

        #endregion


        #region Visibility Offset

        #region Handlers

        protected void OnTypedInterfaceViewportChangeRequested(IFWTreeViewModel refSource, IFWMapViewportChangeRequestedTreeEventArgs e)
        {
            if (m_refPARTMap != null)
            {
                double dTLLat = e.LatitudeTopLeft;
                double dTLLong = e.LongitudeTopLeft;
                // Abs makes width and height independent of corner order. A top-left corner of 48,
                // 2 and a bottom-right corner of 46, 4 give a rectangle at 48, 2 that is 2 wide
                // and 2 high.
                double dRectLongWidth = Math.Abs(e.LongitudeBottomRight - e.LongitudeTopLeft);
                double dRectLatHeight = Math.Abs(e.LatitudeBottomRight - e.LatitudeTopLeft);
                RectLatLng refRect = new RectLatLng(dTLLat, dTLLong, dRectLongWidth, dRectLatHeight);
                m_refPARTMap.SetZoomToFitRect(refRect);
            }
        }
        #endregion




        #endregion

        #endregion

        #region Diplay info updating
        #region Assets init

        #region Handlers
        #endregion

        private void UpdateAll()
        {
            // Needs both Collection and TypedInterface; each update below also checks its own
            // preconditions and returns quietly if the map part or viewport is missing.
            if (Collection == null || TypedInterface == null)
                return;

            UpdateCacheType();
            UpdateProvider();
            UpdateLatitude();
            UpdateLongitude();
            UpdateZoom();
            UpdateContainerRelationState(TypedInterface.ContainerContentRelation);
        }
        #endregion

        #endregion


        #region Diplay info updating
        #region Container relation state
        #endregion
        #region Zoom

        /// <summary>
        /// Update the current zoom value
        /// </summary>
        private void UpdateZoom()
        {
            if (Collection == null || TypedInterface == null)
                return;

            if (TypedInterface.Viewport == null)
                return;

            if (m_refPARTMap == null)
                return;

            // During initialization the map starts two levels out, but never below 1, and the real
            // zoom is applied at the first tile load. A viewport zoom of 12 starts at 10 and then
            // goes to 12; a zoom of 2 starts at 1.
            if (m_bIsInitializing)
            {
                m_refPARTMap.Zoom = Math.Max(TypedInterface.Viewport.Zoom - 2, 1);
                m_refPARTMap.OnTileLoadStart += OnPARTMapTileLoadStart;
            }

            else
                m_refPARTMap.SetCenteredZoom(TypedInterface.Viewport.Zoom);
        }
        #endregion

        #region Latitude

        /// <summary>
        /// Update the map latiude value
        /// </summary>
        private void UpdateLatitude()
        {
            if (Collection == null || TypedInterface == null)
                return;

            if (TypedInterface.Viewport == null)
                return;

            if (m_refPARTMap == null)
                return;

            // Written straight to the map; no conversion or clamping is done here.
            m_refPARTMap.Latitude = TypedInterface.Viewport.Latitude;

        }
        #endregion

        #region Longitude

        /// <summary>
        /// Update the map longitude value
        /// </summary>
        private void UpdateLongitude()
        {
            if (Collection == null || TypedInterface == null)
                return;

            if (TypedInterface.Viewport == null)
                return;

            if (m_refPARTMap == null)
                return;

			            // Written straight to the map; no conversion or clamping is done here.
			            m_refPARTMap.Longitude = TypedInterface.Viewport.Longitude;
        }
        #endregion

        #region Provider

        /// <summary>
        /// Update the provider
        /// </summary>
        private void UpdateProvider()
        {
            if (Collection == null || TypedInterface == null)
                return;

            GMapProvider refProvider;


            string strProviderId = null;

            // Each branch builds a pool key, then reuses the provider cached under that key or
            // creates and caches it. A provider value with no branch returns without touching
            // Provider or the overlays.
            switch (TypedInterface.MapProvider)
            {
	            case IFWMapProvider.MapQuest:
		        strProviderId = IFWMapProvider.MapQuest + "_" + TypedInterface.DisplayMode;

                    if (!s_refProvidersPool.TryGetValue(strProviderId, out refProvider))
                    {
                        switch (TypedInterface.DisplayMode)
                        {
				        case IFWMapDisplayMode.Map:
							refProvider = IFWOpenStreetMapProvider.MapQuestProvider;
					        break;
				        case IFWMapDisplayMode.Satellite:
							refProvider = IFWOpenStreetMapProvider.MapQuestSatelliteProvider;
					        break;
				        case IFWMapDisplayMode.Hybrid:
							refProvider = IFWOpenStreetMapProvider.MapQuestHybridProvider;
					        break;
				        default:
					        // A display mode other than Map, Satellite or Hybrid throws before
					        // anything is cached.
					        throw new ArgumentOutOfRangeException();
			        }
                        s_refProvidersPool[strProviderId] = refProvider;
                    }
		        break;
	        case IFWMapProvider.Google:
		        // The key includes the display mode, but every mode gets the same GoogleMap
		        // provider.
		        strProviderId = IFWMapProvider.Google + "_" + TypedInterface.DisplayMode;

		        	if (!s_refProvidersPool.TryGetValue(strProviderId, out refProvider))
			        {
				        refProvider = GMapProviders.GoogleMap;
                        s_refProvidersPool[strProviderId] = refProvider;
			        }
		        break;
	        case IFWMapProvider.Bing:
                // Bing keys also carry the language, because the language is passed to the
                // provider's constructor; for example, "Bing_Satellite_" is followed by the
                // language value.
                strProviderId = IFWMapProvider.Bing + "_" + TypedInterface.DisplayMode + "_" + TypedInterface.Language;

                if (!s_refProvidersPool.TryGetValue(strProviderId, out refProvider))
	        {
		        string strUrlFormat = null;

		        switch (TypedInterface.DisplayMode)
		        {
			        case IFWMapDisplayMode.Map:
				        strUrlFormat = IFWBingMapProvider.MapUrlFormat;
				        break;
			        case IFWMapDisplayMode.Satellite:
				        strUrlFormat = IFWBingMapProvider.SatelliteUrlFormat;
				        break;
			        case IFWMapDisplayMode.Hybrid:
				        strUrlFormat = IFWBingMapProvider.HybridUrlFormat;
				        break;
			        default:
				        throw new ArgumentOutOfRangeException();
		        }

		        // A blank or whitespace-only API key is passed on as null.
		        var strApiKey = !string.IsNullOrWhiteSpace(TypedInterface.MapsAPIKey) ?
							TypedInterface.MapsAPIKey : null;

		        refProvider = new IFWBingMapProvider(strUrlFormat,
			        IFWMapCollectionViewVM.LanguageAssociations[TypedInterface.Language],
			        strApiKey);
                        s_refProvidersPool[strProviderId] = refProvider;
            }
		        break;
	        default:
		        return;
	        }


            // The setter only acts when this is a different instance, so choosing a pooled
            // provider that is already in use does not rebuild the wrapper.
            Provider = refProvider;

            // Called on every successful selection, but UpdateCredentials itself does nothing
            // unless the provider value changed since its last run.
            UpdateCredentials();
        }
        #endregion

        #region Cache

        protected virtual void UpdateCacheType()
        {
            if (TypedInterface == null)
                return;

            if (m_refPureImageConfiguration == null)
                return;

            // Changes the shared configuration object that HandleProviderChanged gives to each
            // wrapper, so the wrapper is not rebuilt here.
            m_refPureImageConfiguration.CacheType = TypedInterface.CacheType;
        }

        protected virtual void UpdateCredentials()
        {
            if (TypedInterface == null)
                return;

            if (m_refPARTMap == null)
                return;

            // All overlays are hidden first, then only the one that matches the current provider
            // is shown.
            if (m_refLastProviderCredited == null || m_refLastProviderCredited != TypedInterface.MapProvider)
            {

                #region Hide message
                if (m_refPARTBingMapsCredentials != null)
                    m_refPARTBingMapsCredentials.Visibility = Visibility.Collapsed;

                if (m_refPARTMapQuestCredentials != null)
                    m_refPARTMapQuestCredentials.Visibility = Visibility.Collapsed;

                if (m_refPARTNoCredentialsMessage != null)
                    m_refPARTNoCredentialsMessage.Visibility = Visibility.Collapsed;

                if (m_refPARTGoogleWarningMessage != null)
                    m_refPARTGoogleWarningMessage.Visibility = Visibility.Collapsed;
                #endregion

                switch (TypedInterface.MapProvider)
                {
                    case IFWMapProvider.MapQuest:
                        if (m_refPARTMapQuestCredentials != null)
                            m_refPARTMapQuestCredentials.Visibility = Visibility.Visible;
                        break;
                    case IFWMapProvider.Google:
                        if (m_refPARTGoogleWarningMessage != null)
                        {
                            m_refPARTGoogleWarningMessage.Visibility = Visibility.Visible;

                            var bInDesignMode = false;

                            // The Google warning is aligned to the top in design mode and
                            // stretched otherwise; it is treated as not design mode when the
                            // locator or the runtime service is missing.
                            if (ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>())
                                bInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;

                            if (bInDesignMode)
                                m_refPARTGoogleWarningMessage.VerticalAlignment = VerticalAlignment.Top;
                            else
                                m_refPARTGoogleWarningMessage.VerticalAlignment = VerticalAlignment.Stretch;
                        }
                        break;
                    case IFWMapProvider.Bing:
                        if (m_refPARTBingMapsCredentials != null)
                            m_refPARTBingMapsCredentials.Visibility = Visibility.Visible;
                        // For Bing the credentials grid is always shown, and the no-credentials
                        // message only when the API key is blank.
                        if (string.IsNullOrWhiteSpace(TypedInterface.MapsAPIKey) && m_refPARTNoCredentialsMessage != null)
                            m_refPARTNoCredentialsMessage.Visibility = Visibility.Visible;
                        break;
                }

                // Recorded so later calls with the same provider leave the overlays alone.
                m_refLastProviderCredited = TypedInterface.MapProvider;

                if (m_refPARTMap != null)
                    m_refPARTMap.UpdateCopyright(9, Brushes.Transparent, null, null);
            }
        }
        #endregion
        #endregion

        #region Properties

        #region Provider


        /// <summary>
        /// Setting runs ValidateProviderChange, then HandleProviderChanged, then the
        /// ProviderChanged event, and nothing happens when the validation returns false.
        /// </summary>
        public GMapProvider Provider
        {
            get
            {
                return m_refProvider;
            }
            set
            {
                GMapProvider refOldValue = m_refProvider;

                if (ValidateProviderChange(refOldValue, value))
                {
                    m_refProvider = value;
                    HandleProviderChanged(refOldValue, m_refProvider);
                    RaiseProviderChanged(refOldValue, m_refProvider);
                }
            }

        }

        /// <summary>
        /// Backing delegate for ProviderChanged, read by RaiseProviderChanged.
        /// </summary>
        private IFWPropertyChangedEventHandler<GMapProvider> ProviderChangedEventHandler;

        public event IFWPropertyChangedEventHandler<GMapProvider> ProviderChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<GMapProvider> refHandler;
                // Lock-free add: the combined delegate is stored only if the field still holds the
                // value that was read, and the loop retries after a concurrent change.
                IFWPropertyChangedEventHandler<GMapProvider> refHandlerAssumed = ProviderChangedEventHandler;
                do
                {
                    refHandler = refHandlerAssumed;
                    IFWPropertyChangedEventHandler<GMapProvider> refHandlerNew = (IFWPropertyChangedEventHandler<GMapProvider>)Delegate.Combine(refHandler, value);
                    refHandlerAssumed = System.Threading.Interlocked.CompareExchange(ref ProviderChangedEventHandler, refHandlerNew, refHandler);

                } while (refHandlerAssumed != refHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<GMapProvider> refHandler;
                // Lock-free remove, with the same compare-and-retry loop as add.
                IFWPropertyChangedEventHandler<GMapProvider> refHandlerAssumed = ProviderChangedEventHandler;
                do
                {
                    refHandler = refHandlerAssumed;
                    IFWPropertyChangedEventHandler<GMapProvider> refHandlerNew = (IFWPropertyChangedEventHandler<GMapProvider>)Delegate.Remove(refHandler, value);
                    refHandlerAssumed = System.Threading.Interlocked.CompareExchange(ref ProviderChangedEventHandler, refHandlerNew, refHandler);

                } while (refHandlerAssumed != refHandler);
            }
        }

        /// <summary>
        /// Provider property changed handler 
        /// </summary>
        /// <param name="refOldValue">Property old value</param>
        /// <param name="refNewValue">Property new value</param>
        protected void RaiseProviderChanged(GMapProvider refOldValue, GMapProvider refNewValue)
        {
            // Raised after HandleProviderChanged, so subscribers already find the new wrapper on
            // the map.
            if (ProviderChangedEventHandler != null)
            {
                ProviderChangedEventHandler(this, new IFWPropertyChangedEventArgs<GMapProvider>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The old value and requested value are differents ?
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        /// <returns>Return the check result</returns>
        protected virtual bool ValidateProviderChange(GMapProvider refOldValue, GMapProvider refRequestedValue)
        {
            // Compares references, so reusing the same pooled provider counts as no change.
            return refOldValue != refRequestedValue;
        }


        /// <summary>
        /// Handle the propery provider value changed 
        /// </summary>
        /// <param name="refOldValue">Property old value</param>
        /// <param name="refNewValue">Property new value</param>
        protected virtual void HandleProviderChanged(GMapProvider refOldValue, GMapProvider refNewValue)
        {
            // The new wrapper is created and put on the map before the old one is disposed. A null
            // provider leaves no wrapper and gives the map EmptyProvider.
            var refLastWrapper = m_refProviderWrapper;
            if (refNewValue != null)
                m_refProviderWrapper = new IFWGreatMapsProviderWrapper(refNewValue)
            {
                ServicesLocator = ServicesLocator,
                PureImageConfiguration = m_refPureImageConfiguration
            };
            else
                m_refProviderWrapper = null;

            if (m_refPARTMap != null)
            {
                if (m_refProviderWrapper != null)
                    m_refPARTMap.MapProvider = m_refProviderWrapper;
                else
                    m_refPARTMap.MapProvider = GMapProviders.EmptyProvider;
            }

            if (refLastWrapper != null)
                refLastWrapper.Dispose();
        }
        #endregion
        #endregion

        #region Disposing

        public override void Dispose()
        {
            // Setting Provider to null disposes the current wrapper through HandleProviderChanged
            // before the shared image configuration is disposed.
            Provider = null;

            if (m_refPureImageConfiguration != null)
            {
                m_refPureImageConfiguration.Dispose();
                m_refPureImageConfiguration = null;
            }

            base.Dispose();

            // The item-to-marker map is cleared only after base disposal has run.
            m_mapRealizedItemToMarkers.Clear();
        }

        #endregion
    }
}
