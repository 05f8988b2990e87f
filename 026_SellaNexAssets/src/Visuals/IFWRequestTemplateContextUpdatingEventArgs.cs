/*
 * Tree event data carrying a template context; the context has a public setter, so a handler can
 * replace it on the args it receives.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Templates;

namespace SellaNex.Assets.Visuals
{
    public class IFWRequestTemplateContextUpdatingEventArgs : IFWTreeEventArgs
    {  
        public IFWTemplateContext TemplateContext { get; set; }

        public IFWRequestTemplateContextUpdatingEventArgs(IFWTreeEvent evt, IFWTreeViewModel refSource,IFWTemplateContext context)
            : base(evt, refSource)
        {
            TemplateContext = context;
        }
    }
}
