/*
 * Registers a collection-view library plug-in through MEF under its library contract. The class
 * only supplies fixed name, description and author strings; all other behaviour comes from the
 * base plug-in class.
 */
using System.ComponentModel.Composition;
using SellaNex.Assets.Librairies.PlugIns;

namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Common Collection Views 
    /// </summary>
    [Export(typeof(IIFWCollectionViewsLibraryPlugIn))]
    public class IFWExtensionsCollectionViewLibraryPlugIn : IFWCollectionViewsLibraryPlugIn
    {
        public override string Name
        {
            get { return "Common collection views"; }
        }

        public override string Description
        {
            get { return "Common collection views."; }
        }

        public override string Author
        {
            get { return "(c)SellaNex - 2013"; }
        }       
    }
}
