/*
 * Declares four drawer enums. They cover the icon side, the opening gestures (none, tap, drag,
 * press-release and their combinations), the slide orientation, and the header, subheader and
 * content sections.
 */
namespace SellaNex.Controls.ItemsCollections
{
    public enum IFWDrawerIconPositions
    {
        Left,
        Top,
        Right,
        Bottom
    };

    public enum IFWDrawerOpeningModes
    {
        None,
        Tap,
        Drag,
        TapAndDrag,
        PressRelease,
        PressReleaseAndDrag
    };

    public enum IFWDrawerOrientations
    {
        LeftToRight,
        RightToLeft,
        UpToDown,
        DownToUp
    };

    public enum IFWDrawerSections
    {
        Header,
        SubHeader,
        Content
    };
}
