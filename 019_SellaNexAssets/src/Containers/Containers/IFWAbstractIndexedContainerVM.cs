namespace SellaNex.Assets.Containers.Containers
{
    using SellaNex.Assets.Containers.ContainerFamilies;
    using SellaNex.MVVM.ViewModel.Attributes;

    #region IFWAbstractIndexedContainerVM
    /// <summary>
    /// Base class of the scrolled containers whose items are indexed
    /// </summary>  
    public abstract class IFWAbstractIndexedContainerVM : IFWAbstractScrolledContainerVM, IIFWIndexedContainerFamily
    {
        /// <summary>
        /// The constructor adds nothing; indexing behaviour comes entirely from the scrolled base
        /// and the family interface.
        /// </summary>
        protected IFWAbstractIndexedContainerVM()
        {
        }
    }
    #endregion // IFWAbstractIndexedContainerVM

}
