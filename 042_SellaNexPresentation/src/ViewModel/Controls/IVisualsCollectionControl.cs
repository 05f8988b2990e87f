/*
 * Visual control contract for a collection of visuals that maps a screen point, and a screen
 * orientation, into local values.
 */
using System;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Controls;

namespace SellaNex.Presentation.ViewModel.Controls
{
    public interface IVisualsCollectionControl : IIFWVisualControl, IDisposable, IIFWServicesClient
    {
        Point GetLocalPositionFromScreenPosition(Point ptScreenPoint);
        double GetLocalOrientationFromScreenOrientation(double dScreenOrientation);
    }
}
