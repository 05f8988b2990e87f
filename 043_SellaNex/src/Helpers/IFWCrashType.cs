/*
 * Crash categories with explicit values 0 to 7, so reordering members leaves their numbers
 * unchanged.
 */
namespace SellaNex.Helpers
{
    public enum IFWCrashType
    {
        Undefined = 0,
        Fatal = 1,
        InPreview = 2,
        OnExit = 3,
        Snooped = 4,
        GENERALE = 5,
        LIBRARY = 6,
        LIBRARY_DOTNET = 7
    }
}
