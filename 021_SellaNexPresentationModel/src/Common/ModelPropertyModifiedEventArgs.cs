/*
 * Event arguments for one changed property value on a model: the constructor passes
 * AbstractModel.ModelPropertyModifiedTreeEvent and the model to the IFWTreeEventArgs base, and
 * keeps the property name with its old and new values.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Model.Common
{
    public class ModelPropertyModifiedEventArgs : IFWTreeEventArgs 
    {
        public AbstractModel Model { get; protected set; }
        public string PropertyName { get; protected set; }
        public object OldValue { get; protected set; }
        public object NewValue { get; protected set; }

        public ModelPropertyModifiedEventArgs(AbstractModel refModel, string strPropertyName, object refOldValue, object refNewValue) 
            : base(AbstractModel.ModelPropertyModifiedTreeEvent, refModel)
        {
            Model = refModel;
            PropertyName = strPropertyName;
            OldValue = refOldValue;
            NewValue = refNewValue;
        }
    }
}
