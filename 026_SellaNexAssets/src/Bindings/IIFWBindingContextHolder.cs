using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Bindings
{
    /// <summary>
    /// binding context is always resolved by one of the two channels :
    ///  - inherited :
    ///  - local :
    /// 
    /// where local overrides the inherited
    /// Ex :
    ///  the container container's binding context inherits his parent parent container's binding context
    ///  However, since a container can be a container of a data item, the parent data item of a data item is defined locally by its container !
    /// For example :
    ///  a containable visual contained by a container of a data item is a container for a visual of a data item 
    ///  so the containable visual's binding context is the parent data item (of the container)
    ///  and the visual of the data item has as binding context his SAME containable visual
    /// </summary>
    public interface IIFWBindingContextHolder
    {
        /// <summary>
        /// The value after resolution, with the local context taking precedence over the inherited
        /// one.
        /// </summary>
        object BindingContext { get; }

        event IFWPropertyChangedEventHandler<object> BindingContextChanged;

        void SetLocalBindingContext(object context);

        void SetInheritedBindingContext(object context);
    }
}
