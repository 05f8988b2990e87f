/*
 * Exposes scrolling on the list by passing Backward, Forward and ScrollTo to the
 * IFWCircularScrollViewer that FindDescendants returns from beneath it. Each call does nothing
 * when no viewer is found.
 */
using SellaNex.Controls.ItemsCollections;
using SellaNex.Helpers;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    /// <summary>
    /// The list of a circular panel collection view: it scrolls through the IFWCircularScrollViewer
    /// of its template.
    /// </summary>
    public class IFWCircularItemsControl : IFWListBox
    {
        /// <summary>
        /// The viewer is looked up again on every call instead of being stored, so a replaced
        /// template's new viewer is reached.
        /// </summary>
        public void Backward(int scrollBy)
        {
            IFWCircularScrollViewer refScrollViewer = this.FindDescendants<IFWCircularScrollViewer>();
            if (refScrollViewer != null)
                refScrollViewer.Backward(scrollBy);
        }

        public void Forward(int scrollBy)
        {
            IFWCircularScrollViewer refScrollViewer = this.FindDescendants<IFWCircularScrollViewer>();
            if (refScrollViewer != null)
                refScrollViewer.Forward(scrollBy);
        }

        public void ScrollTo(int nIndex)
        {
            IFWCircularScrollViewer refScrollViewer = this.FindDescendants<IFWCircularScrollViewer>();
            if (refScrollViewer != null)
                refScrollViewer.ScrollTo(nIndex);
        }
    }
}
