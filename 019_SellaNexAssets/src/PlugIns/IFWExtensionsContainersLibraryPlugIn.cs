/*
 * Registers a containers library plug-in through MEF under its library contract. The class only
 * supplies fixed name, description and author strings; all other behaviour comes from the base
 * class.
 */
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;

namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Common Containers 
    /// </summary>
    [Export(typeof(IIFWContainersLibraryPlugIn))]
    public class IFWExtensionsContainersLibraryPlugIn : IFWContainersLibraryPlugIn
    {
        
        public override string Name
        {
            get { return "Common containers"; }
        }

        public override string Description
        {
            get { return "Common containers."; }
        }

        public override string Author
        {
            get { return "(c)SellaNex - 2013"; }
        }       
    }
}
