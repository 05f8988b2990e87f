namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// Ordered from container-only to content-only, with Balanced in the middle.
    /// </summary>
    public enum ContainerContentRelations
    {
        Undefined = 0,
        ContainerExclusive,
        ContainerFocused,
        Balanced,
        ContentFocused,
        ContentExclusive
    }
}
