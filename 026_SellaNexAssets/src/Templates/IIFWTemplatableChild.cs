using System.Linq;
using SellaNex.Assets.Common;

namespace SellaNex.Assets.Templates
{
    /// <summary>
    /// Provides methods for templatable objects to interact with their templatable childs
    /// </summary>
    public interface IIFWTemplatableChild
    {
        /// <summary>
        /// Add templates to this templatable child
        /// </summary>
        void AddChildTemplates(IFWTemplatesCollection templates);

        /// <summary>
        /// Remove the given templates from the templatable child
        /// </summary>
        void RemoveChildTemplates(IFWTemplatesCollection templates);

        /// <summary>
        /// Remove the given template from the templatable child
        /// </summary>
        void RemoveChildTemplate(Templates.Generic.IFWTemplate template);
    }
}
