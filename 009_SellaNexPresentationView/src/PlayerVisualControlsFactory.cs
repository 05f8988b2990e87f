/*
 * Maps a visual view model to a new control bound to it, choosing the control class by the view
 * model's runtime type and handing it the factory's services locator.
 */
using SellaNex.Assets.Assets;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Factory;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// Visual factory for the player
    /// </summary>
    public class PlayerVisualControlsFactory : IFWVisualControlsFactory
    {
        /// <summary>
        /// Gets a control for the given view model
        /// </summary>
        /// <param name="refVisual">The view model</param>
        /// <returns>The control</returns>
        public override IIFWVisualControl RequestVisualControl(Assets.Visuals.IFWVisualVM refVisual)
        {
            // The first matching type check wins, so a view model that matches several listed
            // types gets the earliest branch. An unmatched type, or a null view model, yields
            // null.
            IIFWVisualControl refControl = null;

            // Asset
            if (refVisual is IFWAssetVM)
                refControl = new IFWAssetControl(ServicesLocator) { ViewModel = refVisual };

            // Collection
            else if (refVisual is CollectionVM)
                refControl = new IFWCollectionControl(ServicesLocator) { ViewModel = refVisual };

            // Screen
            else if (refVisual is ScreenVM)
                refControl = new ScreenControl(ServicesLocator) { ViewModel = refVisual };

            // Presentation
            else if (refVisual is PresentationVM)
                refControl = new PresentationControl(ServicesLocator) { ViewModel = refVisual };

            // Input visual
            else if (refVisual is IFWInputVisualVM)
                refControl = new IFWInputVisualControl { ViewModel = refVisual };

            // The locator is also set after construction, which is the only way
            // IFWInputVisualControl, built without a constructor argument, receives it.
            if (refControl != null)
                refControl.ServicesLocator = this.ServicesLocator;

            return refControl;
        }
    }
}
