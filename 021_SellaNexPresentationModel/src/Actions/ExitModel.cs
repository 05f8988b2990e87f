namespace SellaNex.Presentation.Model.Actions
{
    /// <summary>
    /// Action to exit the presentation
    /// </summary>
    public class ExitModel : ActionModel
    {
    }
}
