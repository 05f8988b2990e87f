using System;
using SellaNex.Assets.Services;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.IO;
using System.IO;

namespace SellaNex.Presentation.ViewModel.Interpreter
{
    public class PlayerUriAliasesService : IFWDisposableObject, IIFWUriAliasesService
    {
        public IIFWServicesLocator ServicesLocator { get; set;}
        
        /// <param name="refServicesLocator"></param>
        public PlayerUriAliasesService(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
        }

        /// <param name="refUriToInterprete"></param>
        public virtual Uri TryInterpreteUri(Uri refUriToInterprete)
        {
            if (refUriToInterprete == null)
            {
                return null;
            }
            else if (refUriToInterprete.IsAbsoluteUri == false)
            {
                return refUriToInterprete;
            }

            if (refUriToInterprete.Scheme == PlayerUriAliasesService.s_strSCHEME_PLAYER)
            {
                if (refUriToInterprete.Host == PlayerUriAliasesService.s_strHOST_LOCAL)
                {
                    string strPath = GetLocalPath(refUriToInterprete, PlayerUriAliasesService.s_strSCHEME_PLAYER, PlayerUriAliasesService.s_strHOST_LOCAL);

                    IIFWRuntimeService refRuntimeService = this.ServicesLocator.Resolve<IIFWRuntimeService>();
                    // GetAbsolutePath is applied to the combined path before the existence check,
                    // so the URI returned is built from that resolved path.
                    String absolutePath = IFWFileHelper.GetAbsolutePath(Path.Combine(refRuntimeService.RuntimeLocalPath, strPath));

                    if (File.Exists(absolutePath) || Directory.Exists(absolutePath))
                    {
                        return new Uri(absolutePath);
                    }
                }
                else if (refUriToInterprete.Host == PlayerUriAliasesService.s_strHOST_DATA)
                {
                    string strPath = GetLocalPath(refUriToInterprete, PlayerUriAliasesService.s_strSCHEME_PLAYER, PlayerUriAliasesService.s_strHOST_DATA);

                    IIFWRuntimeService refRuntimeService = this.ServicesLocator.Resolve<IIFWRuntimeService>();
                    // If RuntimeDataPath is rooted, Path.Combine discards RuntimeLocalPath and the
                    // data path stands alone.
                    string absolutePath = IFWFileHelper.GetAbsolutePath(Path.Combine(refRuntimeService.RuntimeLocalPath, refRuntimeService.RuntimeDataPath, strPath));

                    if (File.Exists(absolutePath) || Directory.Exists(absolutePath))
                    {
                        return new Uri(absolutePath);
                    }                    
                }
            }

            return refUriToInterprete;
        }

        /// <param name="refUri"></param>
        /// <param name="scheme"></param>
        /// <param name="host"></param>
        protected virtual string GetLocalPath(Uri refUri, string scheme, string host)
        {
            UriTemplate uriTemplate = new UriTemplate("/{*path}");
            Uri refBaseAddress = new Uri(scheme + "://" + host);

            UriTemplateMatch uriTemplateMatch = uriTemplate.Match(refBaseAddress, refUri);
            if (uriTemplateMatch == null)
                return string.Empty;
            else
                return uriTemplateMatch.BoundVariables.Get("path");
        }

        protected static string s_strSCHEME_PLAYER = "player";
        protected static string s_strHOST_LOCAL = "local";
        protected static string s_strHOST_DATA = "data";
    }
}
