#region Namespaces
using SellaNex.Presentation.Model.CollectionItemProviders;
#endregion

namespace SellaNex.Presentation.Model.Visuals
{
    /// <summary>
    /// Context information about a template composition
    /// </summary>
    public class TemplateContext : VisualContext
    {
        /// <summary>
        /// Gets the root/masterpart visual in composition
        /// </summary>
        /// <value>The root visual.</value>
        public VisualModel RootVisual { get; protected set; }

        /// <summary>
        /// Gets the data source
        /// </summary>
        /// <value>The data source.</value>
        public DataSourceCollectionItemProviderModel DataSource { get; protected set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SellaNex.Presentation.Model.Visuals.TemplateContext"/> class.
        /// </summary>
        /// <param name="refRootVisual">Reference root visual.</param>
        /// <param name="refDataSource">Reference data source.</param>
        public TemplateContext(VisualModel refRootVisual, DataSourceCollectionItemProviderModel refDataSource)
        {
            // Both values are set once here; the setters are protected, so only subclasses can
            // change them later.
            this.RootVisual = refRootVisual;
            // May be null; nothing in this constructor checks either argument.
            this.DataSource = refDataSource;
        }
    }
}
