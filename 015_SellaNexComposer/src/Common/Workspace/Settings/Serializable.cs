/*
 * Holds the workspace layout and per-panel settings that are saved as XML settings.
 * WorkspaceSettings keeps four column widths and modes, plus a list of PanelSettingsItem entries;
 * each entry pairs a panel id with that panel's settings and is found by scanning the list for the
 * id. PanelItemsSettings is a change-notifying object whose setters all run one chain: a validate
 * hook, the field write, a handle hook, NotifyPropertyChanged, and then a typed event that carries
 * the old and new values. The ItemsSize handler writes LastItemsSize, so one assignment can raise
 * notifications for both properties. PanelSpecificSettingItem is a plain key and value pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using System.Configuration;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace SellaNex.Composer.Common.Workspace.Settings
{
    /// <summary>
    /// Key and value pair that the settings system stores as XML; Value is typed as object, so the
    /// type it holds is not fixed here.
    /// </summary>
    [Serializable]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class PanelSpecificSettingItem
    {
        public String Key { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Item sizes and collapse state for one panel. Only properties without XmlIgnore are saved:
    /// ItemsSize, LastItemsSize, CollapseAllCategories and CollapsedCategories. MinItemSize and
    /// MaxItemSize start at 50 and 85 in every instance, whether created in code or loaded from
    /// XML.
    /// </summary>
    [Serializable]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class PanelItemsSettings : IFWViewModel
    {
        #region ItemsSize Property

        /// <summary>
        /// A write equal to the stored value is ignored. Otherwise the value is stored,
        /// HandleItemsSizeChanged may update LastItemsSize, and only then are the ItemsSize
        /// notification and event raised, so LastItemsSize listeners hear about the change first.
        /// </summary>
        public double ItemsSize
        {
            get { return m_refItemsSize; }
            set
            {
                var refOldValue = m_refItemsSize;

                if (ValidateItemsSizeChange(refOldValue, value))
                {
                    m_refItemsSize = value;

                    HandleItemsSizeChanged(refOldValue, m_refItemsSize);
                    NotifyPropertyChanged("ItemsSize");
                    RaiseItemsSizeChanged(refOldValue, m_refItemsSize);
                }
            }
        }
        protected double m_refItemsSize;

        public event IFWPropertyChangedEventHandler<double> ItemsSizeChanged;

        protected void RaiseItemsSizeChanged(double refOldValue, double refNewValue)
        {
            if(ItemsSizeChanged != null)
            {
                ItemsSizeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Returning false cancels the whole write, so the field, handler, notification and event
        /// are all skipped. The default blocks only a write equal to the current value.
        /// </summary>
        protected virtual bool ValidateItemsSizeChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Keeps LastItemsSize as the latest size that is not one of the three special sizes. With
        /// the defaults 50, 85 and 46: setting 70 copies 70 into LastItemsSize, and a later setting
        /// of 46 or 85 leaves it at 70. ItemsSize already holds refNewValue when this runs.
        /// </summary>
        protected virtual void HandleItemsSizeChanged(double refOldValue, double refNewValue)
        {
            if (ItemsSize != MinItemSize && ItemsSize != MaxItemSize && ItemsSize != MinimizedItemSize)
            {
                LastItemsSize = ItemsSize;
            }
        }

        /// <summary>
        /// Third special size that HandleItemsSizeChanged skips, alongside MinItemSize and
        /// MaxItemSize. Because it is a constant, subclasses cannot change it.
        /// </summary>
        public const double MinimizedItemSize = 46;

        #endregion

        #region MinItemSize Property

        /// <summary>
        /// This property is not saved, so it is 50 again after loading. Changing it does not
        /// re-check ItemsSize or LastItemsSize, because its handler is empty.
        /// </summary>
        [XmlIgnore]
        public double MinItemSize
        {
            get { return m_refMinItemSize; }
            set
            {
                var refOldValue = m_refMinItemSize;

                if (ValidateMinItemSizeChange(refOldValue, value))
                {
                    m_refMinItemSize = value;

                    HandleMinItemSizeChanged(refOldValue, m_refMinItemSize);
                    NotifyPropertyChanged("MinItemSize");
                    RaiseMinItemSizeChanged(refOldValue, m_refMinItemSize);
                }
            }
        }
        protected double m_refMinItemSize = 50;

        public event IFWPropertyChangedEventHandler<double> MinItemSizeChanged;

        protected void RaiseMinItemSizeChanged(double refOldValue, double refNewValue)
        {
            if(MinItemSizeChanged != null)
            {
                MinItemSizeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateMinItemSizeChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleMinItemSizeChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region MaxItemSize Property

        /// <summary>
        /// Excluded from XML like MinItemSize, so it is 85 after loading. Changing it later does
        /// not re-check a LastItemsSize that was already stored.
        /// </summary>
        [XmlIgnore]
        public double MaxItemSize
        {
            get { return m_refMaxItemSize; }
            set
            {
                var refOldValue = m_refMaxItemSize;

                if (ValidateMaxItemSizeChange(refOldValue, value))
                {
                    m_refMaxItemSize = value;

                    HandleMaxItemSizeChanged(refOldValue, m_refMaxItemSize);
                    NotifyPropertyChanged("MaxItemSize");
                    RaiseMaxItemSizeChanged(refOldValue, m_refMaxItemSize);
                }
            }
        }
        protected double m_refMaxItemSize = 85;

        public event IFWPropertyChangedEventHandler<double> MaxItemSizeChanged;

        protected void RaiseMaxItemSizeChanged(double refOldValue, double refNewValue)
        {
            if(MaxItemSizeChanged != null)
            {
                MaxItemSizeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateMaxItemSizeChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleMaxItemSizeChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region LastItemsSize Property

        /// <summary>
        /// Saved with ItemsSize. Besides direct writes, it changes whenever ItemsSize moves to a
        /// value outside the three special sizes. Writing its current value raises nothing.
        /// </summary>
        public double LastItemsSize
        {
            get { return m_refLastItemsSize; }
            set
            {
                var refOldValue = m_refLastItemsSize;

                if (ValidateLastItemsSizeChange(refOldValue, value))
                {
                    m_refLastItemsSize = value;

                    HandleLastItemsSizeChanged(refOldValue, m_refLastItemsSize);
                    NotifyPropertyChanged("LastItemsSize");
                    RaiseLastItemsSizeChanged(refOldValue, m_refLastItemsSize);
                }
            }
        }
        protected double m_refLastItemsSize;

        public event IFWPropertyChangedEventHandler<double> LastItemsSizeChanged;

        protected void RaiseLastItemsSizeChanged(double refOldValue, double refNewValue)
        {
            if(LastItemsSizeChanged != null)
            {
                LastItemsSizeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateLastItemsSizeChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleLastItemsSizeChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region CollapseAllCategories Property

        /// <summary>
        /// A single flag stored apart from CollapsedCategories; nothing in this class keeps the two
        /// in step.
        /// </summary>
        public bool CollapseAllCategories
        {
            get { return m_refCollapseAllCategories; }
            set
            {
                var refOldValue = m_refCollapseAllCategories;

                if (ValidateCollapseAllCategoriesChange(refOldValue, value))
                {
                    m_refCollapseAllCategories = value;

                    HandleCollapseAllCategoriesChanged(refOldValue, m_refCollapseAllCategories);
                    NotifyPropertyChanged("CollapseAllCategories");
                    RaiseCollapseAllCategoriesChanged(refOldValue, m_refCollapseAllCategories);
                }
            }
        }
        protected bool m_refCollapseAllCategories;

        public event IFWPropertyChangedEventHandler<bool> CollapseAllCategoriesChanged;

        protected void RaiseCollapseAllCategoriesChanged(bool refOldValue, bool refNewValue)
        {
            if(CollapseAllCategoriesChanged != null)
            {
                CollapseAllCategoriesChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCollapseAllCategoriesChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCollapseAllCategoriesChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region CollapsedCategories Property

        /// <summary>
        /// The validate hook compares list references. Calling Add or Remove on the current list
        /// therefore fires no notification or event, while assigning a new list fires both, even if
        /// its contents are the same. A null assignment is accepted and stored.
        /// </summary>
        public List<String> CollapsedCategories
        {
            get { return m_refCollapsedCategories; }
            set
            {
                var refOldValue = m_refCollapsedCategories;

                if (ValidateCollapsedCategoriesChange(refOldValue, value))
                {
                    m_refCollapsedCategories = value;

                    HandleCollapsedCategoriesChanged(refOldValue, m_refCollapsedCategories);
                    NotifyPropertyChanged("CollapsedCategories");
                    RaiseCollapsedCategoriesChanged(refOldValue, m_refCollapsedCategories);
                }
            }
        }
        /// <summary>
        /// Starts as an empty list, so a new instance returns an empty list instead of null.
        /// </summary>
        protected List<String> m_refCollapsedCategories = new List<string>();

        public event IFWPropertyChangedEventHandler<List<String>> CollapsedCategoriesChanged;

        protected void RaiseCollapsedCategoriesChanged(List<String> refOldValue, List<String> refNewValue)
        {
            if(CollapsedCategoriesChanged != null)
            {
                CollapsedCategoriesChanged(this, new IFWPropertyChangedEventArgs<List<String>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCollapsedCategoriesChange(List<String> refOldValue, List<String> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCollapsedCategoriesChanged(List<String> refOldValue, List<String> refNewValue)
        {
        }

        #endregion
    }

    /// <summary>
    /// One entry of WorkspaceSettings.PanelsSettings. Lookups match PanelId with the string ==
    /// operator, an exact, case-sensitive comparison.
    /// </summary>
    [Serializable]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public sealed class PanelSettingsItem
    {
        public String PanelId { get; set; }
        public PanelSettings Settings { get; set; }
    }

    [Serializable]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public sealed class WorkspaceSettings
    {
        /// <summary>
        /// The constructor copies this into PreviousVersion. It does not set Version, which stays 0
        /// unless a value is read from XML or assigned.
        /// </summary>
        public const Int32 CurrentVersion = 1;

        /// <summary>
        /// The constructor copies these defaults into the instance; values read from XML replace
        /// them after construction.
        /// </summary>
        public const Int32 DefaultFirstColumnWidth = 236;
        public const Int32 DefaultSecondColumnWidth = 220;
        public const Int32 DefaultThirdColumnWidth = 220;
        public const Int32 DefaultFourthColumnWidth = 220;

        public const WorkspaceColumnMode DefaultFirstColumnMode = WorkspaceColumnMode.Tabbed;
        public const WorkspaceColumnMode DefaultSecondColumnMode = WorkspaceColumnMode.Splitted;
        public const WorkspaceColumnMode DefaultThirdColumnMode = WorkspaceColumnMode.Splitted;
        public const WorkspaceColumnMode DefaultFourthColumnMode = WorkspaceColumnMode.Tabbed;

        /// <summary>
        /// Not saved, so every instance starts with CurrentVersion here.
        /// </summary>
        [XmlIgnore]
        public Int32 PreviousVersion { get; set; }

        public Int32 Version { get; set; }

        public Int32 FirstColumnWidth { get; set; }
        public Int32 SecondColumnWidth { get; set; }
        public Int32 ThirdColumnWidth { get; set; }
        public Int32 FourthColumnWidth { get; set; }

        public WorkspaceColumnMode FirstColumnMode { get; set; }
        public WorkspaceColumnMode SecondColumnMode { get; set; }
        public WorkspaceColumnMode ThirdColumnMode { get; set; }
        public WorkspaceColumnMode FourthColumnMode { get; set; }

        /// <summary>
        /// The indexer and TryGetValue search this list one entry at a time. If two entries share
        /// an id, the first one is used for both reads and writes.
        /// </summary>
        public List<PanelSettingsItem> PanelsSettings { get; set; }

        public WorkspaceSettings()
        {
            PreviousVersion = CurrentVersion;

            FirstColumnWidth = DefaultFirstColumnWidth;
            SecondColumnWidth = DefaultSecondColumnWidth;
            ThirdColumnWidth = DefaultThirdColumnWidth;
            FourthColumnWidth = DefaultFourthColumnWidth;

            FirstColumnMode = DefaultFirstColumnMode;
            SecondColumnMode = DefaultSecondColumnMode;
            ThirdColumnMode = DefaultThirdColumnMode;
            FourthColumnMode = DefaultFourthColumnMode;

            PanelsSettings = new List<PanelSettingsItem>();
        }

        /// <summary>
        /// Reading an unknown id returns null, and so does reading a known id whose Settings is
        /// null. Writing an unknown id appends a new entry, and writing a known id replaces that
        /// entry's Settings. Assigning null keeps the entry with null Settings instead of removing
        /// it.
        /// </summary>
        public PanelSettings this[string panelId]
        {
            get
            {
                var item = PanelsSettings.FirstOrDefault(panelItem => panelItem.PanelId == panelId);

                if (item != null)
                    return item.Settings;

                return null;
            }
            set
            {
                var item = PanelsSettings.FirstOrDefault(panelItem => panelItem.PanelId == panelId);

                if (item == null)
                {
                    item = new PanelSettingsItem();
                    item.PanelId = panelId;
                    PanelsSettings.Add(item);
                }

                item.Settings = value;
            }
        }

        /// <summary>
        /// Allows to retrieve the settings associated to a panel. Return true if the panel settings are found. 
        /// Return false if not.
        /// </summary>
        public bool TryGetValue(string panelId, out PanelSettings settings)
        {
            settings = null;

            var item = PanelsSettings.FirstOrDefault(panelItem => panelItem.PanelId == panelId);

            // Any entry whose id matches returns true, even one whose Settings is null, so a true
            // result does not promise non-null settings.
            if (item != null)
            {
                settings = item.Settings;
                return true;
            }

            return false;
        }
    }
}
