/*
 * A tree view model row that pairs one effect definition with an IsActive flag. The effects
 * collection editor keeps one of these per row and writes only the active rows to its edited
 * effects.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows;
using System.Xml.Schema;

using System.Xml.Serialization;
using SellaNex.Effects;


namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    public class IFWEffectEdition : IFWTreeViewModel
    {
        #region Construction / Destruction

        public IFWEffectEdition()
            : base()
        {
        }

        #endregion

        #region Properties

        public bool IsActive
        {
            get;
            set;
        }

        public IFWAbstractEffectDefinitionVM Effect
        {
            get;
            set;
        }

        #endregion
    }
}
