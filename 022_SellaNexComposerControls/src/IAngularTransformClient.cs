/*
 * Implementers must expose a readable and writable double AppliedAngle property.
 */
namespace SellaNex.Composer.Controls
{
    public interface IAngularTransformClient
    {
        #region Properties

        double AppliedAngle { get; set; }

        #endregion
    }
}
