/*
 * Provides the style settings of a toggle button view on top of the abstract toggle button trigger
 * view model: flat and shadow flags, a corner radius, an outline color, and veil colors for the
 * pressed and checked states. Every property stores its value in a protected field and, on change,
 * calls NotifyPropertyChanged with its name and then raises its own typed event with the old and
 * new values. Flat, Shadow, Radius and OutlineColor decide changes inline. The two veil colors
 * instead pass through an overridable validation method and then a virtual handling hook before
 * notification.
 */
namespace SellaNex.Assets.Activities.AssetViews {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::SellaNex.Common;
    using global::SellaNex.Maths;
    using global::SellaNex.MVVM.ViewModel;
    using global::SellaNex.MVVM.ViewModel.Attributes;
    using global::SellaNex.Assets.Attributes;
    using global::SellaNex.Assets.Activities.Contracts;
    using global::SellaNex.Attributes;
    
    /// <summary>
    /// The attributes register this view as "ToggleButton" for the IIFWToggleTriggerContract and
    /// show it in the composer as "Toggle button".
    /// </summary>
    [IFWAssetViewDefinition(Name = "ToggleButton", ContractType = typeof(global::SellaNex.Assets.Activities.Contracts.IIFWToggleTriggerContract))]
    [IFWComposer(DisplayedName = "Toggle button", IsBrowsable = true)]
    public class IFWToggleButtonTriggerViewVM : IFWAbstractToggleButtonTriggerViewVM {
        /// <summary>
        /// The two flags start false because they have no initializer, and the radius starts at 10.
        /// </summary>
        protected bool m_refFlat;
        protected bool m_refShadow;
        protected double m_refRadius = 10d;
        /// <summary>
        /// Field initializers run for each new instance, so every view model gets its own IFWColor
        /// objects built from these hex strings.
        /// </summary>
        protected IFWColor m_refOutlineColor = new IFWColor("#7F000000");
        protected IFWColor m_refPressedVeilColor = new IFWColor("#7F000000");
        protected IFWColor m_refCheckedVeilColor = new IFWColor("#B2DEDEDE");
        
        public event IFWPropertyChangedEventHandler<bool> FlatChanged;
        
         [IFWViewModelInterfaceProperty()]
         [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Style")]
        public bool Flat {
            get {
                return m_refFlat;
            }
            set {
                bool refOldValue = m_refFlat;
                // Unlike the veil colors, this setter has no validation or handling hook. A
                // subclass cannot intercept the change before NotifyPropertyChanged runs, and can
                // only subscribe to FlatChanged.
                if ((this.m_refFlat != value)) {
                    this.m_refFlat = value;
                    this.NotifyPropertyChanged("Flat");
                    this.RaiseFlatChanged(refOldValue, this.m_refFlat);
                }
            }
        }
        
        protected void RaiseFlatChanged(bool refOldValue, bool refNewValue) {
            if ((this.FlatChanged != null)) {
                this.FlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        
        public event IFWPropertyChangedEventHandler<bool> ShadowChanged;
        
         [IFWViewModelInterfaceProperty()]
         [IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Style")]
        public bool Shadow {
            get {
                return m_refShadow;
            }
            set {
                bool refOldValue = m_refShadow;
                // The Shadow setter follows the same plain sequence as Flat. Assigning false to a
                // fresh instance does nothing, because the field already defaults to false.
                if ((this.m_refShadow != value)) {
                    this.m_refShadow = value;
                    this.NotifyPropertyChanged("Shadow");
                    this.RaiseShadowChanged(refOldValue, this.m_refShadow);
                }
            }
        }
        
        protected void RaiseShadowChanged(bool refOldValue, bool refNewValue) {
            if ((this.ShadowChanged != null)) {
                this.ShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        
        public event IFWPropertyChangedEventHandler<double> RadiusChanged;
        
         /// <summary>
         /// The range attribute gives the composer bounds of 0 to 50 with a precision of 1. The
         /// setter itself does not clamp, so assigning 60 in code stores 60 and reports it as a
         /// change.
         /// </summary>
         [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
         [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Style")]
         [IFWViewModelInterfaceProperty()]
        public double Radius {
            get {
                return m_refRadius;
            }
            set {
                double refOldValue = m_refRadius;
                // The comparison goes through IFWMathHelper.Equal rather than the == operator, so
                // a change is accepted only when that helper reports the two doubles as different.
                if ((IFWMathHelper.Equal(m_refRadius, value) == false)) {
                    this.m_refRadius = value;
                    this.NotifyPropertyChanged("Radius");
                    this.RaiseRadiusChanged(refOldValue, this.m_refRadius);
                }
            }
        }
        
        /// <summary>
        /// Raise the RadiusChanged event
        /// </summary>
        protected void RaiseRadiusChanged(double refOldValue, double refNewValue) {
            // Handlers receive the radius before and after the change, for example 10 and 12 when
            // a fresh instance is set to 12.
            if ((this.RadiusChanged != null)) {
                this.RadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        
        public event IFWPropertyChangedEventHandler<IFWColor> OutlineColorChanged;
        
         [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Style")]
         [IFWViewModelInterfaceProperty()]
        public IFWColor OutlineColor {
            get {
                return m_refOutlineColor;
            }
            set {
                IFWColor refOldValue = m_refOutlineColor;
                // Whether two colors count as equal depends on how IFWColor defines the !=
                // operator. When it reports them as equal, no notification or event occurs.
                if ((this.m_refOutlineColor != value)) {
                    this.m_refOutlineColor = value;
                    this.NotifyPropertyChanged("OutlineColor");
                    this.RaiseOutlineColorChanged(refOldValue, this.m_refOutlineColor);
                }
            }
        }
        
        protected void RaiseOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue) {
            if ((this.OutlineColorChanged != null)) {
                this.OutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Event raised when the PressedVeilColor property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> PressedVeilColorChanged;
        
         [IFWViewModelInterfaceProperty()]
         [IFWComposer(Description = "Indicates the color of the veil when button is pressed", DisplayedName = "Pressed color", Category = "Style", IsBrowsable = true)]
        public IFWColor PressedVeilColor {
            get {
                return m_refPressedVeilColor;
            }
            set {
                IFWColor refOldValue = m_refPressedVeilColor;
                // Here the decision is delegated to a virtual method, so a subclass can reject a
                // requested color or accept one the default check would skip. Only when it returns
                // true does the field change and the hook, notification and event run, in that
                // order.
                if (ValidatePressedVeilColorChange(refOldValue, value)) {
                    m_refPressedVeilColor = value;
                    HandlePressedVeilColorChanged(refOldValue, m_refPressedVeilColor);
                    NotifyPropertyChanged("PressedVeilColor");
                    RaisePressedVeilColorChanged(refOldValue, m_refPressedVeilColor);
                }
            }
        }
        
        /// <summary>
        /// Raise the PressedVeilColorChanged event
        /// </summary>
        protected void RaisePressedVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue) {
            if ((this.PressedVeilColorChanged != null)) {
                this.PressedVeilColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Validates PressedVeilColor value before applying a change
        /// </summary>
        /// <param name="refOldValue">Old value of the PressedVeilColor property</param>
        /// <param name="refRequestedValue">New value of the PressedVeilColor property</param>
        /// <returns>True if property is validated, false otherwise</returns>
        protected virtual bool ValidatePressedVeilColorChange(IFWColor refOldValue, IFWColor refRequestedValue) {
            // By default a change is accepted exactly when the requested color differs from the
            // current one by IFWColor's != operator. This matches the inline checks used by the
            // other properties.
            return (refOldValue != refRequestedValue);
        }
        
        /// <summary>
        /// Handles changes for the PressedVeilColor property
        /// </summary>
        protected virtual void HandlePressedVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue) {
        }
        
        /// <summary>
        /// Event raised when the CheckedVeilColor property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> CheckedVeilColorChanged;
        
         [IFWComposer(Description = "Indicates the color of the veil when button is checked", DisplayedName = "Checked color", Category = "Style", IsBrowsable = true)]
         [IFWViewModelInterfaceProperty()]
        public IFWColor CheckedVeilColor {
            get {
                return m_refCheckedVeilColor;
            }
            set {
                IFWColor refOldValue = m_refCheckedVeilColor;
                // The checked veil uses the same validate, store, handle, notify and raise
                // pipeline as the pressed veil, with its own separate overridable methods.
                if (ValidateCheckedVeilColorChange(refOldValue, value)) {
                    m_refCheckedVeilColor = value;
                    HandleCheckedVeilColorChanged(refOldValue, m_refCheckedVeilColor);
                    NotifyPropertyChanged("CheckedVeilColor");
                    RaiseCheckedVeilColorChanged(refOldValue, m_refCheckedVeilColor);
                }
            }
        }
        
        /// <summary>
        /// Raise the CheckedVeilColorChanged event
        /// </summary>
        protected void RaiseCheckedVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue) {
            // The event is raised after NotifyPropertyChanged, so its subscribers run once bound
            // listeners have already seen the new color.
            if ((this.CheckedVeilColorChanged != null)) {
                this.CheckedVeilColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Validates CheckedVeilColor value before applying a change
        /// </summary>
        /// <param name="refOldValue">Old value of the CheckedVeilColor property</param>
        /// <param name="refRequestedValue">New value of the CheckedVeilColor property</param>
        /// <returns>True if property is validated, false otherwise</returns>
        protected virtual bool ValidateCheckedVeilColorChange(IFWColor refOldValue, IFWColor refRequestedValue) {
            // Overriding only this method changes which checked colors are accepted, without
            // affecting the pressed veil's rule.
            return (refOldValue != refRequestedValue);
        }
        
        /// <summary>
        /// Handles changes for the CheckedVeilColor property
        /// </summary>
        protected virtual void HandleCheckedVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue) {
        }
    }
}
