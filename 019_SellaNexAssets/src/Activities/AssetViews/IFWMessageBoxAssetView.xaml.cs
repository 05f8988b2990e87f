/*
 * Names the two kinds of message box: Confirm and Wait.
 */
namespace SellaNex.Assets.Activities.AssetViews
{
    public enum MessageBoxType { Confirm, Wait }
}
