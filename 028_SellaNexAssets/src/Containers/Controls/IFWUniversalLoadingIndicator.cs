using System.Windows;
using System.Windows.Controls;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Containers.Controls
{
    public partial class IFWUniversalLoadingIndicator : IIFWServicesClient
    {
        #region Dependency Properties

        #region IsAnimationRunning

        /// <summary>
        /// The dependency property for the IsAnimationRunning property.
        /// This dependency property indicates whether the animation is running or not.
        /// </summary>
        public static readonly DependencyProperty IsAnimationRunningProperty =
            DependencyProperty.Register(
                "IsAnimationRunning",
                typeof(bool),
                typeof(IFWUniversalLoadingIndicator),
                new FrameworkPropertyMetadata(null, OnIsAnimationRunningChanged) { DefaultValue = false });


        /// <summary>
        /// Gets or sets the IsAnimationRunning property. 
        /// This dependency property indicates whether the animation is running or not.
        /// </summary>
        [System.ComponentModel.Category("IFWUniversalLoadingIndicator Properties")]
        [System.ComponentModel.Description("Gets or sets the IsAnimationRunning property. This dependency property indicates whether the animation is running or not.")]
        public bool IsAnimationRunning
        {
            get
            {
                return (bool)GetValue(IsAnimationRunningProperty);
            }
            set
            {
                SetValue(IsAnimationRunningProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the IsAnimationRunning property.
        /// </summary>
        private static void OnIsAnimationRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWUniversalLoadingIndicator target = ((IFWUniversalLoadingIndicator)d);
            // The cast to bool is valid because the property is registered with a false default,
            // so the old value is never null.
            bool oldIsAnimationRunning = (bool)e.OldValue;
            bool newIsAnimationRunning = target.IsAnimationRunning;
            // The new value is read back through the property rather than from e.NewValue; inside
            // the change callback both give the effective value.
            target.OnIsAnimationRunningChanged(oldIsAnimationRunning, newIsAnimationRunning);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsAnimationRunning property.
        /// </summary>
        protected virtual void OnIsAnimationRunningChanged(bool oldIsAnimationRunning, bool newIsAnimationRunning)
        {
            // Both the visibility and the animation state are recomputed rather than only the
            // animation state, so the one path keeps both visual state groups consistent.
            // Transitions are used because the control is already loaded.
            UpdateAnimationState(true);
        }

        #endregion IsAnimationRunning

        #region ServicesLocator DP

        /// <summary>
        /// ServicesLocator property
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register(
                "ServicesLocator",
                typeof(IIFWServicesLocator),
                typeof(IFWUniversalLoadingIndicator),
                new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// Gets or sets the ServicesLocator property.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return (IIFWServicesLocator)GetValue(ServicesLocatorProperty);
            }
            set
            {
                SetValue(ServicesLocatorProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the ServicesLocator property.
        /// </summary>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWUniversalLoadingIndicator target = ((IFWUniversalLoadingIndicator)d);
            // The old value may be null on the first assignment, since the registered default is
            // null.
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = target.ServicesLocator;
            // The new locator may be null when the property is cleared; the overridable handler
            // must accept that.
            target.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ServicesLocator property.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            // A new locator can change the ShowLoadingIndicator answer, so visibility and
            // animation are re-evaluated together. A null locator falls back to showing the
            // indicator.
            UpdateAnimationState(true);
        }

        #endregion ServicesLocator DP

        #endregion Dependency Properties
    }
}
