/*
 * Binds the containable visual template base to AssetModel and adds no members of its own, so
 * asset templates inherit Container and ContainerStyle handling unchanged.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Templates.Generic.Conditions;
using SellaNex.Presentation.Model.Templates.Generic;

namespace SellaNex.Presentation.Model.Templates.Asset
{
    public class AssetTemplateModel : ContainableVisualTemplateModel<AssetModel>
    {
        #region Constructors

        public AssetTemplateModel() : base()
        {
        }
        #endregion
    }
}
