/*
 * Defines a slideshow-style focus collection view model with background-style settings (flat flag,
 * corner radius, fill color, outline color) and a curtain-shadows toggle, each exposed to the
 * composer and to the view-model interface through attributes. Every setter follows one pattern:
 * compare the new value with the stored one, store it, call NotifyPropertyChanged with the
 * property name, then raise a typed changed event carrying the old and new values.
 * ShowCurtainShadows also runs a virtual hook before notifying, which lets subclasses react first.
 * Five inherited layout and scrolling properties are re-declared only to hide them from the
 * composer, and they pass values straight through to the base. An empty subclass registers this
 * behaviour under the name "FadeSlideShow" for the flip-chart container family.
 */
using System.Windows;
using SellaNex.Assets.Collections.CollectionViews.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System.Windows.Threading;
using SellaNex.Animations;
using SellaNex.Assets.Attributes;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using SellaNex.Maths;
using System.Windows.Media.Effects;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Adds slideshow appearance settings on top of the focus collection behaviour and keeps the
    /// inherited item-size and scrolling settings reachable from code while hiding them from the
    /// composer.
    /// </summary>
    public class IFWSlideShowCollectionViewVM : IFWAbstractFocusCollectionViewVM
    {
        public override IFWIcon Icon
        {
            // The icon is fixed, so every instance and subclass reports the flipchart icon unless
            // it overrides this property again.
            get { return IFWCollectionIcons.Flipchart; }
        }

        #region BackgroundFlat
        /// <summary>
        /// Flat shape background flag.
        /// </summary>
        protected bool m_refBackgroundFlat = true;

        /// <summary>
        /// Flat shape background flag
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Flat", IsBrowsable = true, Category = "Appearance", SubCategory = "Background style")]
        public bool BackgroundFlat
        {
            get { return m_refBackgroundFlat; }
            // Setting the current value again is a no-op, so neither NotifyPropertyChanged nor
            // BackgroundFlatChanged fires. For example, assigning true to the default true raises
            // nothing.
            set
            {
                var oldValue = m_refBackgroundFlat;
                if (m_refBackgroundFlat != value)
                {
                    m_refBackgroundFlat = value;
                    NotifyPropertyChanged("BackgroundFlat");
                    // The event is raised after NotifyPropertyChanged, so bindings have already
                    // been told of the change when typed subscribers receive the old and new
                    // values.
                    RaiseBackgroundFlatChanged(oldValue, m_refBackgroundFlat);
                }
            }
        }

        /// <summary>
        /// Subscribers receive the previous and new flag values, which plain property-change
        /// notification does not carry.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> BackgroundFlatChanged;
        protected void RaiseBackgroundFlatChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscribers the event is skipped rather than invoked on null.
            if (BackgroundFlatChanged != null)
            {
                BackgroundFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion BackgroundFlat

        #region BackgroundRadius
        /// <summary>
        /// Radius of the background's rounded border.
        /// </summary>
        protected double m_refBackgroundRadius = 10;

        /// <summary>
        /// Background's radius.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Radius", IsBrowsable = true, Category = "Appearance", SubCategory = "Background style")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint( Min = 0, Max = 50, Precision = 1)]
        public double BackgroundRadius
        {
            get { return m_refBackgroundRadius; }
            set
            {
                var oldValue = m_refBackgroundRadius;
                // Equality goes through IFWMathHelper.Equal rather than ==, so that helper decides
                // which nearly identical doubles count as unchanged. The setter itself does not
                // clamp, so a value outside the 0 to 50 range declared for the composer is stored
                // as given when it is set from code.
                if (!IFWMathHelper.Equal(m_refBackgroundRadius, value))
                {
                    m_refBackgroundRadius = value;
                    NotifyPropertyChanged("BackgroundRadius");
                    RaiseBackgroundRadiusChanged(oldValue, m_refBackgroundRadius);
                }
            }
        }

        /// <summary>
        /// Carries old and new radius values. With the default of 10, setting 20 delivers (10, 20).
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> BackgroundRadiusChanged;

        protected void RaiseBackgroundRadiusChanged(double refOldValue, double refNewValue)
        {
            if (BackgroundRadiusChanged != null)
            {
                BackgroundRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion BackgroundRadius

        #region BackgroundColor

        /// <summary>
        /// Flipchart's Background Color
        /// </summary>
        protected IFWColor m_refBackgroundColor = new IFWColor("#00000000");

        /// <summary>
        /// Flipchart's Background Color
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(   DisplayedName = "Fill color",
                                     IsBrowsable = true,
                                     Category = "Appearance",
                                     SubCategory = "Background style")]
        public IFWColor BackgroundColor
        {
            get { return m_refBackgroundColor; }
            set
            {
                var oldValue = m_refBackgroundColor;
                // This uses IFWColor's != operator. If that type does not overload it, two
                // separate instances describing the same color count as different, and the events
                // fire.
                if (m_refBackgroundColor != value)
                {
                    m_refBackgroundColor = value;
                    NotifyPropertyChanged("BackgroundColor");
                    RaiseBackgroundColorChanged(oldValue, m_refBackgroundColor);
                }
            }
        }

        /// <summary>
        /// Raised only after the field and NotifyPropertyChanged have both been updated.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;

        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundColorChanged != null)
            {
                BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion BackgroundColor

        #region BackgroundOutlineColor

        /// <summary>
        /// Flipchart's Background Outline Color
        /// </summary>
        protected IFWColor m_refBackgroundOutlineColor = new IFWColor("#00000000");

        /// <summary>
        /// Flipchart's Background Outline Color
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(   DisplayedName = "Outline color",
                                     IsBrowsable = true,
                                     Category = "Appearance",
                                     SubCategory = "Background style")]
        public IFWColor BackgroundOutlineColor
        {
            get { return m_refBackgroundOutlineColor; }
            set
            {
                var oldValue = m_refBackgroundOutlineColor;
                // Same change test as BackgroundColor. Old and new values are only passed on and
                // never compared further here.
                if (m_refBackgroundOutlineColor != value)
                {
                    m_refBackgroundOutlineColor = value;
                    NotifyPropertyChanged("BackgroundOutlineColor");
                    RaiseBackgroundOutlineColorChanged(oldValue, m_refBackgroundOutlineColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundOutlineColorChanged;

        protected void RaiseBackgroundOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundOutlineColorChanged != null)
            {
                BackgroundOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion BackgroundOutlineColor
        #region ShowCurtainShadows
        /// <summary>
        /// Defaults to false, so curtain shadows are off until the property is set.
        /// </summary>
        protected bool m_refShowCurtainShadows;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show curtain shadows", IsBrowsable = true, Category = "Appearance")]
        public bool ShowCurtainShadows
        {
            get { return m_refShowCurtainShadows; }
            set
            {
                if (m_refShowCurtainShadows != value)
                {
                    // Unlike the background setters, the old value is captured only after the
                    // change check, since it is needed only when something changes.
                    var oldValue = m_refShowCurtainShadows;
                    m_refShowCurtainShadows = value;
                    // The hook runs before NotifyPropertyChanged and the typed event. An override
                    // therefore sees the new field value and can finish its own updates before
                    // bindings or subscribers react.
                    HandleShowCurtainShadowsChanged(oldValue, m_refShowCurtainShadows);
                    NotifyPropertyChanged("ShowCurtainShadows");
                    RaiseShowCurtainShadowsChanged(oldValue, m_refShowCurtainShadows);
                }
            }
        }

        /// <summary>
        /// Empty by default. Subclasses override it to apply the shadow setting, receiving the same
        /// old and new pair that the event later carries.
        /// </summary>
        protected virtual void HandleShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Fires last in the setter sequence, after the hook and NotifyPropertyChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowCurtainShadowsChanged;

        protected void RaiseShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowCurtainShadowsChanged != null)
            {
                ShowCurtainShadowsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion ShowCurtainShadows

        /// <summary>
        /// Each of these overrides only adds IsBrowsable = false to hide the base setting from the
        /// composer. Reads and writes go straight to the base implementation, so behaviour and
        /// notifications stay as the base defines them.
        /// </summary>
        [IFWComposerAttribute(IsBrowsable = false)]
        public override double Elasticity
        {
            get
            {
                return base.Elasticity;
            }
            set
            {
                base.Elasticity = value;
            }
        }

        /// <summary>
        /// Recentering time stays settable from code but is not offered in the composer.
        /// </summary>
        [IFWComposerAttribute(IsBrowsable = false)]
        public override double RecenterTime
        {
            get
            {
                return base.RecenterTime;
            }
            set
            {
                base.RecenterTime = value;
            }
        }

        /// <summary>
        /// The scroll indicator setting is passed through unchanged and hidden from the composer.
        /// </summary>
        [IFWComposerAttribute(IsBrowsable = false)]
        public override bool ShowScrollIndicator
        {
            get
            {
                return base.ShowScrollIndicator;
            }
            set
            {
                base.ShowScrollIndicator = value;
            }
        }

        /// <summary>
        /// Item height and width are both passed straight to the base, so any sizing logic there
        /// still applies.
        /// </summary>
        [IFWComposerAttribute(IsBrowsable = false)]
        public override double ItemHeight
        {
            get
            {
                return base.ItemHeight;
            }
            set
            {
                base.ItemHeight = value;
            }
        }

        [IFWComposerAttribute(IsBrowsable = false)]
        public override double ItemWidth
        {
            get
            {
                return base.ItemWidth;
            }
            set
            {
                base.ItemWidth = value;
            }
        }
    }

    #region Fade SlideShowCollectionViewVM
    /// <summary>
    /// Registers the slideshow view model under the definition name "FadeSlideShow" and ties it to
    /// the flip-chart container family type. The class adds no members, so it behaves exactly like
    /// its base.
    /// </summary>
    [IFWCollectionViewDefinitionAttribute(Name= "FadeSlideShow", ContainerFamilyType = typeof(IIFWFlipChartContainerFamily))]
    public class IFWFadeSlideShowCollectionViewVM : IFWSlideShowCollectionViewVM
    {
    }
    #endregion Fade SlideShowCollectionViewVM
}
