/*
 * Keeps a list of page info file paths, shared through the static Instance. PageRemoved tells
 * subscribers whenever RemovePath actually takes a path out. AddPath accepts duplicates, so each
 * RemovePath call drops only one occurrence.
 */
using SellaNex.Notifiers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Medias.Tools
{
    internal class IFWPageStore
    {
        /// <summary>
        /// Occurs when PDF pageinfo file is removed
        /// </summary>
        public event EventHandler<IFWValueChangedEventArgs> PageRemoved;

        /// <summary>
        /// Raises the <see cref="E:PageRemoved"/> event.
        /// </summary>
        /// <param name="strPageInfoPath">Page info file path.</param>
        public void RaisePageRemovedEvent(string strPageInfoPath)
        {
            // With no subscribers the event is skipped; subscribers get null as the first value
            // and the removed path as the second.
            if (PageRemoved != null)
            {
                PageRemoved(this, new IFWValueChangedEventArgs(null, strPageInfoPath));
            }
        }


        #region Fields
        
        /// <summary>
        /// Paths are kept exactly as added, including repeats and null; nothing here sorts or
        /// deduplicates them.
        /// </summary>
        private List<string> m_lstPaths = new List<string>();

        #endregion

        #region Constructor
        
        public IFWPageStore()
        {
            m_lstPaths = new List<string>();                
        }

        #endregion


        #region Public methods
        
        public void AddPath(string strPageInfoPath)
        {
            m_lstPaths.Add(strPageInfoPath);
        }

        public bool ContainsPath(string strPageInfoPath)
        {
            return m_lstPaths.Contains(strPageInfoPath);
        }

        /// <summary>
        /// Removes the specified string page info path.
        /// </summary>
        /// <param name="strPageInfoPath">String page info path.</param>
        /// <returns></returns>
        public bool RemovePath(string strPageInfoPath)
        {
            if (ContainsPath(strPageInfoPath))
            {
                // List.Remove drops only the first match. After AddPath twice with the same path,
                // one RemovePath returns true and ContainsPath still returns true.
                bool bDone = m_lstPaths.Remove(strPageInfoPath);
                
                if (bDone)
                {
                    RaisePageRemovedEvent(strPageInfoPath);
                }

                return bDone;
            }
            else
            {
                return false;
            }
        }

        #endregion


        #region Static singleton

        /// <summary>
        /// Instance sillelton
        /// </summary>
        public static IFWPageStore Instance = new IFWPageStore();

        #endregion
    }
}
