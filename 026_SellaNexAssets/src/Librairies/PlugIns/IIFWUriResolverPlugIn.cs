using System;

using SellaNex.Assets.Services.UriResolving;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;

namespace SellaNex.Assets.Librairies.PlugIns
{
  /// <summary>
  /// Base interface for uri resolver plugins
  /// </summary>
  [IFWViewModelInterface(Description = "IIFWUriResolverPlugIn", Version = 1.0)]
  public interface IIFWUriResolverPlugIn : IIFWPlugIn
  {
    /// <summary>
    /// Indicates the priority of the uri resolver. When multiple IUriResolvers are loaded, the UriResolvertManager service uses the one with the highest priority.
    /// </summary>
    int Priority { get; }

    /// <summary>
    /// Gets an optional UriResolutionInfo object from a basic uri, the type of the contract being requested, det. config
    /// </summary>
    /// <param name="refContractUri">The uri of an item generally found in the Favorites list. User.Project/Model.User.Type.Item is the default pattern</param>
    /// <param name="refExceptedContractType">The type of the contract being requested. its generally <see cref="IndexEntryVMBase"/> or <see cref="DataModel"/></param>
    /// <param name="refUriResolutionConfiguration"><see cref="UriResolutionConfiguration"/> option used for resolving, service calling or uri composing</param>
    IFWUriResolutionInfos GetUriResolutionInfos(Uri refContractUri, Type refExceptedContractType, IFWUriResolutionConfiguration refUriResolutionConfiguration);

    /// <summary>
    /// Called after the target system sent the contract requested
    /// </summary>
    /// <param name="refResolutionInfo">The UriResolutionInfo used to get the contract</param>
    /// <param name="refResult">The result of the resolution, content this time</param>
    bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult);
  }
}
