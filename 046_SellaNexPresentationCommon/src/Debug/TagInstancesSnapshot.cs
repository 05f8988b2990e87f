/*
 * Records which TagReferencableInstancesListener instances exist when the snapshot is built, keyed
 * by HashCode, so IsExistingItem can later tell old items from new ones. ToString labels it with
 * its creation time without zero padding, for example "[9:5:3] : 12 items".
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Common.Debug
{
    public class TagInstancesSnapshot
    {
        protected long                                          m_nItemsCount;
        protected System.DateTime                               m_timCreationTime            = System.DateTime.Now;
        protected Dictionary<String, TagReferencableInstanceInfo> m_mapHashcodeToInstanceInfos = new Dictionary<String, TagReferencableInstanceInfo>();

        public TagInstancesSnapshot()
        {
            foreach (var refItemInfo in TagReferencableInstancesListener.Instances)
            {
                // Items sharing a HashCode collapse into one entry, and the last one wins.
                m_mapHashcodeToInstanceInfos[refItemInfo.HashCode] = refItemInfo;
            }
            m_nItemsCount = m_mapHashcodeToInstanceInfos.Count();
        }

        /// <summary>
        /// Compares only by HashCode, not by object identity.
        /// </summary>
        public bool IsExistingItem(TagReferencableInstanceInfo refItemInfo)
        {
            return m_mapHashcodeToInstanceInfos.ContainsKey(refItemInfo.HashCode);
        }
        public override string ToString()
        {
            return "[" + m_timCreationTime.Hour + ":" + m_timCreationTime.Minute + ":" + m_timCreationTime.Second + "] : " + m_nItemsCount + " items";
        }
    }
}
