using SellaNex.DataModel;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Patterns.Extensible.SelectionManagement
{
    /// <summary>
    /// Receives the requested IsSelected value and the extension, and returns a bool.
    /// </summary>
    public delegate bool IFWSelectionExtensionEvaluateIsSelectedDelegate(bool bNewIsSelectedValue, IIFWSelectionExtensionVM refSource);

    /// <summary>
    /// Interface that describes an IFW selection extension.
    /// </summary>
    public interface IIFWSelectionExtensionVM : IIFWExtension
    {
        /// <summary>
        /// Gets or sets the IsSelected property of the view model.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Event raised when the value of the IsSelected has changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        /// <summary>
        /// Gets or sets the EvaluateIsSelectedDelegate property of the view model.
        /// </summary>
        IFWSelectionExtensionEvaluateIsSelectedDelegate EvaluateIsSelectedDelegate { get; set; }

        /// <summary>
        /// Event raised when the value of the EvaluateIsSelectedDelegate has changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<IFWSelectionExtensionEvaluateIsSelectedDelegate> EvaluateIsSelectedDelegateChanged;

        /// <summary>
        /// Selects the binded object.
        /// </summary>
        /// <param name="refModel">Model on which to operate.</param>
        void AddToSelection(IFWAbstractModel refModel = null);

        /// <summary>
        /// Removes the binded object from the selection.
        /// </summary>
        /// <param name="refModel">Model on which to operate.</param>
        void RemoveFromSelection(IFWAbstractModel refModel = null);

        /// <summary>
        /// Clears the selection of the binded object.
        /// </summary>
        /// <param name="refModel">Model on which to operate.</param>
        void ClearFromSelection(IFWAbstractModel refModel = null);
    }
}
