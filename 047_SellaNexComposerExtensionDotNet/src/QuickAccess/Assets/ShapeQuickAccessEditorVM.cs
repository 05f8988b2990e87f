using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    /// <summary>
    /// ViewModel used to edit Shape properties in 'QuickAccess' mode
    /// </summary>
    public class ShapeQuickAccessEditorVM : Sections.ShapeSectionEditorVM
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ShapeQuickAccessEditorVM()
            : base()
        {

        }

    }

}
