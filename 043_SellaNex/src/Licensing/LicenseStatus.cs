/*
 * Short-typed license status constants: retained is 0 and floating is 1.
 */
namespace SellaNex.Licensing
{
    public static class LicenseStatus
    {
        public const short STATUS_RETAINED = 0;
        public const short STATUS_FLOATING = 1;
    }
}
