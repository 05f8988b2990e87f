using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore.Reflection;
using System;


namespace SellaNex.Assets.Medias.AssetViews
{
    /// <summary>
    /// Default implementation of 3D object view.
    /// </summary>
    [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = true)]
    [IFWAssetViewDefinition(Name = "Default3DModel", ContractType = typeof(IIFWObject3DContract), Renderer = "WPF 2D;WPF 3D")]
	public class IFWDefaultObject3DViewVM : IFWAssetViewVM<IIFWObject3DContract>, IIFWTitleConfigurableAssetView, IIFWColorConfigurableAssetView, IIFWControlsBarAssetView
	{
		#region REFERENCES
		// X rotation constants
		private const double c_dXROTATION_MINIMUM = 0.0;
		/// <summary>
		/// Rotations are in degrees. The range is inclusive, and the composer range attributes and
		/// SetViewport arguments reuse these limits.
		/// </summary>
		private const double c_dXROTATION_MAXIMUM = 360.0;
		// Y rotation constants
		private const double c_dYROTATION_MINIMUM = 0.0;
		private const double c_dYROTATION_MAXIMUM = 360.0;
		// Z rotation constants
		private const double c_dZROTATION_MINIMUM = 0.0;
		private const double c_dZROTATION_MAXIMUM = 360.0;

		// Current X rotation reference
		protected double m_refCurrentXRotation = 0.0;
		// Current Y rotation reference
		protected double m_refCurrentYRotation = 0.0;
		// Current Z rotation reference
		protected double m_refCurrentZRotation = 0.0;

		// X rotation reference
		protected double m_refXRotation = 0.0;
		// Y rotation reference
		protected double m_refYRotation = 0.0;
		// Z rotation reference
		protected double m_refZRotation = 0.0;

		// Zoom constants
		private const double c_dZOOM_MINIMUM = 0.5;
		/// <summary>
		/// The Zoom, MinZoom and MaxZoom ranges all share 0.5..10, but each property is checked
		/// only against its own pair.
		/// </summary>
		private const double c_dZOOM_MAXIMUM = 10.0;
		// Minimal zoom constants
		private const double c_dMINZOOM_MINIMUM = 0.5;
		private const double c_dMINZOOM_MAXIMUM = 10.0;
		// Maximal zoom constants
		private const double c_dMAXZOOM_MINIMUM = 0.5;
		private const double c_dMAXZOOM_MAXIMUM = 10.0;

		// Zoom reference
		protected double m_refZoom = 1.0;
		// Current zoom reference
		protected double m_refCurrentZoom = 1.0;
		// Allow zoom reference
		protected bool m_refAllowZoom = true;
		// Minimal zoom reference
		protected double m_refMinZoom = 0.5;
		// Maximal zoom reference
		protected double m_refMaxZoom = 10.0;

		// View reset sped constants
		private const double c_dANIMATION_SPEED_MINIMUM = 60.0;
		/// <summary>
		/// The speed is in degrees per second according to AnimationSpeed's summary. It is enforced
		/// only by logging, never by rejection.
		/// </summary>
		private const double c_dANIMATION_SPEED_MAXIMUM = 720.0;

		// View reset sped reference : - property deprecated (use AnimationSpeed instead)
		protected double m_refViewResetSpeed = 180.0d;
		// Animation reset sped reference
		protected double m_refAnimationSpeed = 180.0d;

		// Allow X rotation reference
		protected bool m_refAllowXRotation = true;
		// Allow Y rotation reference
		protected bool m_refAllowYRotation = true;
		// Allow Z rotation reference
		protected bool m_refAllowZRotation = true;
		// Allow user interaction with the model
		protected bool m_refAllowInteraction = true;

		// Use model lights reference
		protected bool m_refEnableLights;
		// Use model cameras reference
		protected bool m_refEnableCameras;

		// Show title reference
		protected bool m_refShowTitle;
		// Use flat style for title
		protected bool m_refTitleFlat;
		// Radius of title filter
		protected double m_refTitleRadius = 10.0d;
		// Title text color
		protected IFWColor m_refTextColor = new IFWColor("#FFFFFFFF");
		// Title fill color
		protected IFWColor m_refTitleFillColor = new IFWColor("#CC000000");
		// Title outline color
		protected IFWColor m_refTitleOutlineColor = new IFWColor("#C0AAAAAA");

		/// <summary>
		/// Color reference
		/// </summary>
		protected IFWColor m_refColor;

		// Show curtain shadows reference
		protected bool m_refShowCurtainShadows;

		// Allow controls on 3D object views
		protected bool m_refShowControls = true;

		// Controls flat style reference
		protected bool m_refControlsFlat;
		// Show shadow
		protected bool m_refControlsShadow;
		// Radius of controls filter
		protected double m_refControlsRadius = 10.0d;
		// Controls fill color
		protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");
		// Controls outline color
		protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");

		// Reset button icon reference
		protected System.Uri m_refResetButtonIcon;
		#endregion

		#region Composer accessibles events
		/// <summary>
		/// X Rotation changed event
		/// </summary>
		public static IFWTreeEvent CurrentXRotationChangedTreeEvent = new IFWTreeEvent("CurrentXRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// X Rotation changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler CurrentXRotationChanged
        {
            // Subscribers are stored by the base class under the static tree event rather than in
            // a delegate field. Add and remove must use the same event object.
            add { AddTreeEventHandler(CurrentXRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(CurrentXRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// Y current Rotation changed event
		/// </summary>
		public static IFWTreeEvent CurrentYRotationChangedTreeEvent = new IFWTreeEvent("CurrentYRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Y current Rotation changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler CurrentYRotationChanged
        {
            add { AddTreeEventHandler(CurrentYRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(CurrentYRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// Current Z Rotation changed event
		/// </summary>
		public static IFWTreeEvent CurrentZRotationChangedTreeEvent = new IFWTreeEvent("CurrentZRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Z current Rotation changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler CurrentZRotationChanged
        {
            add { AddTreeEventHandler(CurrentZRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(CurrentZRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// X Rotation changed event
		/// </summary>
		public static IFWTreeEvent XRotationChangedTreeEvent = new IFWTreeEvent("XRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// X Rotation changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler XRotationChanged
        {
            add { AddTreeEventHandler(XRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(XRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// Y Rotation changed event
		/// </summary>
		public static IFWTreeEvent YRotationChangedTreeEvent = new IFWTreeEvent("YRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Y Rotation changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler YRotationChanged
        {
            add { AddTreeEventHandler(YRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(YRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// Z Rotation changed event
		/// </summary>
		public static IFWTreeEvent ZRotationChangedTreeEvent = new IFWTreeEvent("ZRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Z Rotation changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler ZRotationChanged
        {
            add { AddTreeEventHandler(ZRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ZRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// Zoom changed event
		/// </summary>
		public static IFWTreeEvent ZoomChangedTreeEvent = new IFWTreeEvent("ZoomChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Zoom changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler ZoomChanged
        {
            add { AddTreeEventHandler(ZoomChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ZoomChangedTreeEvent, value); }
        }

		/// <summary>
		/// Current Zoom changed event
		/// </summary>
		public static IFWTreeEvent CurrentZoomChangedTreeEvent = new IFWTreeEvent("CurrentZoomChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Current Zoom changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler CurrentZoomChanged
        {
            add { AddTreeEventHandler(CurrentZoomChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(CurrentZoomChangedTreeEvent, value); }
        }

		/// <summary>
		/// Allow zoom changed event
		/// </summary>
		public static IFWTreeEvent AllowZoomChangedTreeEvent = new IFWTreeEvent("AllowZoomChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Allow zoom changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler AllowZoomChanged
        {
            add { AddTreeEventHandler(AllowZoomChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(AllowZoomChangedTreeEvent, value); }
        }

		/// <summary>
		/// Minimal zoom changed event
		/// </summary>
		public static IFWTreeEvent MinZoomChangedTreeEvent = new IFWTreeEvent("MinZoomChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Minimal zoom changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler MinZoomChanged
        {
            add { AddTreeEventHandler(MinZoomChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(MinZoomChangedTreeEvent, value); }
        }

		/// <summary>
		/// Maximal zoom changed event
		/// </summary>
		public static IFWTreeEvent MaxZoomChangedTreeEvent = new IFWTreeEvent("MaxZoomChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Maximal zoom changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler MaxZoomChanged
        {
            add { AddTreeEventHandler(MaxZoomChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(MaxZoomChangedTreeEvent, value); }
        }

		/// <summary>
		/// View reset speed changed event
		/// </summary>
		public static IFWTreeEvent ViewResetSpeedChangedTreeEvent = new IFWTreeEvent("ViewResetSpeedChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// View reset speed changer event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Event raised when the text has changed")]
        [Obsolete("'ViewResetSpeedChanged' event is deprecated. You must use 'AnimationSpeedChanged' event instead.")]
        public event IFWTreeEventHandler ViewResetSpeedChanged
        {
            add { AddTreeEventHandler(ViewResetSpeedChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ViewResetSpeedChangedTreeEvent, value); }
        }

        /// <summary>
        /// Animation speed changed event
        /// </summary>
        public static IFWTreeEvent AnimationSpeedChangedTreeEvent = new IFWTreeEvent("AnimationSpeedChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Animation speed changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Event raised when the text has changed")]
        public event IFWTreeEventHandler AnimationSpeedChanged
        {
            add { AddTreeEventHandler(AnimationSpeedChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(AnimationSpeedChangedTreeEvent, value); }
        }

		/// <summary>
		/// Allow X Rotation changed value changed event
		/// </summary>
		public static IFWTreeEvent AllowXRotationChangedTreeEvent = new IFWTreeEvent("AllowXRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Allow X Rotation changed value changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler AllowXRotationChanged
        {
            add { AddTreeEventHandler(AllowXRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(AllowXRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// Allow Y Rotation changed event
		/// </summary>
		public static IFWTreeEvent AllowYRotationChangedTreeEvent = new IFWTreeEvent("AllowYRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Allow Y Rotation changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler AllowYRotationChanged
        {
            add { AddTreeEventHandler(AllowYRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(AllowYRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// Allow Z Rotation changed event
		/// </summary>
		public static IFWTreeEvent AllowZRotationChangedTreeEvent = new IFWTreeEvent("AllowZRotationChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Allow Z Rotation changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler AllowZRotationChanged
        {
            add { AddTreeEventHandler(AllowZRotationChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(AllowZRotationChangedTreeEvent, value); }
        }

		/// <summary>
		/// Enable Light changed event
		/// </summary>
		public static IFWTreeEvent EnableLightsChangedTreeEvent = new IFWTreeEvent("EnableLightsChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Enable Lights changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler EnableLightsChanged
        {
            add { AddTreeEventHandler(EnableLightsChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(EnableLightsChangedTreeEvent, value); }
        }

		/// <summary>
		/// Enable Camera changed event
		/// </summary>
		public static IFWTreeEvent EnableCamerasChangedTreeEvent = new IFWTreeEvent("EnableCamerasChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Enable Cameras changed event
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
        public event IFWTreeEventHandler EnableCamerasChanged
        {
            add { AddTreeEventHandler(EnableCamerasChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(EnableCamerasChangedTreeEvent, value); }
        }

		/// <summary>
		/// Reset Camera asked event
		/// </summary>
		public static IFWTreeEvent ResetCameraAskedTreeEvent = new IFWTreeEvent("ResetCameraAsked", IFWRoutingMode.Direct);

        /// <summary>
        /// Reset camera asked event
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        public event IFWTreeEventHandler ResetCameraAsked
        {
            add { AddTreeEventHandler(ResetCameraAskedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ResetCameraAskedTreeEvent, value); }
        }

        /// <summary>
        /// Raise viewport change requested event
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        public event IFW3DViewportChangeRequestedTreeEventHandler ViewportChangeRequested
        {
            // The event identity lives on the event-args type, and RaiseViewportChangeRequested
            // must create args that match this key.
            add { AddTreeEventHandler(IFW3DViewportChangeRequestedTreeEventArgs.VIEWPORT_CHANGE_REQUESTED, value); }
            remove { RemoveTreeEventHandler(IFW3DViewportChangeRequestedTreeEventArgs.VIEWPORT_CHANGE_REQUESTED, value); }
        }

		/// <summary>
		/// Viewport resetted
		/// </summary>
		public static IFWTreeEvent ViewportResettedTreeEvent = new IFWTreeEvent("ViewportResetted", IFWRoutingMode.Direct);

        /// <summary>
        /// Evenement raised when the viewport has been reset.
        /// </summary>
        /// <remarks>
        /// This event will not relayed.
        /// </remarks>
        [IFWComposerAttribute(Category = "3D Model", SubCategory = " ", Family = " ", DisplayedName = "Viewport is reset", Description = "Raised when the viewport has been reset.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the viewport has been reset.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler ViewportResetted
        {
            add { AddTreeEventHandler(ViewportResettedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ViewportResettedTreeEvent, value); }
        }

        /// <summary>
        /// Evenement raised when the viewport has changed.
        /// </summary>
        /// <remarks>
        /// This event will not relayed.
        /// </remarks>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposerAttribute(Category = "3D Model", SubCategory = " ", Family = " ", DisplayedName = "Viewport is changed", Description = "Raised when the viewport has been changed.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the viewport has been changed.")]
        public event IFW3DViewportChangedTreeEventHandler ViewportChanged
        {
            // This key must match what IFW3DViewportChangedTreeEventArgs uses when
            // RaiseViewportChanged fires it.
            add { AddTreeEventHandler(IFW3DViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value); }
            remove { RemoveTreeEventHandler(IFW3DViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value); }
        }
		#endregion

		#region Title
		/// <summary>
		/// Allow interaction changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> AllowInteractionChanged;

		/// <summary>
		/// Provides access to the value of AllowInteractionChanged delegate.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">New value.</param>
		protected void RaiseAllowInteractionChanged(bool refOldValue, bool refNewValue)
		{
			// The handler is read twice, so an unsubscribe between the null test and the call
			// could leave it null. Copying it to a local first avoids that.
			if (AllowInteractionChanged != null)
				AllowInteractionChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Show title changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ShowTitleChanged;

        /// <summary>
        /// Provides access to the value of ShowTitleChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseShowTitleChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowTitleChanged != null)
                ShowTitleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Title flat style changed event.
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> TitleFlatChanged;

        /// <summary>
        /// Provides access to the value of TitleFlatChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseTitleFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (TitleFlatChanged != null)
                TitleFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Title radius changed event.
		/// </summary>
		public event IFWPropertyChangedEventHandler<double> TitleRadiusChanged;

        /// <summary>
        /// Provides access to the value of TitleRadiusChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseTitleRadiusChanged(double refOldValue, double refNewValue)
        {
            if (TitleRadiusChanged != null)
                TitleRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Title color changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;

        /// <summary>
        /// Provides access to the value of TextColorChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TextColorChanged != null)
                TextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Validate the changes the requested value of the title color
		/// </summary>
		/// <param name="refOldValue">refTextColor current value.</param>
		/// <param name="refRequestedValue">refTextColor requested value.</param>
		/// <returns>true if the changes is valid, false else.</returns>
		private bool ValidateTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
		{
			// The colour is validated through its string form, so refRequestedValue must not be
			// null. A null value throws here instead of being rejected.
			if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
			{
				IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);
				return false;
			}
					
			// Unlike ValidateColorChange, this also rejects an unchanged colour, so reassigning
			// the same text colour raises nothing.
			return refOldValue != refRequestedValue; ;
		}

		/// <summary>
		/// Title fill color changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> TitleFillColorChanged;

        /// <summary>
        /// Provides access to the value of TitleFillColorChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseTitleFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TitleFillColorChanged != null)
                TitleFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Title outline color changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> TitleOutlineColorChanged;

        /// <summary>
        /// Provides access to the value of TitleOutlineColorChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseTitleOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TitleOutlineColorChanged != null)
                TitleOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }
		#endregion

		#region Color
		/// <summary>
		/// Color changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;

        /// <summary>
        /// Provides access to the value of ColorChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ColorChanged != null)
                ColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Validate the changes the requested value of the color
		/// </summary>
		/// <param name="refOldValue">refColor current value.</param>
		/// <param name="refRequestedValue">refColor requested value.</param>
		/// <returns>true if the changes is valid, false else.</returns>
		protected virtual bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
		{
			// A null colour throws on ToString here.
			if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
			{
				IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);
				return false;
			}

			// Any valid colour is accepted even if it is unchanged, so Color raises ColorChanged
			// on every valid assignment.
			return true;
		}
		#endregion

		#region Curtain shadow
		/// <summary>
		/// Show curtain shadows changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ShowCurtainShadowsChanged;

        /// <summary>
        /// Provides access to the value of ShowCurtainShadowsChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowCurtainShadowsChanged != null)
                ShowCurtainShadowsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
		#endregion

		#region Controls
		/// <summary>
		/// Show controls changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;

        /// <summary>
        /// Provides access to the value of ShowControlsChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowControlsChanged != null)
                ShowControlsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Controls flat style changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

        /// <summary>
        /// Provides access to the value of ControlsFlatChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsFlatChanged != null)
                ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Controls shadow changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;

        /// <summary>
        /// Provides access to the value of ControlsShadowChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsShadowChanged != null)
                ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Controls radius changed event.
		/// </summary>
		public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

        /// <summary>
        /// Provides access to the value of ControlsRadiusChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ControlsRadiusChanged != null)
                ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Controls fill color changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

        /// <summary>
        /// Provides access to the value of ControlsFillColorChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsFillColorChanged != null)
                ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Controls outline color changed event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

        /// <summary>
        /// Provides access to the value of ControlsOutlineColorChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsOutlineColorChanged != null)
                ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Reset button icon changed delegate.
		/// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> ResetButtonIconChanged;

        /// <summary>
        /// Provides access to the value of ResetButtonIconChanged delegate.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseResetButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (ResetButtonIconChanged != null)
                ResetButtonIconChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Method called when ResetButtonIcon is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateResetButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            // This uses Uri equality, so assigning an equal Uri or null over null raises nothing.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method called when ResetButtonIcon has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleResetButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            // To be overloaded if required
        }
        #endregion

        #region IIFWObject3DContract Attributes (rotations)
        /// <summary>
        /// CurrentX current rotaton value.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Current X rotation", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double CurrentXRotation
        {
            get
            {
                return m_refCurrentXRotation;
            }
            set
            {
                double refOldValue = m_refCurrentXRotation;

                if (ValidateCurrentXRotationChange(refOldValue, value))
                {
                    // The order is store, then hook, then binding notification, then tree event.
                    // Overrides of the Handle method therefore already see the new field value,
                    // and they run before any listener.
                    m_refCurrentXRotation = value;

                    HandleCurrentXRotationChanged(refOldValue, m_refCurrentXRotation);

                    NotifyPropertyChanged("CurrentXRotation");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(CurrentXRotationChangedTreeEvent, this, refOldValue, m_refCurrentXRotation));
                }
            }
        }

        /// <summary>
        /// Method called when CurrentXRotation is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateCurrentXRotationChange(double refOldValue, double refRequestedValue)
        {
            // Current* rotations have no range check because the animation tasks and the view
            // write them freely. Only no-op changes are filtered here.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Method called when CurrentXRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleCurrentXRotationChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// CurrentY current rotaton value.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Current Y rotation", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double CurrentYRotation
        {
            get
            {
                return m_refCurrentYRotation;
            }
            set
            {
                double refOldValue = m_refCurrentYRotation;

                if (ValidateCurrentYRotationChange(refOldValue, value))
                {
                    m_refCurrentYRotation = value;

                    HandleCurrentYRotationChanged(refOldValue, m_refCurrentYRotation);

                    NotifyPropertyChanged("CurrentYRotation");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(CurrentYRotationChangedTreeEvent, this, refOldValue, m_refCurrentYRotation));
                }
            }
        }

        /// <summary>
        /// Method called when CurrentYRotation is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateCurrentYRotationChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Method called when CurrentYRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleCurrentYRotationChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// CurrentZ current rotaton value.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Current Z rotation", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double CurrentZRotation
        {
            get
            {
                return m_refCurrentZRotation;
            }
            set
            {
                double refOldValue = m_refCurrentZRotation;

                if (ValidateCurrentZRotationChange(refOldValue, value))
                {
                    m_refCurrentZRotation = value;

                    HandleCurrentZRotationChanged(refOldValue, m_refCurrentZRotation);

                    NotifyPropertyChanged("CurrentZRotation");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(CurrentZRotationChangedTreeEvent, this, refOldValue, m_refCurrentZRotation));
                }
            }
        }

        /// <summary>
        /// Method called when CurrentZRotation is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateCurrentZRotationChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Method called when CurrentZRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleCurrentZRotationChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// X rotation.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "X rotation", IsBrowsable = true, Category = "3D Model")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dXROTATION_MINIMUM, Max = c_dXROTATION_MAXIMUM, Precision = 1d)]
        public double XRotation
        {
            get
            {
                return m_refXRotation;
            }
            set
            {
                double refOldValue = m_refXRotation;

                if (ValidateXRotationChange(refOldValue, value))
                {
                    m_refXRotation = value;

                    HandleXRotationChanged(refOldValue, m_refXRotation);

                    NotifyPropertyChanged("XRotation");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(XRotationChangedTreeEvent, this, refOldValue, m_refXRotation));
                }
            }
        }

        /// <summary>
        /// Method called when XRotation is changing.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateXRotationChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dXROTATION_MINIMUM || refRequestedValue > c_dXROTATION_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "XRotation is not within the interval [" + c_dXROTATION_MINIMUM + "," + c_dXROTATION_MAXIMUM + "]", IFWLogPriority.High);
            }

            // Out-of-range values are logged above and then rejected here. Equality is tested with
            // IFWMathHelper.Equal rather than ==, so a value that only differs by rounding causes
            // no notification.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue) &&
                     refRequestedValue >= c_dXROTATION_MINIMUM && refRequestedValue <= c_dXROTATION_MAXIMUM;
        }

        /// <summary>
        /// Method called when XRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleXRotationChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// Y rotation.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Y rotation", IsBrowsable = true, Category = "3D Model")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dYROTATION_MINIMUM, Max = c_dYROTATION_MAXIMUM, Precision = 1d)]
        public double YRotation
        {
            get
            {
                return m_refYRotation;
            }
            set
            {
                double refOldValue = m_refYRotation;

                if (ValidateYRotationChange(refOldValue, value))
                {
                    m_refYRotation = value;

                    HandleYRotationChanged(refOldValue, m_refYRotation);

                    NotifyPropertyChanged("YRotation");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(YRotationChangedTreeEvent, this, refOldValue, m_refYRotation));
                }
            }
        }

        /// <summary>
        /// Method called when YRotation is changing.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateYRotationChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dYROTATION_MINIMUM || refRequestedValue > c_dYROTATION_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "YRotation is not within the interval [" + c_dYROTATION_MINIMUM + "," + c_dYROTATION_MAXIMUM + "]", IFWLogPriority.High);
            }

            // The range 0..360 is inclusive at both ends, so 0 and 360 are both accepted even
            // though they describe the same angle.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue) &&
                    refRequestedValue >= c_dYROTATION_MINIMUM && refRequestedValue <= c_dYROTATION_MAXIMUM;
        }

        /// <summary>
        /// Method called when YRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleYRotationChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// Z rotation.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Z rotation", IsBrowsable = true, Category = "3D Model")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dZROTATION_MINIMUM, Max = c_dZROTATION_MAXIMUM, Precision = 1d)]
        public double ZRotation
        {
            get
            {
                return m_refZRotation;
            }
            set
            {
                double refOldValue = m_refZRotation;

                if (ValidateZRotationChange(refOldValue, value))
                {
                    m_refZRotation = value;

                    HandleZRotationChanged(refOldValue, m_refZRotation);

                    NotifyPropertyChanged("ZRotation");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(ZRotationChangedTreeEvent, this, refOldValue, m_refZRotation));
                }
            }
        }

        /// <summary>
        /// Method called when ZRotation is changing.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateZRotationChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dZROTATION_MINIMUM || refRequestedValue > c_dZROTATION_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "ZRotation is not within the interval [" + c_dZROTATION_MINIMUM + "," + c_dZROTATION_MAXIMUM + "]", IFWLogPriority.High);
            }

            // The log entry and the rejection are separate steps. Changing the range in one place
            // without the other would let out-of-range values be stored silently or be rejected
            // without a log entry.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue) && 
                    refRequestedValue >= c_dZROTATION_MINIMUM && refRequestedValue <= c_dZROTATION_MAXIMUM;
        }

        /// <summary>
        /// Method called when ZRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleZRotationChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }
        #endregion

        #region IIFWObject3DContract Attributes (zoom)
		/// <summary>
		/// Zoom.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dZOOM_MINIMUM, Max = c_dZOOM_MAXIMUM, Precision = 0.1d)]
        [IFWComposerAttribute(DisplayedName = "Initial zoom", IsBrowsable = true, Category = "3D Model")]
        public double Zoom
        {
            get
            {
                return m_refZoom;
            }
            set
            {
                double refOldValue = m_refZoom;

                if (ValidateZoomChange(refOldValue, value))
                {
                    m_refZoom = value;

                    HandleZoomChanged(refOldValue, m_refZoom);

                    NotifyPropertyChanged("Zoom");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(ZoomChangedTreeEvent, this, refOldValue, m_refZoom));
                }
            }
        }

		/// <summary>
		/// Method called when Zoom is changing.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refRequestedValue">Expected value.</param>
		/// <returns>True if the change is validated, false otherwise.</returns>
		protected virtual bool ValidateZoomChange(double refOldValue, double refRequestedValue)
		{
			if (refRequestedValue < c_dZOOM_MINIMUM || refRequestedValue > c_dZOOM_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Zoom is not within the interval [" + c_dZOOM_MINIMUM + "," + c_dZOOM_MAXIMUM + "]", IFWLogPriority.High);
			}

			// Unlike the rotation validators, this one has no equality test. Setting the same
			// in-range zoom again still calls the handler, notifies the view and raises
			// ZoomChanged. For example, 1.0 followed by 1.0 raises the event twice.
			return refRequestedValue >= c_dZOOM_MINIMUM && refRequestedValue <= c_dZOOM_MAXIMUM;
		}

		/// <summary>
		/// Method called when Zoom has changed.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">New value.</param>
		protected virtual void HandleZoomChanged(double refOldValue, double refNewValue)
		{
			// To be overloaded if required
		}

        /// <summary>
        /// CurrentZoom current coom value.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Current zoom", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double CurrentZoom
        {
            get
            {
                return m_refCurrentZoom;
            }
            set
            {
                double refOldValue = m_refCurrentZoom;

                if (ValidateCurrentZoomChange(refOldValue, value))
                {
                    m_refCurrentZoom = value;

                    HandleCurrentZoomChanged(refOldValue, m_refCurrentZoom);

                    NotifyPropertyChanged("CurrentZoom");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(CurrentZoomChangedTreeEvent, this, refOldValue, m_refCurrentZoom));
                }
            }
        }

        /// <summary>
        /// Method called when CurrentZoom is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateCurrentZoomChange(double refOldValue, double refRequestedValue)
        {
            // CurrentZoom is not clamped to MinZoom or MaxZoom here, and only unchanged values are
            // filtered.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Method called when CurrentZoom has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleCurrentZoomChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }

		/// <summary>
		/// Allow zoom.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Allow zoom", IsBrowsable = true, Category = "3D Model")]
        public bool AllowZoom
        {
            get
            {
                return m_refAllowZoom;
            }
            set
            {
                bool refOldValue = m_refAllowZoom;

                if (ValidateAllowZoomChange(refOldValue, value))
                {
                    m_refAllowZoom = value;

                    HandleAllowZoomChanged(refOldValue, m_refAllowZoom);

                    NotifyPropertyChanged("AllowZoom");

                    RaiseEvent(new IFWTreeEventArgs<bool, bool>(AllowZoomChangedTreeEvent, this, refOldValue, m_refAllowZoom));
                }
            }
        }

		/// <summary>
		/// Method called when AllowZoom is changing.
		/// </summary>
		/// <remarks>Default implementation allows all modifications.</remarks>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refRequestedValue">Expected value.</param>
		/// <returns>True if the change is validated, false otherwise.</returns>
		protected virtual bool ValidateAllowZoomChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Method called when AllowZoom has changed.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">New value.</param>
		protected virtual void HandleAllowZoomChanged(bool refOldValue, bool refNewValue)
		{
			// To be overloaded if required
		}

		/// <summary>
		/// Minimal zoom.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dMINZOOM_MINIMUM, Max = c_dMINZOOM_MAXIMUM, Precision = 0.1d)]
        [IFWComposerAttribute(DisplayedName = "Min zoom", IsBrowsable = true, Category = "3D Model")]
        public double MinZoom
        {
            get
            {
                return m_refMinZoom;
            }
            set
            {
                double refOldValue = m_refMinZoom;

                if (ValidateMinZoomChange(refOldValue, value))
                {
                    m_refMinZoom = value;

                    HandleMinZoomChanged(refOldValue, m_refMinZoom);

                    NotifyPropertyChanged("MinZoom");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(MinZoomChangedTreeEvent, this, refOldValue, m_refMinZoom));
                }
            }
        }

		/// <summary>
		/// Method called when MinZoom is changing.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refRequestedValue">Expected value.</param>
		/// <returns>True if the change is validated, false otherwise.</returns>
		protected virtual bool ValidateMinZoomChange(double refOldValue, double refRequestedValue)
		{
			if (refRequestedValue < c_dMINZOOM_MINIMUM || refRequestedValue > c_dMINZOOM_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "MinZoom is not within the interval [" + c_dMINZOOM_MINIMUM + "," + c_dMINZOOM_MAXIMUM + "]", IFWLogPriority.High);
			}

			// Nothing keeps MinZoom at or below MaxZoom or Zoom. MinZoom = 8 with MaxZoom = 2 is
			// accepted here.
			return refRequestedValue >= c_dMINZOOM_MINIMUM && refRequestedValue <= c_dMINZOOM_MAXIMUM;
		}

		/// <summary>
		/// Method called when MinZoom has changed.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">New value.</param>
		protected virtual void HandleMinZoomChanged(double refOldValue, double refNewValue)
		{
			// To be overloaded if required
		}

		/// <summary>
		/// Maximal zoom.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dMAXZOOM_MINIMUM, Max = c_dMAXZOOM_MAXIMUM, Precision = 0.1d)]
        [IFWComposerAttribute(DisplayedName = "Max zoom", IsBrowsable = true, Category = "3D Model")]
        public double MaxZoom
        {
            get
            {
                return m_refMaxZoom;
            }
            set
            {
                double refOldValue = m_refMaxZoom;

                if (ValidateMaxZoomChange(refOldValue, value))
                {
                    m_refMaxZoom = value;

                    HandleMaxZoomChanged(refOldValue, m_refMaxZoom);

                    NotifyPropertyChanged("MaxZoom");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(MaxZoomChangedTreeEvent, this, refOldValue, m_refMaxZoom));
                }
            }
        }

		/// <summary>
		/// Method called when MaxZoom is changing.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refRequestedValue">Expected value.</param>
		/// <returns>True if the change is validated, false otherwise.</returns>
		protected virtual bool ValidateMaxZoomChange(double refOldValue, double refRequestedValue)
		{
			if (refRequestedValue < c_dMAXZOOM_MINIMUM || refRequestedValue > c_dMAXZOOM_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "MaxZoom is not within the interval [" + c_dMAXZOOM_MINIMUM + "," + c_dMAXZOOM_MAXIMUM + "]", IFWLogPriority.High);
			}

			// Like MinZoom, this has no equality test and no ordering check against MinZoom or
			// Zoom. Any value from 0.5 to 10 is accepted and re-raised.
			return refRequestedValue >= c_dMAXZOOM_MINIMUM && refRequestedValue <= c_dMAXZOOM_MAXIMUM;
		}

		/// <summary>
		/// Method called when MaxZoom has changed.
		/// </summary>
		/// <param name="refOldValue">Old value.</param>
		/// <param name="refNewValue">New value.</param>
		protected virtual void HandleMaxZoomChanged(double refOldValue, double refNewValue)
		{
			// To be overloaded if required
		}
		#endregion

		#region IIFWObject3DContract Animation speed
		/// <summary>
		/// View reset speed.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dANIMATION_SPEED_MINIMUM, Max = c_dANIMATION_SPEED_MAXIMUM, Precision = 10d)]
        [Obsolete("'ViewResetSpeed' property  is deprecated. You must use 'AnimationSpeed' property instead.")]
        [IFWComposerAttribute(DisplayedName = "View reset speed", IsBrowsable = false)]
        public double ViewResetSpeed
        {
            get
            {
                return m_refViewResetSpeed;
            }
            set
            {
                double refOldValue = m_refViewResetSpeed;

                if (ValidateViewResetSpeedChange(refOldValue, value))
                {
                    m_refViewResetSpeed = value;

                    HandleViewResetSpeedChanged(refOldValue, m_refViewResetSpeed);

                    NotifyPropertyChanged("ViewResetSpeed");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(ViewResetSpeedChangedTreeEvent, this, refOldValue, m_refViewResetSpeed));
                }
            }
        }

        /// <summary>
        /// Method called when ViewResetSpeed is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateViewResetSpeedChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dANIMATION_SPEED_MINIMUM || refRequestedValue > c_dANIMATION_SPEED_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "ViewResetSpeed is not within the interval [" + c_dANIMATION_SPEED_MINIMUM + "," + c_dANIMATION_SPEED_MAXIMUM + "]", IFWLogPriority.High);
            }

            // Out-of-range speeds are only logged. Any value that differs is still stored, so 30
            // is logged as an error and then applied.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Method called when ViewResetSpeed has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleViewResetSpeedChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// Animation speed (in degree per second)
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Animation speed", Category = "3D Model", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dANIMATION_SPEED_MINIMUM, Max = c_dANIMATION_SPEED_MAXIMUM, Precision = 10d)]
        public double AnimationSpeed
        {
            get
            {
                return m_refAnimationSpeed;
            }
            set
            {
                double refOldValue = m_refAnimationSpeed;

                if (ValidateAnimationSpeedChange(refOldValue, value))
                {
                    m_refAnimationSpeed = value;

                    HandleAnimationSpeedChanged(refOldValue, m_refAnimationSpeed);

                    NotifyPropertyChanged("AnimationSpeed");

                    RaiseEvent(new IFWTreeEventArgs<double, double>(AnimationSpeedChangedTreeEvent, this, refOldValue, m_refAnimationSpeed));
                }
            }
        }

        /// <summary>
        /// Method called when AnimationSpeed is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateAnimationSpeedChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < c_dANIMATION_SPEED_MINIMUM || refRequestedValue > c_dANIMATION_SPEED_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "AnimationSpeed is not within the interval [" + c_dANIMATION_SPEED_MINIMUM + "," + c_dANIMATION_SPEED_MAXIMUM + "]", IFWLogPriority.High);
            }

            // Out-of-range speeds are only logged and still applied. The range attribute limits
            // only the composer's editor.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Method called when AnimationSpeed has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleAnimationSpeedChanged(double refOldValue, double refNewValue)
        {
            // To be overloaded if required
        }
        #endregion

        #region IIFWObject3DContract Attributes (allow rotations)
        /// <summary>
        /// Allow X rotation.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Allow X rotation", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public bool AllowXRotation
        {
            get
            {
                return m_refAllowXRotation;
            }
            set
            {
                bool refOldValue = m_refAllowXRotation;

                if (ValidateAllowXRotationChange(refOldValue, value))
                {
                    m_refAllowXRotation = value;

                    HandleAllowXRotationChanged(refOldValue, m_refAllowXRotation);

                    NotifyPropertyChanged("AllowXRotation");

                    RaiseEvent(new IFWTreeEventArgs<bool, bool>(AllowXRotationChangedTreeEvent, this, refOldValue, m_refAllowXRotation));
                }
            }
        }

        /// <summary>
        /// Method called when AllowXRotation is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateAllowXRotationChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method called when AllowXRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleAllowXRotationChanged(bool refOldValue, bool refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// Allow Y rotation.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Allow Y rotation", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public bool AllowYRotation
        {
            get
            {
                return m_refAllowYRotation;
            }
            set
            {
                bool refOldValue = m_refAllowYRotation;

                if (ValidateAllowYRotationChange(refOldValue, value))
                {
                    m_refAllowYRotation = value;

                    HandleAllowYRotationChanged(refOldValue, m_refAllowYRotation);

                    NotifyPropertyChanged("AllowYRotation");

                    RaiseEvent(new IFWTreeEventArgs<bool, bool>(AllowYRotationChangedTreeEvent, this, refOldValue, m_refAllowYRotation));
                }
            }
        }

        /// <summary>
        /// Method called when AllowYRotation is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateAllowYRotationChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method called when AllowYRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleAllowYRotationChanged(bool refOldValue, bool refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// Allow Z rotation.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Allow Z rotation", IsBrowsable = false)]
        public bool AllowZRotation
        {
            get
            {
                return m_refAllowZRotation;
            }
            set
            {
                bool refOldValue = m_refAllowZRotation;

                if (ValidateAllowZRotationChange(refOldValue, value))
                {
                    m_refAllowZRotation = value;

                    HandleAllowZRotationChanged(refOldValue, m_refAllowZRotation);

                    NotifyPropertyChanged("AllowZRotation");

                    RaiseEvent(new IFWTreeEventArgs<bool, bool>(AllowZRotationChangedTreeEvent, this, refOldValue, m_refAllowZRotation));
                }
            }
        }

        /// <summary>
        /// Method called when AllowZRotation is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateAllowZRotationChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method called when AllowZRotation has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleAllowZRotationChanged(bool refOldValue, bool refNewValue)
        {
            // To be overloaded if required
        }
        #endregion

        #region IIFWObject3DContract attributs (interaction)
        /// <summary>
        /// Allow user interaction with the model
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Allow interaction", IsBrowsable = true, Category = "3D Model")]
		[IFWViewModelInterfaceProperty]
        public virtual bool AllowInteraction
		{
			get
			{
				return m_refAllowInteraction;
			}
			set
			{
				var refOldValue = m_refAllowInteraction;
                // This setter has no validation or equality check, and it calls no Handle hook.
                // Assigning the current value still notifies the view and raises
                // AllowInteractionChanged.
                m_refAllowInteraction = value;

				NotifyPropertyChanged("AllowInteraction");

				// AllowInteractionChanged is a plain CLR event, not a tree event, so composer
				// bindings to tree events do not see it.
				RaiseAllowInteractionChanged(refOldValue, m_refAllowInteraction);
			}
		}

		/// <summary>
		/// Use model lights (if available)
		/// </summary>
        [IFWComposerAttribute(DisplayedName = "Use model lights", IsBrowsable = true, Category = "3D Model")]
        [IFWViewModelInterfaceProperty]
		public bool EnableLights
		{
			get
			{
				return m_refEnableLights;
			}
			set
			{
				bool refOldValue = m_refEnableLights;

                if (ValidateEnableLightsChange(refOldValue, value))
                {
                    m_refEnableLights = value;

                    HandleEnableLightsChanged(refOldValue, m_refEnableLights);

                    NotifyPropertyChanged("EnableLights");

                    RaiseEvent(new IFWTreeEventArgs<bool, bool>(EnableLightsChangedTreeEvent, this, refOldValue, m_refEnableLights));
                }
			}
		}

        /// <summary>
        /// Method called when EnableLights is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateEnableLightsChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method called when EnableLights has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleEnableLightsChanged(bool refOldValue, bool refNewValue)
        {
            // To be overloaded if required
        }

        /// <summary>
        /// Use model camera (if available)
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Use model camera", IsBrowsable = true, Category = "3D Model")]
        public bool EnableCameras
        {
			get
			{
				return m_refEnableCameras;
			}
			set
			{
				bool refOldValue = m_refEnableCameras;

                if (ValidateEnableCamerasChange(refOldValue, value))
                {
                    m_refEnableCameras = value;

                    HandleEnableCamerasChanged(refOldValue, m_refEnableCameras);

                    NotifyPropertyChanged("EnableCameras");

                    RaiseEvent(new IFWTreeEventArgs<bool, bool>(EnableCamerasChangedTreeEvent, this, refOldValue, m_refEnableCameras));
                }
			}
		}

        /// <summary>
        /// Method called when EnableCameras is changing.
        /// </summary>
        /// <remarks>Default implementation allows all modifications.</remarks>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Expected value.</param>
        /// <returns>True if the change is validated, false otherwise.</returns>
        protected virtual bool ValidateEnableCamerasChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method called when EnableCameras has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleEnableCamerasChanged(bool refOldValue, bool refNewValue)
        {
            // To be overloaded if required
        }
        #endregion

        #region Attributs title
		/// <summary>
		/// Show title.
		/// </summary>
        [IFWComposerAttribute(DisplayedName = "Show title", IsBrowsable = false, Category = "Title")]
        [IFWViewModelInterfaceProperty]
		public virtual bool ShowTitle
		{
			get
			{
				return m_refShowTitle;
			}
			set
			{
				bool refOldValue = m_refShowTitle;

				// Like AllowInteraction, this stores and notifies on every assignment, even when
				// the value is unchanged.
				m_refShowTitle = value;

				NotifyPropertyChanged("ShowTitle");

				RaiseShowTitleChanged(refOldValue, m_refShowTitle);
			}
		}

		/// <summary>
		/// Flat style.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Flat", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public bool TitleFlat
        {
            get
            {
                return m_refTitleFlat;
            }
            set
            {
                bool refOldValue = m_refTitleFlat;

                if (m_refTitleFlat != value)
                {
                    m_refTitleFlat = value;

                    NotifyPropertyChanged("TitleFlat");

                    RaiseTitleFlatChanged(refOldValue, m_refTitleFlat);
                }
            }
        }

		/// <summary>
		/// Radius.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1d)]
        [IFWComposerAttribute(DisplayedName = "Radius", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public double TitleRadius
        {
            get
            {
                return m_refTitleRadius;
            }
            set
            {
                double refOldValue = m_refTitleRadius;

                // There is no range check at runtime. The 0..50 attribute constrains only the
                // composer editor, so negative radii are stored.
                if (!IFWMathHelper.Equal(m_refTitleRadius, value))
                {
                    m_refTitleRadius = value;

                    NotifyPropertyChanged("TitleRadius");

                    RaiseTitleRadiusChanged(refOldValue, m_refTitleRadius);
                }
            }
        }

		/// <summary>
		/// Text color.
		/// </summary>
        [IFWComposerAttribute(DisplayedName = "Text color", IsBrowsable = false, Category = "Title")]
        [IFWViewModelInterfaceProperty]
        public virtual IFWColor TextColor
		{
			get
			{
				return m_refTextColor;
			}
			set
			{
				IFWColor refOldValue = m_refTextColor;

				if (ValidateTextColorChange(refOldValue, value))
				{
					m_refTextColor = value;

					NotifyPropertyChanged("TextColor");

					RaiseTextColorChanged(refOldValue, m_refTextColor);
				}
			}
		}

		/// <summary>
		/// Fill color
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Fill color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public IFWColor TitleFillColor
        {
            get
            {
                return m_refTitleFillColor;
            }
            set
            {
                IFWColor refOldValue = m_refTitleFillColor;

                // This compares with the IFWColor != operator, and unlike TextColor it applies no
                // format check, so any colour, including null, is stored.
                if (m_refTitleFillColor != value)
                {
                    m_refTitleFillColor = value;

                    NotifyPropertyChanged("TitleFillColor");

                    RaiseTitleFillColorChanged(refOldValue, m_refTitleFillColor);
                }
            }
        }

		/// <summary>
		/// Outline color
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Outline color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public IFWColor TitleOutlineColor
        {
            get
            {
                return m_refTitleOutlineColor;
            }
            set
            {
                IFWColor refOldValue = m_refTitleOutlineColor;

                if (m_refTitleOutlineColor != value)
                {
                    m_refTitleOutlineColor = value;

                    NotifyPropertyChanged("TitleOutlineColor");

                    RaiseTitleOutlineColorChanged(refOldValue, m_refTitleOutlineColor);
                }
            }
        }
		#endregion

		#region Attributs color
		/// <summary>
		/// Color.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Color", IsBrowsable = false, Category = "Appearance")]
		public virtual IFWColor Color
		{
			get
			{
				return m_refColor;
			}
			set
			{
				IFWColor refOldValue = m_refColor;

				if (ValidateColorChange(refOldValue, value))
				{
					m_refColor = value;

					NotifyPropertyChanged("Color");

					RaiseColorChanged(refOldValue, m_refColor);
				}
			}
		}
		#endregion

		#region Attributes curtain shadow
		/// <summary>
		/// Show curtain shadows.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show curtain shadows", IsBrowsable = true, Category = "Appearance")]
        public bool ShowCurtainShadows
        {
            get
            {
                return m_refShowCurtainShadows;
            }
            set
            {
                bool refOldValue = m_refShowCurtainShadows;
                if (m_refShowCurtainShadows != value)
                {
                    m_refShowCurtainShadows = value;

                    NotifyPropertyChanged("ShowCurtainShadows");

                    RaiseShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);
                }
            }
        }
		#endregion

		#region Attributes Controls
		/// <summary>
		/// Show controls
		/// </summary>
        [IFWComposerAttribute(DisplayedName = "Show controls", IsBrowsable = true, Category = "Controls")]
        [IFWViewModelInterfaceProperty]
        public bool ShowControls
        {
            get
            {
                return m_refShowControls;
            }
            set
            {
                bool refOldValue = m_refShowControls;
                if (m_refShowControls != value)
                {
                    m_refShowControls = value;

                    NotifyPropertyChanged("ShowControls");

                    RaiseShowControlsChanged(refOldValue, m_refShowControls);
                }
            }
        }

		/// <summary>
		/// Flat style.
		/// </summary>
        [IFWComposerAttribute(DisplayedName = "Flat", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWViewModelInterfaceProperty]
        public bool ControlsFlat
        {
            get
            {
                return m_refControlsFlat;
            }
            set
            {
                bool refOldValue = m_refControlsFlat;

                if (m_refControlsFlat != value)
                {
                    m_refControlsFlat = value;

                    NotifyPropertyChanged("ControlsFlat");

                    RaiseControlsFlatChanged(refOldValue, m_refControlsFlat);
                }
            }
        }

		/// <summary>
		/// Shadow
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Shadow", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public bool ControlsShadow
        {
            get
            {
                return m_refControlsShadow;
            }
            set
            {
                bool refOldValue = m_refControlsShadow;

                if (m_refControlsShadow != value)
                {
                    m_refControlsShadow = value;

                    NotifyPropertyChanged("ControlsShadow");

                    RaiseControlsShadowChanged(refOldValue, m_refControlsShadow);
                }
            }
        }

		/// <summary>
		/// Radius.
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 60, Precision = 1d)]
        [IFWComposerAttribute(DisplayedName = "Radius", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public double ControlsRadius
        {
            get
            {
                return m_refControlsRadius;
            }
            set
            {
                double refOldValue = m_refControlsRadius;

                // The 0..60 limit exists only in the composer attribute, so this setter stores any
                // differing value.
                if (!IFWMathHelper.Equal(m_refControlsRadius, value))
                {
                    m_refControlsRadius = value;

                    NotifyPropertyChanged("ControlsRadius");

                    RaiseControlsRadiusChanged(refOldValue, m_refControlsRadius);
                }
            }
        }

		/// <summary>
		/// Fill color
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Fill color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public IFWColor ControlsFillColor
        {
            get
            {
                return m_refControlsFillColor;
            }
            set
            {
                IFWColor refOldValue = m_refControlsFillColor;

                // There is no format validation here, only a change test.
                if (m_refControlsFillColor != value)
                {
                    m_refControlsFillColor = value;

                    NotifyPropertyChanged("ControlsFillColor");

                    RaiseControlsFillColorChanged(refOldValue, m_refControlsFillColor);
                }
            }
        }

		/// <summary>
		/// Outline color
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Outline color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public IFWColor ControlsOutlineColor
        {
            get
            {
                return m_refControlsOutlineColor;
            }
            set
            {
                IFWColor refOldValue = m_refControlsOutlineColor;

                if (m_refControlsOutlineColor != value)
                {
                    m_refControlsOutlineColor = value;

                    NotifyPropertyChanged("ControlsOutlineColor");

                    RaiseControlsOutlineColorChanged(refOldValue, m_refControlsOutlineColor);
                }
            }
        }

		/// <summary>
		/// Reset button icon
		/// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates reset button icon",
                                            DisplayedName = "Reset 3D",
                                            Category = "Controls",
                                            Role = IFWComposerResourceRole.Image,
                                            IsBrowsable = true)]
        public System.Uri ResetButtonIcon
        {
            get
            {
                return m_refResetButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refResetButtonIcon;

                if (ValidateResetButtonIconChange(refOldValue, value))
                {
                    m_refResetButtonIcon = value;

                    HandleResetButtonIconChanged(refOldValue, m_refResetButtonIcon);

                    NotifyPropertyChanged("ResetButtonIcon");

                    RaiseResetButtonIconChanged(refOldValue, m_refResetButtonIcon);
                }
            }
        }
		#endregion
		
        /// <summary>
        /// Raise reset camera asked event
        /// </summary>
        protected void RaiseResetCameraAsked()
        {
            // This raises the tree event with no payload. Handlers get only the sender.
            RaiseEvent(new IFWTreeEventArgs(ResetCameraAskedTreeEvent, this));
        }

        /// <summary>
        /// Raise viewport change requested event
        /// </summary>
        protected void RaiseViewportChangeRequested(double dXOrientation, double dYOrientation, double dZOrientation, double dZoom)
        {
            RaiseEvent(new IFW3DViewportChangeRequestedTreeEventArgs(this, dXOrientation, dYOrientation, dZOrientation, dZoom));
        }

        /// <summary>
        /// Raise viewport resetted event.
        /// </summary>
        public void RaiseViewportResetted()
        {
            // This is public so that views can report a reset they performed themselves.
            // ResetCamera also calls it once its delayed task runs.
            RaiseEvent(new IFWTreeEventArgs(ViewportResettedTreeEvent, this));
        }

        /// <summary>
        /// Raise the viewport changed event.
        /// </summary>
        public void RaiseViewportChanged(double dXOrientation, double dYOrientation, double dZOrientation, double dZoom)
        {
            RaiseEvent(new IFW3DViewportChangedTreeEventArgs(this, dXOrientation, dYOrientation, dZOrientation, dZoom));
        }

        #region Methods
        /// <summary>
        /// Reset the camera to default rotations and default zoom
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Reset the camera to default rotations and default zoom")]
        public void ResetCamera()
        {
            // Without a task scheduler service the call does nothing. No animation runs and
            // ViewportResetted is never raised.
            if (ServicesLocator.HasService<IIFWTasksSchedulerService>())
            {
                // All five tasks are registered inside one batch, so the scheduler takes the four
                // animations and the delayed event as a single group.
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

                // The reset animates the Current* properties, not
                // XRotation/YRotation/ZRotation/Zoom. Those four stay the configured targets, and
                // the view tracks the Current* values.
                IFWDoubleAnimationTask refXAnimation = new IFWDoubleAnimationTask(0, this, "CurrentXRotation", XRotation, TimeSpan.FromSeconds(1).Ticks, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.eAutoReverse, null, TimeSpan.FromSeconds(0).Ticks, false);
                IFWDoubleAnimationTask refYAnimation = new IFWDoubleAnimationTask(0, this, "CurrentYRotation", YRotation, TimeSpan.FromSeconds(1).Ticks, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.eAutoReverse, null, TimeSpan.FromSeconds(0).Ticks, false);
                IFWDoubleAnimationTask refZAnimation = new IFWDoubleAnimationTask(0, this, "CurrentZRotation", ZRotation, TimeSpan.FromSeconds(1).Ticks, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.eAutoReverse, null, TimeSpan.FromSeconds(0).Ticks, false);
                IFWDoubleAnimationTask refZoomAnimation = new IFWDoubleAnimationTask(0, this, "CurrentZoom", Zoom, TimeSpan.FromSeconds(1).Ticks, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.eAutoReverse, null, TimeSpan.FromSeconds(0).Ticks, false);
                // This fires ViewportResetted only after the 1000 delay, so listeners see it once
                // the four one-second animations have had time to run. If the animation duration
                // changes, this delay has to change with it.
                IFWDelegateTask refDelegateTask = new IFWDelegateTask(1000, () =>
                {
                    RaiseViewportResetted();
                });

                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refXAnimation);
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refYAnimation);
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refZAnimation);
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refZoomAnimation);
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refDelegateTask);

                // Every StartBatchTasksRegistrations must be paired with this call. An exception
                // thrown between the two leaves the batch open.
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
            }
        }

        /// <summary>
        /// Reset viewport.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Reset viewport.")]
        [IFWComposerAttribute(Category = "3D Model",
                           SubCategory = " ",
                           Family = " ",
                           DisplayedName = "Reset viewport",
                           Description = "Reset viewport.",
                           IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "CurrentXRotation", "CurrentYRotation", "CurrentZRotation", "CurrentZoom" })]
        public void ResetViewport()
        {
            // ResetViewport calls ResetCamera, so both share the same animation and the same
            // single ViewportResetted event.
            ResetCamera();
        }

        /// <summary>
        /// Enable or disable interaction for this 3D model.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Enable or disable interaction for this 3D model.")]
        [IFWComposerAttribute(Category = "3D Model",
                   SubCategory = " ",
                   Family = " ",
                   DisplayedName = "Interactive",
                   Description = "Enable or disable interaction for this 3D model.",
                   IsBrowsable = false)]
        public void Interactive([IFWViewModelInterfaceMethodArgument(Description = "Flag indicating if interaction is allowed or not.", DefaultValue = true)]
                                [IFWComposerAttribute(DisplayedName = "Enable interaction")]
                                bool bEnableInteraction)
        {
            // This goes through AllowInteraction, so a repeated value still raises
            // AllowInteractionChanged.
            AllowInteraction = bEnableInteraction;
        }

        /// <summary>
        /// Set viewport using x, y, z rotation angles and zoom factor.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Set viewport using x, y, z rotation angles and zoom factor.")]
        [IFWComposerAttribute(Category = "3D Model",
                    SubCategory = " ",
                    Family = " ",
                    DisplayedName = "Set viewport",
                    Description = "Set viewport using x, y, z rotation angles and zoom factor.",
                    IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "CurrentXRotation", "CurrentYRotation", "CurrentZRotation", "CurrentZoom" })]
        public void SetViewport(
                            [IFWComposerAttribute(DisplayedName = "X rotation")]
                            [IFWComposerRangeConstraint(Min = c_dXROTATION_MINIMUM, Max = c_dXROTATION_MAXIMUM, Precision = 1d)]
                            [IFWViewModelInterfaceMethodArgument(Description = "X-axis rotation", DefaultValue = 0)]
                            double dX,
                            [IFWComposerRangeConstraint(Min = c_dYROTATION_MINIMUM, Max = c_dYROTATION_MAXIMUM, Precision = 1d)]
                            [IFWComposerAttribute(DisplayedName = "Y rotation")]
                            [IFWViewModelInterfaceMethodArgument(Description = "Y-axis rotation", DefaultValue = 0)]
                            double dY,
                            [IFWComposerRangeConstraint(Min = c_dZROTATION_MINIMUM, Max = c_dZROTATION_MAXIMUM, Precision = 1d)]
                            [IFWComposerAttribute(DisplayedName = "Z rotation")]
                            [IFWViewModelInterfaceMethodArgument(Description = "Z-axis rotation", DefaultValue = 0)]
                            double dZ,
                            [IFWComposerAttribute(DisplayedName = "Zoom")]
                            [IFWViewModelInterfaceMethodArgument(Description = "Zoom", DefaultValue = 1)]
                            [IFWComposerRangeConstraint(Min = c_dZOOM_MINIMUM, Max = c_dZOOM_MAXIMUM, Precision = 0.1d)]
                            double dZoom)
        {
            // Without a task scheduler service the call does nothing and ViewportChanged is never
            // raised.
            if (ServicesLocator.HasService<IIFWTasksSchedulerService>())
            {
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

                // SetViewport accepts dX, dY, dZ and dZoom without checking them. The range
                // attributes only constrain the composer's input, so code callers can animate
                // outside 0..360 or 0.5..10.
                IFWDoubleAnimationTask refXAnimation = new IFWDoubleAnimationTask(0, this, "CurrentXRotation", dX, TimeSpan.FromSeconds(1).Ticks, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.eAutoReverse, null, TimeSpan.FromSeconds(0).Ticks, false);
                IFWDoubleAnimationTask refYAnimation = new IFWDoubleAnimationTask(0, this, "CurrentYRotation", dY, TimeSpan.FromSeconds(1).Ticks, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.eAutoReverse, null, TimeSpan.FromSeconds(0).Ticks, false);
                IFWDoubleAnimationTask refZAnimation = new IFWDoubleAnimationTask(0, this, "CurrentZRotation", dZ, TimeSpan.FromSeconds(1).Ticks, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.eAutoReverse, null, TimeSpan.FromSeconds(0).Ticks, false);
                IFWDoubleAnimationTask refZoomAnimation = new IFWDoubleAnimationTask(0, this, "CurrentZoom", dZoom, TimeSpan.FromSeconds(1).Ticks, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.eAutoReverse, null, TimeSpan.FromSeconds(0).Ticks, false);
                // ViewportChanged carries the requested values, not whatever the Current*
                // properties reached. This matters if another animation or user interaction
                // interrupts this one.
                IFWDelegateTask refDelegateTask = new IFWDelegateTask(1000, () =>
                {
                    RaiseViewportChanged(dX, dY, dZ, dZoom);
                });

                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refXAnimation);
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refYAnimation);
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refZAnimation);
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refZoomAnimation);
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refDelegateTask);

                ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
            }
        }

        /// <summary>
        /// Enable interaction for this 3D model.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Enable interaction for this 3D model.")]
        [IFWComposerAttribute(Category = "3D Model",
           SubCategory = "Interaction",
           Family = " ",
           DisplayedName = "Turn interactive mode on",
           Description = "Enable interaction for this 3D model.",
           IsBrowsable = true)]
        public void TurnInteractiveModeOn()
        {
            AllowInteraction = true;
        }

        /// <summary>
        /// Disable interaction for this 3D model.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Disable interaction for this 3D model.")]
        [IFWComposerAttribute(Category = "3D Model",
           SubCategory = "Interaction",
           Family = " ",
           DisplayedName = "Turn interactive mode off",
           Description = "Disable interaction for this 3D model.",
           IsBrowsable = true)]
        public void TurnInteractiveModeOff()
        {
            AllowInteraction = false;
        }

        /// <summary>
        /// Take a snapshot
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        [IFWComposerAttribute(  Category = "Snapshot",
                    SubCategory = " ",
                    Family = " ",
                    DisplayedName = "Take Snapshot",
                    Description = "Save a snapshot of the 3D model for export.",
                    IsBrowsable = true)]
        public override void TakeSnapshot()
        {
            // This overrides only to attach the composer attributes. The behaviour stays the base
            // class's.
            base.TakeSnapshot();
        }
        #endregion
    }
}
