using System;

namespace SellaNex.Composer.Extensibility.Interfaces
{
    /// <summary>
    /// Represents the group/item tool box information to be place 
    /// in a tool box configuration.
    /// </summary>
    /// <remarks>
    /// Icon, IconOver are resource keys searched in Application.Current.Resources.MergedDictionaries.
    /// </remarks>
    public interface IToolBoxInfos
    {
        /// <summary>
        /// Gets the associated group/item name.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets the normal associated group/item icon.
        /// </summary>
        String Icon { get; }

        /// <summary>
        /// Gets the mouse over associated group/item icon.
        /// </summary>
        String IconOver { get; }

        /// <summary>
        /// Gets a value indicating whether the group
        /// or the item should be show in tool box
        /// </summary>
        Boolean ShowInToolBox { get; }

        /// <summary>
        /// Gets the index of the item in a group.
        /// </summary>
        Int32 ToolBoxIndex { get; }

        /// <summary>
        /// Gets the group the item wants to be in
        /// </summary>
        String ToolBoxGroup { get; }

        /// <summary>
        /// Gets the index of the group in the toolbox.
        /// </summary>
        Int32 ToolBoxGroupIndex { get; }

        /// <summary>
        /// Tool tip.
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// Gets a value indicating that the group contains
        /// only one item.
        /// </summary>
        Boolean IsGroupOfSingleItem { get; }
    }
}
