using System.Collections.Concurrent;
namespace SellaNex.ServicesLocator.Interfaces.Resources
{
    /// <summary>
    /// This is the interface which must be implemented by IFW resource model manager service implementation.
    /// </summary>
    public interface IIFWResourceModelManagerService : IIFWService
    {
        #region Methods

        /// <summary>
        /// Gets the resource models hierarchy.
        /// </summary>
        /// <param name="key">The unique identification key</param>
        /// <returns>The resource model if exists, null otherwise</returns>
        SellaNex.Interfaces.IIFWResourceModel GetResource(string key);
        /// <summary>
        /// Creates a new object that implements IIFWResourceModel.
        /// </summary>
        /// <returns>A new Empty instance</returns>
        SellaNex.Interfaces.IIFWResourceModel CreateResource();
        /// <summary>
        /// Adds a reference on the specify resource.
        /// </summary>
        /// <param name="resource">The resource referenced by the caller</param>
        void ReferenceResource(SellaNex.Interfaces.IIFWResourceModel resource);
        /// <summary>
        /// Removes a reference on the specify resource.
        /// </summary>
        /// <param name="resource">The resource unreferenced by the caller</param>
        void UnreferenceResource(SellaNex.Interfaces.IIFWResourceModel resource);

        #endregion
    }
}
