namespace SellaNex.Assets.Containers.Containers
{    
    using SellaNex.Assets.Containers.ContainerFamilies;

    #region IFWAbstractWithoutFocusContainerVM
    /// <summary>
    /// Base class of the indexed containers whose items are not focused
    /// </summary>  
    public abstract class IFWAbstractWithoutFocusContainerVM : IFWAbstractIndexedContainerVM, IIFWWithoutFocusContainerFamily
    {        
        /// <summary>
        /// The constructor adds nothing; unlike the focused base it never sets the content
        /// relation.
        /// </summary>
        protected IFWAbstractWithoutFocusContainerVM()
        {
        }
    }
    #endregion //IFWAbstractWithoutFocusContainerVM    
}
