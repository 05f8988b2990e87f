/*
 * Keeps an in-memory map from each parent visual to its temporary child visuals. Adding appends to
 * the parent's list and flags the child as temporary. Removal scans every parent's list and drops
 * any parent whose list ends up empty, so through these methods a parent stays keyed only while it
 * has children. GetTemporaryVisuals hands out the stored list itself, so a caller's changes to it
 * change the map.
 */
using System.Collections.Generic;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Services.TemporaryVisuals
{
    public class IFWTemporaryVisualsMappingService : IIFWTemporaryVisualsMappingService
    {
        private readonly Dictionary<IFWVisualVM, List<IFWVisualVM>> m_dicTemporaryVisualsByParentVisual;

        public IFWTemporaryVisualsMappingService()
        {
            m_dicTemporaryVisualsByParentVisual = new Dictionary<IFWVisualVM, List<IFWVisualVM>>();
        }

        #region Methods

        #region API

        public List<IFWVisualVM> GetTemporaryVisuals(IFWVisualVM refParentVisualVM)
        {
            List<IFWVisualVM> lstInfos;
            // An unknown parent gives null, not an empty list.
            return m_dicTemporaryVisualsByParentVisual.TryGetValue(refParentVisualVM, out lstInfos) ? lstInfos : null;
        }

        public void AddTemporaryVisual(IFWVisualVM refParentVisualVM, IFWVisualVM refTemporaryVisualVM)
        {
            // Duplicates are not checked, so adding the same child twice stores it twice.
            List<IFWVisualVM> lstInfos = GetTemporaryVisuals(refParentVisualVM) ?? new List<IFWVisualVM>();
            lstInfos.Add(refTemporaryVisualVM);
            refTemporaryVisualVM.IsTemporary = true;
            m_dicTemporaryVisualsByParentVisual[refParentVisualVM] = lstInfos;
        }

        /// <summary>
        /// A child may sit under several parents, and one occurrence is removed from each list.
        /// Emptied parents are collected first and removed after the loop, because the dictionary
        /// cannot change while it is being enumerated. IsTemporary is not reset here.
        /// </summary>
        public void RemoveTemporaryVisual(IFWVisualVM refTemporaryVisualVM)
        {
            List<IFWVisualVM> lstParentsVisualsToRemove = new List<IFWVisualVM>();

            foreach (KeyValuePair<IFWVisualVM, List<IFWVisualVM>> oKeyVal in m_dicTemporaryVisualsByParentVisual)
            {
                IFWVisualVM refParentVisualVM = oKeyVal.Key;
                List<IFWVisualVM> lstTempViuals = oKeyVal.Value;
                if (lstTempViuals.Contains(refTemporaryVisualVM))
                {
                    lstTempViuals.Remove(refTemporaryVisualVM);
                }

                if (lstTempViuals.Count == 0)
                {
                    lstParentsVisualsToRemove.Add(refParentVisualVM);
                }
            }

            foreach (IFWVisualVM refParentVisualVM in lstParentsVisualsToRemove)
            {
                m_dicTemporaryVisualsByParentVisual.Remove(refParentVisualVM);
            }
        }

        public void UnreferenceParentVisual(IFWVisualVM refParentVisualVM)
        {
            List<IFWVisualVM> lstInfos = GetTemporaryVisuals(refParentVisualVM);
            if (lstInfos != null)
            {
                // Clearing before removal also empties the list for any caller still holding it
                // from GetTemporaryVisuals.
                lstInfos.Clear();
                m_dicTemporaryVisualsByParentVisual.Remove(refParentVisualVM);
            }
        }
        #endregion

        #endregion
    }
}
