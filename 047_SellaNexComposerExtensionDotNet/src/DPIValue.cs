/*
 * Pairs a DPI number with a default flag; DPI and IsDefault are set only through the constructor
 * or subclasses, while IsInitialValue starts false and callers can change it.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    public class DPIValue
    {
        public int DPI { get; protected set; }
        public bool IsDefault { get; protected set; }
        public bool IsInitialValue { get; set; }

        public DPIValue(int nDPI, bool bIsDefault = false)
        {
            DPI = nDPI;
            IsDefault = bIsDefault;
            IsInitialValue = false;
        }
    }
}
