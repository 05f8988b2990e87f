/*
 * Delegate for invalid-character tree events, taking the IFWTreeViewModel source and matching
 * args.
 */
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.AssetViews.Events
{
    public delegate void IFWInvalidCharacterEnteredTreeEventHandler(IFWTreeViewModel refSource, IFWInvalidCharacterEnteredTreeEventArgs e);
}
