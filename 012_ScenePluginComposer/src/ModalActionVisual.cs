namespace Scene.Plugin.Composer
{
    /// <summary>
    /// Modal action shown over the scene (the scene panel keeps the current one).
    /// </summary>
    public class ModalActionVisual
    {
    }
}
