using System;
using System.Windows;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    /// <summary>
    /// Scroll state for a round viewer; offsets are measured along the circle rather than along a
    /// line. Scrolling contract between a circular panel and its IFWCircularScrollViewer.
    /// </summary>
    public interface IIFWCircularScrollInfo
    {
        #region IIFWCircularScrollInfo methods

        /// <summary>
        /// Gets or sets the circular scroll viewer that owns this scroll information.
        /// </summary>
        IFWCircularScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether scrolling is enabled.
        /// </summary>
        bool CanScroll { get; set; }

        /// <summary>
        /// Gets the viewport size, i.e. the visible content size.
        /// </summary>
        double Viewport { get; }

        /// <summary>
        /// Gets the extent size, i.e. the amount of content including the scrolling area.
        /// </summary>
        double Extent { get; }

        /// <summary>
        /// Gets the current scroll offset.
        /// </summary>
        double Offset { get; }

        /// <summary>
        /// Scrolls the viewport to the given offset. Offset is read-only here, so changes go through SetOffset.
        /// </summary>
        /// <param name="newOffset">New offset of the viewport's content</param>
        void SetOffset(double newOffset);

        /// <summary>
        /// Gets the offset of the specified element. Item index i selects which item's offset is returned.
        /// </summary>
        /// <param name="i">Index of the element.</param>
        /// <returns>The relative offset of the element.</returns>
        double GetItemOffset(int i);

        /// <summary>
        /// Gets the offset where the element will be scrolled to.
        /// </summary>
        /// <param name="i">Index of the element.</param>
        /// <returns>The relative offset where the element will be scrolled to.</returns>
        double GetScrollToItemOffset(int i);

        /// <summary>
        /// Scrolls the element by the specified amount if scrolling is enabled.
        /// </summary>
        /// <param name="scrollBy">The number in pixels to scroll by.</param>
        /// <returns>The number of pixels scrolled by.</returns>
        double GetScrollByOffset(int scrollBy);

        /// <summary>
        /// Determines whether the specified element is in the viewport.
        /// </summary>
        /// <param name="i">Index of the element.</param>
        /// <returns>true if the element is visible; otherwise, false.</returns>
        bool IsItemInViewport(int i);

        /// <summary>
        /// Gets or sets the direction in which the offset grows around the circle.
        /// </summary>
        bool IsClockWise { get; set; }

        #endregion IIFWCircularScrollInfo methods
    }
}
