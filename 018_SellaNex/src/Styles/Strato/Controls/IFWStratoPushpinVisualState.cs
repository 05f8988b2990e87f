/*
 * Names two pushpin visual states: Idle, and LabelDisplayed.
 */
namespace SellaNex.Styles.Strato.Controls
{
    public enum IFWStratoPushpinVisualState
    {
        Idle,
        LabelDisplayed
    }
}
