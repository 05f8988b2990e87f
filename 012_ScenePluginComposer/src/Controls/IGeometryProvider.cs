/*
 * Exposes a settable WPF Geometry for implementers to share.
 */
using System.Windows.Media;

namespace Scene.Plugin.Composer.Controls
{
    public interface IGeometryProvider
    {
        Geometry Geometry { get; set; }
    }
}
