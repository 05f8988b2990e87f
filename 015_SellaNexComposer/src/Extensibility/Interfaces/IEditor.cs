namespace SellaNex.Composer.Extensibility.Interfaces
{
    /// <summary>
    /// An editor that the designer framework plugs in (trigger, action, converter editors and action editor extensions).
    /// </summary>
    public interface IEditor
    {
    }
}
