/*
 * Declares a contract that computes horizontal and vertical alignment lines against a distance
 * threshold, plus an event signalling that alignment needs recomputing.
 */
using SellaNex.Composer.Extension.DotNet.Alignment;
using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    public interface IAlignmentManipulationManager
    {
        event EventHandler AlignmentRefreshNeeded;

        /// <summary>
        /// The caller supplies both lists, and the method returns nothing.
        /// </summary>
        void ComputeAlignmentLines(double dLineThreshold
                                    , List<HorizontalAlignmentLineVM> lstHorizontalAlignmentLines
                                    , List<VerticalAlignmentLineVM> lstVerticalAlignmentLines);
    }
}
