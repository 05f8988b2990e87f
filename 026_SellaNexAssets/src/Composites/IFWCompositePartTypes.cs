namespace SellaNex.Assets.Composites
{
    /// <summary>
    /// Values are implicit from 0, so inserting a member shifts every later one.
    /// </summary>
    public enum IFWCompositePartTypes
    {
        Domain = 0,
        Visual,
        Container,
        Undefined
    }
}
