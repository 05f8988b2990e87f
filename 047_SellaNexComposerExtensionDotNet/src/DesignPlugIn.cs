/*
 * Registers a design-parts library plug-in with MEF under the IDesignPartsLibraryPlugIn contract
 * and tags it with the .NET perspective. It supplies only constant name, description and author
 * strings, and takes everything else from DesignPartsLibraryPlugIn.
 */
using System.ComponentModel.Composition;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;

namespace SellaNex.Composer.Extension.DotNet
{
    [Export(typeof(IDesignPartsLibraryPlugIn))]
    [AssociatedPerspective(Perspective = ".NET")]
    public class DesignPlugIn : DesignPartsLibraryPlugIn
    {
        public override string Name
        {
            get { return "Media attachement for Design"; }
        }

        public override string Description
        {
            get { return "Plugin for attachements on media"; }
        }

        public override string Author
        {
            get { return "TelveFen Composer Team"; }
        }
    }
}
