#region Namespaces

using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Visuals;

#endregion

namespace SellaNex.Presentation.Model.Visuals
{
    /// <summary>
    /// Context information about a visual composition
    /// </summary>
    public class VisualContext : IFWTreeViewModel { }
}
