using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// Available properties managers in .Composer
    /// </summary>
    public enum PropertiesManagerTypes
    {
        /// <summary>
        /// Manager type for the properties edition view; it is the first member, so it is the
        /// default value of the enum.
        /// </summary>
        ePropertiesEditionView , 
        /// <summary>
        /// The properties binding source view manager type
        /// </summary>
        ePropertiesBindingSourceView
    }
}
