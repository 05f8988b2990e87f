using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Notifiers;

namespace SellaNex.Assets.DeepZoom.AssetViewControls.Controls.Utils
{
    /// <summary>
    /// Keeps a list of source bitmap paths alongside a map from each path to the GUID of the
    /// multiscale image it feeds. Both collections must change together, or ContainsBitmapPath and
    /// GetBitmapPathOwner will disagree.
    /// </summary>
    public class IFWBitmapToDeepZoomStore
    {
        public event EventHandler<IFWValueChangedEventArgs> DeepZoomCreated;

        public void RaiseDeepZoomCreatedEvent(string strDeepZoomPath)
        {
            // The handler is copied to a local first, so a subscriber that detaches between the
            // null check and the call cannot cause a null invocation.
            EventHandler<IFWValueChangedEventArgs> refThrowLocal = DeepZoomCreated;
            if (refThrowLocal != null)
            {
                refThrowLocal(this, new IFWValueChangedEventArgs(null, strDeepZoomPath));
            }
        }

        /// <summary>
        /// List of bitmaps path characterized by their owner (Multiscale image)
        /// </summary>
        private List<string> m_lstBitmapPaths = new List<string>();
        /// <summary>
        /// Dictionnary of Multiscale image guid by bitmap path
        /// </summary>
        private Dictionary<string, string> m_dicMultiScaleImageGUIDByBitmapPath = new Dictionary<string, string>();

        public IFWBitmapToDeepZoomStore()
        {
            m_lstBitmapPaths = new List<string>();
        }

        /// <summary>
        /// Adds a bitmap path corresponding to the datasource of a Multiscale image
        /// </summary>
        /// <param name="strBitmapPath">Uri of the bitmap as a string</param>
        /// <param name="strMultiScaleImageGUID">GUID of the multiscale image whose source is the bitmap</param>
        public void AddBitmapPath(string strBitmapPath, string strMultiScaleImageGUID)
        {
            // Dictionary.Add throws on a duplicate path. The dictionary is written before the
            // list, so a duplicate throws before the list changes and the two stay in step.
            m_dicMultiScaleImageGUIDByBitmapPath.Add(strBitmapPath, strMultiScaleImageGUID);
            m_lstBitmapPaths.Add(strBitmapPath);
        }

        /// <summary>
        /// Checks whether the list of bitmaps is containing the submitted parameter
        /// </summary>
        /// <param name="strBitmapPath">path of the bitmap as a string</param>
        /// <returns>True if the store contains the path</returns>
        public bool ContainsBitmapPath(string strBitmapPath)
        {
            return m_lstBitmapPaths.Contains(strBitmapPath);
        }

        /// <summary>
        /// Removes the bitmap path from the store
        /// </summary>
        /// <param name="strBitmapPath">Path of the bitmap to remove</param>
        /// <returns>True if the bitmap has been removed</returns>
        public bool RemoveBitmapPath(string strBitmapPath)
        {
            if (ContainsBitmapPath(strBitmapPath))
            {
                // Presence is decided by the list. The dictionary entry is then removed only if it
                // exists.
                bool isRemoved = m_lstBitmapPaths.Remove(strBitmapPath);
                if (isRemoved)
                {
                    if (m_dicMultiScaleImageGUIDByBitmapPath.ContainsKey(strBitmapPath))
                    {
                        m_dicMultiScaleImageGUIDByBitmapPath.Remove(strBitmapPath);
                    }

                    // DeepZoomCreated is raised with the removed path as its new value, and only
                    // when a path was actually removed. Callers see it once per removal.
                    RaiseDeepZoomCreatedEvent(strBitmapPath);
                }
                return isRemoved;
            }

            return false;
        }

        /// <summary>
        /// Gets the GUID of the multiscale image which is the owner of the bitmap
        /// </summary>
        /// <param name="strBitmapPath">Path of the tested bitmap</param>
        /// <returns>GUID of the Multiscale image if it exists, null otherwise</returns>
        public string GetBitmapPathOwner(string strBitmapPath)
        {
            // An unknown path yields null rather than the KeyNotFoundException the indexer would
            // throw.
            if (m_dicMultiScaleImageGUIDByBitmapPath.ContainsKey(strBitmapPath))
            {
                return m_dicMultiScaleImageGUIDByBitmapPath[strBitmapPath];
            }

            return null;
        }

        /// <summary>
        /// This is a single process-wide store that every control shares. It has no locking, so all
        /// callers are expected to use it from the same thread.
        /// </summary>
        public static IFWBitmapToDeepZoomStore Instance = new IFWBitmapToDeepZoomStore();
    }
}
