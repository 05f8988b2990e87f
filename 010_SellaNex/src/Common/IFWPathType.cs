namespace SellaNex.Common
{
    /// <summary>
    /// Represents the a path type.
    /// </summary>
    public enum IFWPathType
    {
        /// <summary>
        /// Linear path.
        /// </summary>
        Linear,

        /// <summary>
        /// Quadratic bezier path.
        /// </summary>
        QuadraticBezier,

        /// <summary>
        /// Cubic bezier path.
        /// </summary>
        CubicBezier
    }
}
