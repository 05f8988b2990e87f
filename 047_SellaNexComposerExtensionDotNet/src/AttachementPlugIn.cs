/*
 * Declares an attachment design library plug-in that adds only fixed display metadata (name,
 * description, author) to the AttachmentDesignLibraryPlugIn base class.
 */
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.PlugIns;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Exporting under the interface type lets a MEF container that imports
    /// IAttachmentDesignLibraryPlugIn discover this class.
    /// </summary>
    [Export(typeof(IAttachmentDesignLibraryPlugIn))]
    public class AttachementPlugIn : AttachmentDesignLibraryPlugIn
    {
        public override string Name
        {
            get { return "Collection attachement for Design"; }
        }

        public override string Description
        {
            get { return "Plugin for attachements on collection"; }
        }

        public override string Author
        {
            get { return "Workspace Design Team"; }
        }
    }
}
