using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Features.Visu;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Maths;
using SellaNex.Attributes;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Attributes;
using SellaNex.Common;
using SellaNex.Assets.Features.AssetViews;

namespace SellaNex.Assets.Medias.AssetViews
{
    [SellaNex.Assets.Attributes.IFWAssetViewDefinitionAttribute(Name = "ExperienceStyleAsset", ContractType = typeof(IIFWExperienceStyleAssetContract))]
    [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = false)]
    public partial class IFWExperienceStyleAssetViewVM : IFWAssetViewVM<IIFWExperienceStyleAssetContract>, IIFWControlsBarAssetView, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView
    {
        #region Properties

        #region ContainerButtonsBackgroundColor property
        /// <summary>
        /// These four container-button colours carry no composer attributes, so they are not listed
        /// among the author-editable settings. Unlike the tool-button settings, they raise only
        /// NotifyPropertyChanged and have no typed changed event.
        /// </summary>
        protected System.Windows.Media.Color m_refContainerButtonsBackgroundColor;
        public System.Windows.Media.Color ContainerButtonsBackgroundColor
        {
            get
            {
                return m_refContainerButtonsBackgroundColor;
            }
            set
            {
                // Color is a struct, and != compares its channel values. Assigning an identical
                // colour therefore raises no notification.
                if (m_refContainerButtonsBackgroundColor != value)
                {
                    m_refContainerButtonsBackgroundColor = value;
                    // The name string must match the property name exactly. Bindings that listen
                    // for it otherwise stay stale.
                    NotifyPropertyChanged("ContainerButtonsBackgroundColor");
                }
            }
        }
        #endregion

        #region ContainerButtonsBorderColor property
        protected System.Windows.Media.Color m_refContainerButtonsBorderColor;
        public System.Windows.Media.Color ContainerButtonsBorderColor
        {
            get
            {
                return m_refContainerButtonsBorderColor;
            }
            set
            {
                if (m_refContainerButtonsBorderColor != value)
                {
                    m_refContainerButtonsBorderColor = value;
                    NotifyPropertyChanged("ContainerButtonsBorderColor");
                }
            }
        }
        #endregion

        #region ContainerButtonsPressedColor property
        protected System.Windows.Media.Color m_refContainerButtonsPressedColor;
        public System.Windows.Media.Color ContainerButtonsPressedColor
        {
            get
            {
                return m_refContainerButtonsPressedColor;
            }
            set
            {
                if (m_refContainerButtonsPressedColor != value)
                {
                    m_refContainerButtonsPressedColor = value;
                    NotifyPropertyChanged("ContainerButtonsPressedColor");
                }
            }
        }
        #endregion

        #region ContainerButtonsCheckedColor property
        protected System.Windows.Media.Color m_refContainerButtonsCheckedColor;
        public System.Windows.Media.Color ContainerButtonsCheckedColor
        {
            get
            {
                return m_refContainerButtonsCheckedColor;
            }
            set
            {
                if (m_refContainerButtonsCheckedColor != value)
                {
                    m_refContainerButtonsCheckedColor = value;
                    NotifyPropertyChanged("ContainerButtonsCheckedColor");
                }
            }
        }
        #endregion

        #region ShowContainerButtons property
        /// <summary>
        /// It is marked as an interface property but hidden from the composer by IsBrowsable =
        /// false. Authors cannot toggle it directly, though code and bindings still can.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show container buttons", IsBrowsable = false)]
        public bool ShowContainerButtons
        {
            get
            {
                return m_refShowContainerButtons;
            }
            set
            {
                // The old value is captured before the assignment so the typed event can report
                // both states. For example, a true-to-false change raises (old = true, new =
                // false).
                bool refOldValue = m_refShowContainerButtons;
                if (m_refShowContainerButtons != value)
                {
                    m_refShowContainerButtons = value;
                    // The generic notification goes out before the typed event, so bindings
                    // already see the new value when ShowContainerButtonsChanged handlers run.
                    NotifyPropertyChanged("ShowContainerButtons");
                    
                    RaiseShowContainerButtonsChanged(refOldValue, m_refShowContainerButtons);
                }
            }            
        }        
        public event IFWPropertyChangedEventHandler<bool> ShowContainerButtonsChanged;
        protected void RaiseShowContainerButtonsChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscribers the event field is null, and invoking it would throw. The null
            // check lets the raise be skipped when nobody listens.
            if (ShowContainerButtonsChanged != null)
            {
                ShowContainerButtonsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ToolButtonsFlat
        protected bool m_refToolButtonsFlat;
        /// <summary>
        /// Category and SubCategory group this setting with the other tool-button style settings in
        /// the composer. All six share "Tools" / "Tool buttons style".
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Flat", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public bool ToolButtonsFlat
        {
            get
            {
                return m_refToolButtonsFlat;
            }
            set
            {
                bool refOldValue = m_refToolButtonsFlat;
                if (m_refToolButtonsFlat != value)
                {
                    m_refToolButtonsFlat = value;
                    NotifyPropertyChanged("ToolButtonsFlat");

                    RaiseToolButtonsFlatChanged(refOldValue, m_refToolButtonsFlat);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsFlatChanged;
        protected void RaiseToolButtonsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ToolButtonsFlatChanged != null)
            {
                ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsShadow
        protected bool m_refToolButtonsShadow;
        [IFWComposerAttribute(DisplayedName = "Shadow", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public bool ToolButtonsShadow
        {
            get
            {
                return m_refToolButtonsShadow;
            }
            set
            {
                bool refOldValue = m_refToolButtonsShadow;
                if (m_refToolButtonsShadow != value)
                {
                    m_refToolButtonsShadow = value;
                    NotifyPropertyChanged("ToolButtonsShadow");

                    RaiseToolButtonsShadowChanged(refOldValue, m_refToolButtonsShadow);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsShadowChanged;
        protected void RaiseToolButtonsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ToolButtonsShadowChanged != null)
            {
                ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsRadius
        /// <summary>
        /// The composer reads this constraint to offer values from 0 to 20 in steps of 1. The
        /// setter applies no such limit, so values assigned from code pass through as given.
        /// </summary>
        [IFWComposerRangeConstraintAttribute(Min = 0.0, Max = 20.0, Precision = 1.0)]
        [IFWComposerAttribute(DisplayedName = "Radius", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public double ToolButtonsRadius
        {
            get
            {
                return m_refToolButtonsRadius;
            }
            set
            {
                double refOldValue = m_refToolButtonsRadius;
                // The comparison goes through IFWMathHelper.Equal instead of != so floating-point
                // values are not compared with exact equality. When Equal reports a match, the
                // field keeps its old value and neither notification is raised.
                if (IFWMathHelper.Equal(m_refToolButtonsRadius, value) == false)
                {
                    m_refToolButtonsRadius = value;
                    NotifyPropertyChanged("ToolButtonsRadius");

                    // The stored field is passed rather than value. After the assignment above the
                    // two are the same, so handlers receive exactly what the getter now returns.
                    RaiseToolButtonsRadiusChanged(refOldValue, m_refToolButtonsRadius);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;
        protected void RaiseToolButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ToolButtonsRadiusChanged != null)
            {
                ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsFillColor
        [IFWComposerAttribute(DisplayedName = "Fill color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsFillColor
        {
            get
            {
                return m_refToolButtonsFillColor;
            }
            set
            {
                IFWColor refOldValue = m_refToolButtonsFillColor;
                // Whether two IFWColor values count as different depends on how IFWColor defines
                // !=. Notifications are raised only when that comparison reports a difference.
                if (m_refToolButtonsFillColor != value)
                {
                    m_refToolButtonsFillColor = value;
                    NotifyPropertyChanged("ToolButtonsFillColor");

                    // Handlers get the old and new colour together, so they can react to the
                    // change without holding their own copy of the previous value.
                    RaiseToolButtonsFillColorChanged(refOldValue, m_refToolButtonsFillColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;
        protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsFillColorChanged != null)
            {
                ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsOutlineColor
        [IFWComposerAttribute(DisplayedName = "Outline color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsOutlineColor
        {
            get
            {
                return m_refToolButtonsOutlineColor;
            }
            set
            {
                IFWColor refOldValue = m_refToolButtonsOutlineColor;
                if (m_refToolButtonsOutlineColor != value)
                {
                    m_refToolButtonsOutlineColor = value;
                    NotifyPropertyChanged("ToolButtonsOutlineColor");

                    RaiseToolButtonsOutlineColorChanged(refOldValue, m_refToolButtonsOutlineColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;
        protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsOutlineColorChanged != null)
            {
                ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsActivatedColor
        /// <summary>
        /// The property is named Activated, but the composer shows it to authors as "Checked
        /// color". Search by both names when tracing where it is edited.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Checked color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsActivatedColor
        {
            get
            {
                return m_refToolButtonsActivatedColor;
            }
            set
            {
                IFWColor refOldValue = m_refToolButtonsActivatedColor;
                if (m_refToolButtonsActivatedColor != value)
                {
                    m_refToolButtonsActivatedColor = value;
                    NotifyPropertyChanged("ToolButtonsActivatedColor");

                    RaiseToolButtonsActivatedColorChanged(refOldValue, m_refToolButtonsActivatedColor);
                }
            }
        }
        /// <summary>
        /// Like the other typed events here, it is raised only after the field is updated and
        /// NotifyPropertyChanged has run. A handler that reads ToolButtonsActivatedColor sees the
        /// new value.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsActivatedColorChanged;
        protected void RaiseToolButtonsActivatedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsActivatedColorChanged != null)
            {
                ToolButtonsActivatedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #endregion
    }
}
