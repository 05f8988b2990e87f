/*
 * Shadow styles for items, each listed in the composer under its display name.
 */
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;

namespace SellaNex.Assets.Enums
{
    /// <summary>
    /// Declaration order sets the underlying values 0, 1 and 2.
    /// </summary>
    public enum IFWItemsShadow
    {
        [IFWComposer(DisplayedName = "None", IsBrowsable = true)]
        NoShadow,

        [IFWComposer(DisplayedName = "Rectangle", IsBrowsable = true)]
        RectangularShadow,

        [IFWComposer(DisplayedName = "Drop shadow", IsBrowsable = true)]
        DropShadow,
    }
}
