/*
 * Lists four linear directions, each labelled twice with the same text: a System.ComponentModel
 * Description and an IFWComposerAttribute DisplayedName.
 */
using System.ComponentModel;
using SellaNex.Attributes;

namespace SellaNex.Presentation.Model.Common
{
    public enum DirectionEnumType
    {
        /// <summary>
        /// Members take the default numbering from 0 (UpToDown) to 3 (RightToLeft), so reordering
        /// them changes any stored integer value.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Up to down")]
        [Description("Up to down")]
        UpToDown,
        [Description("Down to up")]
        [IFWComposerAttribute(DisplayedName = "Down to up")]
        DownToUp,
        [Description("Left to right")]
        [IFWComposerAttribute(DisplayedName = "Left to right")]
        LeftToRight,
        [IFWComposerAttribute(DisplayedName = "Right to left")]
        [Description("Right to left")]
        RightToLeft
    }
}
