using SellaNex.Assets.Services.UriResolving;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// This interface provides methods for resolving an URI to find the corresponding service to use for retrieving content
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWUriResolver", Version = 1.0)]
    public interface IIFWUriResolver : IIFWService,IIFWServicesClient
    {
        /// <summary>
        /// Attempt to find all resolutions which could be able to interpret a given URI
        /// </summary>
         List<IFWUriResolutionInfos> GetCompliantResolutions(Uri uriRequestedUri, Type refExceptedType);


         /// <summary>
         /// Attempt to find all resolutions which could be able to interpret a given URI, whereas a given URI resolution configuration is used
         /// </summary>
         /// <param name="refUriResolutionConfiguration">Specify some filters for resolution retrieval</param>
         List<IFWUriResolutionInfos> GetCompliantResolutions(Uri uriRequestedUri, Type refExceptedType, IFWUriResolutionConfiguration refUriResolutionConfiguration);
        
        /// <summary>
        /// Attempt to resolve a given resolution
        /// </summary>
        IFWUriResolutionResult Resolve(IFWUriResolutionInfos refResolutionInfo);
    }
}
