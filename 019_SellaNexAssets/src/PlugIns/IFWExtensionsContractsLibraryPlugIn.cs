/*
 * Registers a contracts library plug-in through MEF under its library contract. The class only
 * supplies fixed name, description and author strings; all other behaviour comes from the base
 * class.
 */
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;

namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Common Contracts 
    /// </summary>
    [Export(typeof(IIFWContractsLibraryPlugIn))]
    public class IFWExtensionsContractsLibraryPlugIn : IFWContractsLibraryPlugIn
    {
        public override string Name
        {
            get { return "Common contracts"; }
        }

        public override string Description
        {
            get { return "Common contracts."; }
        }

        public override string Author
        {
            get { return "(c)SellaNex - 2013"; }
        }       
    }
}
