/*
 * Registers a domain-components library plug-in through MEF under its library contract. The class
 * only supplies fixed name, description and author strings; all other behaviour is inherited
 * unchanged from the base class.
 */
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;

namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Common Domain Components 
    /// </summary>
    [Export(typeof(IIFWDomainComponentsLibraryPlugIn))]
    public class IFWExtensionsDomainComponentsLibraryPlugIn : IFWDomainComponentsLibraryPlugIn
    {
        public override string Name
        {
            get { return "Common domain components"; }
        }

        public override string Description
        {
            get { return "Common domain components."; }
        }

        public override string Author
        {
            get { return "(c)SellaNex - 2013"; }
        }       
    }
}
