namespace Scene.Plugin.Composer.Manipulation
{
    /// <summary>
    /// A manipulation intent (move, resize, rotate) handed from the manipulators to the processors
    /// and to the intent clients.
    /// </summary>
    public interface IManipulationIntent
    {
    }
}
