// Stands in for System.Windows.Interactivity.IAttachedObject of the Blend SDK.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An object that can be attached to another object.
    /// </summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
