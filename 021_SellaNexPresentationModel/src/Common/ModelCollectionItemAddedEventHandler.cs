using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Model.Common
{
	/// <summary>
	/// Delegate handling collection items addition
	/// </summary>
	/// <param name="refSource">the view model on Which the item was added</param>
	/// <param name="refArgs">the event args</param>
    public delegate void ModelCollectionItemAddedEventHandler(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs);
}
