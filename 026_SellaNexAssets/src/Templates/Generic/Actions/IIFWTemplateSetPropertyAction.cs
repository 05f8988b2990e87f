using SellaNex.Assets.Composites;
using SellaNex.Assets.Templates.Generic.Actions;

namespace SellaNex.Assets.Templates.Generic.Actions
{
    /// <summary>
    /// Provides mandatory attributes for a works like setproperty when run on a composite
    /// </summary>
    public interface IIFWTemplateSetPropertyAction
    {
        /// <summary>
        /// The targeted part type
        /// </summary>
        IFWCompositePartTypes PartType { get; set;}

        /// <summary>
        /// The name of the property to set
        /// </summary>
        string PropertyName { get; set; }

        /// <summary>
        /// The value to set for the property
        /// </summary>
        object PropertyValue { get; set; }
    }
}
