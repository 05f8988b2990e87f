/*
 * Produces names and keys that are free within their scope, for sequences, spaces, attachments,
 * contracts, external assets, resources, and the collections and assets of a space. Each GetUnique
 * method asks its IsUnique predicate whether the requested name is free; if not, BuildRootName
 * makes a root and root+1, root+2 and so on are tried until one is free. Ignore lists take chosen
 * models out of the clash checks, so a subtree can be renamed top-down: each node leaves the list
 * once named and then blocks the nodes named after it. RenameSequenceTree instead settles
 * duplicates across a whole presentation, using the two name-list fields as memory of names
 * already seen. CurrentPresentationModel must be set before calls that read it.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SellaNex.Presentation.Model.Services
{
    public class PlayerNamingService : IPlayerNamingService
    {
        #region Attributes
        /// <summary>
        /// Sequence names already met during one RenameSequenceTree walk; cleared at the start of
        /// each walk.
        /// </summary>
        private List<String> m_lstSequenceNames;
        /// <summary>
        /// Space names already met during one RenameSequenceTree walk; a space reached twice is
        /// added twice.
        /// </summary>
        private List<String> m_lstSpacesNames;
        #endregion attributes

        #region Constructors

        public PlayerNamingService(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
            m_lstSequenceNames = new List<string>();
            m_lstSpacesNames = new List<string>();
        }
        #endregion

        #region ServicesLocator

        public IIFWServicesLocator ServicesLocator { get; set; }
        /// <summary>
        /// Supplies the sequence tree, resources, spaces, contracts and external assets that most
        /// checks search.
        /// </summary>
        public PresentationModel CurrentPresentationModel { get; set; }
        #endregion ServicesLocator

        #region Add and rename functions

        /// <summary>
        /// Returns strName if no other sequence in the current presentation holds it, otherwise the
        /// first free numbered form of it.
        /// </summary>
        public string GetUniqueSequenceModelName(SequenceModel refModel, string strName, List<INamedModel> lstIgnoreList)
        {
            // The ancestor only decides whether any check is made; without one, strName comes back
            // unchanged.
            PresentationModel refPresentationModel = refModel.FindAncestor<PresentationModel>(true);

            if (refPresentationModel != null)
            {
                // The search scope is CurrentPresentationModel.Sequence.Items in every case. A
                // missing or empty root sequence means nothing can clash.
                if (CurrentPresentationModel.Sequence == null || CurrentPresentationModel.Sequence.Items.Count == 0 || IsUniqueSequenceModelNameWithin(refModel, strName, CurrentPresentationModel.Sequence.Items, lstIgnoreList))
                {
                    return strName;
                }

                // Example: "Intro" taken gives root "Intro ", so "Intro 1", "Intro 2" and so on
                // are tried. "Part 3" taken gives root "Part ", so counting restarts at "Part 1".
                String strRootName = BuildRootName(strName);
                int index = 1;
                while (IsUniqueSequenceModelNameWithin(refModel, (strRootName + index), CurrentPresentationModel.Sequence.Items, lstIgnoreList) == false)
                {
                    index = index + 1;
                }
                return strRootName + index;
            }
            return strName;
        }

        /// <summary>
        /// Returns false when any sequence in the scope, at any nesting depth, other than refModel
        /// already carries strNewName. An ignored sequence is skipped together with its whole
        /// subtree, not just its own name; refModel's own subtree is still searched.
        /// </summary>
        public bool IsUniqueSequenceModelNameWithin(SequenceModel refModel, string strNewName, ICollection colScope, List<INamedModel> lstIgnoreList)
        {
            String strSameName = "";
            // Only SequenceModel items are examined; other sequence items are neither compared nor
            // searched.
            foreach (SequenceItemModel modelItem in colScope)
            {
                if (modelItem is SequenceModel)
                {
                    SequenceModel refSequence = modelItem as SequenceModel;

                    if (!lstIgnoreList.Contains(refSequence) || refSequence == refModel)
                    {
                        // A sequence's children are checked before its own name, and a clash
                        // anywhere below ends the search with false without visiting later
                        // siblings.
                        if (IsUniqueSequenceModelNameWithin(refModel, strNewName, refSequence.Items, lstIgnoreList))
                        {
                            if (refSequence != refModel && refSequence.Name == strNewName)
                            {
                                strSameName = strNewName;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            // A clash sets strSameName to strNewName, which makes this comparison false; the same
            // test closes the other IsUnique methods.
            if (strNewName != strSameName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same numbering scheme as the sequence variant, applied to resource keys with no ignore
        /// list.
        /// </summary>
        public string GetUniqueResourceModelKey(ResourceModel refModel, string strName)
        {
            PresentationModel refPresentationModel = refModel.FindAncestor<PresentationModel>(true);

            if (refPresentationModel != null)
            {
                // The check runs against CurrentPresentationModel's resources, not against the
                // ancestor found above.
                if (IsUniqueResourceModelKey(refModel, strName))
                {
                    return strName;
                }

                String strRootName = BuildRootName(strName);
                int index = 1;
                while (IsUniqueResourceModelKey(refModel, (strRootName + index)) == false)
                {
                    index = index + 1;
                }
                return strRootName + index;
            }
            return strName;
        }

        public bool IsUniqueResourceModelKey(ResourceModel refModel, string strNewName)
        {
            String strSameName = "";
            // Resources form one flat list, so nothing is recursed into and only refModel itself
            // is excluded.
            foreach (ResourceModel refResource in CurrentPresentationModel.Resources)
            {
                if (refResource != refModel && refResource.Key == strNewName)
                {
                    strSameName = strNewName;
                }
            }

            if (strNewName != strSameName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Numbering scheme as in GetUniqueSequenceModelName, searching the layer tree of one
        /// space.
        /// </summary>
        public string GetUniqueAssetModelNameWithin(INamedModel refModel, string strName, SpaceModel refSpaceModel, List<INamedModel> lstIgnoreList)
        {
            // No presentation ancestor is needed here, and an empty layer list returns the name
            // unchecked.
            if (refSpaceModel.Layers.Count == 0 || IsUniqueAssetModelNameWithin(refModel, strName, refSpaceModel.Layers, lstIgnoreList))
            {
                return strName;
            }
            String strRootName = BuildRootName(strName);
            int index = 1;
            while (IsUniqueAssetModelNameWithin(refModel, (strRootName + index), refSpaceModel.Layers, lstIgnoreList) == false)
            {
                index = index + 1;
            }
            return strRootName + index;
        }

        /// <summary>
        /// Searches collections, recursing through their providers, and assets; items of other
        /// types in the scope neither clash nor get searched.
        /// </summary>
        public bool IsUniqueAssetModelNameWithin(INamedModel refModel, string strNewName, ICollection colScope, List<INamedModel> lstIgnoreList)
        {
            String strSameName = "";
            // Refilled for each collection in this scope; the recursive call receives it and
            // builds its own list, so the nesting levels do not share one list.
            ObservableCollection<ContainableVisualModel> lstSubModels = new ObservableCollection<ContainableVisualModel>();
            
            foreach (INamedModel model in colScope)
            {
                if (model is CollectionModel)
                {
                    CollectionModel group = model as CollectionModel;
                    lstSubModels.Clear();

                    // A visual provider contributes its Visual; a data-source provider contributes
                    // its master's Data only when that is a ContainableVisualModel. Other
                    // providers add nothing.
                    foreach (CollectionItemProviderModel provider in group.Providers)
                    {
                        if (provider is VisualCollectionItemProviderModel)
                        {
                            lstSubModels.Add((provider as VisualCollectionItemProviderModel).Visual);
                        }
                        else if (provider is DataSourceCollectionItemProviderModel && (provider as DataSourceCollectionItemProviderModel).Master != null && (provider as DataSourceCollectionItemProviderModel).Master.Data != null)
                        {
                            object refDynamicContainableItemMaster = (provider as DataSourceCollectionItemProviderModel).Master.Data;
                            if (refDynamicContainableItemMaster is ContainableVisualModel)
                            {
                                lstSubModels.Add(refDynamicContainableItemMaster as ContainableVisualModel);
                            }
                        }
                    }
                    // This check runs after the children are gathered but before recursing into
                    // them. An ignored collection other than refModel therefore hides its whole
                    // subtree, not only its own name.
                    if (lstIgnoreList.Contains(group) && group != refModel)
                    {
                        continue;
                    }
                    // As with sequences, a clash inside the children returns false at once, and
                    // only after that is the collection's own name compared.
                    if (IsUniqueAssetModelNameWithin(refModel, strNewName, lstSubModels, lstIgnoreList))
                    {
                        if (group != refModel && group.Name == strNewName)
                        {
                            strSameName = strNewName;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (model is AssetModel)
                {
                    AssetModel refAsset = model as AssetModel;
                    // Assets are leaves: one clashes unless it is ignored or is refModel itself.
                    if (!lstIgnoreList.Contains(refAsset) && refAsset != refModel && refAsset.Name == strNewName)
                    {
                        strSameName = strNewName;
                    }
                }
            }
            if (strNewName != strSameName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses the scope from the runtime type of refModel and then applies the matching
        /// numbered-name search.
        /// </summary>
        public string GetUniqueModelName(INamedModel refModel, string strName)
        {
            PresentationModel refPresentationModel = null;
            // Models outside the AbstractModel hierarchy use CurrentPresentationModel as their
            // presentation.
            if (refModel is AbstractModel)
            {
                refPresentationModel = (refModel as AbstractModel).FindAncestor<PresentationModel>(true);
            }
            else
            {
                refPresentationModel = CurrentPresentationModel;
            }

            if (refPresentationModel != null)
            {
                // The ignore list holds only refModel, so every other model in the chosen scope
                // counts as a possible clash.
                List<INamedModel> lstIgnoreList = new List<INamedModel>();
                lstIgnoreList.Add(refModel);

                // A null name first gets a type default. Example: a new space defaults to "Scene
                // 1"; if that is taken, root "Scene " leads to "Scene 2" or the next free number.
                // Attachments and contracts get no default.
                if (refModel is SequenceModel)
                {
                    if (strName == null)
                    {
                        strName = "Sequence";
                    }
                    return GetUniqueSequenceModelName(refModel as SequenceModel, strName, lstIgnoreList);
                }
                else if (refModel is SpaceModel)
                {
                    if (strName == null)
                    {
                        strName = "Scene 1";
                    }
                    return GetUniqueModelNameWithin(refModel as SpaceModel, strName, refPresentationModel.Spaces, lstIgnoreList);
                }
                else if (refModel is AttachmentModel)
                {
                    // An attachment inside a space must be unique among that space's attachments;
                    // otherwise it is checked against the presentation's own attachments, but only
                    // if it is listed there.
                    SpaceModel refSpaceModel = FindSpaceParent((refModel as IFWTreeViewModel));
                    if (refSpaceModel != null)
                    {
                        return GetUniqueModelNameWithin(refModel, strName, refSpaceModel.Attachments, lstIgnoreList);
                    }
                    else if (refPresentationModel.Attachments.Contains(refModel as AttachmentModel))
                    {
                        return GetUniqueModelNameWithin(refModel, strName, refPresentationModel.Attachments, lstIgnoreList);
                    }
                }
                else if (refModel is ContractModel)
                {
                    return GetUniqueModelNameWithin(refModel as ContractModel, strName, refPresentationModel.Contracts, lstIgnoreList);
                }
                else if (refModel is ExternalAssetModel)
                {
                    if (strName == null)
                    {
                        strName = "InterfaceAsset";
                    }
                    // External assets and converters are merged into one scope, so a name must be
                    // free across both lists.
                    List<ExternalAssetModel> refListModels = new List<ExternalAssetModel>(refPresentationModel.ExternalAssets.ToList());
                    refListModels.AddRange(refPresentationModel.Converters.ToList());
                    return GetUniqueModelNameWithin(refModel as ExternalAssetModel, strName, refListModels, lstIgnoreList);
                }
                else if (refModel is CollectionModel || refModel is AssetModel)
                {
                    if (strName == null)
                    {
                        if (refModel is CollectionModel)
                        {
                            strName = "Collection";
                        }
                        if (refModel is AssetModel)
                        {
                            strName = "Asset";
                        }
                    }
                    // Collections and assets are only checked when a SpaceModel ancestor exists;
                    // otherwise the possibly defaulted name is returned as is.
                    SpaceModel refSpaceModel = FindSpaceParent((refModel as IFWTreeViewModel));
                    if (refSpaceModel != null)
                    {
                        return GetUniqueAssetModelNameWithin(refModel, strName, refSpaceModel, lstIgnoreList);
                    }
                }
            }
            // Reached without a presentation, for unlisted model types, or when an attachment,
            // collection or asset found no scope; the name is returned unchecked.
            return strName;
        }

        /// <summary>
        /// Flat check with no recursion: any model in colScope that is neither ignored nor refModel
        /// and carries strNewName is a clash.
        /// </summary>
        public bool IsUniqueModelNameWithin(INamedModel refModel, string strNewName, ICollection colScope, List<INamedModel> lstIgnoreList)
        {
            String strSameName = "";
            foreach (INamedModel model in colScope)
            {
                if (!lstIgnoreList.Contains(model) && model != refModel && model.Name == strNewName && !lstIgnoreList.Contains(model))
                {
                    strSameName = strNewName;
                }
            }
            if (strNewName != strSameName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works for any flat scope. Example: with "Scene 1" and "Scene 2" taken and "Scene 1"
        /// requested, root "Scene " gives "Scene 3".
        /// </summary>
        public string GetUniqueModelNameWithin(INamedModel refModel, string strName, ICollection colScope, List<INamedModel> lstIgnoreList)
        {
            if (IsUniqueModelNameWithin(refModel, strName, colScope, lstIgnoreList))
            {
                return strName;
            }
            String strRootName = BuildRootName(strName);
            int index = 1;
            while (IsUniqueModelNameWithin(refModel, (strRootName + index), colScope, lstIgnoreList) == false)
            {
                index = index + 1;
            }
            return strRootName + index;
        }
        #endregion add and rename functions

        #region Parsing functions

        /// <summary>
        /// Names a sequence and every sequence below it top-down, each against the whole current
        /// presentation.
        /// </summary>
        public void PerformNamingRecursivelyFromSequence(SequenceModel refSeqModel)
        {
            List<INamedModel> lstIgnoreList = new List<INamedModel>();
            // All descendant sequences start out ignored, so names still waiting their turn cannot
            // force a rename of the root or of nodes named earlier; sequences outside this subtree
            // still count.
            lstIgnoreList = BuildIgnoreListFromSequence(refSeqModel, lstIgnoreList);
            lstIgnoreList.Add(refSeqModel);
            refSeqModel.Name = GetUniqueSequenceModelName(refSeqModel, refSeqModel.Name, lstIgnoreList);
            // Once named, the root leaves the ignore list, so descendants named next must avoid
            // its new name.
            lstIgnoreList.Remove(refSeqModel);

            RenameSequencesAndSpacesForExistingPresentation(refSeqModel, lstIgnoreList);
        }

        /// <summary>
        /// Names refNewModel within refSpaceModel; a collection's whole content is renamed after
        /// it, and models of other types are left untouched.
        /// </summary>
        public void PerformNamingRecursivelyFromSpace(SpaceModel refSpaceModel, INamedModel refNewModel)
        {
            if (refNewModel is AssetModel)
            {
                List<INamedModel> refListIgnore = new List<INamedModel>();
                refListIgnore.Add(refNewModel);
                refNewModel.Name = GetUniqueAssetModelNameWithin(refNewModel, refNewModel.Name, refSpaceModel, refListIgnore);
            }
            else if (refNewModel is CollectionModel)
            {
                CollectionModel refParentGroup = (refNewModel as CollectionModel);
                List<INamedModel> lstIgnoreList = new List<INamedModel>();
                // Given the providers rather than the collection, BuildIgnoreListFromGroup takes
                // its provider branches and collects only direct children. Since an ignored
                // collection hides its whole subtree in IsUniqueAssetModelNameWithin, deeper items
                // still stay out of the group's own check.
                lstIgnoreList = BuildIgnoreListFromGroup(refParentGroup.Providers, lstIgnoreList);
                lstIgnoreList.Add(refParentGroup);
                refParentGroup.Name = GetUniqueAssetModelNameWithin(refNewModel, refNewModel.Name, refSpaceModel, lstIgnoreList);
                if (lstIgnoreList.Contains(refParentGroup))
                {
                    lstIgnoreList.Remove(refParentGroup);
                }
                // Children are then named one by one, each leaving the ignore list after its turn.
                RenameGroupForExistingPresentation(refSpaceModel, refParentGroup, lstIgnoreList);
            }
            else if (refNewModel is AttachmentModel)
            {
                // Only the space's attachments are searched, not the presentation-level ones.
                List<INamedModel> lstIgnoreList = new List<INamedModel>();
                lstIgnoreList.Add(refNewModel);
                refNewModel.Name = GetUniqueModelNameWithin(refNewModel, refNewModel.Name, refSpaceModel.Attachments, lstIgnoreList);
            }
        }
        #endregion

        #region Tree parsing methods
        /// <summary>
        /// Settles sequence and space names under refModel first, then the contents of every space
        /// in the current presentation.
        /// </summary>
        public void RenameSequenceTree(SequenceModel refModel)
        {
            m_lstSequenceNames.Clear();
            m_lstSpacesNames.Clear();
            RenameSequencesAndSpacesForNewPresentation(refModel.Items);
            RenameSpaceTree();
        }

        /// <summary>
        /// First holder of a name keeps it; each later sequence or space met with the same name is
        /// renamed.
        /// </summary>
        private void RenameSequencesAndSpacesForNewPresentation(IFWObservableCollection<SequenceItemModel> colScope)
        {
            foreach (SequenceItemModel item in colScope)
            {
                if (item is SequenceModel)
                {
                    SequenceModel refSequence = item as SequenceModel;
                    if (m_lstSequenceNames.Contains(refSequence.Name))
                    {
                        // With an empty ignore list every other sequence in the presentation,
                        // visited or not, counts as a clash, so the first free of "Intro 1",
                        // "Intro 2" and so on replaces a repeated "Intro".
                        refSequence.Name = GetUniqueSequenceModelName(refSequence, refSequence.Name, new List<INamedModel>());
                    }
                    m_lstSequenceNames.Add(refSequence.Name);
                    RenameSequencesAndSpacesForNewPresentation(refSequence.Items);
                }
                else if (item is SpaceSequenceItemModel)
                {
                    // A space item whose space is null is skipped. A space reached twice is found
                    // in the memory but keeps its name unless another space also holds it, since
                    // it is excluded from its own check.
                    SpaceModel refModel = (item as SpaceSequenceItemModel).GetSpace();
                    if (refModel != null)
                    {
                        if (m_lstSpacesNames.Contains(refModel.Name))
                        {
                            refModel.Name = GetUniqueModelName(refModel, refModel.Name);
                        }
                        m_lstSpacesNames.Add(refModel.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Within each space, names repeated among the flattened layer contents are renamed; names
        /// only need to be distinct inside one space.
        /// </summary>
        private void RenameSpaceTree()
        {
            List<String> lstMemoryNames = new List<String>();
            foreach (SpaceModel space in CurrentPresentationModel.Spaces)
            {
                List<INamedModel> lstIgnoreList = new List<INamedModel>();
                // Used here as a flattener: it gathers the layer items and, depth-first,
                // everything reachable through collection providers.
                lstIgnoreList = BuildIgnoreListFromGroup(space.Layers, lstIgnoreList);

                foreach (INamedModel model in lstIgnoreList)
                {
                    // Collections placed directly in Layers are skipped: they are neither renamed
                    // nor remembered. Nested collections and all non-collection items are checked.
                    if (!(model is CollectionModel) || !space.Layers.Contains(model))
                    {
                        if (lstMemoryNames.Contains(model.Name))
                        {
                            // GetUniqueModelName resolves the scope again from the model's type,
                            // so a collection or asset is checked against the whole space tree.
                            model.Name = GetUniqueModelName(model, model.Name);
                        }
                        lstMemoryNames.Add(model.Name);
                    }
                }
                lstMemoryNames.Clear();
            }
        }

        /// <summary>
        /// Depth-first pass used after the root of a subtree is named; the shared ignore list
        /// shrinks as nodes are named.
        /// </summary>
        private void RenameSequencesAndSpacesForExistingPresentation(SequenceModel refModel, List<INamedModel> lstIgnoreList)
        {
            foreach (SequenceItemModel item in refModel.Items)
            {
                if (item is SequenceModel)
                {
                    SequenceModel refSequenceSelected = (item as SequenceModel);
                    // Renamed before its children so that, once dropped from the list, its new
                    // name constrains them.
                    refSequenceSelected.Name = GetUniqueSequenceModelName(refSequenceSelected, refSequenceSelected.Name, lstIgnoreList);

                    if (lstIgnoreList.Contains(refSequenceSelected))
                    {
                        lstIgnoreList.Remove(refSequenceSelected);
                    }
                    RenameSequencesAndSpacesForExistingPresentation(refSequenceSelected, lstIgnoreList);
                }
                else if (item is SpaceSequenceItemModel)
                {
                    SpaceModel refSpaceSelected = (item as SpaceSequenceItemModel).GetSpace();
                    // Spaces are checked against every space in the presentation.
                    refSpaceSelected.Name = GetUniqueModelNameWithin(refSpaceSelected, refSpaceSelected.Name, CurrentPresentationModel.Spaces, lstIgnoreList);

                    if (lstIgnoreList.Contains(refSpaceSelected))
                    {
                        lstIgnoreList.Remove(refSpaceSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers a collection's direct children through its providers and names them in order,
        /// recursing into child collections after naming them.
        /// </summary>
        private void RenameGroupForExistingPresentation(SpaceModel refSpaceModel, CollectionModel refModel, List<INamedModel> lstIgnoreList)
        {
            List<ContainableVisualModel> lstSubModels = new List<ContainableVisualModel>();
            foreach (CollectionItemProviderModel provider in refModel.Providers)
            {
                if (provider is VisualCollectionItemProviderModel)
                {
                    lstSubModels.Add((provider as VisualCollectionItemProviderModel).Visual);
                }
                else if (provider is DataSourceCollectionItemProviderModel && (provider as DataSourceCollectionItemProviderModel).Master != null && (provider as DataSourceCollectionItemProviderModel).Master.Data != null)
                {
                    object refDynamicContainableItemMaster = (provider as DataSourceCollectionItemProviderModel).Master.Data;
                    if (refDynamicContainableItemMaster is ContainableVisualModel)
                    {
                        lstSubModels.Add(refDynamicContainableItemMaster as ContainableVisualModel);
                    }
                }
            }
            foreach (ContainableVisualModel refItemSelected in lstSubModels)
            {
                if (refItemSelected is CollectionModel)
                {
                    CollectionModel refSelected = (refItemSelected as CollectionModel);
                    // Checked against the whole space; dropping it from the ignore list afterwards
                    // makes its name and subtree visible to later checks.
                    refSelected.Name = GetUniqueAssetModelNameWithin(refSelected, refSelected.Name, refSpaceModel, lstIgnoreList);

                    if (lstIgnoreList.Contains(refSelected))
                    {
                        lstIgnoreList.Remove(refSelected);
                    }
                    RenameGroupForExistingPresentation(refSpaceModel, refSelected, lstIgnoreList);
                }
                else if (refItemSelected is AssetModel)
                {
                    AssetModel refSelected = (refItemSelected as AssetModel);
                    refSelected.Name = GetUniqueAssetModelNameWithin(refSelected, refSelected.Name, refSpaceModel, lstIgnoreList);

                    if (lstIgnoreList.Contains(refSelected))
                    {
                        lstIgnoreList.Remove(refSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every descendant sequence, depth-first and parent before children, but not refModel
        /// itself; returns the same list it was given.
        /// </summary>
        private List<INamedModel> BuildIgnoreListFromSequence(SequenceModel refModel, List<INamedModel> lstResult)
        {
            foreach (SequenceItemModel item in refModel.Items)
            {
                if (item is SequenceModel)
                {
                    lstResult.Add(item as SequenceModel);
                    BuildIgnoreListFromSequence(item as SequenceModel, lstResult);
                }
            }
            return lstResult;
        }

        /// <summary>
        /// Appends to lstResult and returns that same list. Scope items may be collections,
        /// providers or plain visuals.
        /// </summary>
        private List<INamedModel> BuildIgnoreListFromGroup(ICollection colScope, List<INamedModel> lstResult)
        {
            foreach (Object item in colScope)
            {
                // A collection is added, then its provider children are gathered and handled by
                // the same rules.
                if (item is CollectionModel)
                {
                    lstResult.Add(item as INamedModel);
                    IFWObservableCollectionEx<ContainableVisualModel> lstSubItems = new IFWObservableCollectionEx<ContainableVisualModel>();
                    foreach (CollectionItemProviderModel provider in (item as CollectionModel).Providers)
                    {
                        if (provider is VisualCollectionItemProviderModel)
                        {
                            lstSubItems.Add((provider as VisualCollectionItemProviderModel).Visual);
                        }
                        else if (provider is DataSourceCollectionItemProviderModel && (provider as DataSourceCollectionItemProviderModel).Master != null && (provider as DataSourceCollectionItemProviderModel).Master.Data != null)
                        {
                            Object refDynamicContainableItemMaster = (provider as DataSourceCollectionItemProviderModel).Master.Data;
                            if (refDynamicContainableItemMaster is ContainableVisualModel)
                            {
                                lstSubItems.Add(refDynamicContainableItemMaster as ContainableVisualModel);
                            }
                        }
                    }
                    BuildIgnoreListFromGroup(lstSubItems, lstResult);
                }
                else if (item is VisualCollectionItemProviderModel)
                {
                    // A provider adds its Visual only; nothing below that visual is collected.
                    lstResult.Add((item as VisualCollectionItemProviderModel).Visual);
                }
                else if (item is DataSourceCollectionItemProviderModel)
                {
                    if ((item as DataSourceCollectionItemProviderModel).Master != null && (item as DataSourceCollectionItemProviderModel).Master.Data != null)
                    {
                        Object refDynamicContainableItemMaster = (item as DataSourceCollectionItemProviderModel).Master.Data;
                        if (refDynamicContainableItemMaster is ContainableVisualModel)
                        {
                            lstResult.Add(refDynamicContainableItemMaster as ContainableVisualModel);
                        }
                    }
                }
                else
                {
                    // Assets and any other items are added without descending further.
                    lstResult.Add(item as INamedModel);
                }
            }
            return lstResult;
        }
        #endregion

        #region Tools

        /// <summary>
        /// Walks up from the parent, so a SpaceModel passed in is never returned as its own space;
        /// null when no SpaceModel ancestor exists.
        /// </summary>
        private SpaceModel FindSpaceParent(IFWTreeViewModel refTreeVM)
        {
            IFWTreeViewModel refParentTree = refTreeVM.Parent;
            while (refParentTree != null && !(refParentTree is SpaceModel))
            {
                refParentTree = refParentTree.Parent;
            }
            return refParentTree as SpaceModel;
        }

        /// <summary>
        /// Returns the prefix that numbered candidates are appended to; null or empty input gives
        /// "", so candidates become "1", "2" and so on.
        /// </summary>
        private String BuildRootName(string strName)
        {
            if (String.IsNullOrEmpty(strName))
            {
                return "";
            }
            // Example: "Scene 12" splits to "Scene" and "12"; cutting the last part's length
            // leaves "Scene ". "Intro" splits to one part, leaving an empty root.
            String[] splits = strName.Split(' ');
            String strRootName = strName.Substring(0, strName.Length - splits[splits.Length - 1].Length);
            String strResult = strRootName;
            int nTrailingNumber = 0;

            // A last part that is not an integer keeps the whole name and appends a space: "Intro"
            // becomes "Intro ", "Item2" becomes "Item2 ". When it parses, the number is dropped so
            // counting restarts from 1.
            if (!Int32.TryParse(splits[splits.Length - 1], out nTrailingNumber))
            {
                strResult = strName + " ";
            }
            return strResult;
        }
        #endregion
    }
}
