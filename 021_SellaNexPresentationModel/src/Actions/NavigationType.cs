using SellaNex.Attributes;

namespace SellaNex.Presentation.Model.Actions
{
    /// <summary>
    /// Describes the different types of navigation
    /// </summary>
    public enum NavigationType
    {
        /// <summary>
        /// Navigation was initiated by calling the Navigate method
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Go to space", IsBrowsable = true)]
        Normal,

        /// <summary>
        /// Navigation was initiated by the user clicking the back button
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Go back", IsBrowsable = true)]
        Backward,

        /// <summary>
        /// Navigation was initiated by the user clicking the forward button
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Go forward", IsBrowsable = true)]
        Forward,
        /// <summary>
        /// Navigation by Graphe of story
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Previous space", IsBrowsable = true)]
        Previous,

        /// <summary>
        /// Navigation by Graphe of story
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Next space", IsBrowsable = true)]
        Next
    }
}
