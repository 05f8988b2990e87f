using SellaNex.Assets.Templates;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Visuals
{
    /// <summary>
    /// The handler receives the IFWTreeViewModel source and an
    /// IFWRequestTemplateContextUpdatingEventArgs argument.
    /// </summary>
    public delegate void IFWRequestTemplateContextUpdatingEventHandler(IFWTreeViewModel refSource, IFWRequestTemplateContextUpdatingEventArgs e);
}
