namespace SellaNex.Presentation.Triggers.ActionArgumentsInterfaces
{
    /// <summary>
    /// What a trigger hands to its conditions and actions; the interfaces below say what it carries.
    /// </summary>
    public interface IActionArguments
    {
    }
}
