using SellaNex.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// Denotes a property whose value is binded from an external model (e.g. defined in another application, and managed as a reference here)
    /// </summary>
    [IFWTerminalTreeViewModel(IsInheritanceOverriden = true)]
    public class ExternalAssetPropertyValueModel : AbstractCompositePropertyValueModel<ExternalAssetModel>, IExternalCompositePropertyValueModel
    {
        /// <summary>
        /// Exposes the composite as the base CompositeModel, for callers that go through
        /// IExternalCompositePropertyValueModel.
        /// </summary>
        public CompositeModel GetComposite()
        {
            return Composite;
        }
    }
}
