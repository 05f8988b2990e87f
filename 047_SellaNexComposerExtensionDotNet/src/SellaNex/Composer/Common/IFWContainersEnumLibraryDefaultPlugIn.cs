/*
 * Exports an enum design plug-in to MEF under the IEnumDesignInfoPlugIn contract. It overrides
 * only the name, description and author text, and leaves all behavior to EnumDesignPlugIn.
 */
using System.ComponentModel.Composition;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Common
{
    [Export(typeof(IEnumDesignInfoPlugIn))]
    public class IFWContainersEnumLibraryDefaultPlugIn: EnumDesignPlugIn
    {
        public override string Name
        {
            get { return "Default library containers for Design"; }
        }

        public override string Description
        {
            get { return "Plugin for Composer Containers"; }
        }

        public override string Author
        {
            get { return "TelveFen Composer Team"; }
        }
    }
}
