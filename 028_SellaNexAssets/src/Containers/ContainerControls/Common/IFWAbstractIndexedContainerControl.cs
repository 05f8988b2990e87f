using System.Windows;

using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Collections;
using SellaNex.Controls.Common;
using SellaNex.Animations;

namespace SellaNex.Assets.Containers.ContainerControls.Common
{
    /// <summary>
    /// Abstract class gathering the common behaviours of the indexed container types.
    /// </summary>
    /// <typeparam name="T">The <seealso cref="IFWContainerVM"/> type the control must be binded to.</typeparam>
    public abstract class IFWAbstractIndexedContainerControl<T> : IFWAbstractScrolledContainerControl<T>
        where T : IFWContainerVM, IIFWIndexedContainerFamily
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected IFWAbstractIndexedContainerControl() { }
    }
}
