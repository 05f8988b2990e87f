using System;
using System.Collections.Generic;
using SellaNex.Assets.Composites;


namespace SellaNex.Assets.Templates
{
    /// <summary>
    /// Sums up what applying templates changed. Partial results are merged through Combine.
    /// </summary>
    public class IFWTemplatesApplyResult
    {
        #region Properties

        /// <summary>
        /// Gets/sets whether a style is affected by the application of templates.
        /// </summary>
        public bool AffectsStyle { get; internal set; }

        /// <summary>
        /// Gets/sets whether a container is affected by the application of templates.
        /// </summary>
        public bool AffectsContainer { get; internal set; }

        /// <summary>
        /// Gets/sets whether a container style is affected by the application of templates.
        /// </summary>
        public bool AffectsContainerStyle { get; internal set; }

        /// <summary>
        /// Gets/sets the list of the affected properties, 
        /// e.g. Label - Color
        /// </summary>
        public List<Tuple<string, IFWCompositePartTypes>> AffectedProperties { get; internal set; }

        /// <summary>
        /// Holds a single affected property; Combine folds it into AffectedProperties of the
        /// receiving result.
        /// </summary>
        internal Tuple<string, IFWCompositePartTypes> AffectedProperty { get; set; }

        #endregion

        #region Public Methods

        internal void Combine(IFWTemplatesApplyResult result)
        {
            // The flags are OR-ed, so once a result reports an effect, combining never clears it.
            AffectsStyle = AffectsStyle || result.AffectsStyle;
            AffectsContainer = AffectsContainer || result.AffectsContainer;
            AffectsContainerStyle = AffectsContainerStyle || result.AffectsContainerStyle;
            if (result.AffectedProperties != null)
            {
                if (AffectedProperties == null)
                {
                    // The incoming list is adopted by reference, not copied. Later AddRange or Add
                    // calls on this result therefore also change the source result's list.
                    AffectedProperties = result.AffectedProperties;
                }
                else
                {
                    AffectedProperties.AddRange(result.AffectedProperties);
                }
            }
            if (result.AffectedProperty != null)
            {
                if (AffectedProperties == null)
                {
                    AffectedProperties = new List<Tuple<string, IFWCompositePartTypes>>();
                }

                // Example: combining a result that has two properties in its list and one
                // AffectedProperty adds three entries to this result.
                AffectedProperties.Add(result.AffectedProperty);
            }
        }

        #endregion

        #region Empty result

        /// <summary>
        /// This instance is shared and mutable. Calling Combine on it would change it for every
        /// user.
        /// </summary>
        public static readonly IFWTemplatesApplyResult EmptyResult = new IFWTemplatesApplyResult();
        #endregion

    }
}
