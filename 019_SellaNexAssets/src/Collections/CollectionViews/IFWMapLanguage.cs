/*
 * Lists the languages a map can be shown in. Each member carries a composer display name and a
 * Description attribute with the same text.
 */
using System.ComponentModel;
using SellaNex.Attributes;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public enum IFWMapLanguage
    {
        /// <summary>
        /// Every member here is browsable, so the composer offers all six languages.
        /// </summary>
        [IFWComposer(DisplayedName = "English", IsBrowsable = true)]
        [Description("English")]
        English,
        [IFWComposer(DisplayedName = "French", IsBrowsable = true)]
        [Description("French")]
		French,
        [IFWComposer(DisplayedName = "German", IsBrowsable = true)]
        [Description("German")]
		German,
        [IFWComposer(DisplayedName = "Italian", IsBrowsable = true)]
        [Description("Italian")]
		Italian,
        [IFWComposer(DisplayedName = "Spanish", IsBrowsable = true)]
        [Description("Spanish")]
		Spanish,
        [IFWComposer(DisplayedName = "Dutch", IsBrowsable = true)]
        [Description("Dutch")]
		Dutch
    };
}
