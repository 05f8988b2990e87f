namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    /// <summary>
    /// Scrolling contract between a circular panel and its IFWCircularScrollViewer.
    /// </summary>
    public interface IIFWCircularScrollInfo
    {
        IFWCircularScrollViewer ScrollOwner { get; set; }

        bool CanScroll { get; set; }

        double Viewport { get; }

        double Extent { get; }

        double Offset { get; }

        bool IsClockWise { get; set; }

        /// <summary>
        /// Offset is read-only here, so changes go through SetOffset.
        /// </summary>
        void SetOffset(double offset);

        /// <summary>
        /// Item index i selects which item's offset is returned.
        /// </summary>
        double GetItemOffset(int i);

        double GetScrollToItemOffset(int i);

        bool IsItemInViewport(int i);

        double GetScrollByOffset(int scrollBy);
    }
}
