/*
 * Declares four positions; None comes first, so it gets the default value zero.
 */
using System.Windows;

namespace SellaNex.Composer.Controls.Controls.Adorners
{
    public enum ReorderPositionType
    {
        None,
        Before,
        After,
        Inside,
    }
}
