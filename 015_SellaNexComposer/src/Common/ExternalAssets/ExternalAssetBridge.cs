/*
 * Points interface-asset references in a presentation at the newest descriptor held in a local
 * repository. The repository is built from two root folders: one under the user's personal folder,
 * created if missing, and one under the assembly's Resources folder. Upgrade takes each
 * external-asset or converter model, reads its descriptor through the resolved descriptor manager
 * and finds the repository entry with the same name. When the manager says an update is needed,
 * that entry is deployed into the presentation's external-assets folder. The old deployment is
 * moved aside first, and the model's DescriptorPath is then rewritten relative to the resources
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.ExternalAssets.Repository;
using SellaNex.Composer.Services;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Composer.Common.ExternalAssets
{
    public class ExternalAssetBridge
    {
        /// <summary>
        /// The constructor assigns this last, so it is set only when the user asset folder already
        /// exists or could be created.
        /// </summary>
        protected ExternalAssetsRepository m_refRepository;

        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Resolves to "Resources\Interface Assets" beside the assembly, or stays an empty string
        /// when the assembly location has no directory part.
        /// </summary>
        protected string m_strDefaultExternalAssetsDirectoryPath;

        public ExternalAssetBridge(IIFWServicesLocator servicesLocator)
        {
            m_refServicesLocator = servicesLocator;

            var pathAssembly = Path.GetDirectoryName(GetType().Assembly.Location);
            m_strDefaultExternalAssetsDirectoryPath = string.Empty;

            if (pathAssembly != null)
                m_strDefaultExternalAssetsDirectoryPath = Path.Combine(pathAssembly, "Resources", "Interface Assets");

            var userPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var userExternalAssetsDirectoryPath = Path.Combine(userPath, "TelveFen", "Interface Assets");

            IFileExceptionService fileErrorService = m_refServicesLocator.Resolve<IFileExceptionService>();

            // Only access and IO failures are caught; each is reported through the file error
            // service and construction stops before the repository is built, while other exception
            // types propagate to the caller.
            if(!Directory.Exists(userExternalAssetsDirectoryPath))
            {
                try
                {
                    Directory.CreateDirectory(userExternalAssetsDirectoryPath);
                }
                catch (UnauthorizedAccessException e)
                {
                    fileErrorService.InformFileError("Unable to initialize the Interface Assets", e);
                    return;
                }
                catch (IOException e)
                {
                    fileErrorService.InformFileError("Unable to initialize the Interface Assets", e);
                    return;
                }
            }

            // The user folder is passed before the folder beside the assembly.
            var repositoryRootDirectoryPaths = new[] { userExternalAssetsDirectoryPath, m_strDefaultExternalAssetsDirectoryPath };
            m_refRepository = new ExternalAssetsRepository(m_refServicesLocator, repositoryRootDirectoryPaths);
        }

        /// <summary>
        /// Runs the generic overload twice, first on external assets and then on converters; a
        /// failing model in either collection is logged inside that overload rather than thrown
        /// here.
        /// </summary>
        public void Upgrade(PresentationModel presentationModel)
        {
            Upgrade(presentationModel.ExternalAssets);
            Upgrade(presentationModel.Converters);
        }

        /* Returns the path of the most recent IA version found in the repository.
        * Returns the current descriptor path if the version of the IA given in parameter is already the most recent, or if its name is not found in the repository.
       */
        public string GetDescriptorPathForLastVersionOfExternalAsset(ExternalAssetModel externalAssetModel)
        {
            IIFWExternalAssetDescriptorManager manager = m_refServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();
            // The descriptor path data must print as an absolute URI, and its LocalPath is also
            // the fallback result at the end.
            var uriToDescriptorPath = new Uri(externalAssetModel.DescriptorPath.Data.ToString());
            IIFWExternalAssetDescriptor external = manager.ReadDescriptor(uriToDescriptorPath, true);
            ComposerCatalogDescriptor internalCatalogueDescriptor = GetRepositoryDescriptorFor(external.Name);
            // The repository path is used only when a same-named entry exists and the manager
            // judges the current descriptor out of date; in every other case the current local
            // path is returned.
            if (null != internalCatalogueDescriptor && manager.RequiresUpdate(internalCatalogueDescriptor.Descriptor, external))
            {
                var pathToDescriptor = m_refRepository.GetDescriptorPath(internalCatalogueDescriptor);
                if (null != pathToDescriptor)
                    return pathToDescriptor;
                // The repository entry exists but gives no path, so after this warning the current
                // path is returned.
                IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator,
                    "Cannot find path for descriptor " + internalCatalogueDescriptor.Name,
                    IFWLogPriority.High);
            }
            return uriToDescriptorPath.LocalPath;
        }

        public void Upgrade<T>(ICollection<T> refExternalAssetModels) where T : ExternalAssetModel
        {
            // A null or empty collection returns before any service is resolved.
            if (refExternalAssetModels == null || !refExternalAssetModels.Any())
                return;

            IIFWExternalAssetDescriptorManager manager = m_refServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();

            // Resolved once, so every upgraded model in this call is deployed into the same
            // folder.
            string deploymentPath = m_refServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteExternalAssetsFolder();

            foreach (T externalModel in refExternalAssetModels)
            {
                // Each model gets its own try, so a failure while reading, moving, deploying or
                // re-pathing one model is logged below and the loop goes on to the next.
                try
                {
                    #region READ

                    //Data should be a Uri referring to the descriptor path

                    var uriToDescriptorPath = new Uri(externalModel.DescriptorPath.Data.ToString());
                    IIFWExternalAssetDescriptor external = manager.ReadDescriptor(uriToDescriptorPath, true);
                    ComposerCatalogDescriptor internalCatalogueDescriptor = GetRepositoryDescriptorFor(external.Name);

                    #endregion

                    if (null == internalCatalogueDescriptor || !manager.RequiresUpdate(internalCatalogueDescriptor.Descriptor, external))
                        continue;

                    m_refServicesLocator.WriteGeneralEntry(string.Format("Interface Asset {0} : upgrading from {1} to {2}", external.Name, external.Version, internalCatalogueDescriptor.Descriptor.Version), IFWLogPriority.High);

                    manager.InvalidateDescriptor(uriToDescriptorPath);

                    //moves the current deployement to a temp location so that if the upgrade process fails the original central repository remains intact

                    var descriptorFolder = uriToDescriptorPath.LocalPath;
                    // The variable holds the descriptor file's path, so this is its containing
                    // folder, and that whole folder is moved. Example: C:\Pres\Ext\Foo\desc.xml
                    // gives folder C:\Pres\Ext\Foo and backup <session temp>\Temp\Foo.
                    var currentDescriptorPath = Path.GetDirectoryName(descriptorFolder);
                    var currentDescriptorTempPath = Path.Combine(IFWFileHelper.GetSessionTempDirectory("Temp"), Path.GetFileName(currentDescriptorPath));


                    // Clears a backup left by an earlier upgrade of a same-named folder in this
                    // session, so the move has a free target.
                    if (Directory.Exists(currentDescriptorTempPath))
                        Directory.Delete(currentDescriptorTempPath, true);

                    IFWFileHelper.MoveDirectory(currentDescriptorPath, currentDescriptorTempPath);

                    string descriptorPath;

                    try
                    {
                        descriptorPath = m_refRepository.Deploy(internalCatalogueDescriptor, deploymentPath);
                    }
                    catch (Exception)
                    {
                        // Puts the original deployment back before rethrowing, so a failed deploy
                        // leaves the presentation as it was.
                        IFWFileHelper.MoveDirectory(currentDescriptorTempPath, currentDescriptorPath);

                        // Raise but will be caught by below catch
                        throw;
                    }

                    // The backup is discarded only once Deploy has returned a path.
                    Directory.Delete(currentDescriptorTempPath, true);

                    var relativePath = new Uri(descriptorPath, UriKind.Absolute);
                    // The trailing backslash makes MakeRelativeUri treat the resources folder as a
                    // directory. Without it, the last segment counts as a file name and the result
                    // starts with that folder's name.
                    var origin = new Uri(m_refServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder() + "\\", UriKind.Absolute);

                    // Example: origin C:\P\Res\ and descriptor C:\P\Res\Ext\Foo\d.xml give
                    // "Ext/Foo/d.xml"; UnescapeDataString turns sequences such as %20 back into
                    // spaces.
                    Uri dataRelativePath = origin.MakeRelativeUri(relativePath);
                    var dataUriValueModel = new DataUriValueModel { ServicesLocator = m_refServicesLocator, DataRelativePath = Uri.UnescapeDataString(dataRelativePath.OriginalString) };
                    externalModel.DescriptorPath = dataUriValueModel;
                }
                catch (Exception e)
                {
                    IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, "Unable to bridge IA descriptor", e, IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first entry whose name matches exactly and
        /// case-sensitively; it returns null when the catalogue is null, empty or has no match.
        /// </summary>
        protected ComposerCatalogDescriptor GetRepositoryDescriptorFor(string name)
        {
            if (m_refRepository.CatalogDescriptors != null && m_refRepository.CatalogDescriptors.Any())
            {
                foreach (ComposerCatalogDescriptor catalogueDescriptor in m_refRepository.CatalogDescriptors)
                {
                    if (name.Equals(catalogueDescriptor.Name))
                        return catalogueDescriptor;
                }
            }
            return null;
        }
    }
}
