/*
 * Declares a contract for filling a copy-painter buffer with properties taken from a local
 * composite view model.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SellaNex.Composer.Extensibility
{
	public interface IPropertyPainterProperties
    {
        /// <summary>
        /// Returns nothing, so any properties gathered from the composite reach the caller only
        /// through the buffer passed in.
        /// </summary>
        void FullfillCopyPainterPropertiesPool(DesignLocalCompositeVM refComposite, CopyPainterBuffer refPainterBuffer);
    }
}
