namespace SellaNex.Presentation.Common.Interfaces
{
    //objective: auto sync VM vs model
    public interface IModelConsumer
    {
        /// <summary>
        /// This is the untyped accessor; IModelConsumer&lt;T&gt; adds the typed Model property.
        /// </summary>
        object GetModel();

        //called when model changes, propertyName is the name of the property of the model to get
        void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize);

        /// <summary>
        /// A flag that implementers read to decide whether model changes are applied.
        /// </summary>
        bool PauseSynchronization { get; set; }

        bool InitialazingPropertiesFromModel { get; set; }
    }

    //objective: remove getModel (strongly typed not object)
    public interface IModelConsumer<T> : IModelConsumer
    {
        /// <summary>
        /// The typed counterpart of GetModel.
        /// </summary>
        T Model { get; }
    }
}
