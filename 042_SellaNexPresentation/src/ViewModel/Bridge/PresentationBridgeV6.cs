/*
 * Converts a presentation model from API number 5 to 6 in place, and for design-accelerator
 * mashups only checks and advances the version. Convert runs a fixed sequence of steps. AssetFlow
 * collections get their InitialFocusItem property renamed to SelectedIndex. External assets and
 * certain folder-based resources get dependency lists built from the file system. Finally,
 * bindings across the model tree that still name the old property are rewritten. Two fields carry
 * state between steps: the rename map, filled by AddBindingToRename and read by UpdateBindings,
 * and a scratch dependency collection that BrowseFolderForDependencies fills through
 * AddDependency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;

using SellaNex.MVVM.ViewModel.TreeViewModel;

using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Helpers;

using SellaNex.Presentation.Model.MashUp;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    public class PresentationBridgeV6 : AbstractPresentationBridge
    {
        #region variables
        /// <summary>
        /// Scratch list for one resource at a time. UpdateResourceDependencies replaces it before
        /// each folder scan, and AddDependency reads and appends to it, so it must be assigned
        /// before AddDependency is called.
        /// </summary>
        protected IFWObservableCollectionEx<ResourceDependencyModel> m_refResourceDependencies;
        /// <summary>
        /// Per composite, the (old path, new path) pairs recorded while renaming properties;
        /// UpdateBindings looks composites up here to retarget property paths.
        /// </summary>
        protected Dictionary<CompositeModel, List<Tuple<string, string>>> m_mapBindingsToRename = new Dictionary<CompositeModel, List<Tuple<string, string>>>();
        #endregion

        #region Constructors
        /// <summary>
        /// Passes 5 and 6 to the base; Convert checks FromApiNumber and ends by writing
        /// ToApiNumber.
        /// </summary>
        public PresentationBridgeV6() : base(5, 6)
        {
        }
        #endregion
        #region GetPresentationFromABridge
        public override void Convert(PresentationModel presentationModel)
        {
            // Throws rather than skipping, so callers must pass only matching models; the service
            // does this by comparing FromApiNumber before calling.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);

            // Each conversion assigns a fresh "1-" prefixed identifier, so converting the same
            // source twice yields different ids.
            presentationModel.Id = "1-"+Guid.NewGuid();

            UpdateSpaces(presentationModel);

            UpdateAssets(presentationModel);

            // Must run before UpdateBindings, because it is the step that fills
            // m_mapBindingsToRename.
            UpdateCollections(presentationModel);

            UpdateInterfaceAssets(presentationModel);

            UpdateResourceDependencies(presentationModel);

            UpdateBindings(presentationModel);

            // Written last, so an exception from any step above leaves the model at its old
            // number.
            presentationModel.ApiNumber = ToApiNumber;
        }

        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);

            // Mashups get no structural change in this step; only the version advances.
            mashupModel.ApiNumber = ToApiNumber;
        }

        /// <remarks>
        /// No specific changes in the bricks.
        /// </remarks>
        private void UpdateSpaces(PresentationModel presentationModel)
        {

        }

        /// <remarks>
        /// No assets retrocompatibility in this api version.
        /// </remarks>
        protected void UpdateAssets(PresentationModel presentationModel)
        {

        }
        
        /// <summary>
        /// Update the properties of all collections
        /// </summary>
        protected void UpdateCollections(PresentationModel presentationModel)
        {
            PresentationModel model = presentationModel;

            if (model == null)
                return;
            
            // If GetCollections returns null, no property is renamed and no binding rename is
            // recorded.
            List<CollectionModel> lstCollections = model.GetCollections(model, null);
            
            if (lstCollections == null)
                return;

            UpdateAssetFlowProperties(lstCollections);
        }

        /// <summary>
        /// Rename InitialFocusItem property of a collection to SelectedIndex.
        /// </summary>
        protected void UpdateAssetFlowProperties(List<CollectionModel> lstCollections)
        {
            if (lstCollections == null)
                return;

            // Only collections whose Visual is exactly "AssetFlow" are touched; other visuals keep
            // InitialFocusItem.
            List<CollectionModel> lstAssetFlows = lstCollections.Where((collection) => collection.Visual == "AssetFlow").ToList();

            foreach (var collection in lstAssetFlows)
            {
                if (collection.Properties != null)
                {
                    // Only the first value-typed InitialFocusItem is migrated; any further matches
                    // stay under the old name.
                    PropertyModel initialFocus = collection.Properties.FirstOrDefault((model) => model.Name == "InitialFocusItem" && model.Type == PartEnumType.Value);
                    if (initialFocus != null)
                    {
                        // The clone takes the old property's place under the new name. It is added
                        // before the original is removed, and the rename is recorded so that
                        // UpdateBindings can later retarget bindings on this collection.
                        PropertyModel newIndex = initialFocus.Clone() as PropertyModel;
                        newIndex.Name = "SelectedIndex";
                        collection.Properties.Add(newIndex);
                        collection.Properties.Remove(initialFocus);
                        AddBindingToRename(collection, "InitialFocusItem", "SelectedIndex");
                    }
                }
            }
        }

        /// <summary>
        /// Update the asets directory and dependancy data
        /// on the assets files list
        /// </summary>
        protected void UpdateInterfaceAssets(PresentationModel presentationModel)
        {
            PresentationModel model = presentationModel;

            if (model == null)
                return;

            if (model.ExternalAssets != null)
            {
                // The local path combined with the data path is the root that dependency paths are
                // made relative to. Uri needs an absolute path here and throws otherwise, and
                // since this line is outside the try below, that failure ends Convert.
                string strDataPath = Path.Combine(ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath, ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath);
                strDataPath = new Uri(strDataPath).LocalPath;
                foreach (var asset in model.ExternalAssets)
                {
                    // Runs when Dependencies is null or empty; an existing non-empty list is left
                    // as it is.
                    if (asset.Dependencies == null || !asset.Dependencies.Any())
                    {
                        //----------------------- Métadata asset Dependencies ----------------------------------------
                        try
                        {
                            IIFWExternalAssetDescriptorManager externalAssetLoaderService = ServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();

                            IFWObservableCollectionEx<ResourceDependencyModel> dependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();

                            // The descriptor file itself is always the first dependency, stored
                            // relative to the data root.
                            dependencies.Add(new ResourceDependencyModel()
                            {
                                URI = GetURIFromPath(strDataPath, new Uri(asset.DescriptorPath.Data.ToString()).LocalPath),
                            });
                            // If reading fails, the catch below logs and moves on. Because
                            // Dependencies is assigned only at the end, that asset keeps its
                            // earlier null or empty list.
                            IIFWExternalAssetDescriptor readAssetDescriptor = externalAssetLoaderService.ReadDescriptor(new Uri(asset.DescriptorPath.Data.ToString()), false);
                            List<Uri> addditionnalDependencies = readAssetDescriptor.Dependencies;
                            if (addditionnalDependencies != null)
                            {
                                foreach (Uri elmUri in addditionnalDependencies)
                                {
                                    dependencies.Add(new ResourceDependencyModel()
                                    {
                                        URI = GetURIFromPath(strDataPath, elmUri.IsAbsoluteUri ? elmUri.LocalPath : elmUri.OriginalString),
                                    });
                                }
                            }
                            
                            asset.Dependencies = dependencies;
                        }
                        catch (Exception e)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error converting Interface Asset : continuing...", e, IFWLogPriority.Medium);
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Example: dataPath "C:\Run\Data" and refPath "C:\Run\Data\Assets\a.xml" give
        /// "\Assets\a.xml" once the prefix is cut, then "/Assets/a.xml". A refPath outside the root
        /// gives an empty DataRelativePath. The prefix test is case-sensitive.
        /// </summary>
        private PropertyValueModel GetURIFromPath(string dataPath, string refPath)
        {
            string strRelativeRefPath = "";
            if (refPath.StartsWith(dataPath))
            {
                strRelativeRefPath = refPath.Substring(dataPath.Length);
            }
            DataUriValueModel fileAssetDataURI = new DataUriValueModel()
            {
                DataRelativePath = strRelativeRefPath.Replace("\\","/"),
            };
            return fileAssetDataURI;
        }

        /// <summary>
        /// Update all ressource dependencies
        /// </summary>
        protected void UpdateResourceDependencies(PresentationModel presentationModel)
        {
            PresentationModel model = presentationModel;

            if (model == null)
                return;

            if (model.Resources != null)
            {
                string strDataPath = Path.Combine(ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath, ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath);
                strDataPath = new Uri(strDataPath).LocalPath;
                foreach (var resource in model.Resources)
                {
                    // After this step every resource has a non-null Dependencies collection, even
                    // when nothing is found for it.
                    if (resource.Dependencies == null)
                    {
                        resource.Dependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
                    }


                    // Scans only resources with no dependencies yet and a data-URI default whose
                    // relative path begins with "Collection", "Object3D" or "DeepZoom".
                    if (resource.Dependencies.Count() == 0 && resource.DefaultValue is DataUriValueModel)
                    {
                        DataUriValueModel uri = resource.DefaultValue as DataUriValueModel;
                        
                        if (uri.DataRelativePath.StartsWith("Collection") || uri.DataRelativePath.StartsWith("Object3D") || uri.DataRelativePath.StartsWith("DeepZoom"))
                        {
                            if (uri.Data is Uri)
                            {
                                string referenceResourcePath = (uri.Data as Uri).LocalPath;
                                string strReferenceFolderPath;
                                // A URI naming a directory is scanned itself. One naming a file
                                // has its containing folder scanned, with that file excluded.
                                if (Directory.Exists((uri.Data as Uri).LocalPath))
                                {
                                    strReferenceFolderPath = (uri.Data as Uri).LocalPath;
                                }
                                else
                                {
                                    strReferenceFolderPath = Path.GetDirectoryName((uri.Data as Uri).LocalPath);
                                }

                                // Reset per resource so one resource's files are not carried into
                                // the next. This method has no try, so file-system exceptions
                                // propagate out of Convert.
                                m_refResourceDependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
                                BrowseFolderForDependencies(strReferenceFolderPath, referenceResourcePath);

                                if(m_refResourceDependencies != null)
                                {
                                    foreach (var m_refResourceDependency in m_refResourceDependencies)
                                    {
                                        // Each URI is replaced by a clone before the dependency is
                                        // attached to the resource.
                                        m_refResourceDependency.URI = m_refResourceDependency.URI.Clone() as PropertyValueModel;
                                        resource.Dependencies.Add(m_refResourceDependency);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first: this folder's files first, then each subfolder recursively; a missing
        /// folder adds nothing. A file is skipped only when its full path is the exact string
        /// strExcludeResourcePath.
        /// </summary>
        protected void BrowseFolderForDependencies(string strFolderPath, string strExcludeResourcePath)
        {
            if (!Directory.Exists(strFolderPath))
                return;
            
            //enumerate all files and analyze them
            string[] fileEntries = Directory.GetFiles(strFolderPath);
            foreach (string filePath in fileEntries)
            {
                string strFullPath = Path.GetFullPath(filePath);
                if (strFullPath != strExcludeResourcePath)
                    AddDependency(strFullPath);
            }
            //recursively repeat on sub directories
            {
                string[] directoryEntries = Directory.GetDirectories(strFolderPath);
                foreach (string dirPath in directoryEntries)
                {
                    string strFullPath = Path.GetFullPath(dirPath);
                    BrowseFolderForDependencies(strFullPath, strExcludeResourcePath);
                }
            }
        }
        /// <summary>
        /// Requires m_refResourceDependencies to be assigned. The caller passes a Path.GetFullPath
        /// result, so the path is absolute and can build a Uri.
        /// </summary>
        public void AddDependency(string strTargetPath)
        {
            FileInfo info = new FileInfo(strTargetPath);

            // An entry counts as already present only when its length, UTC last-write time and
            // explicit URI path all match; otherwise a new explicit-URI dependency is appended.
            ResourceDependencyModel depExisting = m_refResourceDependencies.Where((item) =>
                {
                    return item.Length == info.Length &&
                        item.LastModificationDate == info.LastWriteTimeUtc && 
                        item.URI is ExplicitUriValueModel && 
                        (item.URI as ExplicitUriValueModel).ExplicitUri.AbsolutePath == strTargetPath;
                }).FirstOrDefault();
            if (depExisting == null)
            {
                m_refResourceDependencies.Add(new ResourceDependencyModel()
                {
                    URI = new ExplicitUriValueModel()
                    {
                        ExplicitUri = new Uri(strTargetPath),
                    },
                    Length = info.Length,
                    LastModificationDate = info.LastWriteTimeUtc
                });
            }
        }
        /// <summary>
        /// Gets or creates the composite's list and appends the pair; duplicates are kept, and
        /// UpdateBindings applies the first pair whose old path matches.
        /// </summary>
        protected void AddBindingToRename(CompositeModel composite, string oldPropertyPath, string newPropertyPath)
        {
            List<Tuple<string, string>> propertiesToRename;
            if (!m_mapBindingsToRename.TryGetValue(composite, out propertiesToRename))
            {
                propertiesToRename = new List<Tuple<string, string>>();
                m_mapBindingsToRename.Add(composite, propertiesToRename);
            }
            propertiesToRename.Add(new Tuple<string, string>(oldPropertyPath, newPropertyPath));
        }
        /// <summary>
        /// Example: with the map holding an AssetFlow collection → ("InitialFocusItem",
        /// "SelectedIndex"), a binding whose Composite is that collection and whose PropertyPath is
        /// "InitialFocusItem" becomes "SelectedIndex". One pointing at another composite is left
        /// unchanged.
        /// </summary>
        protected void UpdateBindings(IFWTreeViewModel model)
        {
            if (model == null)
                return;
            if (model.Children == null)
                return;

            // Iterates a copy rather than the live Children collection.
            List<IFWTreeViewModel> refChildren = model.Children.ToList();
            foreach (var child in refChildren)
            {
                // Property values are leaves: they are checked against the map, but their own
                // children are not visited. Every other node is descended into.
                if (child is PropertyValueModel)
                {
                    {
                        // The three blocks are independent, so a value of more than one of these
                        // types is checked by each.
                        VisualPropertyValueModel visualParent = child as VisualPropertyValueModel;
                        if (visualParent != null && visualParent.Composite != null)
                        {
                            List<Tuple<string, string>> propertiesToRename;
                            if (m_mapBindingsToRename.TryGetValue(visualParent.Composite, out propertiesToRename))
                            {
                                foreach (var tupleProperty in propertiesToRename)
                                {
                                    if (visualParent.PropertyPath == tupleProperty.Item1)
                                    {
                                        visualParent.PropertyPath = tupleProperty.Item2;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    {
                        BindingPropertyValueModel bindingParent = child as BindingPropertyValueModel;
                        if (bindingParent != null && bindingParent.Composite != null)
                        {
                            List<Tuple<string, string>> propertiesToRename;
                            if (m_mapBindingsToRename.TryGetValue(bindingParent.Composite, out propertiesToRename))
                            {
                                foreach (var tupleProperty in propertiesToRename)
                                {
                                    if (bindingParent.PropertyPath == tupleProperty.Item1)
                                    {
                                        bindingParent.PropertyPath = tupleProperty.Item2;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    {
                        // This type exposes its composite through GetComposite(), but is matched
                        // against the same map.
                        IExternalCompositePropertyValueModel bindingParent = child as IExternalCompositePropertyValueModel;
                        if (bindingParent != null && bindingParent.GetComposite() != null)
                        {
                            List<Tuple<string, string>> propertiesToRename;
                            if (m_mapBindingsToRename.TryGetValue(bindingParent.GetComposite(), out propertiesToRename))
                            {
                                foreach (var tupleProperty in propertiesToRename)
                                {
                                    if (bindingParent.PropertyPath == tupleProperty.Item1)
                                    {
                                        bindingParent.PropertyPath = tupleProperty.Item2;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    
                }
                else
                {
                    UpdateBindings(child);
                }

            }
        }
        #endregion
    }
}
