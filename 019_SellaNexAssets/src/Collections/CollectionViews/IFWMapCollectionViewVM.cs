/*
 * A view model for a map collection view that holds the map provider, tile cache type, file-cache
 * flag, API key, display mode, language and pan/zoom permissions. Each of these property setters
 * runs the same sequence: capture the old value, ask a virtual Validate method (by default it
 * rejects a value equal to the current one), store the value, call a virtual Handle hook, send
 * NotifyPropertyChanged, then raise a change notification carrying the old and new values. For
 * most properties that notification is a plain delegate event, but display-mode changes go out as
 * a cascading tree event through the tree-event table. The file-cache flag's hook sets CacheType,
 * so one assignment can produce two rounds of notifications. SetDisplayMode assigns through the
 * DisplayMode setter, so callers of the method get the same validation and notifications.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Maps.Common;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Maps.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Collection view displaying a map.
    /// </summary>
    [IFWCollectionViewDefinition(Name = "Map", ContainerFamilyType = typeof(IIFWMapContainerFamily))]
    [IFWComposer(DisplayedName = "Map", IsBrowsable = true)]
    public class IFWMapCollectionViewVM : IFWAbstractMapCollectionViewVM
    {
        /// <summary>
        /// Dictionary of language associated to their culture code
        /// </summary>
        public static readonly Dictionary<IFWMapLanguage, string> LanguageAssociations = new Dictionary<IFWMapLanguage, string>()
        {
            {IFWMapLanguage.English, "en-US"},
            {IFWMapLanguage.French, "fr-FR"},
            {IFWMapLanguage.German, "de-de"},
            {IFWMapLanguage.Italian, "it-it"},
            {IFWMapLanguage.Spanish, "es-ES"},
            {IFWMapLanguage.Dutch, "nl-BE"}
        }; 

        #region Properties
        /// <summary>
        /// Service used to display the map
        /// </summary>
        protected IFWMapProvider m_refMapProvider;

        /// <summary>
        /// Service used to display the map
        /// </summary>
        [IFWComposer(Description = "Indicates map provider", DisplayedName = "Map provider", Category = "Appearance", SubCategory = "Map provider", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public IFWMapProvider MapProvider
		{
			get
			{
				return m_refMapProvider;
			}
			set
			{
				// The old value is captured before the field is overwritten so the hook, the
				// property notification and the typed event can all report both the previous and
				// the new provider.
				IFWMapProvider refOldValue = m_refMapProvider;

				// By default the change is rejected when the requested provider compares equal to
				// the current one with !=. Reassigning the same provider then leaves the field
				// untouched and fires no hook, notification or event; overrides may reject further
				// values.
				if (this.ValidateMapProviderChange(refOldValue, value))
				{
					m_refMapProvider = value;
					// The hook runs after the field is updated but before any listener hears of
					// it, so an override reads the new value from the field, and any cascading
					// assignments it makes are announced before this property's own notification.
					HandleMapProviderChanged(refOldValue, m_refMapProvider);
					NotifyPropertyChanged("MapProvider");
					// Binding notification goes first and the typed event second, so event
					// subscribers that read other bound state see it after bindings have been
					// told.
					RaiseMapProviderChanged(refOldValue, m_refMapProvider);
				}
			}
		}
        public event IFWPropertyChangedEventHandler<IFWMapProvider> MapProviderChanged;
        protected void RaiseMapProviderChanged(IFWMapProvider refOldValue, IFWMapProvider refNewValue)
        {
            // With no subscribers the delegate is null, so no event arguments are built and
            // nothing is raised.
            if (MapProviderChanged != null)
            {
                MapProviderChanged(this, new IFWPropertyChangedEventArgs<IFWMapProvider>(refOldValue, refNewValue));
            }
        }
		/// <summary>
		/// Overriding this is how a subclass refuses a provider. Returning true for an equal value
		/// would make redundant assignments fire the full notification sequence.
		/// </summary>
		protected virtual bool ValidateMapProviderChange(IFWMapProvider refOldValue, IFWMapProvider refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		/// <summary>
		/// Empty by default; it is called only for accepted changes and before notifications go
		/// out.
		/// </summary>
		protected virtual void HandleMapProviderChanged(IFWMapProvider refOldValue, IFWMapProvider refNewValue)
		{
		}



        /// <summary>
        /// Indicates the type of cache to use
        /// </summary>
        protected IFWTileCacheType m_refCacheType;

        /// <summary>
        /// Indicates the type of cache to use
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates type of cache used for the map", DisplayedName = "Cache map", Category = "Behavior", SubCategory = "Map", IsBrowsable = false)]
        public IFWTileCacheType CacheType
        {
            get
            {
                return m_refCacheType;
            }
            set
            {
                IFWTileCacheType refOldValue = m_refCacheType;

                // Same gate as the provider: setting the cache type it already has is a no-op.
                if (this.ValidateCacheTypeChange(refOldValue, value))
                {
                    m_refCacheType = value;
                    // This also runs when IsFileCacheEnabled drives the change through its own
                    // hook, so an override here sees those derived changes too.
                    HandleCacheTypeChanged(refOldValue, m_refCacheType);
                    NotifyPropertyChanged("CacheType");
                    RaiseCacheTypeChanged(refOldValue, m_refCacheType);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWTileCacheType> CacheTypeChanged;
        protected void RaiseCacheTypeChanged(IFWTileCacheType refOldValue, IFWTileCacheType refNewValue)
        {
            if (CacheTypeChanged != null)
            {
                CacheTypeChanged(this, new IFWPropertyChangedEventArgs<IFWTileCacheType>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateCacheTypeChange(IFWTileCacheType refOldValue, IFWTileCacheType refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleCacheTypeChanged(IFWTileCacheType refOldValue, IFWTileCacheType refNewValue)
        {
        }



        /// <summary>
        /// Nothing runs beyond the base constructor; fields keep their initializers. Display mode
        /// starts as Hybrid, pan and zoom start allowed, and the API key starts empty, while
        /// provider, cache type and language start at their type defaults.
        /// </summary>
        public IFWMapCollectionViewVM()
            : base()
        {
        }

        /// <summary>
        /// Indicates if we cache the map as image on local disk
        /// </summary>
        protected bool m_refIsFileCacheEnabled;

        /// <summary>
        /// Indicates if we cache the map as image on local disk
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if map tiles are stored on local drive.", DisplayedName = "Cache map when manipulated", Category = "Behavior", SubCategory = "Map", IsBrowsable = true)]
        public bool IsFileCacheEnabled
        {
            get
            {
                return m_refIsFileCacheEnabled;
            }
            set
            {
                bool refOldValue = m_refIsFileCacheEnabled;

                // Setting the flag to its current value is ignored, so the CacheType cascade below
                // happens only on a real transition.
                if (this.ValidateIsFileCacheEnabledChange(refOldValue, value))
                {
                    m_refIsFileCacheEnabled = value;
                    // Example, flag false to true: the field becomes true, this hook sets
                    // CacheType to File, which raises CacheType's notification and event, and only
                    // then is IsFileCacheEnabled announced. CacheType listeners therefore hear
                    // first.
                    HandleIsFileCacheEnabledChanged(refOldValue, m_refIsFileCacheEnabled);
                    NotifyPropertyChanged("IsFileCacheEnabled");
                    RaiseIsFileCacheEnabledChanged(refOldValue, m_refIsFileCacheEnabled);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsFileCacheEnabledChanged;
        protected void RaiseIsFileCacheEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsFileCacheEnabledChanged != null)
            {
                IsFileCacheEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateIsFileCacheEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// The mapping is one-way: setting CacheType directly does not update this flag, so the two
        /// can disagree.
        /// </summary>
        protected virtual void HandleIsFileCacheEnabledChanged(bool refOldValue, bool refNewValue)
        {
            // true selects File and false selects Memory. If the flag is never changed from its
            // initial false, this line never runs and CacheType keeps its initial value rather
            // than Memory.
            CacheType = refNewValue ? IFWTileCacheType.File : IFWTileCacheType.Memory;
        }

        /// <summary>
        /// Key used for Bing Maps API
        /// </summary>
        protected string m_refMapsAPIKey = String.Empty;

        /// <summary>
        /// Key used for Bing Maps API
        /// </summary>
        [IFWComposer(DisplayedName = "Bing Maps key", IsBrowsable = true, Category = "Appearance", SubCategory = "Bing Maps")]
    	[IFWViewModelInterfaceProperty]
     	public string MapsAPIKey
		{
			get
			{
				return m_refMapsAPIKey;
			}
			set
			{
				string refOldValue = m_refMapsAPIKey;

				// C# string != compares text, so assigning an equal string from a different
				// instance is ignored. null and String.Empty count as different, so switching
				// between them passes.
				if (this.ValidateMapsAPIKeyChange(refOldValue, value))
				{
					m_refMapsAPIKey = value;
					HandleMapsAPIKeyChanged(refOldValue, m_refMapsAPIKey);
					NotifyPropertyChanged("MapsAPIKey");
					RaiseMapsAPIKeyChanged(refOldValue, m_refMapsAPIKey);
				}
			}
		}
        public event IFWPropertyChangedEventHandler<string> MapsAPIKeyChanged;
        protected void RaiseMapsAPIKeyChanged(string refOldValue, string refNewValue)
        {
            if (MapsAPIKeyChanged != null)
            {
                MapsAPIKeyChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
		/// <summary>
		/// Empty by default; the key is only stored and announced here, and nothing in this class
		/// reads it.
		/// </summary>
		protected virtual void HandleMapsAPIKeyChanged(string refOldValue, string refNewValue)
		{
		}
		protected virtual bool ValidateMapsAPIKeyChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

       
		/// <summary>
		/// Display mode of the map
		/// </summary>
		protected IFWMapDisplayMode m_refDisplayMode = IFWMapDisplayMode.Hybrid;

		/// <summary>
		/// Display mode of the map
		/// </summary>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Display mode", IsBrowsable = true, Category = "Appearance", SubCategory = "Map provider")]
		public IFWMapDisplayMode DisplayMode
		{
			get
			{
				return m_refDisplayMode;
			}
			set
			{
				IFWMapDisplayMode refOldValue = m_refDisplayMode;

				// Enum values compare by value, so setting the current mode again (including
				// through SetDisplayMode) is ignored.
				if (this.ValidateDisplayModeChange(refOldValue, value))
				{
					m_refDisplayMode = value;
					HandleDisplayModeChanged(refOldValue, m_refDisplayMode);
					NotifyPropertyChanged("DisplayMode");
					// This is not a delegate event like the other properties; it builds tree event
					// arguments and passes them to RaiseEvent. Delivery to handlers registered
					// through DisplayModeChanged depends on that mechanism and the cascading
					// routing mode declared on the event.
					RaiseDisplayModeChanged(refOldValue, m_refDisplayMode);
				}
			}
		}
		/// <summary>
		/// Runs before bindings and tree-event handlers are told, with the field already holding
		/// the new mode.
		/// </summary>
		protected virtual void HandleDisplayModeChanged(IFWMapDisplayMode refOldValue, IFWMapDisplayMode refNewValue)
		{
		}
		protected virtual bool ValidateDisplayModeChange(IFWMapDisplayMode refOldValue, IFWMapDisplayMode refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}




		/// <summary>
		/// Language to use in the maps
		/// </summary>
		protected IFWMapLanguage m_refLanguage;

		/// <summary>
		/// Language to use in the maps
		/// </summary>
        [IFWComposer(Description = "Indicates the language of the map", DisplayedName = "Language", Category = "Appearance", SubCategory = "Bing Maps", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public IFWMapLanguage Language
		{
			get
			{
				return m_refLanguage;
			}
			set
			{
				IFWMapLanguage refOldValue = m_refLanguage;

				// A language that differs from the current one is accepted even if
				// LanguageAssociations has no culture code for it; this setter never consults that
				// table.
				if (this.ValidateLanguageChange(refOldValue, value))
				{
					m_refLanguage = value;
					HandleLanguageChanged(refOldValue, m_refLanguage);
					NotifyPropertyChanged("Language");
					RaiseLanguageChanged(refOldValue, m_refLanguage);
				}
			}
		}
        public event IFWPropertyChangedEventHandler<IFWMapLanguage> LanguageChanged;
        protected void RaiseLanguageChanged(IFWMapLanguage refOldValue, IFWMapLanguage refNewValue)
        {
            if (LanguageChanged != null)
            {
                LanguageChanged(this, new IFWPropertyChangedEventArgs<IFWMapLanguage>(refOldValue, refNewValue));
            }
        }
		protected virtual bool ValidateLanguageChange(IFWMapLanguage refOldValue, IFWMapLanguage refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		/// <summary>
		/// Empty by default; an override is the place to react to a new language before listeners
		/// are notified.
		/// </summary>
		protected virtual void HandleLanguageChanged(IFWMapLanguage refOldValue, IFWMapLanguage refNewValue)
		{
		}

        /// <summary>
        /// Boolean indicating whether or not user can translate the map.
        /// </summary>
        protected bool m_refAllowTranslate = true;

        /// <summary>
        /// Boolean indicating whether or not user can translate the map.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Allow pan", IsBrowsable = true, Category = "Behavior")]
        public bool AllowTranslateMap
        {
            get
            {
                return m_refAllowTranslate;
            }
            set
            {
                bool refOldValue = m_refAllowTranslate;

                // Default validation only filters out no-op assignments; true and false are both
                // accepted.
                if (this.ValidateAllowTranslateChange(refOldValue, value))
                {
                    m_refAllowTranslate = value;
                    HandleAllowTranslateChanged(refOldValue, m_refAllowTranslate);
                    // The notification uses the public property name AllowTranslateMap, which
                    // bindings match on, while the typed event is named AllowTranslateChanged.
                    NotifyPropertyChanged("AllowTranslateMap");
                    RaiseAllowTranslateChanged(refOldValue, m_refAllowTranslate);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> AllowTranslateChanged;
        protected void RaiseAllowTranslateChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowTranslateChanged != null)
            {
                AllowTranslateChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleAllowTranslateChanged(bool refOldValue, bool refNewValue)
        {
        }
        protected virtual bool ValidateAllowTranslateChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }


        /// <summary>
        /// Boolean indicating whether or not user can zoom on the map.
        /// </summary>
        protected bool m_refAllowScale = true;

        /// <summary>
        /// Boolean indicating whether or not user can zoom on the map.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Allow zoom", IsBrowsable = true, Category = "Behavior")]
        public bool AllowScaleMap
        {
            get
            {
                return m_refAllowScale;
            }
            set
            {
                bool refOldValue = m_refAllowScale;

                // Same no-op filter as pan: only a real true/false flip goes on.
                if (this.ValidateAllowScaleChange(refOldValue, value))
                {
                    m_refAllowScale = value;
                    HandleAllowScaleChanged(refOldValue, m_refAllowScale);
                    // As with pan, bindings are notified under the property name AllowScaleMap,
                    // not the event name.
                    NotifyPropertyChanged("AllowScaleMap");
                    RaiseAllowScaleChanged(refOldValue, m_refAllowScale);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> AllowScaleChanged;
        protected void RaiseAllowScaleChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowScaleChanged != null)
            {
                AllowScaleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleAllowScaleChanged(bool refOldValue, bool refNewValue)
        {
        }
        protected virtual bool ValidateAllowScaleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }


        #endregion

        #region Tree Events
        /// <summary>
        /// Raised when the display mode is changed.
        /// </summary>
		[IFWComposer(Category = "Map", SubCategory = "", Family = " ", DisplayedName = "Display mode is changed", Description = "Raised when the display mode is changed.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the display mode is changed.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        public event IFWMapDisplayModeChangedTreeEventHandler DisplayModeChanged
        {
            // Handlers are not stored in a delegate field; they are registered in the tree-event
            // table under the DISPLAY_MODE_CHANGED key, which RaiseDisplayModeChanged's arguments
            // must carry for them to be reached.
            add
            {
                AddTreeEventHandler(IFWMapDisplayModeChangedTreeEventArgs.DISPLAY_MODE_CHANGED, value);
            }
            remove
            {
                // Removal uses the same key, so a handler added here can be removed only through
                // this accessor's pairing.
                RemoveTreeEventHandler(IFWMapDisplayModeChangedTreeEventArgs.DISPLAY_MODE_CHANGED, value);
            }
        }
        protected void RaiseDisplayModeChanged(IFWMapDisplayMode refOldValue, IFWMapDisplayMode refNewValue)
        {
            // The view model itself is passed as the source together with the old and new modes,
            // so handlers further along the route can tell which map changed.
            RaiseEvent(new IFWMapDisplayModeChangedTreeEventArgs(this, refOldValue, refNewValue));
        }
        #endregion

        #region Icons
        /// <summary>
        /// Returns the same shared map icon whatever the view's state.
        /// </summary>
        public override IFWIcon Icon
        {
            get { return SellaNex.Assets.Maps.Common.IFWMapsIcons.Map; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// This methods enable to change the display mode of the map.
        /// </summary>
        /// <param name="refDisplayMode">New display mode</param>
		[IFWComposer(Category = "Map", SubCategory = "", Family = " ", DisplayedName = "Set display mode", Description = "Set the display mode of this map.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set the display mode of this map.")]
        public void SetDisplayMode([IFWViewModelInterfaceMethodArgument(Description = "Display mode")]
                                    [IFWComposer(DisplayedName = "Display mode")]
                                    IFWMapDisplayMode refDisplayMode)
        {
            // Going through the property rather than the field means the method gets validation,
            // the hook, binding notification and the tree event. Passing the current mode does
            // nothing.
            DisplayMode = refDisplayMode;
        }
        #endregion
    }
}
