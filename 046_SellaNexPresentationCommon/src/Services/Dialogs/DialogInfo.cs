namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// Values handed to DialogService as its API number. The HTML value is the one the HTML5
    /// perspective passes (051's Html5PlayerPerspectiveProvider creates DialogService(17)).
    /// </summary>
    public class DialogInfo
    {
        public static class IPCType
        {
            public const int HTML = 17;
        }
    }
}
