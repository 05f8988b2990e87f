/*
 * Exposes the composite held by its base class, which is typed to ContractModel, through
 * GetComposite for callers that see it only as an IExternalCompositePropertyValueModel.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using System.IO.Packaging;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.MashUp;

namespace SellaNex.Presentation.Model.Properties
{
    [IFWTerminalTreeViewModel(IsInheritanceOverriden = true)]
    public class SharedContractPropertyValueModel : AbstractCompositePropertyValueModel<ContractModel>, IExternalCompositePropertyValueModel
    {
        /// <summary>
        /// Returns the inherited Composite property as it is. The value can be null when the base
        /// has no composite set.
        /// </summary>
        public CompositeModel GetComposite()
        {
            return Composite;
        }
    }
}
