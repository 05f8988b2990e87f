using System.Windows;
using SellaNex.Assets.Visuals;
using Scene.Plugin.Composer;
using Scene.Plugin.Composer.View;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Controls;

namespace Scene.Plugin.Composer.Manipulation
{
    /// <summary>
    /// Receives the started, intended and completed steps of a manipulation intent, together with
    /// raw click interactions.
    /// </summary>
    public interface IManipulationIntentClient
    {
        VisualManipulator ReferenceManipulator { get; }

        /// <summary>
        /// Element used as the reference for the manipulation.
        /// </summary>
        FrameworkElement GetManipulationReference();
        ManipulationProcessor GetManipulationProcessor();

        /// <summary>
        /// Start, intended and completed are the three stages of a single manipulation intent.
        /// </summary>
        void HandleManipulationStarted(IManipulationIntent refManipulationIntent);

        void HandleManipulationIntended(IManipulationIntent refManipulationIntent);

        void HandleManipulationCompleted(IManipulationIntent refManipulationIntent);

        /// <summary>
        /// Handle the left mouse button pressed interaction on the containing visual.
        /// </summary>
        /// <returns>Return true if the interaction has been handled else false.</returns>
        bool HandleClickPressedInteraction();

        /// <summary>
        /// Handle the left mouse button released interaction on the containing visual.
        /// </summary>
        /// <returns>Return true if the interaction has been handled else false.</returns>
        bool HandleClickReleasedInteraction();

        /// <summary>
        /// Handle the left mouse button double click interaction on the containing visual.
        /// </summary>
        /// <returns>Return true if the interaction has been handled else false.</returns>
        bool HandleDoubleClickInteraction();
    }
}
