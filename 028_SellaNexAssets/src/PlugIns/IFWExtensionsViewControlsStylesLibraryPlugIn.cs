using SellaNex.Assets.Librairies.PlugIns;
using System.ComponentModel.Composition;

namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Implement the IIFWStylesLibraryPlugIn interface to manipulate IFW styles library media
    /// </summary>
    [Export(typeof(IIFWStylesLibraryPlugIn))]
    public class IFWExtensionsViewControlsStylesLibraryPlugIn : IFWStylesLibraryPlugIn
    {
        #region Properties

        /// <summary>
        /// Gets the plug in name
        /// </summary>
        public override string Name
        {
            // Name and description are the only identifying text this plug-in exposes to the host.
            get
            {
                return "Common styles";
            }
        }

        /// <summary>
        /// Gets the plug in description
        /// </summary>
        public override string Description
        {
            get
            {
                return "Common styles.";
            }
        }

        /// <summary>
        /// Gets the plug in author
        /// </summary>
        public override string Author
        {
            get
            {
                return "(c)SellaNex - 2013";
            }
        }

        #endregion
    }
}
