/*
 * Holds the parts of one WPF 3D viewport: the Grid hosting it, the Viewport3D, a perspective
 * camera, and an ambient and a directional light, each beside the ModelVisual3D that carries it.
 * Every property is a plain settable slot with no checks, and the constructor leaves all of them
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace SellaNex.Assets.Controller3D
{
    public class ViewportDescription
    {
        #region Properties
        public Grid ViewportHost
        {
            get;
            set;
        }
        public Viewport3D Viewport
        {
            get;
            set;
        }
        public PerspectiveCamera MainCamera
        {
            get;
            set;
        }
        public ModelVisual3D AmbiantLightVisual3D
        {
            get;
            set;
        }
        public AmbientLight MainAmbiantLight
        {
            get;
            set;
        }
        public ModelVisual3D DirectionalLightVisual3D
        {
            get;
            set;
        }
        public DirectionalLight MainDirectionalLight
        {
            get;
            set;
        }
        #endregion Properties

        #region Constructors
        public ViewportDescription()
            : base()
        {

        }
        #endregion Constructors
    }
}
