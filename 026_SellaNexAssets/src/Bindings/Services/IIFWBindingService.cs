using SellaNex.SystemCore;
using SellaNex.Interfaces;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Bindings.Services
{
    /// <summary>
    /// An enum that describe what to do with a binding path
    /// </summary>
    public enum IFWBindingSourceType
    {
        /// <summary>
        /// Use the absolut path provided within the BindingPath property
        /// </summary>
        AbsoluteSource,

        /// <summary>
        /// Use a relative path : relative to the data binding Context
        /// </summary>
        BindingContext
    }

    /// <summary>
    /// A binding that can be referenced and that evaluates its BindingInfos on demand through
    /// GetValue.
    /// </summary>
    public interface IIFWBinding : IIFWReferencable, IIFWDisposable
    {
        IFWBindingInfos BindingInfos { get; set; }
        object GetValue();
    }

    public interface IIFWBindingService : IIFWService
    {
        IFWObservableCollection<IIFWBinding> Bindings { get; }

        IIFWBinding CreateBinding(IFWBindingInfos refBindingInfos);
        bool RemoveBinding(IFWBindingInfos refBindingInfos);

        object EvaluateBinding(IFWBindingInfos refBindingInfos);
        /// <summary>
        /// Removes every binding in which the object is either the source or the target.
        /// </summary>
        void ClearBindings(object refSourceOrTargetObject);
    }
}
