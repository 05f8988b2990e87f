/*
 * Exposes whether a view model is rendered, and its point.
 */
using System.Windows;

namespace PropertyInspector.Plugin.Composer.Behaviors
{
    public interface IVisualViewModel
    {
        bool IsRendered { get; set; }
        Point Point { get; set; }
    }
}
