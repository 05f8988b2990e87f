using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    /// <summary>
    /// ViewModel used to edit RichText properties in 'QuickAccess' mode
    /// </summary>
    public class RichTextQuickAccessEditorVM : Sections.RichTextSectionEditorVM
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RichTextQuickAccessEditorVM()
            : base()
        {

        }

    }

}
