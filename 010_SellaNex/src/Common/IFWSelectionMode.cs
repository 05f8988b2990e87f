namespace SellaNex.Common
{
    /// <summary>
    /// Specifies the selection behavior for a items control which supports multiple item selections.
    /// </summary>
    public enum IFWSelectionMode
    {
        /// <summary>
        /// No more than one item can be selected.
        /// </summary>
        /// <remarks>
        /// Selection can be removed using shortcut <c>Control</c>+left click.
        /// </remarks>
        Single,

        /// <summary>
        /// Multiple items selected are allowed.
        /// </summary>
        /// <remarks>
        /// They can be selected successive using left click while holding shortcut <c>Control</c>.<br/>
        /// Selection can be removed using left click while holding shortcut <c>Control</c>.
        /// </remarks>
        Multiple,

        /// <summary>
        /// Multiple items selected are allowed.
        /// </summary>
        /// <remarks>
        /// They can be selected successive using left click while holding shortcut <c>Control</c>.<br/>
        /// Click down on the first item and then left click down on an other wille select items betwen them.
        /// </remarks>
        Extended
    }
}
