/*
 * Holds the settings of a rulers-and-grids window: guide line visibility and color, main and
 * secondary grid visibility, spacing and color, dynamic guides, and magnetism. Every property
 * follows one pattern: the setter ignores an unchanged value, stores the new one, calls
 * NotifyPropertyChanged with the property's name, and then raises a typed event that carries the
 * old and new values. The two per-grid visibility flags also drive AreGridsVisible and update it
 * before their own notifications go out. The constructor only sets the window's title, size limits
 * and closing behaviour.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Media;

namespace Scene.Plugin.Composer
{
    public class RulersAndGridsVM : WindowContent, IIFWServicesClient
    {
        public IIFWServicesLocator ServicesLocator { get; set; }

        protected bool m_bAreGuideLinesVisible = true;

        /// <summary>
        /// The old value is captured before the write and both notifications follow it, so
        /// PropertyChanged handlers and typed-event handlers both read the new value from the
        /// field. Assigning the current value again raises nothing.
        /// </summary>
        public bool AreGuideLinesVisible
        {
            get { return m_bAreGuideLinesVisible; }
            set
            {
                var refOldValue = m_bAreGuideLinesVisible;
                if (m_bAreGuideLinesVisible != value)
                {
                    m_bAreGuideLinesVisible = value;
                    NotifyPropertyChanged("AreGuideLinesVisible");
                    RaiseAreGuideLinesVisibleChanged(refOldValue, m_bAreGuideLinesVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AreGuideLinesVisibleChanged;
        /// <summary>
        /// Checks for subscribers first, because invoking a null delegate would throw. Each handler
        /// receives this view model and an args object holding the old and new flag.
        /// </summary>
        protected void RaiseAreGuideLinesVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (AreGuideLinesVisibleChanged != null)
            {
                AreGuideLinesVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The constructor does not assign it, so it holds the default Color, with all channels
        /// zero, until a value is set.
        /// </summary>
        protected Color m_refGuideLinesColor;

        public Color GuideLinesColor
        {
            get { return m_refGuideLinesColor; }
            set
            {
                var refOldValue = m_refGuideLinesColor;
                if (m_refGuideLinesColor != value)
                {
                    m_refGuideLinesColor = value;
                    NotifyPropertyChanged("GuideLinesColor");
                    RaiseGuideLinesColorChanged(refOldValue, m_refGuideLinesColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Color> GuideLinesColorChanged;
        protected void RaiseGuideLinesColorChanged(Color refOldValue, Color refNewValue)
        {
            if (GuideLinesColorChanged != null)
            {
                GuideLinesColorChanged(this, new IFWPropertyChangedEventArgs<Color>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Master switch for both grids. It starts false, as do the two per-grid flags. Setting it
        /// directly leaves IsMainGridVisible and IsSecondaryGridVisible unchanged.
        /// </summary>
        protected bool m_bAreGridsVisible;

        public bool AreGridsVisible
        {
            get { return m_bAreGridsVisible; }
            set
            {
                var refOldValue = m_bAreGridsVisible;
                if (m_bAreGridsVisible != value)
                {
                    m_bAreGridsVisible = value;
                    NotifyPropertyChanged("AreGridsVisible");
                    RaiseAreGridsVisibleChanged(refOldValue, m_bAreGridsVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AreGridsVisibleChanged;
        /// <summary>
        /// Fires for changes made by the two grid handlers as well as for direct assignments.
        /// </summary>
        protected void RaiseAreGridsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (AreGridsVisibleChanged != null)
            {
                AreGridsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        
        protected bool m_bIsMainGridVisible;

        public bool IsMainGridVisible
        {
            get { return m_bIsMainGridVisible; }
            set
            {
                var refOldValue = m_bIsMainGridVisible;
                if (m_bIsMainGridVisible != value)
                {
                    m_bIsMainGridVisible = value;
                    // The master switch is adjusted before this property's own notifications, so
                    // subscribers see the AreGridsVisible events first.
                    HandleIsMainGridVisibleChanged(refOldValue, m_bIsMainGridVisible);
                    NotifyPropertyChanged("IsMainGridVisible");
                    RaiseIsMainGridVisibleChanged(refOldValue, m_bIsMainGridVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsMainGridVisibleChanged;
        /// <summary>
        /// By the time this fires, HandleIsMainGridVisibleChanged has already updated
        /// AreGridsVisible.
        /// </summary>
        protected void RaiseIsMainGridVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsMainGridVisibleChanged != null)
            {
                IsMainGridVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Ties the master switch to the grid flags. Hiding the main grid while the secondary one
        /// is hidden turns AreGridsVisible off, and showing the main grid turns it on if it was
        /// off. Hiding the main grid while the secondary one is visible leaves it alone. Example:
        /// with main true, secondary false and grids on, setting main to false sets AreGridsVisible
        /// to false, whose events fire before IsMainGridVisible's.
        /// </summary>
        private void HandleIsMainGridVisibleChanged(bool bOldValue, bool bNewValue)
        {
            if ((bNewValue == false) && (IsSecondaryGridVisible == false))
            {
                AreGridsVisible = false;
                return;
            }

            if ((bNewValue == true) && (AreGridsVisible == false))
            {
                AreGridsVisible = true;
            }
        }
        

        protected bool m_bIsSecondaryGridVisible;

        public bool IsSecondaryGridVisible
        {
            get { return m_bIsSecondaryGridVisible; }
            set
            {
                var refOldValue = m_bIsSecondaryGridVisible;
                if (m_bIsSecondaryGridVisible != value)
                {
                    m_bIsSecondaryGridVisible = value;
                    // Same order as the main grid: the master switch changes first.
                    HandleIsSecondaryGridVisibleChanged(refOldValue, m_bIsSecondaryGridVisible);
                    NotifyPropertyChanged("IsSecondaryGridVisible");
                    RaiseIsSecondaryGridVisibleChanged(refOldValue, m_bIsSecondaryGridVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSecondaryGridVisibleChanged;
        protected void RaiseIsSecondaryGridVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSecondaryGridVisibleChanged != null)
            {
                IsSecondaryGridVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Mirror of the main-grid handler with the roles swapped. With the main grid hidden,
        /// showing the secondary grid turns AreGridsVisible on, and hiding it again turns it off.
        /// </summary>
        private void HandleIsSecondaryGridVisibleChanged(bool bOldValue, bool bNewValue)
        {
            if ((bNewValue == false) && (IsMainGridVisible == false))
            {
                AreGridsVisible = false;
                return;
            }

            if ((bNewValue == true) && (AreGridsVisible == false))
            {
                AreGridsVisible = true;
            }
        }

        /// <summary>
        /// Spacing steps default to 320 and 20, so the main step starts at 16 secondary steps. The
        /// setter stores any int as given, because it has no range check.
        /// </summary>
        protected int m_refMainGridSpacingStep = 320;

        public int MainGridSpacingStep
        {
            get { return m_refMainGridSpacingStep; }
            set
            {
                var refOldValue = m_refMainGridSpacingStep;
                if (m_refMainGridSpacingStep != value)
                {
                    m_refMainGridSpacingStep = value;
                    NotifyPropertyChanged("MainGridSpacingStep");
                    RaiseMainGridSpacingStepChanged(refOldValue, m_refMainGridSpacingStep);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> MainGridSpacingStepChanged;
        protected void RaiseMainGridSpacingStepChanged(int refOldValue, int refNewValue)
        {
            if (MainGridSpacingStepChanged != null)
            {
                MainGridSpacingStepChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected int m_refSecondaryGridSpacingStep = 20;

        public int SecondaryGridSpacingStep
        {
            get { return m_refSecondaryGridSpacingStep; }
            set
            {
                var refOldValue = m_refSecondaryGridSpacingStep;
                if (m_refSecondaryGridSpacingStep != value)
                {
                    m_refSecondaryGridSpacingStep = value;
                    NotifyPropertyChanged("SecondaryGridSpacingStep");
                    RaiseSecondaryGridSpacingStepChanged(refOldValue, m_refSecondaryGridSpacingStep);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> SecondaryGridSpacingStepChanged;
        protected void RaiseSecondaryGridSpacingStepChanged(int refOldValue, int refNewValue)
        {
            if (SecondaryGridSpacingStepChanged != null)
            {
                SecondaryGridSpacingStepChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Both grid colors, like the guide color, stay at the default Color until assigned.
        /// </summary>
        protected Color m_refMainGridColor;

        public Color MainGridColor
        {
            get { return m_refMainGridColor; }
            set
            {
                var refOldValue = m_refMainGridColor;
                if (m_refMainGridColor != value)
                {
                    m_refMainGridColor = value;
                    NotifyPropertyChanged("MainGridColor");
                    RaiseMainGridColorChanged(refOldValue, m_refMainGridColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Color> MainGridColorChanged;
        protected void RaiseMainGridColorChanged(Color refOldValue, Color refNewValue)
        {
            if (MainGridColorChanged != null)
            {
                MainGridColorChanged(this, new IFWPropertyChangedEventArgs<Color>(refOldValue, refNewValue));
            }
        }

        protected Color m_refSecondaryGridColor;

        public Color SecondaryGridColor
        {
            get { return m_refSecondaryGridColor; }
            set
            {
                var refOldValue = m_refSecondaryGridColor;
                if (m_refSecondaryGridColor != value)
                {
                    m_refSecondaryGridColor = value;
                    NotifyPropertyChanged("SecondaryGridColor");
                    RaiseSecondaryGridColorChanged(refOldValue, m_refSecondaryGridColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Color> SecondaryGridColorChanged;
        protected void RaiseSecondaryGridColorChanged(Color refOldValue, Color refNewValue)
        {
            if (SecondaryGridColorChanged != null)
            {
                SecondaryGridColorChanged(this, new IFWPropertyChangedEventArgs<Color>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Starts false, like IsMagnetismEnabled, and neither flag affects any other property in
        /// this class.
        /// </summary>
        protected bool m_bAreDynamicGuidesVisible;

        public bool AreDynamicGuidesVisible
        {
            get { return m_bAreDynamicGuidesVisible; }
            set
            {
                var refOldValue = m_bAreDynamicGuidesVisible;
                if (m_bAreDynamicGuidesVisible != value)
                {
                    m_bAreDynamicGuidesVisible = value;
                    NotifyPropertyChanged("AreDynamicGuidesVisible");
                    RaiseAreDynamicGuidesVisibleChanged(refOldValue, m_bAreDynamicGuidesVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AreDynamicGuidesVisibleChanged;
        protected void RaiseAreDynamicGuidesVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (AreDynamicGuidesVisibleChanged != null)
            {
                AreDynamicGuidesVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected bool m_bIsMagnetismEnabled;

        public bool IsMagnetismEnabled
        {
            get { return m_bIsMagnetismEnabled; }
            set
            {
                var refOldValue = m_bIsMagnetismEnabled;
                if (m_bIsMagnetismEnabled != value)
                {
                    m_bIsMagnetismEnabled = value;
                    NotifyPropertyChanged("IsMagnetismEnabled");
                    RaiseIsMagnetismEnabledChanged(refOldValue, m_bIsMagnetismEnabled);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsMagnetismEnabledChanged;
        protected void RaiseIsMagnetismEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsMagnetismEnabledChanged != null)
            {
                IsMagnetismEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Passes WindowType.Normal to the base and then sets the title and size limits: height 200
        /// to 900 and width 500 to 900, with resizing off and HideToClose on. The field
        /// initializers supply the guide visibility default and the two spacing steps.
        /// </summary>
        public RulersAndGridsVM(IIFWServicesLocator services)
            : base(WindowType.Normal)
        {
            this.Title = "Rulers and Grids";
            this.ServicesLocator = services;
            this.MinHeight = 200;
            this.MaxHeight = 900;
            this.MinWidth = 500;
            this.MaxWidth = 900;
            this.CanResize = false;
            this.HideToClose = true;
        }
    }
}
