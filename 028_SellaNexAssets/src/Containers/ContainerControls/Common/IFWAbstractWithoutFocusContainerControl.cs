using System.Windows;

using SellaNex.Assets.Containers.ContainerFamilies;

namespace SellaNex.Assets.Containers.ContainerControls.Common
{
    /// <summary>
    /// Abstract class gathering the common behaviours of the container types which don't manage the focus.
    /// </summary>
    /// <typeparam name="T">The <seealso cref="IFWContainerVM"/> type the control must be binded to.</typeparam>
    public abstract class IFWAbstractWithoutFocusContainerControl<T> : IFWAbstractIndexedContainerControl<T>
        where T : IFWContainerVM, IIFWWithoutFocusContainerFamily
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected IFWAbstractWithoutFocusContainerControl() { }
    }
}
