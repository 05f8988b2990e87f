/*
 * Extends the Strato control appearance contract with a color for the checked veil.
 */
using System.Windows.Media;

namespace SellaNex.Styles.Strato.Interfaces
{
    public interface IIFWStratoToggleControl : IIFWStratoControl
    {
        #region Properties
        Color CheckedVeilColor { get; set; }
        #endregion
    }
}
