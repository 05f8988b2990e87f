using System;
using System.Windows;
using SellaNex.Presentation.Visuals.Controls;
using SellaNex.Presentation.Visuals.Collections;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Controls;
using SellaNex.Presentation.Model.Screen;
using SellaNex.Presentation.Common.Data;

namespace SellaNex.Presentation.ViewModel.Controls
{
    public interface IVisualsCollectionControl : IIFWVisualControl, IDisposable, IIFWServicesClient
    {
        /// <summary>
        /// Converts a point in screen coordinates into this collection's local coordinates.
        /// </summary>
        Point GetLocalPositionFromScreenPosition(Point ptScreenPoint);
        /// <summary>
        /// Same conversion as above, but for an orientation angle instead of a position.
        /// </summary>
        double GetLocalOrientationFromScreenOrientation(double dScreenOrientation);
    }
}
