/*
 * Two event-argument classes describe a change to a collection held by a model, one for an added
 * item and one for a removed item. Each passes the matching tree event identifier from
 * AbstractModel, with the model, to the IFWTreeEventArgs base. Each also records the collection's
 * property name, the item and its position.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Model.Common
{

    public class ModelCollectionItemAddedEventArgs: IFWTreeEventArgs 
    {
        public AbstractModel Model { get; protected set; }
        public string PropertyName { get; protected set; }
        public object ItemAdded { get; protected set; }
        /// <summary>
        /// Index of the added item within the collection, as given by the caller.
        /// </summary>
        public int Position { get; protected set; }

        public ModelCollectionItemAddedEventArgs(AbstractModel refModel, string strPropertyName, object refItemAdded, int nPosition) 
            : base(AbstractModel.ModelCollectionItemAddedTreeEvent, refModel)
        {
            Model = refModel;
            PropertyName = strPropertyName;
            ItemAdded = refItemAdded;
            Position = nPosition;
        }
    }

    /// <summary>
    /// The removal counterpart of the class above, tied to
    /// AbstractModel.ModelCollectionItemRemovedTreeEvent.
    /// </summary>
    public class ModelCollectionItemRemovedEventArgs : IFWTreeEventArgs 
    {
        public AbstractModel Model { get; protected set; }
        public string PropertyName { get; protected set; }
        public object ItemRemoved { get; protected set; }
        /// <summary>
        /// Index the removed item had in the collection, as given by the caller.
        /// </summary>
        public int Position { get; protected set; }

        public ModelCollectionItemRemovedEventArgs(AbstractModel refModel, string strPropertyName, object refItemRemoved, int nPosition) 
            : base(AbstractModel.ModelCollectionItemRemovedTreeEvent, refModel)
        {
            Model = refModel;
            PropertyName = strPropertyName;
            ItemRemoved = refItemRemoved;
            Position = nPosition;
        }
    }
}
