/*
 * Model controller for the HTML perspective: it hands the services locator to
 * AbstractModelControllerVM and adds four public counters, each starting at zero, for the next
 * asset, collection, space and resource ids.
 */
using SellaNex.Composer.Common.Perspective;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Html5.Perspective
{
    public class Html5ModelControllerVM : AbstractModelControllerVM
    {
        public Html5ModelControllerVM(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {

        }

        public int m_nNextAssetId = 0;
        public int m_nNextCollectionId = 0;
        public int m_nNextSpaceId = 0;
        public int m_nNextResourceId = 0;
    }
}
