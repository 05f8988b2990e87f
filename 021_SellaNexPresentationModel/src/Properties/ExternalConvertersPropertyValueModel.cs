/*
 * Variant of the external asset property whose local reference context is always cleared.
 */
using SellaNex.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    [IFWTerminalTreeViewModel(IsInheritanceOverriden = true)]
    public class ExternalConvertersPropertyValueModel : ExternalAssetPropertyValueModel
    {
        /// <summary>
        /// Replaces the base logic, so binding, composite and path never produce a context here.
        /// </summary>
        protected override void UpdateLocalReferenceContext()
        {
            LocalReferenceContext = null;
        }
    }
}
