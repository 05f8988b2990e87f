/*
 * Makes a resource family plug-in discoverable by MEF through the IResourceFamilyPlugIn contract.
 * It returns constant name, description and author strings and overrides nothing else from
 * ResourceFamilyPlugIn.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.PlugIns;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extensibility.PlugIn
{
    [Export(typeof(IResourceFamilyPlugIn))]
    public class ResourceFamilyDefaultMediaPlugIn : ResourceFamilyPlugIn
    {
        public override string Name
        {
            get { return "Resource family for default assets"; }
        }

        public override string Description
        {
            get { return "Plugin for resource family"; }
        }

        public override string Author
        {
            get { return "TelveFen Composer Team"; }
        }
    }
}
