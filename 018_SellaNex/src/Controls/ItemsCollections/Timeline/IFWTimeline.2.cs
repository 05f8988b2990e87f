using Logger = SellaNex.Helpers.IFWLoggerHelper;

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    /// <summary>
    /// Timeline handlers for date and duration changes.
    /// </summary>
    public delegate void DateChangedEventHandler(object sender, DateChangedEventArgs args);

    public delegate void DurationChangedEventHandler(object sender, DurationChangedEventArgs args);
}
