using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Tags.AssetViews.Events
{
    /// <summary>
    /// Delegate de base pour les évn
    /// </summary>
    public delegate void IFWVisualTagTreeEventHandler(IFWTreeViewModel refSource, IFWVisualTagTreeEventArgs e);
}
