/*
 * Provides the container part of design-infos matching. A candidate's parent collection view name
 * and container name are compared with this object's, and a null property accepts any value. The
 * resulting score (0, 1, 11 or 21) is the base to which asset and collection infos add their own
 * tiers.
 */
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extensibility.Infos
{
    public class ContainableVisualDesignInfos : VisualDesignInfos
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the parent collection view name.
        /// </summary>
        /// <value>
        /// The name of the parent collection view.
        /// </value>
        public string ParentCollectionViewName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the container name.
        /// </summary>
        /// <value>
        /// The name of the container.
        /// </value>
        public string ContainerName
        {
            get;
            set;
        }

        #endregion



        #region public methods

        /// <summary>
        /// Both checks must pass. The score reflects only the most precise property that is set: 21
        /// when ContainerName is set (whether or not ParentCollectionViewName is), 11 when only
        /// ParentCollectionViewName is set, and 1 when neither is. A set property never matches a
        /// null candidate value, because a non-null string never equals null.
        /// </summary>
        public long MatchesInfos(string strCandidateParentCollectionViewName,
                                    string strCandidateContainerName)
        {
            bool bIsParentCollectionViewNameOk = (ParentCollectionViewName == null || ParentCollectionViewName == strCandidateParentCollectionViewName);
            bool bIsContainerNameOk = (ContainerName == null || ContainerName == strCandidateContainerName);

            if (bIsParentCollectionViewNameOk == true)
            {
                if (bIsContainerNameOk == true)
                {
                    long lMatchLevel = 0;

                    if (ContainerName != null)
                    {
                        lMatchLevel = 20;
                    }
                    else if (ParentCollectionViewName != null)
                    {
                        lMatchLevel = 10;
                    }

                    return lMatchLevel + 1;  // minimum value to return is 1 (see base class spec), so add 1 which can not be reached otherwise
                }
            }

            return 0;

        }

        public override long MatchesComposite(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Local and remote containable definitions are scored alike. Any other definition type
            // yields 0, in place of the unconditional 1 of CompositeDesignInfos.
            if (refCompositeDefinition is DesignLocalContainableVisualDefinitionVM)
            {
                DesignLocalContainableVisualDefinitionVM refLocalVisualDef = refCompositeDefinition as DesignLocalContainableVisualDefinitionVM;
                return MatchesInfos(refLocalVisualDef.ParentCollectionViewName,
                                                  refLocalVisualDef.ContainerName);
            }
            else if (refCompositeDefinition is DesignRemoteContainableVisualDefinitionVM)
            {
                DesignRemoteContainableVisualDefinitionVM refRemoteVisualDef = refCompositeDefinition as DesignRemoteContainableVisualDefinitionVM;
                return MatchesInfos(refRemoteVisualDef.ParentCollectionViewName,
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
