using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Model.Common
{
	/// <summary>
	/// Delegate handling collection items removal
	/// </summary>
	/// <param name="refSource">the view model from Which the item was removed</param>
	/// <param name="refArgs">the event args</param>
    public delegate void ModelCollectionItemRemovedEventHandler(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs);
}
