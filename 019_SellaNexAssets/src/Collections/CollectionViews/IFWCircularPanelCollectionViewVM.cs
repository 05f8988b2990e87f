/*
 * View model for a collection view that lays its items out on a circular arc. It exposes the arc's
 * geometry (start angle, total angle, midpoint, inner radius, per-item angle and spacing) and its
 * look (colors, curtain shadows) as observable properties. Every setter follows the same path:
 * check the new value against the old one (and against a range for most numeric ones), store it,
 * call a virtual Handle hook, call NotifyPropertyChanged, then raise a typed event carrying the
 * old and new values. The inherited control, scroll and open members are overridden only to carry
 * composer and interface attributes; their bodies forward to the base class unchanged.
 */
using System.Windows.Media;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Services;
using SellaNex.Maths;
using SellaNex.Assets.Composites;
using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
	/// <summary>
	/// The two attributes register this view model with the composer under the same displayed name
	/// and tie it to the circular panel container family, so it is offered for containers of that
	/// family.
	/// </summary>
	[IFWCollectionViewDefinition(Name = "Circular Panel", ContainerFamilyType = typeof(IIFWCircularPanelContainerFamily))]
	[IFWComposer(DisplayedName = "Circular Panel", IsBrowsable = true)]
	public class IFWCircularPanelCollectionViewVM : IFWAbstractWithoutFocusCollectionViewVM
	{
        #region Fields
        /// <summary>
        /// Angle limits in degrees. They are shared by the composer range attributes and by the
        /// Validate methods, so changing them moves both the editor bounds and the runtime
        /// rejection bounds.
        /// </summary>
        protected   const double        c_MIN_ANGLE                             = 0.0;
		protected   const double        c_MAX_ANGLE                             = 360.0;
		/// <summary>
		/// Inner radius limits. Unlike the angle limits, these bound the range to 0–1, and
		/// ValidateInnerRadiusChange rejects anything outside it.
		/// </summary>
		protected   const double        c_MIN_INNER_RADIUS                      = 0.0;
        protected   const double        c_MAX_INNER_RADIUS                      = 1.0;

        /// <summary>
        /// Defaults for a new instance. CircularPanelAngle and CenterAngle both start at 210,
        /// InnerRadius at 0.3, ItemAngle at 40 and ItemSpacing at 5, and each of these lies inside
        /// the range its validator accepts.
        /// </summary>
        protected   double              m_refCircularPanelAngle                 = 210.0;
        protected   double              m_refCenterAngle                        = 210.0;
		protected   double              m_refInnerRadius                        = 0.3;
		/// <summary>
		/// No initializer, so the starting angle defaults to 0.0.
		/// </summary>
		protected   double              m_refFirstAngle;
		/// <summary>
		/// Starts true; the property that wraps this field is hidden from the composer (IsBrowsable
		/// = false).
		/// </summary>
		protected   bool                m_refIsUniformItemAngle                 = true;
		protected   double              m_refItemAngle                          = 40.0;
		protected   double              m_refItemSpacing                        = 5.0;
		/// <summary>
		/// Colors are built from ARGB hex strings; the first two hex digits give the alpha, so the
		/// fill starts fully transparent while the outline and item fill start half transparent.
		/// </summary>
		protected   IFWColor            m_refOutlineColor                       = new IFWColor("#7FCCCCCC");
        protected   IFWColor            m_refFillColor                          = new IFWColor("#00CCCCCC");
        protected   IFWColor            m_refItemFillColor                      = new IFWColor("#7FCCCCCC");
		protected   bool                m_refIsCurtainShadowsVisible            = true;

        /// <summary>
        /// Static, so every instance returns the same icon object from Icon. Both URIs are pack
        /// URIs into a resource assembly and resolve only when that assembly is loaded.
        /// </summary>
        protected   static  IFWIcon     circularPanelIcon                       = new IFWIcon() { Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_circular_panel_16x16.png", UriKind.RelativeOrAbsolute), Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_circular_panel_32x32.png", UriKind.RelativeOrAbsolute) };
        #endregion

        #region Init
        /// <summary>
        /// Turns off the inherited navigation controls, scroll indicator and initial scroll effect
        /// for this kind of view. These assignments go through the overridden properties below,
        /// which forward to the base class, so any change logic in the base setters runs here too.
        /// </summary>
        public IFWCircularPanelCollectionViewVM()
		{
			ShowControls = false;
			ShowScrollIndicator = false;
            InitialScrollEffect = false;
        }
		#endregion

        #region Events
        #region StartedScrolling
        /// <summary>
        /// The IFWCircularPanelCollectionViewVM.StartedScrolling event allows the control layer to be informed when scroll has been started.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the scroll of Circular Panel has been started.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "Circular Panel", SubCategory = " ", Family = " ", DisplayedName = "Starts scrolling", Description = "Raised when the scroll of Circular Panel has been started.", IsBrowsable = false)]
        public event IFWTreeEventHandler StartedScrolling
        {
            // The handlers are stored by the tree event system under the static
            // StartedScrollingTreeEvent key rather than in a delegate field, so the event can
            // bubble through the view model tree.
            add { AddTreeEventHandler(StartedScrollingTreeEvent, value); }
            remove { RemoveTreeEventHandler(StartedScrollingTreeEvent, value); }
        }

        /// <summary>
        /// Created once per type. It is registered as bubbling and dispatched, so a raise travels
        /// from this view model up toward its ancestors.
        /// </summary>
        public static IFWTreeEvent StartedScrollingTreeEvent = new IFWDispatchableTreeEvent("StartedScrolling", IFWRoutingMode.Bubbling, IFWDispatchingModes.eDispatched);

        /// <summary>
        /// Raises StartedScrolling with this instance as source; no code in this class calls it.
        /// </summary>
        protected void RaiseStartedScrolling()
        {
            RaiseEvent(new IFWTreeEventArgs(StartedScrollingTreeEvent, this));
        }
        #endregion

        #region LastItemReached
        /// <summary>
        /// Same event as the base class's LastItemReachedTreeEvent. The override only adds composer
        /// and interface attributes, so handlers attached here and through the base are the same
        /// set.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the last item has been reached.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "Circular Panel", SubCategory = " ", Family = " ", DisplayedName = "Last item is reached", Description = "Raised when the last item has been reached.", IsBrowsable = true)]
        public override event IFWTreeEventHandler LastItemReached
        {
            // Uses the base class's static tree event, so RaiseEvent calls in the base reach
            // handlers added through this override.
            add { base.AddTreeEventHandler(IFWAbstractIndexCollectionViewVM.LastItemReachedTreeEvent, value); }
            remove { base.RemoveTreeEventHandler(IFWAbstractIndexCollectionViewVM.LastItemReachedTreeEvent, value); }
        }
        #endregion
        #endregion

        #region Properties
        #region Icon
        /// <summary>
        /// Returns the shared static icon, never a per-instance copy.
        /// </summary>
        public override IFWIcon Icon
        {
            get { return circularPanelIcon; }
        }
        #endregion

        #region Specifics

        [IFWComposer(DisplayedName = "Starting point", IsBrowsable = true, Category = "Appearance", Description = "Distance, in degrees, separating the beginning of the circular collection from vertical")]
		[IFWViewModelInterfaceProperty()]
        [IFWComposerRangeConstraint(Min = c_MIN_ANGLE, Max = c_MAX_ANGLE, Precision = 1.0f)]
        public double FirstAngle
        {
            get { return m_refFirstAngle; }
            set
            {
                // Captured before the assignment so the hook and the event can report the previous
                // value.
                double refOldValue = m_refFirstAngle;

                // FirstAngle only checks for a change, through IFWMathHelper.Equal rather than ==,
                // and has no range check of its own. A value outside 0–360 written from code is
                // stored as is; only the composer attribute states the 0–360 bounds.
                if(!IFWMathHelper.Equal(m_refFirstAngle, value))
                {
                    m_refFirstAngle = value;

                    // The hook runs before NotifyPropertyChanged and the typed event, so a
                    // subclass can update dependent state before bindings and listeners see the
                    // new value. The same hook, notify, raise order is used by every setter in
                    // this class.
                    HandleFirstAngleChanged(refOldValue, m_refFirstAngle);
                    NotifyPropertyChanged("FirstAngle");
                    RaiseFirstAngleChanged(refOldValue, m_refFirstAngle);
                }
            }
        }

        /// <summary>
        /// Typed change event alongside NotifyPropertyChanged; listeners get both old and new
        /// values without reading the property again.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> FirstAngleChanged;

        /// <summary>
        /// Does nothing when no handler is attached; the null check avoids calling a null delegate.
        /// </summary>
        protected void RaiseFirstAngleChanged(double refOldValue, double refNewValue)
        {
            if (FirstAngleChanged != null)
            {
                FirstAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; a subclass overrides it to react to a new starting angle.
        /// </summary>
        protected virtual void HandleFirstAngleChanged(double refOldValue, double refNewValue)
        {
        }

        #region CircularPanelAngle

        /// <summary>
        /// The total arc covered by the collection, in degrees.
        /// </summary>
        [IFWComposer(DisplayedName = "Collection size", IsBrowsable = true, Category = "Appearance", Description = "Distance, in degrees, covered by the circular collection")]
        [IFWViewModelInterfaceProperty()]
        [IFWComposerRangeConstraint(Min = c_MIN_ANGLE, Max = c_MAX_ANGLE, Precision = 1.0f)]
        public double CircularPanelAngle
        {
            get { return m_refCircularPanelAngle; }
            set
            {
                double refOldValue = m_refCircularPanelAngle;

                // The validator combines the range check and the change check, so rejected and
                // unchanged writes both end here without notification. Example: with the field at
                // 210, writing 400 fails the <= 360 test and the field stays 210; writing 210
                // fails the equality test; writing 360 is accepted because both bounds are
                // inclusive.
                if(ValidateCircularPanelAngleChange(m_refCircularPanelAngle, value))
                {
                    m_refCircularPanelAngle = value;

                    HandleCircularPanelAngleChanged(refOldValue, m_refCircularPanelAngle);
                    NotifyPropertyChanged("CircularPanelAngle");
                    RaiseCircularPanelAngleChanged(refOldValue, m_refCircularPanelAngle);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> CircularPanelAngleChanged;

        protected void RaiseCircularPanelAngleChanged(double refOldValue, double refNewValue)
        {
            if (CircularPanelAngleChanged != null)
            {
                CircularPanelAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Virtual, so a subclass can widen or narrow what CircularPanelAngle accepts. A false
        /// return makes the setter skip the store, the hook and both notifications.
        /// </summary>
        protected virtual bool ValidateCircularPanelAngleChange(double oldValue, double newValue)
        {
            // Both bounds are inclusive. The change test uses IFWMathHelper.Equal, so a new value
            // that helper treats as equal to the old one counts as no change.
            return newValue >= c_MIN_ANGLE && newValue <= c_MAX_ANGLE && !IFWMathHelper.Equal(oldValue, newValue);
        }

        /// <summary>
        /// Empty by default; a subclass overrides it to react to a new arc size.
        /// </summary>
        protected virtual void HandleCircularPanelAngleChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region center angle

        /// <summary>
        /// The composer description says this value is calculated from Starting point and
        /// Collection size. In this class the setter only stores what it is given, and nothing here
        /// recomputes it when FirstAngle or CircularPanelAngle change.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Midpoint", IsBrowsable = true, Category = "Appearance", Description = "Distance, in degrees, from the Starting Point to a point halfway through the collection. This property is automatically calculated using the \"Starting point\" and \"Collection size\" values.  Useful, for example, as an input value when spawning a new Circular Panel collection around an existing collection")]
        [IFWComposerRangeConstraint(Min = c_MIN_ANGLE, Max = c_MAX_ANGLE, Precision = 1.0f)]
        public double CenterAngle
        {
            get { return m_refCenterAngle; }
            set
            {
                double refOldValue = m_refCenterAngle;

                // Same 0–360 inclusive range and change test as CircularPanelAngle. Example:
                // writing -10 is rejected and the field keeps its old value without raising
                // CenterAngleChanged.
                if(ValidateCenterAngleChange(m_refCenterAngle, value))
                {
                    m_refCenterAngle = value;

                    HandleCenterAngleChanged(refOldValue, m_refCenterAngle);
                    NotifyPropertyChanged("CenterAngle");
                    RaiseCenterAngleChanged(refOldValue, m_refCenterAngle);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> CenterAngleChanged;

        protected void RaiseCenterAngleChanged(double refOldValue, double refNewValue)
        {
            if (CenterAngleChanged != null)
            {
                CenterAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Virtual, so a subclass can change what CenterAngle accepts. A false return suppresses
        /// the store and all notifications.
        /// </summary>
        protected virtual bool ValidateCenterAngleChange(double oldValue, double newValue)
        {
            return newValue >= c_MIN_ANGLE && newValue <= c_MAX_ANGLE && !IFWMathHelper.Equal(oldValue, newValue);
        }

        protected virtual void HandleCenterAngleChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region InnerRadius
        /// <summary>
        /// Bounded to 0–1 both by the composer attribute and by ValidateInnerRadiusChange, with an
        /// editor precision of 0.01.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Inner radius", IsBrowsable = true, Category = "Appearance", Description = "Distance from the center of the collection (imagined as a complete circle) to its inner edge")]
        [IFWComposerRangeConstraint(Min = c_MIN_INNER_RADIUS, Max = c_MAX_INNER_RADIUS, Precision = 0.01)]
        public double InnerRadius
        {
            get { return m_refInnerRadius; }
            set
            {
                double refOldValue = m_refInnerRadius;

                // Example: from the default 0.3, writing 1.5 fails the <= 1.0 test and is dropped;
                // writing 1.0 is stored and raises InnerRadiusChanged with old 0.3 and new 1.0.
                if(ValidateInnerRadiusChange(m_refInnerRadius, value))
                {
                    m_refInnerRadius = value;

                    HandleInnerRadiusChanged(refOldValue, m_refInnerRadius);
                    NotifyPropertyChanged("InnerRadius");
                    RaiseInnerRadiusChanged(refOldValue, m_refInnerRadius);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> InnerRadiusChanged;

        protected void RaiseInnerRadiusChanged(double refOldValue, double refNewValue)
        {
            if (InnerRadiusChanged != null)
            {
                InnerRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Uses the inner radius limits rather than the angle limits, unlike the other numeric
        /// validators.
        /// </summary>
        protected virtual bool ValidateInnerRadiusChange(double oldValue, double newValue)
        {
            return newValue >= c_MIN_INNER_RADIUS && newValue <= c_MAX_INNER_RADIUS && !IFWMathHelper.Equal(oldValue, newValue);
        }

        protected virtual void HandleInnerRadiusChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region IsUniformItemAngle

        /// <summary>
        /// Hidden from the composer but still part of the view model interface. A plain bool
        /// comparison decides whether anything changes.
        /// </summary>
        [IFWComposer(DisplayedName = "IsUniformItemAngle", IsBrowsable = false, Category = "Appearance", Description = "IsUniformItemAngle in horizontal orientation")]
		[IFWViewModelInterfaceProperty()]
        public bool IsUniformItemAngle
        {
            get { return m_refIsUniformItemAngle; }
            set
            {
                var refOldValue = m_refIsUniformItemAngle;

                // Writing the current value is a no-op: no hook, no notification, no event.
                if(m_refIsUniformItemAngle != value)
                {
                    m_refIsUniformItemAngle = value;

                    HandleIsUniformItemAngleChanged(refOldValue, m_refIsUniformItemAngle);
                    NotifyPropertyChanged("IsUniformItemAngle");
                    RaiseIsUniformItemAngleChanged(refOldValue, m_refIsUniformItemAngle);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsUniformItemAngleChanged;

        protected void RaiseIsUniformItemAngleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsUniformItemAngleChanged != null)
            {
                IsUniformItemAngleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleIsUniformItemAngleChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region ItemAngle

        /// <summary>
        /// The angle taken by each item, bounded to 0–360 by both the attribute and the validator.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Item angle", IsBrowsable = true, Category = "Appearance", Description = "Distance, in degrees, covered by each item in the collection")]
        [IFWComposerRangeConstraint(Min = c_MIN_ANGLE, Max = c_MAX_ANGLE, Precision = 1.0f)]
        public double ItemAngle
        {
            get { return m_refItemAngle; }
            set
            {
                double refOldValue = m_refItemAngle;

                // Example: with the default 40, writing 45 stores it and raises ItemAngleChanged
                // with old 40 and new 45; writing 361 is dropped.
                if(ValidateItemAngleChange(m_refItemAngle, value))
                {
                    m_refItemAngle = value;

                    HandleItemAngleChanged(refOldValue, m_refItemAngle);
                    NotifyPropertyChanged("ItemAngle");
                    RaiseItemAngleChanged(refOldValue, m_refItemAngle);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ItemAngleChanged;

        protected void RaiseItemAngleChanged(double refOldValue, double refNewValue)
        {
            if (ItemAngleChanged != null)
            {
                ItemAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Virtual validator for ItemAngle, using the angle limits and the IFWMathHelper.Equal
        /// change test.
        /// </summary>
        protected virtual bool ValidateItemAngleChange(double oldValue, double newValue)
        {
            return newValue >= c_MIN_ANGLE && newValue <= c_MAX_ANGLE && !IFWMathHelper.Equal(oldValue, newValue);
        }

        protected virtual void HandleItemAngleChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region ItemSpacing

        /// <summary>
        /// Has no range attribute, so the composer does not bound it, but the setter still checks
        /// the value against the 0–360 angle limits.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Item spacing", IsBrowsable = true, Category = "Appearance", Description = "Distance, in degrees, of the space separating each item in the collection")]
        public double ItemSpacing
        {
            get { return m_refItemSpacing; }
            set
            {
                double refOldValue = m_refItemSpacing;

                // Example: writing -5 is rejected because it is below c_MIN_ANGLE; writing 0 is
                // accepted and removes the gap between items.
                if(ValidateItemSpacingChange(m_refItemSpacing, value))
                {
                    m_refItemSpacing = value;

                    HandleItemSpacingChanged(refOldValue, m_refItemSpacing);
                    NotifyPropertyChanged("ItemSpacing");
                    RaiseItemSpacingChanged(refOldValue, m_refItemSpacing);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ItemSpacingChanged;

        protected void RaiseItemSpacingChanged(double refOldValue, double refNewValue)
        {
            if (ItemSpacingChanged != null)
            {
                ItemSpacingChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Reuses the angle constants, so spacing is checked in degrees with the same 0–360 limits
        /// as the other angles.
        /// </summary>
        protected virtual bool ValidateItemSpacingChange(double oldValue, double newValue)
        {
            return newValue >= c_MIN_ANGLE && newValue <= c_MAX_ANGLE && !IFWMathHelper.Equal(oldValue, newValue);
        }

        protected virtual void HandleItemSpacingChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion
        #endregion

        #region Outline color

        /// <summary>
        /// Color properties check for a change and nothing else; there is no range or validity
        /// test.
        /// </summary>
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Appearance", Description = "Color of the outline of the Circular Panel")]
        [IFWViewModelInterfaceProperty()]
        public IFWColor OutlineColor
        {
            get { return m_refOutlineColor; }
            set
            {
                IFWColor refOldValue = m_refOutlineColor;

                // The comparison uses IFWColor's != operator; what counts as the same color
                // depends on how IFWColor defines equality.
                if (m_refOutlineColor != value)
                {
                    m_refOutlineColor = value;

                    HandleOutlineColorChanged(refOldValue, m_refOutlineColor);
                    NotifyPropertyChanged("OutlineColor");
                    RaiseOutlineColorChanged(refOldValue, m_refOutlineColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> OutlineColorChanged;

        protected void RaiseOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (OutlineColorChanged != null)
            {
                OutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; a subclass overrides it to react to a new outline color.
        /// </summary>
        protected virtual void HandleOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region Fill color

        /// <summary>
        /// Background fill of the whole panel; it starts fully transparent.
        /// </summary>
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Appearance", Description = "Color used to fill the background of the circular panel")]
        [IFWViewModelInterfaceProperty()]
        public IFWColor FillColor
		{
			get { return m_refFillColor; }
			set
			{
				IFWColor refOldValue = m_refFillColor;

				// Same change test as OutlineColor; assigning the current color raises nothing.
				if(m_refFillColor != value)
				{
					m_refFillColor = value;

					HandleFillColorChanged(refOldValue, m_refFillColor);
					NotifyPropertyChanged("FillColor");
					RaiseFillColorChanged(refOldValue, m_refFillColor);
				}
			}
        }

        public event IFWPropertyChangedEventHandler<IFWColor> FillColorChanged;

        protected void RaiseFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (FillColorChanged != null)
            {
                FillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region Item fill color

        /// <summary>
        /// Background fill applied to the items, separate from the panel's own FillColor.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Item fill color", IsBrowsable = true, Category = "Appearance", Description = "Color to fill the background of items")]
        public IFWColor ItemFillColor
		{
			get { return m_refItemFillColor; }
			set
			{
				IFWColor refOldValue = m_refItemFillColor;

				// Change test through IFWColor's != operator, followed by the usual hook, notify,
				// raise order.
				if(m_refItemFillColor != value)
				{
					m_refItemFillColor = value;

					HandleItemFillColorChanged(refOldValue, m_refItemFillColor);
					NotifyPropertyChanged("ItemFillColor");
					RaiseItemFillColorChanged(refOldValue, m_refItemFillColor);
				}
			}
		}

        public event IFWPropertyChangedEventHandler<IFWColor> ItemFillColorChanged;

        protected void RaiseItemFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ItemFillColorChanged != null)
            {
                ItemFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleItemFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region IsCurtainShadowsVisible

        /// <summary>
        /// Toggles the edge shading that indicates more content can be scrolled into view; it
        /// starts true.
        /// </summary>
        [IFWComposer(DisplayedName = "Show curtain shadow", IsBrowsable = true, Category = "Appearance", Description = "Toggle whether or not a graphic effect should be displayed on either edge of the collection to indicate that unseen content can be scrolled into view")]
        [IFWViewModelInterfaceProperty()]
        public bool IsCurtainShadowsVisible
        {
            get { return m_refIsCurtainShadowsVisible; }
            set
            {
                bool refOldValue = m_refIsCurtainShadowsVisible;

                // A plain bool comparison; toggling twice raises two change events, and writing
                // the same value raises none.
                if (m_refIsCurtainShadowsVisible != value)
                {
                    m_refIsCurtainShadowsVisible = value;

                    HandleIsCurtainShadowsVisibleChanged(refOldValue, m_refIsCurtainShadowsVisible);
                    NotifyPropertyChanged("IsCurtainShadowsVisible");
                    RaiseIsCurtainShadowsVisibleChanged(refOldValue, m_refIsCurtainShadowsVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsCurtainShadowsVisibleChanged;

        protected void RaiseIsCurtainShadowsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCurtainShadowsVisibleChanged != null)
            {
                IsCurtainShadowsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; a subclass overrides it to show or hide the shadows.
        /// </summary>
        protected virtual void HandleIsCurtainShadowsVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region Common

        #region SelectedIndex
        /// <summary>
        /// These overrides only add IsBrowsable = false, hiding the inherited members from the
        /// composer. They read and write straight through to the base, so the behavior and any base
        /// notifications are unchanged.
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { base.SelectedIndex = value; }
        }
        #endregion

        #region ShowControls
        /// <summary>
        /// Hidden from the composer; the constructor sets it to false through this override.
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public override bool ShowControls
        {
            get { return base.ShowControls; }
            set { base.ShowControls = value; }
        }
        #endregion

        #region ShowScrollIndicator
        [IFWComposer(IsBrowsable = false)]
        public override bool ShowScrollIndicator
        {
            get { return base.ShowScrollIndicator; }
            set { base.ShowScrollIndicator = value; }
        }
        #endregion

        #region ControlsFlat
        [IFWComposer(IsBrowsable = false)]
        public override bool ControlsFlat
        {
            get { return base.ControlsFlat; }
            set { base.ControlsFlat = value; }
        }
        #endregion

        #region ControlsShadow
        [IFWComposer(IsBrowsable = false)]
        public override bool ControlsShadow
        {
            get { return base.ControlsShadow; }
            set { base.ControlsShadow = value; }
        }
        #endregion

        #region ControlsRadius
        [IFWComposer(IsBrowsable = false)]
        public override double ControlsRadius
        {
            get { return base.ControlsRadius; }
            set { base.ControlsRadius = value; }
        }
        #endregion

        #region ControlsFillColor
        [IFWComposer(IsBrowsable = false)]
        public override IFWColor ControlsFillColor
        {
            get { return base.ControlsFillColor; }
            set { base.ControlsFillColor = value; }
        }
        #endregion

        #region ControlsOutlineColor
        [IFWComposer(IsBrowsable = false)]
        public override IFWColor ControlsOutlineColor
        {
            get { return base.ControlsOutlineColor; }
            set { base.ControlsOutlineColor = value; }
        }
        #endregion
        #endregion

        #endregion

        #region CollectionViewVM
        /// <summary>
        /// Left empty, so calls to it on this view do nothing, and whatever the base implementation
        /// would do to a container's item size does not happen here.
        /// </summary>
        protected override void UpdateItemSize(IFWContainerVM refContainerVM)
        {
        }
		#endregion

        #region Scroll

        #region ScrollToAsset
        /// <summary>
        /// IFWCircularPanelCollectionViewVM.ScrollToAsset should be used to scroll a Circular Panel directly to an asset using its Name property.
        /// </summary>
        /// <param name="strAssetName">The name of the asset on which to scroll.</param>
        [IFWViewModelInterfaceMethod(Description = "Scroll to an asset using its Name property.")]
        [IFWComposer(Category = "Circular Panel", SubCategory = " ", Family = " ", DisplayedName = "Scroll to an asset", Description = "Scroll to an asset using its Name property.", IsBrowsable = true)]
        public override void ScrollToAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name")]
        [IFWComposer(DisplayedName = "Asset name")]
        string strAssetName)
        {
            // Forwards unchanged to the base; the override exists to attach the Circular Panel
            // composer and interface attributes.
            base.ScrollToAsset(strAssetName);
        }
        #endregion

        #region OpenAsset
        /// <summary>
        /// IFWCircularPanelCollectionViewVM.OpenAsset should be used to open a copy of the asset outside of a Circular Panel.
        /// </summary>
        /// <param name="assetName">Asset name.</param>
        /// <param name="x">X position.</param>
        /// <param name="y">Y position.</param>
        /// <param name="orientation">Orientation.</param>
        [IFWComposer(Category = "Circular Panel", SubCategory = " ", Family = " ", DisplayedName = "Open asset", Description = "Open a copy of the asset outside of collection.", IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the asset outside of collection.")]
        public override void OpenAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name")]
        [IFWComposer(DisplayedName = "Asset name")]
        string assetName,
        [IFWComposer(DisplayedName = "X")]
        [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)]
        double x,
        [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)]
        [IFWComposer(DisplayedName = "Y")]
        double y,
        [IFWComposer(DisplayedName = "Orientation")]
        [IFWComposerRangeConstraint(Min = 0.0f, Max = 360.0f, Precision = 1.0f)]
        [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)]
        double orientation)
        {
            // Forwards all four arguments unchanged to the base. The attributes mark the method
            // hidden from the composer (IsBrowsable = false) but keep it on the view model
            // interface, with X, Y and orientation defaulting to 0.
            base.OpenAsset(assetName, x, y, orientation);
        }
        #endregion

        #region CloseAllOpenedCollectionItems
        /// <summary>
        /// IFWCircularPanelCollectionViewVM.CloseAllOpenedCollectionItems should be used to programmatically close all opened collection items.
        /// <par />
        /// This operation will call the Close method on each opened item.
        /// This is equivalent to a user tapping to each opened item.
        /// </summary>
        [IFWComposer(Category = "Circular Panel", SubCategory = " ", Family = " ", DisplayedName = "Close all opened collection items", Description = "Close all opened collection items.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Close all opened collection items.")]
        public override void CloseAllOpenedCollectionItems()
        {
            // Forwards to the base, which does the actual closing; this override only attaches the
            // composer and interface attributes.
            base.CloseAllOpenedCollectionItems();
        }
        #endregion

        #region OpenItem

        /// <summary>
        /// IFWCircularPanelCollectionViewVM.OpenItem should be used to open a copy of the asset outside of a Circular Panel.
        /// WARNING : this action only works if the asset is visible.
        /// </summary>
        /// <param name="nIndex">Item index.</param>
        /// <param name="dX">X position.</param>
        /// <param name="dY">Y position.</param>
        /// <param name="dOrientation">Orientation</param>
        [IFWComposer(Category = "Circular Panel", SubCategory = " ", Family = " ", DisplayedName = "Open item", Description = "Open a copy of the asset outside of collection. WARNING : this action only works if the asset is visible.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the asset outside of collection.")]
		public override void OpenItem([IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1)]
        [IFWComposer(DisplayedName = "Index")]
        int nIndex,
        [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)]
        [IFWComposer(DisplayedName = "X")]
        double dX,
        [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)]
        [IFWComposer(DisplayedName = "Y")]
        double dY,
        [IFWComposer(DisplayedName = "Orientation")]
        [IFWComposerRangeConstraint(Min = 0.0f, Max = 360.0f, Precision = 1.0f)]
        [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)]
        double dOrientation)
        {
            // Forwards unchanged to the base. The interface attribute gives the index a default of
            // 1 and the composer attribute bounds orientation to 0–360 in the editor.
            base.OpenItem(nIndex, dX, dY, dOrientation);
        }

        #endregion
        #endregion
    }
}
