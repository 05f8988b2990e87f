using System.Linq;

namespace SellaNex.Assets.Controller3D
{
    /// <summary>
    /// Interface that declares methods that different controllers who need to access different things must implement
    /// </summary>
    public interface IIFWEntity3DProvider
    {
        /// <summary>
        /// Find and return the 3d entity reference from a name
        /// </summary>
        /// <param name="strName"> Name of the entity we want to find the reference </param>
        /// <returns> Entity's reference</returns>
        IFWControl3D FindControlFromName(string strName);
    }

}
