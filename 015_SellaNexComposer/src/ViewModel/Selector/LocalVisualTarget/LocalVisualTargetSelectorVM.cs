using System;
using System.Windows;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common; 

namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    /// <summary>
    /// Represents the types of the selector trees.
    /// </summary>
    public enum SelectorTreeTypes
    {
        /// <summary>
        /// The trigger target selector tree.
        /// </summary>
        eTriggerTargetSelectorTree = 2,
        /// <summary>
        /// The action target selector tree.
        /// </summary>
        eActionsTargetSelectorTree = 0,
        /// <summary>
        /// The binding selector tree.
        /// </summary>
        eBindingSelectorTree = 1,
    }
}

namespace SellaNex.Composer.ViewModel.TreeStructure
{
    /// <summary>
    /// Represents nodes able to provide their label.
    /// </summary>
    public interface ILabelledNode
    {
        /// <summary>
        /// Gets the node label.
        /// </summary>
        String Label
        {
            // Read-only on purpose: tree views only display the label, so implementers may compute
            // it on each read.
            get;
        } 
    }
}
