/*
 * Declares a design plug-in that MEF discovers through its IComposerDesignPlugIn export and that
 * is tagged with the .NET perspective; this part overrides the name, description and author
 * strings, and leaves other behaviour to ComposerDesignPlugIn.
 */
using System.ComponentModel.Composition;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.PlugIns;

namespace SellaNex.Composer.Extension.DotNet
{
    [AssociatedPerspective(Perspective = ".NET")]
    [Export(typeof(IComposerDesignPlugIn))]
    public partial class ContainersComposerDesignPlugIn : ComposerDesignPlugIn
    {
        #region IComposerPlugIn properties

        public override string Name
        {
            get { return "Design attributes of containers"; }
        }

        /// <summary>
        /// Returns the same text as Name.
        /// </summary>
        public override string Description
        {
            get { return "Design attributes of containers"; }
        }

        public override string Author
        {
            get { return "TelveFen Composer Team"; }
        }
		#endregion
    }
}
