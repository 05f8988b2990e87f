using System.Windows;
using System.Windows.Controls;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Containers.Controls
{
    /// <summary>
    /// Interaction logic for IFWUniversalLoadingIndicator.xaml
    /// </summary>
    public partial class IFWUniversalLoadingIndicator : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the IFWUniversalLoadingIndicator class.
        /// </summary>
        public IFWUniversalLoadingIndicator()
        {
            this.InitializeComponent();
            // The indicator never takes mouse input, so content beneath it stays clickable while
            // it is shown.
            IsHitTestVisible = false;
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the control re-enters the visual tree; unsubscribing
            // makes the initial state setup run only once. Later updates come from the property
            // change handlers.
            Loaded -= OnLoaded;
            // No transitions here, so the first state is applied immediately instead of animating
            // in from the default look.
            UpdateAnimationState(false);
        }




        /// <summary>
        /// Update the <see cref="VisibilityStates"/> and the <see cref="AnimationStates"/> states
        /// </summary>
        /// <param name="bUseTransitions">The value which specifies if the state change should use transitions of not</param>
        protected void UpdateAnimationState(bool bUseTransitions)
        {
            if (HasToShowLoadingIndicator())
            {
                VisualStateManager.GoToElementState(grdRoot, Visible.Name, bUseTransitions);
                if (IsAnimationRunning)
                {
                    VisualStateManager.GoToElementState(grdRoot, AnimationRunning.Name, bUseTransitions);
                }
                else
                {
                    VisualStateManager.GoToElementState(grdRoot, AnimationStopped.Name, bUseTransitions);
                }


            }
            else
            {
                VisualStateManager.GoToElementState(grdRoot, Collapsed.Name, bUseTransitions);
                // When hidden, the animation is also forced to stopped even if IsAnimationRunning
                // is true, so a collapsed indicator never keeps rotating.
                VisualStateManager.GoToElementState(grdRoot, AnimationStopped.Name, bUseTransitions);
            }
        }

        /// <summary>
        /// Determine if the <see cref="IFWUniversalLoadingIndicator"/> has to be shown using the value returned by the service <see cref="IIFWRuntimeService.ShowLoadingIndicator"/>
        /// if a service is registered for <see cref="IIFWRuntimeService"/>
        /// or true if no such service is registered.
        /// </summary>
        protected bool HasToShowLoadingIndicator()
        {
            // With no locator, or no runtime service registered, the indicator defaults to shown.
            if (ServicesLocator == null || !ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                return true;
            }
            else
            {
                return ServicesLocator.Resolve<IIFWRuntimeService>().ShowLoadingIndicator;
            }
        }
    }
}
