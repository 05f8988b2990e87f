/*
 * A template item that differs from its base only by its preset title.
 */
namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public class ImportPPTTemplate: TemplateItem
    {
        public ImportPPTTemplate()
        {
            Title = "Import from PowerPoint";
        }
    }
}
