using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extensibility
{
	/// <summary>
	/// Lets a part add its properties to the copy painter pool.
	/// </summary>
	public interface IPropertyPainterProperties
    {
        /// <summary>
        /// Adds the properties of the composite to the painter buffer so they can later be painted
        /// onto other composites.
        /// </summary>
        void FullfillCopyPainterPropertiesPool(DesignLocalCompositeVM refComposite, CopyPainterBuffer refPainterBuffer);
    }
}
