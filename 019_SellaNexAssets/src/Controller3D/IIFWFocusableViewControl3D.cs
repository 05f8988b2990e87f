/*
 * Control side of camera focus. It links to its view model, starts and stops focus when given a
 * focus context, and publishes a name-to-flag map of supported gestures along with an event for
 * when that map changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Controller3D
{
    public interface IIFWFocusableViewControl3D
    {
        IIFWFocusableViewVM FocusableViewVM { get; }
        Dictionary<string, bool> SupportedGestures { get; }

        event IFWPropertyChangedEventHandler<Dictionary<string, bool>> SupportedGesturesChanged;

        void StartCameraFocus(IIFWFocusContext3D refContext);
        void StopCameraFocus();

        /// <summary>
        /// Raises a gesture event identified by its name.
        /// </summary>
        void RaiseGestureEvent(string strGestureName);
    }
}
