/*
 * View-model for a marketplace entry in the project dialogs. It extends the recent-project item
 * with free and purchased flags, a rank, dates, a watermark, market and seller names and a display
 * price. The constructor that takes a NetExperienceV4 fills these from the experience's Market
 * data, and GetValuesFromProject copies them from another item. The value-type properties share
 * one pattern: the setter ignores an equal value; otherwise it stores the value, runs a private
 * Handle hook where one exists, raises PropertyChanged and then raises a typed old/new change
 * event. The manage command is overridden to raise OpenMarketPlaceExperienceEvent with the item's
 * ExperienceID.
 */
using CyleRex;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using System;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public class MarketPlaceItem : RecentProjectItem
    {
        #region Is free

        /// <summary>
        /// Backing fields are protected, so subclasses can write them directly and bypass the
        /// notification and events.
        /// </summary>
        protected bool m_refIsFree = false;
        public virtual bool IsFree
        {
            get { return m_refIsFree; }
            set
            {
                bool refOldValue = m_refIsFree;

                // Assigning the current value is a no-op: no hook, no PropertyChanged and no
                // IsFreeChanged.
                if (refOldValue != value)
                {
                    m_refIsFree = value;

                    // Order matters to listeners. The hook runs first, then bindings are told, and
                    // only then do IsFreeChanged subscribers receive the old and new values.
                    HandleIsFreeChanged(refOldValue, m_refIsFree);
                    NotifyPropertyChanged("IsFree");
                    RaiseIsFreeChanged(refOldValue, m_refIsFree);
                }

            }
        }


        public event IFWPropertyChangedEventHandler<bool> IsFreeChanged;
        /// <summary>
        /// Nothing is raised when there are no subscribers. The event args carry the value before
        /// and after the assignment.
        /// </summary>
        protected void RaiseIsFreeChanged(bool refOldValue, bool refNewValue)
        {
            if (IsFreeChanged != null)
                IsFreeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion

        #region Is purchased

        protected bool m_refIsPurchased = false;
        public virtual bool IsPurchased
        {
            get { return m_refIsPurchased; }
            set
            {
                bool refOldValue = m_refIsPurchased;

                if (refOldValue != value)
                {
                    m_refIsPurchased = value;

                    HandleIsPurchasedChanged(refOldValue, m_refIsPurchased);
                    NotifyPropertyChanged("IsPurchased");
                    RaiseIsPurchasedChanged(refOldValue, m_refIsPurchased);
                }

            }
        }


        public event IFWPropertyChangedEventHandler<bool> IsPurchasedChanged;
        protected void RaiseIsPurchasedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsPurchasedChanged != null)
                IsPurchasedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion

        #region Rank

        protected int m_refRank = 0;
        public virtual int Rank
        {
            get { return m_refRank; }
            set
            {
                int refOldValue = m_refRank;

                // Unlike the flags, Rank has no Handle hook. An equal value still raises nothing.
                if (refOldValue != value)
                {
                    m_refRank = value;

                    NotifyPropertyChanged("Rank");
                    RaiseRankChanged(refOldValue, m_refRank);
                }

            }
        }


        public event IFWPropertyChangedEventHandler<int> RankChanged;
        protected void RaiseRankChanged(int refOldValue, int refNewValue)
        {
            if (RankChanged != null)
                RankChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }
        #endregion
        #region Creation date

        /// <summary>
        /// Starts at DateTime.MinValue, so the first assignment of any real date counts as a
        /// change.
        /// </summary>
        protected DateTime m_refCreationDate = default(DateTime);
        public virtual DateTime CreationDate
        {
            get { return m_refCreationDate; }
            set
            {
                DateTime refOldValue = m_refCreationDate;

                if (refOldValue != value)
                {
                    m_refCreationDate = value;

                    HandleCreationDateChanged(refOldValue, m_refCreationDate);
                    NotifyPropertyChanged("CreationDate");
                    RaiseCreationDateChanged(refOldValue, m_refCreationDate);
                }

            }
        }


        public event IFWPropertyChangedEventHandler<DateTime> CreationDateChanged;
        protected void RaiseCreationDateChanged(DateTime refOldValue, DateTime refNewValue)
        {
            if (CreationDateChanged != null)
                CreationDateChanged(this, new IFWPropertyChangedEventArgs<DateTime>(refOldValue, refNewValue));
        }

        private void HandleCreationDateChanged(DateTime oldValue, DateTime newValue)
        {

        }
        #endregion

        #region Last update date

        protected DateTime m_refLastUpdateDate = default(DateTime);
        public virtual DateTime LastUpdateDate
        {
            get { return m_refLastUpdateDate; }
            set
            {
                DateTime refOldValue = m_refLastUpdateDate;

                if (refOldValue != value)
                {
                    m_refLastUpdateDate = value;

                    // Keeps DisplayedLastUpdateDate in step. Every real change to LastUpdateDate
                    // recomputes the local-time copy before LastUpdateDate itself is announced.
                    HandleLastUpdateDateChanged(refOldValue, m_refLastUpdateDate);
                    NotifyPropertyChanged("LastUpdateDate");
                    RaiseLastUpdateDateChanged(refOldValue, m_refLastUpdateDate);
                }

            }
        }


        public event IFWPropertyChangedEventHandler<DateTime> LastUpdateDateChanged;
        protected void RaiseLastUpdateDateChanged(DateTime refOldValue, DateTime refNewValue)
        {
            if (LastUpdateDateChanged != null)
                LastUpdateDateChanged(this, new IFWPropertyChangedEventArgs<DateTime>(refOldValue, refNewValue));
        }

        private void HandleLastUpdateDateChanged(DateTime oldValue, DateTime newValue)
        {
            // ToLocalTime treats a value of Utc or Unspecified Kind as UTC and converts it. A
            // value already of Local Kind is returned unchanged.
            DisplayedLastUpdateDate = newValue.ToLocalTime();
        }
        #endregion

        #region Displayed Last update date

        protected DateTime m_refDisplayedLastUpdateDate = default(DateTime);
        /// <summary>
        /// Derived for display. It has no typed change event and raises PropertyChanged only when
        /// the value differs.
        /// </summary>
        public DateTime DisplayedLastUpdateDate
        {
            get { return m_refDisplayedLastUpdateDate; }
            set
            {
                if (m_refDisplayedLastUpdateDate != value)
                {
                    m_refDisplayedLastUpdateDate = value;
                    NotifyPropertyChanged("DisplayedLastUpdateDate");
                }
            }
        }

        #endregion

        #region Watermark

        /// <summary>
        /// Unlike the properties above, the string properties below store and notify on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        protected string m_refWatermark;
        public string Watermark
        {
            get { return m_refWatermark; }
            set
            {
                m_refWatermark = value;
                NotifyPropertyChanged("Watermark");
            }

        }
        #endregion

        #region Market Name

        protected string m_refMarketName;
        public string MarketName
        {
            get { return m_refMarketName; }
            set
            {
                m_refMarketName = value;
                NotifyPropertyChanged("MarketName");
            }

        }
        #endregion

        #region Seller Name

        protected string m_refSellerName;
        public string SellerName
        {
            get { return m_refSellerName; }
            set
            {
                m_refSellerName = value;
                NotifyPropertyChanged("SellerName");
            }

        }
        #endregion
        #region Price

        protected string m_refPrice;
        public string Price
        {
            get { return m_refPrice; }
            set
            {
                m_refPrice = value;
                NotifyPropertyChanged("Price");
            }

        }
        #endregion

        #region Events

        /// <summary>
        /// Listeners receive the ExperienceID as the event argument; see ExecuteManageCommand.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<String>> OpenMarketPlaceExperienceEvent;
        protected void RaiseOpenMarketPlaceExperience(String objUnused)
        {
            if (OpenMarketPlaceExperienceEvent != null)
                OpenMarketPlaceExperienceEvent(this, new IFWGenericEventArgs<String>(objUnused));
        }

        #endregion
        public MarketPlaceItem()
            : base()
        {
        }

        public MarketPlaceItem(string strExperienceID, string file, bool bIsOnline)
            : base(strExperienceID, file, bIsOnline)
        {
        }

        /// <summary>
        /// Runs after the base constructor, so the properties below are set on top of whatever the
        /// base already took from the experience.
        /// </summary>
        public MarketPlaceItem(NetExperienceV4 refExperience, bool bIsOnline)
            : base(refExperience, bIsOnline)
        {
            // Without Market data, only MarketName (copied from Name) and Rank are set. The price,
            // flags and dates keep their defaults.
            if (refExperience.Market != null)
            {
                IsFree = refExperience.Market.IsFree;
                IsPurchased = refExperience.Market.IsPurchased;
                IsPlayOnly = refExperience.Market.IsSoldAsPlayOnly;
                MarketName = refExperience.Market.Name;
                SharedDescription = refExperience.Market.Description;
                // The size is appended in readable form. For example, a Size of 1610612736 turns
                // "Demo" into "Demo (1.50GB)" in an English culture. A Size of zero or below adds
                // nothing.
                if (refExperience.Size > 0)
                    SharedDescription += " (" + ConvertBytesToFileSize(refExperience.Size) + ")";
                SellerName = refExperience.Market.SellerName;
                // Price stays null when the market price is zero or below. Otherwise the euro sign
                // goes in front, e.g. "€ 5", and the dollar sign goes after, e.g. "5 $".
                if (refExperience.Market.Price > 0)
                {
                    if (refExperience.Market.IsEuro)
                        Price = "€ " + refExperience.Market.Price;
                    else
                        Price = refExperience.Market.Price + " $";
                }
                // This is string concatenation onto the current Snapshot value; a null Snapshot
                // would become just the suffix.
                Snapshot += "&w=461";
                CreationDate = refExperience.Market.CreationDate;
                // Setting this also fills DisplayedLastUpdateDate through the change hook.
                LastUpdateDate = refExperience.Market.LastUpdateDate;
                // Watermark is left null when the experience has none.
                if(refExperience.Watermark != null)
                    Watermark = refExperience.Watermark.OriginalString;
            }
            else
            {
                MarketName = Name;
            }
            // Rank is taken in both branches.
            Rank = refExperience.Rank;
        }

        /// <summary>
        /// The command argument is ignored. The event carries the item's ExperienceID, so a
        /// subscriber can open that marketplace experience.
        /// </summary>
        protected override void ExecuteManageCommand(object objArguments)
        {
            RaiseOpenMarketPlaceExperience(this.ExperienceID);
        }

        private void HandleIsFreeChanged(bool refOldValue, bool refNewValue)
        {

        }
        private void HandleIsPurchasedChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Divides a byte count by 1024 until another division would round below 1, counting the
        /// steps to choose the unit. Math.Round uses banker's rounding, so 512 bytes (0.5 rounds to
        /// 0) stays "512bytes", while 600 bytes (0.59 rounds to 1) becomes "1KB". Negative counts,
        /// and counts needing five or more steps, give "N/A".
        /// </summary>
        private static String ConvertBytesToFileSize(long nBytes)
        {
            double dblScBytes = nBytes;
            if (nBytes < 0)
            {
                return "N/A";
            }
            else
            {
                int nIter = 0;

                while (Math.Round(dblScBytes / 1024) >= 1)
                {
                    dblScBytes = dblScBytes / 1024;
                    nIter++;
                }

                string sFinalFileSize;

                // Whole results print without decimals. Fractions are rounded to whole numbers for
                // bytes, KB and MB, and to two decimals from GB up, using the current culture's
                // number format. For example, 1536 bytes gives "2KB" and 1610612736 bytes gives
                // "1.50GB".
                if (dblScBytes % 1 == 0)
                {
                    sFinalFileSize = dblScBytes.ToString();
                }
                else if (nIter <= 2)
                {
                    sFinalFileSize = String.Format("{0:n0}", dblScBytes);
                }
                else
                {
                    sFinalFileSize = String.Format("{0:n2}", dblScBytes);
                }

                // No space separates the number from the unit, e.g. "2KB".
                switch (nIter)
                {
                    case 0:
                        return sFinalFileSize + "bytes";

                    case 1:
                        return sFinalFileSize + "KB";

                    case 2:
                        return sFinalFileSize + "MB";

                    case 3:
                        return sFinalFileSize + "GB";

                    case 4:
                        return sFinalFileSize + "TB";

                    default:
                        return "N/A";

                }
            }


        }

        /// <summary>
        /// Copies the marketplace fields from an earlier item after the base copy, but only when
        /// that item is a MarketPlaceItem. The copy goes through the setters, so change events fire
        /// only for values that differ, and LastUpdateDate also refreshes DisplayedLastUpdateDate.
        /// </summary>
        public override void GetValuesFromProject(RecentProjectItem refPreviousProject)
        {
            base.GetValuesFromProject(refPreviousProject);

            if (refPreviousProject is MarketPlaceItem)
            {
                Rank = ((refPreviousProject as MarketPlaceItem).Rank);
                IsFree = ((refPreviousProject as MarketPlaceItem).IsFree);
                IsPurchased = ((refPreviousProject as MarketPlaceItem).IsPurchased);
                CreationDate = ((refPreviousProject as MarketPlaceItem).CreationDate);
                LastUpdateDate = ((refPreviousProject as MarketPlaceItem).LastUpdateDate);
                Watermark = ((refPreviousProject as MarketPlaceItem).Watermark);
                MarketName = ((refPreviousProject as MarketPlaceItem).MarketName);
                SellerName = ((refPreviousProject as MarketPlaceItem).SellerName);
                Price = ((refPreviousProject as MarketPlaceItem).Price);
            }

        }

    }

}
