using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.DomainComponents;

namespace SellaNex.Assets.ExternalAssets.Export
{
    /// <summary>
    /// One entry of an export selection: the exported data and the exportable elements on screen
    /// that show it (its sources).
    /// </summary>
    public abstract class IFWAbstractExportedData : IFWDomainComponentVM
    {
        private readonly List<IIFWExportable> m_lstSources = new List<IIFWExportable>();

        /// <summary>
        /// The data as the sources give it in this entry's format.
        /// </summary>
        public object Data { get; set; }

        public IFWExportFormat Format
        {
            get { return GetExportFormat(GetType()); }
        }

        /// <summary>
        /// The format in which entries of a given type hold their data: exported URIs hold a Uri,
        /// other entries a dictionary of named values.
        /// </summary>
        public static IFWExportFormat GetExportFormat(Type typExportedDataType)
        {
            return typeof(IFWExportedUri).IsAssignableFrom(typExportedDataType) ? IFWExportFormat.Uri : IFWExportFormat.Dictionary;
        }

        public bool IsSource(IIFWExportable refExportable)
        {
            lock (m_lstSources)
            {
                return m_lstSources.Contains(refExportable);
            }
        }

        public void AddSource(IIFWExportable refExportable)
        {
            lock (m_lstSources)
            {
                if (refExportable != null && !m_lstSources.Contains(refExportable))
                {
                    m_lstSources.Add(refExportable);
                }
            }
        }

        public void RemoveSource(IIFWExportable refExportable)
        {
            lock (m_lstSources)
            {
                m_lstSources.Remove(refExportable);
            }
        }

        public IEnumerable<IIFWExportable> GetSources()
        {
            lock (m_lstSources)
            {
                return m_lstSources.ToList();
            }
        }
    }
}
