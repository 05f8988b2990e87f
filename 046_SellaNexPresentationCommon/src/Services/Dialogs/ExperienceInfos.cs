/*
 * Serializable records that describe an experience, whether a user's own, a shared one or a market
 * listing, plus list types that store them per user as XML settings. ExperienceInfos holds the
 * fields. One constructor fills the ordinary fields and marks the record as non-market; the other
 * also fills the market fields and marks it as a market record. ExperienceInfosDictionary keeps
 * ExperienceInfosDictionaryItem pairs of user id and ExperienceInfosCollection and finds them by a
 * linear search on UserId.
 */
namespace SellaNex.Presentation.Common.Services.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using SellaNex.MVVM.ViewModel;

    /// <summary>
    /// Marked serializable so instances can be stored through the settings lists below; the
    /// parameterless constructor lets serializers create it.
    /// </summary>
    [Serializable]
    public class ExperienceInfos
    {
        public string ExperienceID { get; set; }
        public string ExperiencePath { get; set; }
        public DateTime LastOpened { get; set; }
        public ExperienceType ExperienceState { get; set; }
        public AccessRights AccessType { get; set; }
        public bool HasToken { get; set; }

        /// <summary>
        /// Defaults to true, so a record built through the parameterless constructor counts as
        /// owned until a stored value overwrites it.
        /// </summary>
        protected bool m_refIsOwner = true;
        public bool IsOwner
        {
            get { return m_refIsOwner; }
            set
            { 
                // Writes only when the value differs; no change notification is raised either way.
                if(m_refIsOwner != value)
                    m_refIsOwner = value;
            }
        }

        public SharedWithRights SharedWithOthers { get; set; }
        public string SharedByName { get; set; }
        public string SharedByDescription { get; set; }
        public DateTime LastModificationDate { get; set; }
        public string LockedByName { get; set; }
        public ExperienceStatusType ExperienceStatus { get; set; }
        public bool IsCreateMyXP { get; set; }
        public bool IsMarketExperience { get; set; }
        public bool IsMarketFree { get; set; }
        public bool IsMarketPurchased { get; set; }
        public int MarketRank { get; set; }
        public DateTime MarketCreationDate { get; set; }
        public DateTime MarketLastUpdateDate { get; set; }
        public string MarketWatermark { get; set; }
        public string MarketName { get; set; }
        public string MarketSellerName { get; set; }
        public string MarketPrice { get; set; }

        public string Platform { get; set; }

        /// <summary>
        /// Needed for serialization; it leaves every property at its default except IsOwner, which
        /// starts as true.
        /// </summary>
        public ExperienceInfos()
        {
        }

        /// <summary>
        /// Builds a non-market record: IsMarketExperience is set to false, and the market fields
        /// keep their defaults, such as 0 for MarketRank and null for MarketName.
        /// </summary>
        public ExperienceInfos(
            string strID, 
            string strPath, 
            DateTime refLastOpened, 
            ExperienceType refExperienceState,
            AccessRights refAccessType,
            bool bHasToken,
            bool bIsOwner,
            SharedWithRights refSharedWithOthers,
            string strSharedByName,
            string strSharedByDescription, 
            DateTime refLastModificationDate,
            string strLockedByName,
            ExperienceStatusType refExperienceStatus,
            bool bIsCreateMyXP,
            string strPlatform)
        {
            this.ExperienceID = strID;
            this.ExperiencePath = strPath;
            this.LastOpened = refLastOpened;
            this.ExperienceState = refExperienceState;
            this.AccessType = refAccessType;
            this.HasToken = bHasToken;
            this.IsOwner = bIsOwner;
            this.SharedWithOthers = refSharedWithOthers;
            this.SharedByName = strSharedByName;
            this.SharedByDescription = strSharedByDescription;
            this.LastModificationDate = refLastModificationDate;
            this.LockedByName = strLockedByName;
            this.ExperienceStatus = refExperienceStatus;
            this.IsCreateMyXP = bIsCreateMyXP;
            this.IsMarketExperience = false;
            this.Platform = strPlatform;
        }

		/// <summary>
		/// Builds a market record with every field of the first constructor plus the market data,
		/// and sets IsMarketExperience to true.
		/// </summary>
		public ExperienceInfos(
			string strID, 
			string strPath,
			DateTime refLastOpened,
			ExperienceType refExperienceState,
			AccessRights refAccessType,
			bool bHasToken,
			bool bIsOwner,
			SharedWithRights refSharedWithOthers,
			string strSharedByName,
			string strSharedByDescription,
            DateTime refLastModificationDate,
            string strLockedByName,
            ExperienceStatusType refExperienceStatus,
            bool bIsCreateMyXP,
            string strPlatform,
            bool bIsFree,
            bool bIsPurchased,
            int nRank,
            DateTime refMarketCreationDate,
            DateTime refMarketLastUpdateDate,
			string refMarketWatermark,
			string refMarketName,
			string strMarketSellerName,
			string strMarketPrice)
		{
			this.ExperienceID = strID;
			this.ExperiencePath = strPath;
			this.LastOpened = refLastOpened;
			this.ExperienceState = refExperienceState;
			this.AccessType = refAccessType;
			this.HasToken = bHasToken;
			this.IsOwner = bIsOwner;
			this.SharedWithOthers = refSharedWithOthers;
			this.SharedByName = strSharedByName;
			this.SharedByDescription = strSharedByDescription;
            this.LastModificationDate = refLastModificationDate;
            this.LockedByName = strLockedByName;
            this.ExperienceStatus = refExperienceStatus;
            this.IsCreateMyXP = bIsCreateMyXP;
            this.Platform = strPlatform;
            this.IsMarketExperience = true;
            this.IsMarketFree = bIsFree;
            this.IsMarketPurchased = bIsPurchased;
            this.MarketRank = nRank;
            this.MarketCreationDate = refMarketCreationDate;
            this.MarketLastUpdateDate = refMarketLastUpdateDate;
            this.MarketWatermark = refMarketWatermark;
			this.MarketName = refMarketName;
			this.MarketSellerName = strMarketSellerName;
			this.MarketPrice = strMarketPrice;
		}
    }

    /// <summary>
    /// A named list type marked SettingsSerializeAs.Xml, so a settings property of this type is
    /// stored as XML.
    /// </summary>
    [Serializable]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public sealed class ExperienceInfosCollection : List<ExperienceInfos>
    {
        public ExperienceInfosCollection() { }
    }

    /// <summary>
    /// Works as a map from user id to collection while staying a List, which XML serialization can
    /// write, unlike IDictionary types. Each lookup is a linear scan, and if two items share a user
    /// id only the first is found.
    /// </summary>
    [Serializable]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public sealed class ExperienceInfosDictionary : List<ExperienceInfosDictionaryItem>
    {
        public ExperienceInfosDictionary() { }

        public ExperienceInfosCollection this[string userId]
        {
            get
            {
                // An unknown user id gives null rather than an exception.
                ExperienceInfosDictionaryItem search = this.FirstOrDefault(item => item.UserId == userId);

                if (search != null) return search.ExperienceInfosCollection;
                else return null;
            }
            set
            {
                // Setting a value for a new user id appends a new item; for a known id it replaces
                // that item's collection, so ids stay unique as long as items are added only
                // through this setter. Assigning null stores null.
                ExperienceInfosDictionaryItem search = this.FirstOrDefault(item => item.UserId == userId);

                if (search == null)
                {
                    search = new ExperienceInfosDictionaryItem();
                    search.UserId = userId;
                    Add(search);
                }

                search.ExperienceInfosCollection = value;
            }
        }

        /// <summary>
        /// Returns true whenever an item for the user exists, even if its stored collection is
        /// null; otherwise the out value is null and the result is false.
        /// </summary>
        public bool TryGetValue(string userId, out ExperienceInfosCollection collection)
        {
            collection = null;
            ExperienceInfosDictionaryItem search = this.FirstOrDefault(item => item.UserId == userId);

            if (search != null)
            {
                collection = search.ExperienceInfosCollection;
                return true;
            }

            return false;
        }
    }
    
    [Serializable]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public sealed class ExperienceInfosDictionaryItem
    {
        public string UserId { get; set; }
        public ExperienceInfosCollection ExperienceInfosCollection { get; set; }

        public ExperienceInfosDictionaryItem() { }
    }
}
