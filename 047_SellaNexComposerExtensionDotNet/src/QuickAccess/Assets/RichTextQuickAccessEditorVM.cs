using SellaNex.Composer.Common;
using SellaNex.Composer.Common.SectionEditors.QuickAccess;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.ViewConfiguration;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Commands;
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
