/*
 * Scores collection definitions by adding a collection tier to the container score from
 * ContainableVisualDesignInfos. The container check must pass and the candidate must carry a view
 * name. A null CollectionViewName accepts any view name.
 */
namespace SellaNex.Composer.Extensibility.Infos
{
    /// <summary>
    /// The collection design infos.
    /// </summary>
    public class CollectionDesignInfos : ContainableVisualDesignInfos
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        /// <value>
        /// The name of the view.
        /// </value>
        public string CollectionViewName
        {
            get;
            set;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns 200 when CollectionViewName is set and equals the candidate's view name, and 100
        /// when it is null. Either value is added to the container score (1, 11 or 21); otherwise
        /// the result is 0. For example, a matching view name where only ParentCollectionViewName
        /// matches gives 200 + 11 = 211.
        /// </summary>
        public long MatchesInfos(string strCandidateViewName,
                                string strCandidateParentCollectionName,
                                string strCandidateContainerName)
        {
            long lMatchLevel = MatchesInfos(strCandidateParentCollectionName,
                                            strCandidateContainerName);

            // A null candidate view name is rejected even when CollectionViewName is null. The
            // asset check differs: there a null candidate name is a wildcard.
            if (lMatchLevel != 0 && strCandidateViewName != null)
            {
                bool bIsViewNameOk = (CollectionViewName == null || CollectionViewName == strCandidateViewName);
                if (bIsViewNameOk == true)
                {
                    long lThisMatchLevel = 0;

                    if (CollectionViewName != null)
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
            return 0;
        }

        public override long MatchesComposite(Common.DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Local and remote collection definitions both supply VisualName as the view name.
            // Other types score 0.
            if (refCompositeDefinition is Common.DesignLocalCollectionDefinitionVM)
            {
                Common.DesignLocalCollectionDefinitionVM refLocalVisualDef = refCompositeDefinition as Common.DesignLocalCollectionDefinitionVM;
                return MatchesInfos(refLocalVisualDef.VisualName,
                                                  refLocalVisualDef.ParentCollectionViewName,
                                                  refLocalVisualDef.ContainerName);
            }
            else if (refCompositeDefinition is Common.DesignRemoteCollectionDefinitionVM)
            {
                Common.DesignRemoteCollectionDefinitionVM refRemoteVisualDef = refCompositeDefinition as Common.DesignRemoteCollectionDefinitionVM;
                return MatchesInfos(refRemoteVisualDef.VisualName,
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
