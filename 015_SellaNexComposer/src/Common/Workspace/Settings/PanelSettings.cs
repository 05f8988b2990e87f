using System.Linq;

namespace SellaNex.Composer.Common.Workspace.Settings
{
    /// <summary>
    /// Serialized as XML through System.Configuration settings. The public read-write properties
    /// form the persisted state, and SpecificSettings holds any extra key-value options.
    /// </summary>
    [System.Serializable]
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    public class PanelSettings : SellaNex.MVVM.ViewModel.IFWViewModel
    {
        #region Variables

        #region Property

        /// <summary>
        /// The zone starts as Floating, but ResetDefault sets it to Undefined, so a new instance
        /// and a reset instance start in different zones.
        /// </summary>
        protected SellaNex.Composer.Common.Workspace.Settings.PanelZone m_refZone = SellaNex.Composer.Common.Workspace.Settings.PanelZone.Floating;
        protected SellaNex.Composer.Common.Workspace.Settings.PanelZone m_refPreviousDockZone = SellaNex.Composer.Common.Workspace.Settings.PanelZone.Floating;
        protected bool m_refIsVisible;
        protected int m_refPanelIndex;
        /// <summary>
        /// NaN marks a size or position that has not been set. ResetDefault puts back the same NaN
        /// and infinity defaults that these field initializers use.
        /// </summary>
        protected double m_refWidth = double.NaN;
        protected double m_refHeight;
        protected double m_refMinWidth;
        protected double m_refMinHeight;
        protected double m_refMaxWidth = double.PositiveInfinity;
        protected double m_refMaxHeight = double.PositiveInfinity;
        protected double m_refTop = double.NaN;
        protected double m_refLeft = double.NaN;
        /// <summary>
        /// This value can be null. ResetDefault and GetMaxMinItemSizeFrom check for null before
        /// using it and never create an instance themselves.
        /// </summary>
        protected SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings m_refItemsSettings;
        protected SellaNex.Composer.Common.Workspace.Settings.HelpSettings m_refHelpSettings;

        #endregion

        #endregion

        #region Property(s)

        /// <summary>
        /// Zone in which this panel is defined
        /// </summary>
        public SellaNex.Composer.Common.Workspace.Settings.PanelZone Zone
        {
            get { return (this.m_refZone); }
            set
            {
                    	
                SellaNex.Composer.Common.Workspace.Settings.PanelZone refOldValue = 
                    this.m_refZone;

                // A change is applied only when the validator accepts it. By default the validator
                // accepts only a value different from the current one, so assigning the same value
                // raises no notification.
                if (this.ValidateZoneChange(refOldValue, value))
                {
                    this.m_refZone = 
                        value;

                    // HandleZoneChanged runs after the field is written and before notifications.
                    // Listeners to PreviousDockZone therefore fire before those of Zone, and the
                    // previous dock zone is already updated when Zone listeners run.
                    this.HandleZoneChanged(refOldValue, this.m_refZone);

                    this.NotifyPropertyChanged("Zone");

                    this.RaiseZoneChanged(refOldValue, this.m_refZone);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [Zone] property changes
        /// <para>You can listen to this event to be notified when the value of the [Zone] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.Workspace.Settings.PanelZone> ZoneChanged;

        /// <summary>
        /// Raises the [ZoneChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [Zone] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [Zone] property</para>
        /// </summary>
        protected void RaiseZoneChanged(SellaNex.Composer.Common.Workspace.Settings.PanelZone refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelZone refNewValue)
        {
            if (this.ZoneChanged != null)
            {
                this.ZoneChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.Workspace.Settings.PanelZone>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *Zone* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Zone* property</param>
        /// <param name="refRequestedValue">Requested new value of the *Zone* property</param>
        /// <returns>True if the *Zone* property should be changed; False otherwise</returns>
        protected virtual bool ValidateZoneChange(SellaNex.Composer.Common.Workspace.Settings.PanelZone refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelZone refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Override this method to handle the *Zone* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Zone* property</param>
        /// <param name="refNewValue">New value of the *Zone* property</param>
        protected virtual void HandleZoneChanged(SellaNex.Composer.Common.Workspace.Settings.PanelZone refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelZone refNewValue)
        {
            // Floating and Temporary are both undocked zones, so entering one keeps the last
            // docked zone in PreviousDockZone. The old zone is stored only if it is itself a
            // docked zone, which means Undefined, Temporary or Floating are never stored when
            // moving from one of them to the other.
            if (refNewValue == SellaNex.Composer.Common.Workspace.Settings.PanelZone.Floating)
            {
                // Going from Temporary to Floating leaves PreviousDockZone as it was, so the dock
                // zone held before the Temporary step still applies.
                if (refOldValue != SellaNex.Composer.Common.Workspace.Settings.PanelZone.Undefined && refOldValue != SellaNex.Composer.Common.Workspace.Settings.PanelZone.Temporary)
                {
                    this.PreviousDockZone = refOldValue;
                }
            }
            else if (refNewValue == SellaNex.Composer.Common.Workspace.Settings.PanelZone.Temporary)
            {
                // Going from Floating to Temporary leaves PreviousDockZone as it was, mirroring
                // the Floating branch above.
                if (refOldValue != SellaNex.Composer.Common.Workspace.Settings.PanelZone.Undefined && refOldValue != SellaNex.Composer.Common.Workspace.Settings.PanelZone.Floating)
                {
                    this.PreviousDockZone = refOldValue;
                }
            }
            else
            {
                // Any other zone counts as docked, so PreviousDockZone follows the current zone
                // and a later move to Floating or Temporary can return here.
                this.PreviousDockZone = refNewValue;
            }
        }

        /// <summary>
        /// Zone in which this panel was defined before the current one
        /// </summary>
        public SellaNex.Composer.Common.Workspace.Settings.PanelZone PreviousDockZone
        {
            get { return (this.m_refPreviousDockZone); }
            set
            {
                    	
                SellaNex.Composer.Common.Workspace.Settings.PanelZone refOldValue = 
                    this.m_refPreviousDockZone;

                if (this.ValidatePreviousDockZoneChange(refOldValue, value))
                {
                    this.m_refPreviousDockZone = 
                        value;

                    this.HandlePreviousDockZoneChanged(refOldValue, this.m_refPreviousDockZone);

                    this.NotifyPropertyChanged("PreviousDockZone");

                    this.RaisePreviousDockZoneChanged(refOldValue, this.m_refPreviousDockZone);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [PreviousDockZone] property changes
        /// <para>You can listen to this event to be notified when the value of the [PreviousDockZone] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.Workspace.Settings.PanelZone> PreviousDockZoneChanged;

        /// <summary>
        /// Raises the [PreviousDockZoneChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [PreviousDockZone] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [PreviousDockZone] property</para>
        /// </summary>
        protected void RaisePreviousDockZoneChanged(SellaNex.Composer.Common.Workspace.Settings.PanelZone refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelZone refNewValue)
        {
            if (this.PreviousDockZoneChanged != null)
            {
                this.PreviousDockZoneChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.Workspace.Settings.PanelZone>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *PreviousDockZone* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *PreviousDockZone* property</param>
        /// <param name="refRequestedValue">Requested new value of the *PreviousDockZone* property</param>
        /// <returns>True if the *PreviousDockZone* property should be changed; False otherwise</returns>
        protected virtual bool ValidatePreviousDockZoneChange(SellaNex.Composer.Common.Workspace.Settings.PanelZone refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelZone refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Override this method to handle the *PreviousDockZone* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *PreviousDockZone* property</param>
        /// <param name="refNewValue">New value of the *PreviousDockZone* property</param>
        protected virtual void HandlePreviousDockZoneChanged(SellaNex.Composer.Common.Workspace.Settings.PanelZone refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelZone refNewValue)
        {
        }

        /// <summary>
        /// Indicates if the panel is visible on screen
        /// </summary>
        public bool IsVisible
        {
            get { return (this.m_refIsVisible); }
            set
            {
                    	
                bool refOldValue = 
                    this.m_refIsVisible;

                if (this.ValidateIsVisibleChange(refOldValue, value))
                {
                    this.m_refIsVisible = 
                        value;

                    this.HandleIsVisibleChanged(refOldValue, this.m_refIsVisible);

                    this.NotifyPropertyChanged("IsVisible");

                    this.RaiseIsVisibleChanged(refOldValue, this.m_refIsVisible);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [IsVisible] property changes
        /// <para>You can listen to this event to be notified when the value of the [IsVisible] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        /// <summary>
        /// Raises the [IsVisibleChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [IsVisible] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [IsVisible] property</para>
        /// </summary>
        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsVisibleChanged != null)
            {
                this.IsVisibleChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *IsVisible* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *IsVisible* property</param>
        /// <param name="refRequestedValue">Requested new value of the *IsVisible* property</param>
        /// <returns>True if the *IsVisible* property should be changed; False otherwise</returns>
        protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Override this method to handle the *IsVisible* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *IsVisible* property</param>
        /// <param name="refNewValue">New value of the *IsVisible* property</param>
        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Index of the panel in its panelizer
        /// </summary>
        public int PanelIndex
        {
            get { return (this.m_refPanelIndex); }
            set
            {
                    	
                int refOldValue = 
                    this.m_refPanelIndex;

                if (this.ValidatePanelIndexChange(refOldValue, value))
                {
                    this.m_refPanelIndex = 
                        value;

                    this.HandlePanelIndexChanged(refOldValue, this.m_refPanelIndex);

                    this.NotifyPropertyChanged("PanelIndex");

                    this.RaisePanelIndexChanged(refOldValue, this.m_refPanelIndex);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [PanelIndex] property changes
        /// <para>You can listen to this event to be notified when the value of the [PanelIndex] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<int> PanelIndexChanged;

        /// <summary>
        /// Raises the [PanelIndexChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [PanelIndex] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [PanelIndex] property</para>
        /// </summary>
        protected void RaisePanelIndexChanged(int refOldValue, int refNewValue)
        {
            if (this.PanelIndexChanged != null)
            {
                this.PanelIndexChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<int>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *PanelIndex* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *PanelIndex* property</param>
        /// <param name="refRequestedValue">Requested new value of the *PanelIndex* property</param>
        /// <returns>True if the *PanelIndex* property should be changed; False otherwise</returns>
        protected virtual bool ValidatePanelIndexChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Override this method to handle the *PanelIndex* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *PanelIndex* property</param>
        /// <param name="refNewValue">New value of the *PanelIndex* property</param>
        protected virtual void HandlePanelIndexChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Current width of the panel
        /// </summary>
        public double Width
        {
            get { return (this.m_refWidth); }
            set
            {
                    	
                double refOldValue = 
                    this.m_refWidth;

                if (this.ValidateWidthChange(refOldValue, value))
                {
                    this.m_refWidth = 
                        value;

                    this.HandleWidthChanged(refOldValue, this.m_refWidth);

                    this.NotifyPropertyChanged("Width");

                    this.RaiseWidthChanged(refOldValue, this.m_refWidth);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [Width] property changes
        /// <para>You can listen to this event to be notified when the value of the [Width] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> WidthChanged;

        /// <summary>
        /// Raises the [WidthChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [Width] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [Width] property</para>
        /// </summary>
        protected void RaiseWidthChanged(double refOldValue, double refNewValue)
        {
            if (this.WidthChanged != null)
            {
                this.WidthChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *Width* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Width* property</param>
        /// <param name="refRequestedValue">Requested new value of the *Width* property</param>
        /// <returns>True if the *Width* property should be changed; False otherwise</returns>
        protected virtual bool ValidateWidthChange(double refOldValue, double refRequestedValue)
        {
            // Doubles are compared through the library's Equal helper, not with ==. Whether NaN
            // matches NaN depends on that helper, and this decides whether assigning NaN to a NaN
            // Width raises a change.
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Override this method to handle the *Width* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Width* property</param>
        /// <param name="refNewValue">New value of the *Width* property</param>
        protected virtual void HandleWidthChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Current height of the panel
        /// </summary>
        public double Height
        {
            get { return (this.m_refHeight); }
            set
            {
                    	
                double refOldValue = 
                    this.m_refHeight;

                if (this.ValidateHeightChange(refOldValue, value))
                {
                    this.m_refHeight = 
                        value;

                    this.HandleHeightChanged(refOldValue, this.m_refHeight);

                    this.NotifyPropertyChanged("Height");

                    this.RaiseHeightChanged(refOldValue, this.m_refHeight);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [Height] property changes
        /// <para>You can listen to this event to be notified when the value of the [Height] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> HeightChanged;

        /// <summary>
        /// Raises the [HeightChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [Height] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [Height] property</para>
        /// </summary>
        protected void RaiseHeightChanged(double refOldValue, double refNewValue)
        {
            if (this.HeightChanged != null)
            {
                this.HeightChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *Height* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Height* property</param>
        /// <param name="refRequestedValue">Requested new value of the *Height* property</param>
        /// <returns>True if the *Height* property should be changed; False otherwise</returns>
        protected virtual bool ValidateHeightChange(double refOldValue, double refRequestedValue)
        {
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Override this method to handle the *Height* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Height* property</param>
        /// <param name="refNewValue">New value of the *Height* property</param>
        protected virtual void HandleHeightChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Current minimum width of the panel
        /// </summary>
        public double MinWidth
        {
            get { return (this.m_refMinWidth); }
            set
            {
                    	
                double refOldValue = 
                    this.m_refMinWidth;

                if (this.ValidateMinWidthChange(refOldValue, value))
                {
                    this.m_refMinWidth = 
                        value;

                    this.HandleMinWidthChanged(refOldValue, this.m_refMinWidth);

                    this.NotifyPropertyChanged("MinWidth");

                    this.RaiseMinWidthChanged(refOldValue, this.m_refMinWidth);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [MinWidth] property changes
        /// <para>You can listen to this event to be notified when the value of the [MinWidth] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> MinWidthChanged;

        /// <summary>
        /// Raises the [MinWidthChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [MinWidth] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [MinWidth] property</para>
        /// </summary>
        protected void RaiseMinWidthChanged(double refOldValue, double refNewValue)
        {
            if (this.MinWidthChanged != null)
            {
                this.MinWidthChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *MinWidth* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *MinWidth* property</param>
        /// <param name="refRequestedValue">Requested new value of the *MinWidth* property</param>
        /// <returns>True if the *MinWidth* property should be changed; False otherwise</returns>
        protected virtual bool ValidateMinWidthChange(double refOldValue, double refRequestedValue)
        {
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Override this method to handle the *MinWidth* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *MinWidth* property</param>
        /// <param name="refNewValue">New value of the *MinWidth* property</param>
        protected virtual void HandleMinWidthChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Current minimum height of the panel
        /// </summary>
        public double MinHeight
        {
            get { return (this.m_refMinHeight); }
            set
            {
                    	
                double refOldValue = 
                    this.m_refMinHeight;

                if (this.ValidateMinHeightChange(refOldValue, value))
                {
                    this.m_refMinHeight = 
                        value;

                    this.HandleMinHeightChanged(refOldValue, this.m_refMinHeight);

                    this.NotifyPropertyChanged("MinHeight");

                    this.RaiseMinHeightChanged(refOldValue, this.m_refMinHeight);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [MinHeight] property changes
        /// <para>You can listen to this event to be notified when the value of the [MinHeight] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> MinHeightChanged;

        /// <summary>
        /// Raises the [MinHeightChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [MinHeight] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [MinHeight] property</para>
        /// </summary>
        protected void RaiseMinHeightChanged(double refOldValue, double refNewValue)
        {
            if (this.MinHeightChanged != null)
            {
                this.MinHeightChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *MinHeight* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *MinHeight* property</param>
        /// <param name="refRequestedValue">Requested new value of the *MinHeight* property</param>
        /// <returns>True if the *MinHeight* property should be changed; False otherwise</returns>
        protected virtual bool ValidateMinHeightChange(double refOldValue, double refRequestedValue)
        {
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Override this method to handle the *MinHeight* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *MinHeight* property</param>
        /// <param name="refNewValue">New value of the *MinHeight* property</param>
        protected virtual void HandleMinHeightChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Current maximum width of the panel
        /// </summary>
        public double MaxWidth
        {
            get { return (this.m_refMaxWidth); }
            set
            {
                    	
                double refOldValue = 
                    this.m_refMaxWidth;

                if (this.ValidateMaxWidthChange(refOldValue, value))
                {
                    this.m_refMaxWidth = 
                        value;

                    this.HandleMaxWidthChanged(refOldValue, this.m_refMaxWidth);

                    this.NotifyPropertyChanged("MaxWidth");

                    this.RaiseMaxWidthChanged(refOldValue, this.m_refMaxWidth);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [MaxWidth] property changes
        /// <para>You can listen to this event to be notified when the value of the [MaxWidth] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> MaxWidthChanged;

        /// <summary>
        /// Raises the [MaxWidthChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [MaxWidth] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [MaxWidth] property</para>
        /// </summary>
        protected void RaiseMaxWidthChanged(double refOldValue, double refNewValue)
        {
            if (this.MaxWidthChanged != null)
            {
                this.MaxWidthChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *MaxWidth* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *MaxWidth* property</param>
        /// <param name="refRequestedValue">Requested new value of the *MaxWidth* property</param>
        /// <returns>True if the *MaxWidth* property should be changed; False otherwise</returns>
        protected virtual bool ValidateMaxWidthChange(double refOldValue, double refRequestedValue)
        {
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Override this method to handle the *MaxWidth* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *MaxWidth* property</param>
        /// <param name="refNewValue">New value of the *MaxWidth* property</param>
        protected virtual void HandleMaxWidthChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Current maximum height of the panel
        /// </summary>
        public double MaxHeight
        {
            get { return (this.m_refMaxHeight); }
            set
            {
                    	
                double refOldValue = 
                    this.m_refMaxHeight;

                if (this.ValidateMaxHeightChange(refOldValue, value))
                {
                    this.m_refMaxHeight = 
                        value;

                    this.HandleMaxHeightChanged(refOldValue, this.m_refMaxHeight);

                    this.NotifyPropertyChanged("MaxHeight");

                    this.RaiseMaxHeightChanged(refOldValue, this.m_refMaxHeight);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [MaxHeight] property changes
        /// <para>You can listen to this event to be notified when the value of the [MaxHeight] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> MaxHeightChanged;

        /// <summary>
        /// Raises the [MaxHeightChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [MaxHeight] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [MaxHeight] property</para>
        /// </summary>
        protected void RaiseMaxHeightChanged(double refOldValue, double refNewValue)
        {
            if (this.MaxHeightChanged != null)
            {
                this.MaxHeightChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *MaxHeight* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *MaxHeight* property</param>
        /// <param name="refRequestedValue">Requested new value of the *MaxHeight* property</param>
        /// <returns>True if the *MaxHeight* property should be changed; False otherwise</returns>
        protected virtual bool ValidateMaxHeightChange(double refOldValue, double refRequestedValue)
        {
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Override this method to handle the *MaxHeight* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *MaxHeight* property</param>
        /// <param name="refNewValue">New value of the *MaxHeight* property</param>
        protected virtual void HandleMaxHeightChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Current position of the panel from the top border of the desktop
        /// </summary>
        public double Top
        {
            get { return (this.m_refTop); }
            set
            {
                    	
                double refOldValue = 
                    this.m_refTop;

                if (this.ValidateTopChange(refOldValue, value))
                {
                    this.m_refTop = 
                        value;

                    this.HandleTopChanged(refOldValue, this.m_refTop);

                    this.NotifyPropertyChanged("Top");

                    this.RaiseTopChanged(refOldValue, this.m_refTop);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [Top] property changes
        /// <para>You can listen to this event to be notified when the value of the [Top] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> TopChanged;

        /// <summary>
        /// Raises the [TopChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [Top] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [Top] property</para>
        /// </summary>
        protected void RaiseTopChanged(double refOldValue, double refNewValue)
        {
            if (this.TopChanged != null)
            {
                this.TopChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *Top* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Top* property</param>
        /// <param name="refRequestedValue">Requested new value of the *Top* property</param>
        /// <returns>True if the *Top* property should be changed; False otherwise</returns>
        protected virtual bool ValidateTopChange(double refOldValue, double refRequestedValue)
        {
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Override this method to handle the *Top* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Top* property</param>
        /// <param name="refNewValue">New value of the *Top* property</param>
        protected virtual void HandleTopChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Current position of the panel from the left border of the desktop
        /// </summary>
        public double Left
        {
            get { return (this.m_refLeft); }
            set
            {
                    	
                double refOldValue = 
                    this.m_refLeft;

                if (this.ValidateLeftChange(refOldValue, value))
                {
                    this.m_refLeft = 
                        value;

                    this.HandleLeftChanged(refOldValue, this.m_refLeft);

                    this.NotifyPropertyChanged("Left");

                    this.RaiseLeftChanged(refOldValue, this.m_refLeft);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [Left] property changes
        /// <para>You can listen to this event to be notified when the value of the [Left] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> LeftChanged;

        /// <summary>
        /// Raises the [LeftChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [Left] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [Left] property</para>
        /// </summary>
        protected void RaiseLeftChanged(double refOldValue, double refNewValue)
        {
            if (this.LeftChanged != null)
            {
                this.LeftChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *Left* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Left* property</param>
        /// <param name="refRequestedValue">Requested new value of the *Left* property</param>
        /// <returns>True if the *Left* property should be changed; False otherwise</returns>
        protected virtual bool ValidateLeftChange(double refOldValue, double refRequestedValue)
        {
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Override this method to handle the *Left* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *Left* property</param>
        /// <param name="refNewValue">New value of the *Left* property</param>
        protected virtual void HandleLeftChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Settings of the items for the current panel
        /// </summary>
        public SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings ItemsSettings
        {
            get { return (this.m_refItemsSettings); }
            set
            {
                    	
                SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings refOldValue = 
                    this.m_refItemsSettings;

                if (this.ValidateItemsSettingsChange(refOldValue, value))
                {
                    this.m_refItemsSettings = 
                        value;

                    this.HandleItemsSettingsChanged(refOldValue, this.m_refItemsSettings);

                    this.NotifyPropertyChanged("ItemsSettings");

                    this.RaiseItemsSettingsChanged(refOldValue, this.m_refItemsSettings);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [ItemsSettings] property changes
        /// <para>You can listen to this event to be notified when the value of the [ItemsSettings] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings> ItemsSettingsChanged;

        /// <summary>
        /// Raises the [ItemsSettingsChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [ItemsSettings] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [ItemsSettings] property</para>
        /// </summary>
        protected void RaiseItemsSettingsChanged(SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings refNewValue)
        {
            if (this.ItemsSettingsChanged != null)
            {
                this.ItemsSettingsChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *ItemsSettings* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *ItemsSettings* property</param>
        /// <param name="refRequestedValue">Requested new value of the *ItemsSettings* property</param>
        /// <returns>True if the *ItemsSettings* property should be changed; False otherwise</returns>
        protected virtual bool ValidateItemsSettingsChange(SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings refRequestedValue)
        {
            // This is a reference comparison. Replacing the settings with an equal but separate
            // instance still counts as a change, while changing members inside the same instance
            // raises nothing here.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Override this method to handle the *ItemsSettings* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *ItemsSettings* property</param>
        /// <param name="refNewValue">New value of the *ItemsSettings* property</param>
        protected virtual void HandleItemsSettingsChanged(SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings refOldValue, SellaNex.Composer.Common.Workspace.Settings.PanelItemsSettings refNewValue)
        {
        }

        /// <summary>
        /// Settings concerning the help message
        /// </summary>
        public SellaNex.Composer.Common.Workspace.Settings.HelpSettings HelpSettings
        {
            get { return (this.m_refHelpSettings); }
            set
            {
                    	
                SellaNex.Composer.Common.Workspace.Settings.HelpSettings refOldValue = 
                    this.m_refHelpSettings;

                if (this.ValidateHelpSettingsChange(refOldValue, value))
                {
                    this.m_refHelpSettings = 
                        value;

                    this.HandleHelpSettingsChanged(refOldValue, this.m_refHelpSettings);

                    this.NotifyPropertyChanged("HelpSettings");

                    this.RaiseHelpSettingsChanged(refOldValue, this.m_refHelpSettings);
                }
            }
            
        }
        /// <summary>
        /// Event raised when the [HelpSettings] property changes
        /// <para>You can listen to this event to be notified when the value of the [HelpSettings] property changes</para>
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.Workspace.Settings.HelpSettings> HelpSettingsChanged;

        /// <summary>
        /// Raises the [HelpSettingsChanged] event
        /// <para><paramref name="refOldValue"/> : previous value of the [HelpSettings] property</para>
        /// <para><paramref name="refNewValue"/> : new value of the [HelpSettings] property</para>
        /// </summary>
        protected void RaiseHelpSettingsChanged(SellaNex.Composer.Common.Workspace.Settings.HelpSettings refOldValue, SellaNex.Composer.Common.Workspace.Settings.HelpSettings refNewValue)
        {
            if (this.HelpSettingsChanged != null)
            {
                this.HelpSettingsChanged(
                    sender: this,
                    args: new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.Workspace.Settings.HelpSettings>(
                        refOldValue, 
                        refNewValue));
            }
        }

        /// <summary>
        /// Override this method to add validation before the *HelpSettings* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *HelpSettings* property</param>
        /// <param name="refRequestedValue">Requested new value of the *HelpSettings* property</param>
        /// <returns>True if the *HelpSettings* property should be changed; False otherwise</returns>
        protected virtual bool ValidateHelpSettingsChange(SellaNex.Composer.Common.Workspace.Settings.HelpSettings refOldValue, SellaNex.Composer.Common.Workspace.Settings.HelpSettings refRequestedValue)
        {
            // This is a reference comparison, so edits made inside the current HelpSettings
            // instance do not raise HelpSettingsChanged.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Override this method to handle the *HelpSettings* change
        /// </summary>
        /// <param name="refOldValue">Old value of the *HelpSettings* property</param>
        /// <param name="refNewValue">New value of the *HelpSettings* property</param>
        protected virtual void HandleHelpSettingsChanged(SellaNex.Composer.Common.Workspace.Settings.HelpSettings refOldValue, SellaNex.Composer.Common.Workspace.Settings.HelpSettings refNewValue)
        {
        }
        /// <summary>
        /// All the other settings of the panel that are not supported yet by the common settings
        /// </summary>
        public System.Collections.Generic.List<SellaNex.Composer.Common.Workspace.Settings.PanelSpecificSettingItem> SpecificSettings { get; set; }

        #endregion

        #region Method(s)

        /// <summary>
        /// Reset the panel
        /// <para>- IsVisible = false</para>
        /// <para>- Zone = PanelZone.Undefined</para>
        /// <para>- PreviousDockedZone = PanelZone.Floating</para>
        /// <para>- PanelIndex = 0</para>
        /// <para>- Width = double.NaN</para>
        /// <para>- Height = 0</para>
        /// <para>- MinWidth = 0</para>
        /// <para>- MinHeight = 0</para>
        /// <para>- MaxWidth = double.PositiveInfinity</para>
        /// <para>- MaxHeight = double.PositiveInfinity</para>
        /// <para>- Top = double.NaN</para>
        /// <para>- Left = double.NaN</para>
        /// </summary>
        public void ResetDefault()
        {
            this.IsVisible = false;
            // PreviousDockZone is set before Zone, and the order matters. Setting Zone to
            // Undefined goes through HandleZoneChanged's else branch, which writes Undefined into
            // PreviousDockZone. So after a reset PreviousDockZone ends up Undefined, not Floating,
            // unless the zone was already Undefined and the Zone setter does nothing.
            this.PreviousDockZone = SellaNex.Composer.Common.Workspace.Settings.PanelZone.Floating;
            // When the zone is already Undefined, the validation rejects this assignment, so
            // HandleZoneChanged does not run and the Floating value set just above remains.
            this.Zone = SellaNex.Composer.Common.Workspace.Settings.PanelZone.Undefined;
            this.PanelIndex = 0;

            this.Width = double.NaN;
            this.Height = 0.0;
            this.MinWidth = 0.0;
            this.MinHeight = 0.0;
            this.MaxWidth = double.PositiveInfinity;
            this.MaxHeight = double.PositiveInfinity;
            this.Top = double.NaN;
            this.Left = double.NaN;

            // The item and help settings are reset in place, not replaced. Because the references
            // stay the same, ItemsSettingsChanged and HelpSettingsChanged are not raised by a
            // reset.
            if (this.ItemsSettings != null)
            {
                // 50.0 is the default item size that a reset restores.
                this.ItemsSettings.ItemsSize = 50.0;
                this.ItemsSettings.CollapsedCategories.Clear();
            }

            if (this.HelpSettings != null)
            {
                this.HelpSettings.IsVisible = false;
                this.HelpSettings.HasBeenRead = false;
            }
        }

        /// <summary>
        /// Adds the key or updates it: the first item with a matching key gets the new value,
        /// otherwise a new item is appended. Keys are compared with string equality, so a null key
        /// matches an existing null key.
        /// </summary>
        public void SetSpecificSetting(string key, object value)
        {
            PanelSpecificSettingItem refItem = null;

            // The list is created on first use. A freshly created list has no item to search, so
            // the lookup is skipped.
            if (this.SpecificSettings == null)
            {
                this.SpecificSettings = new System.Collections.Generic.List<PanelSpecificSettingItem>();
            }
            else
            {
                // Only the first match is updated. If deserialized data holds duplicate keys, the
                // later items keep their old values.
                refItem = this.SpecificSettings.FirstOrDefault(settingItem => settingItem.Key == key);
            }

            if (refItem == null)
            {
                refItem = new PanelSpecificSettingItem() { Key = key };
                this.SpecificSettings.Add(refItem);
            }

            refItem.Value = value;
        }
        /// <summary>
        /// Returns true whenever the key exists, even when conversion fails. In that case the value
        /// is default(T) and the failure is logged, so a true result does not mean the value
        /// converted. Returns false with default(T) when the list is null or has no such key.
        /// </summary>
        public bool GetSpecificSetting<T>(string key, out T value)
        {
            // The key is searched twice, once with Any and once with FirstOrDefault. The null
            // check after that only matters if an item with a matching key is itself null.
            if (this.SpecificSettings != null && this.SpecificSettings.Any(settingItem => settingItem.Key == key))
            {
                PanelSpecificSettingItem refItem = 
                    this.SpecificSettings.FirstOrDefault(settingItem => settingItem.Key == key);

                if (refItem != null)
                {
                    try
                    {
                        // The conversion goes through the reflection helper, not a plain cast, so
                        // a stored value of a different type can still be read as T.
                        value = (T)SellaNex.SystemCore.IFWReflection.ConvertToType(typeof(T), refItem.Value);
                    }
                    catch(System.Exception ex)
                    {
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null,
                            "Unable to convert value of setting '" + key + "' (value:" +refItem.Value + ") to type " + typeof(T) + ".",
                            ex,
                            SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                        // A failed conversion is reported only through the log at high priority.
                        // The caller gets default(T) and the true result.
                        value = default(T);
                    }

                    return true;
                }
            }

            value = default(T);
            return false;
        }
        /// <summary>
        /// Copies only the item size bounds, MinItemSize and MaxItemSize, from the other panel. It
        /// does nothing if either side has no ItemsSettings or the source panel is null.
        /// </summary>
        public void GetMaxMinItemSizeFrom(PanelSettings refPanelSettings)
        {
            if (this.ItemsSettings != null && refPanelSettings != null && refPanelSettings.ItemsSettings != null)
            {
                // The current ItemsSize is not clamped here, so it can fall outside the newly
                // copied bounds.
                this.ItemsSettings.MinItemSize = refPanelSettings.ItemsSettings.MinItemSize;
                this.ItemsSettings.MaxItemSize = refPanelSettings.ItemsSettings.MaxItemSize;
            }
        }

        #endregion
    }
}
