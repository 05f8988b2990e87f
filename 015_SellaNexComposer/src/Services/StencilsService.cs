/*
 * Packages a mashup into an archive folder with its referenced files and a serialized .dax file,
 * reads such files back with relative paths made absolute, and pastes a mashup's items into a
 * container as one undoable action. Archive creation copies the Local and Data files, then
 * rewrites the mashup's paths to .\Local and .\Data, which both load methods resolve against the
 * .dax file's folder, so the two sides depend on the same layout. During injection the injector
 * calls FinalizePasteMashupItemModel, which walks each item tree with Consolidate and swaps design
 * accelerator URIs for references to the target asset or to the mashup's visuals. The stencil
 * folder helpers build per-release folder paths under the user's documents folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Xml;
using SellaNex.Presentation.ViewModel.Bridge;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Services
{
    public partial class StencilsService : IFWDisposableObject, IStencilsService
    {
        /// <summary>
        /// Set by the constructor; used for logging, for resolving the bridge and design composite
        /// manager, and copied into created property values.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }
        public StencilsService(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }
        /// <summary>
        /// Returns the .dax path, or null if the target folder already exists or any step throws.
        /// Example: archive path C:\Out and mashup name Foo give folder C:\Out\Foo and file
        /// C:\Out\Foo\Foo.dax. The passed mashup is changed in place, and after the call its Icon
        /// and both original paths hold the archive-relative values.
        /// </summary>
        public string CreateArchiveFromMashup(string strArchivePath, ModelsMashupModel refMashup, BitmapFrame refIcon = null)
        {
            string strDirPath = strArchivePath + "\\" + refMashup.Name;
            try
            {
                // An existing folder is never overwritten or merged into; the method returns null
                // instead.
                if (!Directory.Exists(strDirPath))
                {
                    Directory.CreateDirectory(strDirPath);

                    if (refIcon != null) {
                        // The icon is stored by bare file name, which the load methods later
                        // resolve against the .dax file's folder.
                        refMashup.Icon = refMashup.Name + ".png";
                        string strIconPath = Path.Combine(strDirPath, refMashup.Icon);
                        IFWScreenshotMaker.SaveBitmapFrameAsPNG(refIcon, strIconPath);
                    }

                    string strSourceLocalPath = refMashup.OriginalLocalPath;

                    string strSourceDataPath = refMashup.OriginalDataPath;
                    string strTargetLocalPath = strDirPath + "\\Local";
                    string strTargetDataPath = strDirPath + "\\Data";

                    // The copy has to run before the paths are rewritten below, because it reads
                    // from the mashup's original source folders.
                    CopyLocalAndDataFilesToTarget(strSourceLocalPath, strSourceDataPath, strTargetLocalPath, strTargetDataPath,refMashup);
             
                    // With relative paths the archive can be moved as a whole; LoadMashup and
                    // LoadMashupSummary turn them back into absolute paths.
                    refMashup.OriginalLocalPath = ".\\Local";
                    refMashup.OriginalDataPath = ".\\Data";

                    Serializer objSerializer = new Serializer();
                    XElement objElement = objSerializer.SerializeModelsMashupModel(refMashup);
                    XDocument objDocument = new XDocument();
                    objDocument.Add(objElement);
                    string objPath = Path.Combine(strDirPath, refMashup.Name + ".dax");

                    objDocument.Save(objPath);

                    return objPath;
                }
                else
                {
                    //Directory already exist
                    return null;
                }
            }
            catch (Exception ex) {
                // Folders created before the failure are left in place, so a retry with the same
                // mashup name returns null because the folder now exists.
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error while creating an archive for the given mashup : " + ex.Message, IFWLogPriority.Low);
            }

            return null;
        }
        /// <summary>
        /// Walks the model tree depth first, children before the node itself, copying each file
        /// referenced by a Data or Local URI value from the source root to the same relative path
        /// under the target root. A MashupCompositeModel with a non-blank ContextAlias ends the
        /// walk for its whole subtree.
        /// </summary>
        protected void CopyLocalAndDataFilesToTarget(string strOriginalLocalPath, string strOriginalDataPath, string strTargetLocalPath, string strTargetDataPath, AbstractModel refModel)
        {
            if (refModel is MashupCompositeModel && !string.IsNullOrWhiteSpace((refModel as MashupCompositeModel).ContextAlias))
                return;

            foreach (AbstractModel item in refModel.Children.OfType<AbstractModel>())
            {
                CopyLocalAndDataFilesToTarget(strOriginalLocalPath, strOriginalDataPath, strTargetLocalPath, strTargetDataPath, item);
            }

            string strSourcePath = null;
            string strTargetPath = null;

            // Example: data root C:\Src\Data and relative path img\a.png give source
            // C:\Src\Data\img\a.png and target <archive>\Data\img\a.png; nodes of other types
            // leave both paths null and copy nothing.
            if (refModel is DataUriValueModel)
            {
                DataUriValueModel dataUri = refModel as DataUriValueModel;
                strSourcePath = strOriginalDataPath + "\\" + dataUri.DataRelativePath;
                strTargetPath = strTargetDataPath + "\\" + dataUri.DataRelativePath;

            }
            else if (refModel is LocalUriValueModel)
            {
                LocalUriValueModel localUri = refModel as LocalUriValueModel;
                strSourcePath = strOriginalLocalPath + "\\" + localUri.LocalRelativePath;
                strTargetPath = strTargetLocalPath + "\\" + localUri.LocalRelativePath;
            }

            try
            {
                if (strSourcePath != null && strTargetPath != null)
                {
                    string strDirectoryPath = Path.GetDirectoryName(strTargetPath);
                    // Creates intermediate folders when the relative path is nested.
                    if (!Directory.Exists(strDirectoryPath))
                    {
                        Directory.CreateDirectory(strDirectoryPath);
                    }

                    // A target file already present, e.g. from an earlier reference to the same
                    // file, is left as is, so duplicate references copy once.
                    if (!File.Exists(strTargetPath))
                    {
                        File.Copy(strSourcePath, strTargetPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged per node and do not stop copying for sibling or parent
                // references.
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error while creating an archive for the given mashup : " + ex.Message, IFWLogPriority.Low);
            }
        }
        /// <summary>
        /// Returns null if the file cannot be read, the root does not deserialize to a
        /// ModelsMashupModel, or any later step throws. Relative paths are resolved against the
        /// .dax file's folder, e.g. C:\Out\Foo\Foo.dax with .\Local gives C:\Out\Foo\Local;
        /// absolute paths are kept unchanged.
        /// </summary>
        public ModelsMashupModel LoadMashup(string strMashupFileName)
        {
            ModelsMashupModel objMashup = null;
            try
            {
                XDocument xdoc = XDocument.Load(strMashupFileName);
                Deserializer objSerializer = new Deserializer();
                // The as cast yields null when the root is another model type, which skips all the
                // fix-ups below.
                objMashup = objSerializer.DeserializeString(xdoc.Root.ToString(), true) as ModelsMashupModel;
                if (objMashup != null)
                {
                    if (objMashup.OriginalLocalPath != null)
                    {
                        Uri uriLocalPath = new Uri(objMashup.OriginalLocalPath, UriKind.RelativeOrAbsolute);
                        if (!uriLocalPath.IsAbsoluteUri)
                        {
                            string strLocalPath = Path.Combine(Path.GetDirectoryName(strMashupFileName), uriLocalPath.OriginalString);
                            objMashup.OriginalLocalPath = Path.GetFullPath(strLocalPath);
                        }
                    }
                    if (objMashup.OriginalDataPath != null)
                    {
                        Uri uriDataPath = new Uri(objMashup.OriginalDataPath, UriKind.RelativeOrAbsolute);
                        if (!uriDataPath.IsAbsoluteUri)
                        {
                            string strDataPath = Path.Combine(Path.GetDirectoryName(strMashupFileName), uriDataPath.OriginalString);
                            objMashup.OriginalDataPath = Path.GetFullPath(strDataPath);
                        }
                    }

                    if (objMashup.Icon != null)
                    {
                        Uri uriIcon = new Uri(objMashup.Icon, UriKind.RelativeOrAbsolute);
                        if (!uriIcon.IsAbsoluteUri)
                        {
                            string strIcon = Path.Combine(Path.GetDirectoryName(strMashupFileName), uriIcon.OriginalString);
                            objMashup.Icon = Path.GetFullPath(strIcon);
                        }
                    }

                    // The upgrade runs only when a bridge service is registered; otherwise the
                    // mashup is returned as read.
                    if (this.ServicesLocator.HasService<IPresentationBridgeService>())
                    {
                        IPresentationBridgeService bridgeService = this.ServicesLocator.Resolve<IPresentationBridgeService>();
                        bridgeService.Upgrade(objMashup);
                    }
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error reading mashup " + strMashupFileName, ex, IFWLogPriority.Low);
                objMashup = null;
            }
            return objMashup;
        }        
        /// <summary>
        /// Resolves paths exactly as LoadMashup does, but goes through the summary deserializer and
        /// skips the bridge upgrade.
        /// </summary>
        public ModelsMashupModel LoadMashupSummary(string strMashupFileName)
        {
            ModelsMashupModel objMashup = null;
            try
            {
                XDocument xdoc = XDocument.Load(strMashupFileName);
                Deserializer objSerializer = new Deserializer();
                objMashup = objSerializer.DeserializeMashupSummary(xdoc.Root.ToString());
                if (objMashup != null)
                {
                    if (objMashup.OriginalLocalPath != null)
                    {
                        Uri uriLocalPath = new Uri(objMashup.OriginalLocalPath, UriKind.RelativeOrAbsolute);
                        if (!uriLocalPath.IsAbsoluteUri)
                        {
                            string strLocalPath = Path.Combine(Path.GetDirectoryName(strMashupFileName), uriLocalPath.OriginalString);
                            objMashup.OriginalLocalPath = Path.GetFullPath(strLocalPath);
                        }
                    }
                    if (objMashup.OriginalDataPath != null)
                    {
                        Uri uriDataPath = new Uri(objMashup.OriginalDataPath, UriKind.RelativeOrAbsolute);
                        if (!uriDataPath.IsAbsoluteUri)
                        {
                            string strDataPath = Path.Combine(Path.GetDirectoryName(strMashupFileName), uriDataPath.OriginalString);
                            objMashup.OriginalDataPath = Path.GetFullPath(strDataPath);
                        }
                    }

                    if (objMashup.Icon != null)
                    {
                        Uri uriIcon = new Uri(objMashup.Icon, UriKind.RelativeOrAbsolute);
                        if (!uriIcon.IsAbsoluteUri)
                        {
                            string strIcon = Path.Combine(Path.GetDirectoryName(strMashupFileName), uriIcon.OriginalString);
                            objMashup.Icon = Path.GetFullPath(strIcon);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error reading mashup " + strMashupFileName, ex, IFWLogPriority.Low);
                objMashup = null;
            }
            return objMashup;
        }
        /// <summary>
        /// Called by the injector for each root item before it is injected: turns the design
        /// accelerator's "da://target/..." values into references to the external asset the injector
        /// maps the mashup's one to (the target's asset it is aliased to or substituted by, else the
        /// mashup's own) and "da://name/..." values into references to the mashup's visuals.
        /// </summary>
        protected virtual void FinalizePasteMashupItemModel(MashupItemModel refInjectedModel)
        {
            ModelsMashupModel refMashup = MashupInjector.Context.ModelsMashup;
            MashupExternalAssetModel refExternalAsset = refMashup.Roots.OfType<MashupExternalAssetModel>().FirstOrDefault();
            // The injector has already mapped the item's values, so the asset goes through its lookup here.
            ExternalAssetPropertyValueModel refTargetAsset = refExternalAsset == null ? null : MashupInjector.Context.ProcessPropertyValue(new ExternalAssetPropertyValueModel { Composite = refExternalAsset.Composite as ExternalAssetModel }) as ExternalAssetPropertyValueModel;
            StencilContext refContext = refTargetAsset == null ? null : new StencilContext { ReferenceExternalAsset = refTargetAsset.Composite };

            Consolidate(refInjectedModel.Model, refContext, refMashup.Roots.Select(item => item.Model).OfType<VisualModel>().ToList());

            // Queued trigger moves run only after the whole walk, so no Attachments collection is
            // changed while Consolidate is still iterating the tree.
            if (refContext != null && refContext.PostProcessAction != null)
            {
                refContext.PostProcessAction();
            }
        }

        /// <summary>
        /// Returns the injected models, or null for a null mashup. Undo recording is started and
        /// stopped here only when none is already running, so an action a caller is already
        /// recording takes in the paste as part of itself. Composites are refreshed after each
        /// injection.
        /// </summary>
        public List<AbstractModel> InjectMashup(AbstractModel refContainer, ModelsMashupModel refMashup,Dictionary<string, AbstractModel> mapAliasesReferences = null, bool bIgnoreCollectionSibling = false)
        {
            if (refMashup != null)
            {
                MashupInjector objSupport = new MashupInjector(ServicesLocator,refMashup);
                objSupport.FinalizeInjectedModel = new FinalizeInjectedModel(FinalizePasteMashupItemModel);
                objSupport.ReplaceRootExternalAssetWithTargets = true;
                objSupport.ReplaceRootResourceWithTargets = true;
                objSupport.IgnoreCollectionSibling = bIgnoreCollectionSibling;

                bool bActionIsAlreadyRecorded = UndoHelper.IsRecordingAction(this.ServicesLocator);
                if (!bActionIsAlreadyRecorded)
                {
                    UndoHelper.TryStartActionRecording(this.ServicesLocator, "Paste items from clipboard");
                }

                List<AbstractModel> lstPasted = objSupport.Inject(refContainer,mapAliasesReferences);

                if (!bActionIsAlreadyRecorded)
                {
                    UndoHelper.TryStopActionRecording(this.ServicesLocator);
                }

                IDesignCompositeManager designCompositeManager = this.ServicesLocator.Resolve<IDesignCompositeManager>();
                designCompositeManager.RefreshComposites();

                return lstPasted;
            }
            return null;
        }
        /// <summary>
        /// Folder for the running release's number.
        /// </summary>
        public string GetCurrentStencilFolder() {
            return GetStencilFolder(ApiNumberHelper.GetCurrentReleaseNumber());
        }
        /// <summary>
        /// Returns 17 folders, one per API number from 17 down to 1, in that order.
        /// </summary>
        public List<string> GetCompatibleStencilFolders()
        {
            List<string> ret = new List<string>();
            for (int i = 17; i > 0; i--) {
                ret.Add(GetStencilFolder(ApiNumberHelper.GetReleaseNumberFromApi(i)));
            }
            return ret;
        }
        /// <summary>
        /// Builds a path under the user's documents folder that ends in the given version name; the
        /// folder is neither created nor checked.
        /// </summary>
        public string GetStencilFolder(string versionName) {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TelveFen", "Additional content", "Design Accelerators", versionName);
        }
        protected void Consolidate(IFWTreeViewModel refAbstractModel, StencilContext refContext, IEnumerable<AbstractModel> lstModels)
        {
            if (refAbstractModel is PropertyModel)
            {
                (refAbstractModel as PropertyModel).Value = ParseExplicitDesignAcceleratorUri(refContext, lstModels, (refAbstractModel as PropertyModel).Value);
            }
            else if (refAbstractModel is ValueParameterModel)
            {
                (refAbstractModel as ValueParameterModel).Value = ParseExplicitDesignAcceleratorUri(refContext, lstModels, (refAbstractModel as ValueParameterModel).Value);
            }
            else if (refAbstractModel is ContractModel)
            {
                (refAbstractModel as ContractModel).Uri = ParseExplicitDesignAcceleratorUri(refContext, lstModels, (refAbstractModel as ContractModel).Uri);
            }
            else if (refAbstractModel is EventTriggerModel)
            {
                EventTriggerModel refEventTriggerModel = refAbstractModel as EventTriggerModel;
                if (refEventTriggerModel.Source is ExplicitUriValueModel && (refEventTriggerModel.Source as ExplicitUriValueModel).Data.ToString().ToLower() == "da://target/" && refContext != null)
                {
                    // Each += adds one move to the multicast delegate, so triggers are moved in
                    // the order found; a move clears the source, detaches the trigger from its
                    // parent composite and attaches it to the asset.
                    refContext.PostProcessAction += () =>
                    {
                        refEventTriggerModel.Source = null;
                        ((refEventTriggerModel.Parent as CompositeModel).Attachments).Remove(refEventTriggerModel);
                        (refContext.ReferenceExternalAsset.Attachments).Add(refEventTriggerModel);
                    };
                }
            }
            else if (refAbstractModel is InvokeServiceModel)
            {
                InvokeServiceModel refInvokeAction = refAbstractModel as InvokeServiceModel;
                // This check is exact and case-sensitive, unlike the lowercased comparison for
                // triggers above.
                if (refInvokeAction.Target is LocalTargetReferenceModel && (refInvokeAction.Target as LocalTargetReferenceModel).Target is ValuePropertyValueModel && ((refInvokeAction.Target as LocalTargetReferenceModel).Target as ValuePropertyValueModel).ExplicitValue == "da://target/" && refContext != null)
                {
                    refInvokeAction.Target = new LocalTargetReferenceModel() { Target = new ExternalAssetPropertyValueModel() { Composite = refContext.ReferenceExternalAsset, PropertyPath = "" } };
                }
            }

            foreach (IFWTreeViewModel item in refAbstractModel.Children)
            {
                Consolidate(item, refContext, lstModels);
            }
        }
        protected PropertyValueModel ParseExplicitDesignAcceleratorUri(StencilContext refContext, IEnumerable<AbstractModel> lstModels, PropertyValueModel refPropertyValueModel)
        {
            if (refPropertyValueModel is ExplicitUriValueModel)
            {
                ExplicitUriValueModel refExplicitUriValueModel = refPropertyValueModel as ExplicitUriValueModel;
                if (refExplicitUriValueModel != null && refExplicitUriValueModel.ExplicitUri != null)
                {
                    string strExplicitUri = refExplicitUriValueModel.ExplicitUri.ToString();
                    // Backslashes become forward slashes first, so a URI written with backslashes
                    // matches the same prefixes.
                    strExplicitUri = strExplicitUri.Replace("\\", "/");
                    if (strExplicitUri.StartsWith("da://target/") && refContext != null)
                    {
                        string strPath = strExplicitUri.Substring("da://target/".Length);
                        return new ExternalAssetPropertyValueModel()
                        {
                            ServicesLocator = this.ServicesLocator,
                            Composite = refContext.ReferenceExternalAsset,
                            PropertyPath = strPath
                        };
                    }
                    else if (strExplicitUri.StartsWith("da://"))
                    {
                        string strPath = strExplicitUri.Substring("da://".Length);
                        string strNewPropertyPath = "";
                        List<string> lstGuid = strPath.Split('/').ToList();

                        CompositeModel refCompositeModel = null;
                        foreach (AbstractModel item in lstModels)
                        {
                            refCompositeModel = PresentationModel.GetCompositeByPath(item as VisualModel, lstGuid, out strNewPropertyPath);
                            if (refCompositeModel != null)
                                break;
                        }

                        // A match that is not a VisualModel, or no match, keeps the original
                        // value; strNewPropertyPath holds the remainder reported by the matching
                        // lookup.
                        if (refCompositeModel != null && refCompositeModel is VisualModel)
                        {
                            return new VisualPropertyValueModel() { Composite = refCompositeModel as VisualModel, PropertyPath = strNewPropertyPath };
                        }
                    }
                }
            }
            return refPropertyValueModel;
        }
    }
}
