/*
 * Scores how well an asset definition matches these asset design infos. Higher scores mean a more
 * precise match. The container check inherited from ContainableVisualDesignInfos must pass first,
 * and its score (1, 11 or 21) is added to an asset tier of 100, 200 or 300. A null name on either
 * side acts as a wildcard, and 0 means no match.
 */
namespace SellaNex.Composer.Extensibility.Infos
{
    public class AssetDesignInfos : ContainableVisualDesignInfos
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the name of the domain component.
        /// </summary>
        /// <value>
        /// The name of the domain component.
        /// </value>
        public string DomainComponentName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the asset view.
        /// </summary>
        /// <value>
        /// The name of the asset view.
        /// </value>
        public string AssetViewName
        {
            get;
            set;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns 0 when the container check fails, or when the candidate gives neither a domain
        /// component name nor an asset view name. Otherwise it returns the asset tier plus the
        /// container score. The lowest asset tier (100) is above the highest container score (21),
        /// so the asset names always outweigh the container names.
        /// </summary>
        public long MatchesInfos(string refCandidateDomainComponentName,
                                    string refCandidateAssetViewName,
                                    string strCandidateParentCollectionName,
                                    string strCandidateContainerName)
        {
            long lMatchLevel = MatchesInfos(strCandidateParentCollectionName,
                                            strCandidateContainerName);

            if (lMatchLevel != 0)
            {
                // A candidate with no names never matches, even infos whose own names are all
                // null.
                if (refCandidateDomainComponentName == null && refCandidateAssetViewName == null)
                {
                    return 0;
                }
                // Unlike the container check, a null candidate name counts as a match here, so a
                // set DomainComponentName still accepts a candidate that lacks one.
                bool bIsDomainComponentNameOk = (DomainComponentName == null || refCandidateDomainComponentName == null || DomainComponentName == refCandidateDomainComponentName);
                bool bIsAssetViewNameOk = (AssetViewName == null || refCandidateAssetViewName == null ||
                    AssetViewName == refCandidateAssetViewName);


                if (bIsDomainComponentNameOk == true)
                {
                    if (bIsAssetViewNameOk == true)
                    {
                        long lThisMatchLevel = 0;
                        // The tier comes from the most precise name that both sides carry: asset
                        // view gives 300, domain component gives 200, otherwise 100. For example,
                        // AssetViewName "V" and ContainerName "C", against a candidate with view
                        // "V" in container "C", give 300 + 21 = 321.
                        if (AssetViewName != null && refCandidateAssetViewName != null)
                        {
                            lThisMatchLevel = 300;
                        }
                        else if (DomainComponentName != null && refCandidateDomainComponentName != null)
                        {
                            lThisMatchLevel = 200;
                        }
                        else
                        {
                            lThisMatchLevel = 100;
                        }

                        return lThisMatchLevel + lMatchLevel;
                    }
                }
            }
            return 0;
        }

        public override long MatchesComposite(Common.DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Local and remote asset definitions both pass VisualName as the asset view name. Any
            // other definition type scores 0.
            if (refCompositeDefinition is Common.DesignLocalAssetDefinitionVM)
            {
                Common.DesignLocalAssetDefinitionVM refLocalVisualDef = refCompositeDefinition as Common.DesignLocalAssetDefinitionVM;
                return MatchesInfos(refLocalVisualDef.DomainComponentName, refLocalVisualDef.VisualName,
                                                  refLocalVisualDef.ParentCollectionViewName,
                                                  refLocalVisualDef.ContainerName);
            }
            else if (refCompositeDefinition is Common.DesignRemoteAssetDefinitionVM)
            {
                Common.DesignRemoteAssetDefinitionVM refRemoteVisualDef = refCompositeDefinition as Common.DesignRemoteAssetDefinitionVM;
                return MatchesInfos(refRemoteVisualDef.DomainComponentName, refRemoteVisualDef.VisualName,
                                                  refRemoteVisualDef.ParentCollectionViewName,
                                                  refRemoteVisualDef.ContainerName);
            }
            else
            {
                return 0;
            }
        }

        #endregion
    }
}
