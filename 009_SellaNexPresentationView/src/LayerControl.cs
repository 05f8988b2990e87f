using System.Windows;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.Input;
using SellaNex.Presentation.ViewModel.Controls;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Helpers;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// Layer hosting a collection view model; its view model's IsVisible is kept equal to the
    /// control's own IsVisible, and visual activity is not notified.
    /// </summary>
    public class LayerControl : IFWVisualControl<CollectionVM>, ILayerControl
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public LayerControl()
        {
            // A layer reports no visual activity of its own.
            IsNotifyVisualActivity = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">A reference to the ServicesLocator</param>
        public LayerControl(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            IsNotifyVisualActivity = false;
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// View model changed
        /// </summary>
        /// <param name="oldViewModel">The old view model</param>
        /// <param name="newViewModel">The new view model</param>
        protected override void OnViewModelChanged(IFWVisualVM oldViewModel, IFWVisualVM newViewModel)
        {
            // The base call runs first so the new view model is attached before its visibility is
            // pushed.
            base.OnViewModelChanged(oldViewModel, newViewModel);

            if (newViewModel != null)
            {
                // A view model attached while the control is already hidden or shown must start in
                // the same state, since OnPropertyChanged only syncs later changes.
                newViewModel.IsVisible = IsVisible;
            }

        }

        /// <summary>
        /// Property Changed
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Updates the visibility
            if (e.Property.Name == "IsVisible" && ViewModel != null)
            {
                // Mirrors every later IsVisible change of the control onto the view model; no view
                // model means nothing to update.
                ViewModel.IsVisible = IsVisible;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Computes a position in the current referential from a position in the screen referential
        /// </summary>
        /// <param name="ptScreenPoint">The point in the screen referential</param>
        /// <returns></returns>
        public Point GetLocalPositionFromScreenPosition(Point ptScreenPoint)
        {
            return PointFromScreen(ptScreenPoint);
        }

        /// <summary>
        /// Computes a local orientation from an orientation in the screen referential
        /// </summary>
        /// <param name="dScreenOrientation">The orientation in the screen referential</param>
        /// <returns></returns>
        public double GetLocalOrientationFromScreenOrientation(double dScreenOrientation)
        {
            double localOrientation = IFWVisualHelper.GetOrientation(this, IFWVisualHelper.GetWindow(this));

            // Screen orientation minus the layer's own orientation in its window, e.g. a layer
            // rotated 30 with a screen orientation of 90 gives 60 locally.
            return -localOrientation + dScreenOrientation;
        }

        /// <summary>
        /// Disposes the layer
        /// </summary>
        public override void Dispose()
        {
            // The view model is marked hidden before the base disposes the control, so it does not
            // stay flagged visible after the layer is gone.
            if (ViewModel != null)
                ViewModel.IsVisible = false;
            base.Dispose();
        }

        #endregion
    }
}
