using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Model.Common
{
	/// <summary>
	/// Delegate handling model properties modifications
	/// </summary>
	/// <param name="refSource">the view model on Which the property was updated</param>
	/// <param name="refArgs">the event args</param>
    public delegate void ModelPropertyModifiedEventHandler(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs);
}
