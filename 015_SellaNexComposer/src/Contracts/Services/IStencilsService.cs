using System.Collections.Generic;

using System.Windows.Media.Imaging;
using System.Windows;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Service for stencils: reusable model mashups archived as ZIP files and injected into
    /// containers.
    /// </summary>
    public interface IStencilsService : IIFWService, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// Archives a model as a Stencil (ZIP). Do not archive resources.
        /// </summary>
        /// <param name="strArchivePath">The archive absolute path</param>
        /// <param name="refMashup">The models to archive into the Stencil</param>
        /// <param name="refIcon">The Stencil preview icon</param>
        /// <returns>The path of the archive if operation succeeds, null otherwise</returns>
        string CreateArchiveFromMashup(string strArchivePath, ModelsMashupModel refMashup, BitmapFrame refIcon = null);

        /// <summary>
        /// Loads a Mashup (parse Mashup Xml). Discard icon, thumbnail and resources descriptions.
        /// </summary>
        /// <param name="strMashupFileName">The absolute path of the Mashup (mashup.xml file)</param>
        /// <returns>A Mashup if operation succeeds, null otherwise</returns>
        ModelsMashupModel LoadMashup(string strMashupFileName);

        /// <summary>
        /// Loads the summary for a Mashup to display in a Toolbox for example
        /// </summary>
        /// <param name="strMashupFileName">Name of the mashup file.</param>
        /// <returns></returns>
        ModelsMashupModel LoadMashupSummary(string strMashupFileName);

        /// <summary>
        /// Inject a Mashup inside a container (models finally parented).
        /// </summary>
        /// <param name="refContainer">The container in which we want to inject the models</param>
        /// <param name="refMashup">The Mashup to inject</param>
        /// <param name="mapAliasesReferences">Mapping container for the referenced models if any (existing models)</param>
        /// <param name="bIgnoreCollectionSibling">if true, when a GroupModel is injected, all its content will be parented to it and injected with it</param>
        /// <returns>The list of injected models</returns>
        List<AbstractModel> InjectMashup(AbstractModel refContainer, ModelsMashupModel refMashup, Dictionary<string, AbstractModel> mapAliasesReferences = null, bool bIgnoreCollectionSibling = false);

        /// <summary>
        /// Gets the current stencil folder.
        /// </summary>
        /// <returns></returns>
        string GetCurrentStencilFolder();

        /// <summary>
        /// Gets the list of folders from which the current stencil folder can be compatible.
        /// By default, a space cannot be parented to a composite.
        /// But in staffs folders, there are some stencils which only aim is to create space triggers, then stencils can be added to composites.
        /// </summary>
        /// <returns></returns>
        List<string> GetCompatibleStencilFolders();

        #endregion
    }
}
