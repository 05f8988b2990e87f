/*
 * Tracks XPS file paths together with the GUID string each one was registered with, shared through
 * the static Instance. AddPath fills the list and dictionary together, and RemovePath empties them
 * together. RemovePath raises PageRemoved only when a path was actually removed. GetXpsPathOwner
 * looks up the stored GUID for a path.
 */
using SellaNex.Notifiers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Medias.Tools
{
    public class IFWXpsStore
    {
        /// <summary>
        /// Occurs when XPS file is removed
        /// </summary>
        public event EventHandler<IFWValueChangedEventArgs> PageRemoved;

        /// <summary>
        /// Raises the <see cref="E:PageRemoved"/> event.
        /// </summary>
        /// <param name="strXpsPath">Xps file path.</param>
        public void RaisePageRemovedEvent(string strXpsPath)
        {
            if (PageRemoved != null)
            {
                // Subscribers receive null as the first value and the removed path as the second.
                PageRemoved(this, new IFWValueChangedEventArgs(null, strXpsPath));
            }
        }


        #region Fields
        
        private List<string> m_lstPaths = new List<string>();
        /// <summary>
        /// Maps each path to the GUID string passed with it in AddPath.
        /// </summary>
        private Dictionary<string, string> m_dicXpsGUIDByPath = new Dictionary<string, string>();

        #endregion

        #region Constructor
        
        public IFWXpsStore()
        {
            m_lstPaths = new List<string>();                
        }

        #endregion


        #region Public methods
        
        public void AddPath(string strXpsPath, string strXpsGUID)
        {
            // The dictionary is filled first, so a repeated or null path throws from
            // Dictionary.Add before the list is touched. This keeps any path from entering the
            // list twice.
            m_dicXpsGUIDByPath.Add(strXpsPath, strXpsGUID);
            m_lstPaths.Add(strXpsPath);
        }

        public bool ContainsPath(string strXpsPath)
        {
            return m_lstPaths.Contains(strXpsPath);
        }

        /// <summary>
        /// Removes the specified xps file path.
        /// </summary>
        /// <param name="strXpsPath">Xps file path.</param>
        /// <returns></returns>
        public bool RemovePath(string strXpsPath)
        {
            if (ContainsPath(strXpsPath))
            {
                bool bDone = m_lstPaths.Remove(strXpsPath);
                
                if (bDone)
                {
                    if (m_dicXpsGUIDByPath.ContainsKey(strXpsPath))
                    {
                        m_dicXpsGUIDByPath.Remove(strXpsPath);
                    }

                    RaisePageRemovedEvent(strXpsPath);
                }

                return bDone;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for a path never added or already removed; a null argument throws from
        /// ContainsKey.
        /// </summary>
        public string GetXpsPathOwner(string strXpsPath)
        {
            if (m_dicXpsGUIDByPath.ContainsKey(strXpsPath))
            {
                return m_dicXpsGUIDByPath[strXpsPath];
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Static singleton

        /// <summary>
        /// Instance sillelton
        /// </summary>
        public static IFWXpsStore Instance = new IFWXpsStore();

        #endregion
    }
}
