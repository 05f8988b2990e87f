/*
 * Reuses all of the external asset model's properties and copying, and changes only the address it
 * reports for itself, which sits under converters instead of externals.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;

using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Contracts
{
    public class ExternalConvertersModel : ExternalAssetModel
    {
        #region Public methods
        #region AbstractModel overrides
        public override string GetFullPath()
        {
            if (Parent is MashupExternalConvertersModel) return "mashup://converters/" + Name;
            return "player://converters/" + Name;
        }
        #endregion
        #endregion
    }
}
