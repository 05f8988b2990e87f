namespace SellaNex.Presentation.Common.Notification
{
    /// <summary>
    /// Notification counts that panels push for known events (IPanel.PushNotification adds the value
    /// to the panel's NotificationCount).
    /// </summary>
    public static class PredefinedNotification
    {
        /// <summary>
        /// One pending notice asking the user to open a licence-restricted element.
        /// </summary>
        public const int OpenLicenseElement = 1;
    }
}
