using SellaNex.Attributes;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Background items appearences.
    /// </summary>
    public enum BackgroundItemsAppareances
    {
        /// <summary>
        /// Show items.
        /// </summary>
        [IFWComposer(DisplayedName = "None", IsBrowsable = true)]
        None,

        /// <summary>
        /// Hide items.
        /// </summary>
        [IFWComposer(DisplayedName = "Hide items", IsBrowsable = true)]
        HideItems,

        /// <summary>
        /// Fade items.
        /// </summary>
        [IFWComposer(DisplayedName = "Fade items", IsBrowsable = true)]
        FadeItems,

        /// <summary>
        /// Blur items.
        /// </summary>
        [IFWComposer(DisplayedName = "Blur items", IsBrowsable = true)]
        BlurItems
    }
}
