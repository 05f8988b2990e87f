namespace SellaNex.Composer.Extensibility.Infos
{
    /// <summary>
    /// This derives directly from the composite base, so no containment names take part in its
    /// score.
    /// </summary>
    public class ExternalAssetDesignInfos : CompositeDesignInfos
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

        #endregion

        #region public methods

        /// <summary>
        /// A null candidate never matches. Otherwise the score is 201 for a matching name and 101
        /// for a wildcard.
        /// </summary>
        public long MatchesInfos(string strCandidateDomainComponentName)
        {
            if (strCandidateDomainComponentName != null)
            {
                bool bIsDomainComponentNameOk = (DomainComponentName == null || DomainComponentName == strCandidateDomainComponentName);

                if (bIsDomainComponentNameOk == true)
                {
                    long lMatchLevel = 0;

                    if (DomainComponentName != null)
                    {
                        lMatchLevel = 200;
                    }
                    else
                    {
                        lMatchLevel = 100;
                    }
                    return lMatchLevel + 1;  // minimum value to return is 1 (see base class spec), so add 1 which can not be reached otherwise
                }
            }

            return 0;

        }

        public override long MatchesComposite(Common.DesignCompositeDefinitionVM refCompositeDefinition)
        {
            if (refCompositeDefinition is Common.DesignLocalExternalAssetDefinitionVM)
            {
                Common.DesignLocalExternalAssetDefinitionVM refExternalAssetDef = refCompositeDefinition as Common.DesignLocalExternalAssetDefinitionVM;
                // ExternalAssetName is what gets compared against DomainComponentName. Only local
                // external asset definitions are scored; every other type scores 0.
                return MatchesInfos(refExternalAssetDef.ExternalAssetName);
            }
            else
            {
                return 0;
            }
        }

        #endregion
    }
}
