namespace SellaNex.Composer.Extensibility.Infos
{
    public class SpaceDesignInfos : VisualDesignInfos
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the name of the space view.
        /// </summary>
        /// <value>
        /// The name of the space view.
        /// </value>
        public string SpaceViewName
        {
            get;
            set;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Unlike layers, a null candidate still matches a wildcard and scores 101. A named view
        /// scores 201 and needs an exact match.
        /// </summary>
        public long MatchesInfos(string strCandidateViewName)
        {
            bool bIsViewNameOk = (SpaceViewName == null || SpaceViewName == strCandidateViewName);

            if (bIsViewNameOk == true)
            {
                long lMatchLevel = 0;

                if (SpaceViewName != null)
                {
                    lMatchLevel = 200;
                }
                else
                {
                    lMatchLevel = 100;
                }
                return lMatchLevel + 1;  // minimum value to return is 1 (see base class spec), so add 1 which can not be reached otherwise
            }

            return 0;
        }

        public override long MatchesComposite(Common.DesignCompositeDefinitionVM refCompositeDefinition)
        {
            if (refCompositeDefinition is Common.DesignLocalSpaceDefinitionVM)
            {
                Common.DesignLocalSpaceDefinitionVM refLocalVisualDef = refCompositeDefinition as Common.DesignLocalSpaceDefinitionVM;
                // VisualName is what gets compared against SpaceViewName.
                return MatchesInfos(refLocalVisualDef.VisualName);
            }
            else if (refCompositeDefinition is Common.DesignRemoteSpaceDefinitionVM)
            {
                Common.DesignRemoteSpaceDefinitionVM refRemoteVisualDef = refCompositeDefinition as Common.DesignRemoteSpaceDefinitionVM;
                return MatchesInfos(refRemoteVisualDef.VisualName);
            }
            else
            {
                return 0;
            }
        }

        #endregion
    }
}
