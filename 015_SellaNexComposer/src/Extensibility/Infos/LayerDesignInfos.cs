/*
 * Scores layer definitions against an optional layer view name. There is no container part, since
 * the class derives directly from VisualDesignInfos. Local and remote layer definitions go through
 * the same name check, and any other definition type scores 0.
 */
namespace SellaNex.Composer.Extensibility.Infos
{
    public class LayerDesignInfos : VisualDesignInfos
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the name of the layer view.
        /// </summary>
        /// <value>
        /// The name of the layer view.
        /// </value>
        public string LayerViewName
        {
            get;
            set;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns 201 when LayerViewName is set and equals the candidate name, and 101 when
        /// LayerViewName is null, which accepts any name. It returns 0 when the names differ or
        /// when the candidate name is null; a null candidate is rejected even against a null
        /// LayerViewName.
        /// </summary>
        public long MatchesInfos(string strCandidateViewName)
        {
            if (strCandidateViewName != null)
            {
                bool bIsViewNameOk = (LayerViewName == null || LayerViewName == strCandidateViewName);

                if (bIsViewNameOk == true)
                {
                    long lMatchLevel = 0;

                    if (LayerViewName != null)
                    {
                        // A named layer view scores above the wildcard, so infos that target a
                        // specific layer view rank higher than generic ones.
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
            if (refCompositeDefinition is Common.DesignLocalLayerDefinitionVM)
            {
                Common.DesignLocalLayerDefinitionVM refLocalVisualDef = refCompositeDefinition as Common.DesignLocalLayerDefinitionVM;
                return MatchesInfos(refLocalVisualDef.VisualName);
            }
            else if (refCompositeDefinition is Common.DesignRemoteLayerDefinitionVM)
            {
                Common.DesignRemoteLayerDefinitionVM refRemoteVisualDef = refCompositeDefinition as Common.DesignRemoteLayerDefinitionVM;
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
