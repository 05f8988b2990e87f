using System;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Represents an overlay displayed over the scene while an item is edited.
    /// </summary>
    public interface IEditionOverlay : IDisposable
    {
        /// <summary>
        /// Occurs when the overlay asks to be released.
        /// </summary>
        event EventHandler RequestRelease;

        /// <summary>
        /// Gets a value indicating whether the default adorners should be hidden.
        /// </summary>
        Boolean HideDefaultAdorners { get; }

        /// <summary>
        /// Gets the overlay informations.
        /// </summary>
        IDisposable Infos { get; }

        /// <summary>
        /// Sets the scene viewport the overlay works with.
        /// </summary>
        /// <param name="refSceneViewport">The scene viewport.</param>
        void SetViewport(SceneViewportVM refSceneViewport);
    }
}
