/*
 * Lists nine value kinds, bool through object, with explicit codes 0 to 8.
 */
namespace IxreLio
{
    public enum RecordParamType
    {
        eBool = 0,
        eInt = 1,
        eLong = 2,
        eDateTime = 3,
        eTimeSpan = 4,
        eFloat = 5,
        eDouble = 6,
        eString = 7,
        eObject = 8
    }
}
