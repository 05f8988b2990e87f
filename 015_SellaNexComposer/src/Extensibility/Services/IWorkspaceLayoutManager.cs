using SellaNex.Composer.Common.States;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Represents a service to handle the user layout of the workspace.
    /// </summary>
    public interface IWorkspaceLayoutManager : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Gets the current layout.
        /// </summary>
        ComposerState CurrentState { get; }
    }
}
