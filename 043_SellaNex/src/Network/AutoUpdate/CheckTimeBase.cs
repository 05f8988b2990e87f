/*
 * Update-check frequency: Never is 0, which is the default, and Daily is 1.
 */
namespace SellaNex.Network.AutoUpdate
{
    public enum CheckTimeBase
    {
        Never = 0,

        /// <summary>
        /// Daily.
        /// </summary>
        Daily = 1,
    }
}
