using System;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System.Windows;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.Assets.Medias.Contracts;
using System.Windows.Controls;
using SellaNex.ServicesLocator;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Maths;
using SellaNex.Attributes;
using SellaNex.SystemCore.Reflection;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using SellaNex.Assets.AssetViews;
using SellaNex.Helpers;
using TreeViewModel = SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.AssetViews
{
    /// <summary>
    /// Base class of all IFW document views
    /// </summary>
    public abstract class IFWAbstractDocumentViewVM : IFWAssetViewVM<IIFWDocumentContract>, IIFWTitleConfigurableAssetView, IIFWColorConfigurableAssetView, IIFWExportConfigurableAssetView, IIFWToolAssetView, IIFWControlsBarAssetView
    {
        /// <summary>
        /// Pattern a color must match
        /// </summary>
        private static readonly Regex colorRegex = new Regex("^\\#([a-fA-F0-9]{8})$");

        #region Properties

        #region Export Button

        /// <summary>
        /// Indicates the visibility of export button
        /// </summary>
        protected bool m_refShowExportButton;
        /// <summary>
        /// Indicates the visibility of export button
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show sharing button", IsBrowsable = true, Category = "Tools", SubCategory = "Sharing tool")]
        public virtual bool ShowExportButton
        {
            get { return m_refShowExportButton; }
            set
            {
                // This setter has no equality check. Assigning the same value still notifies and
                // raises ShowExportButtonChanged with old and new equal.
                bool refOldValue = m_refShowExportButton;

                m_refShowExportButton = value;
                NotifyPropertyChanged("ShowExportButton");

                RaiseShowExportButtonChanged(refOldValue, m_refShowExportButton);
            }
        }

        /// <summary>
        /// Raised when ShowExportButton has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowExportButtonChanged;

        /// <summary>
        /// Raises ShowExportButtonChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ShowExportButton property</param>
        /// <param name="refNewValue">The new value of ShowExportButton property</param>
        protected void RaiseShowExportButtonChanged(bool refOldValue, bool refNewValue)
        {
            // The event is raised only when it has handlers. Its arguments carry the old and the
            // new value in that order.
            if (ShowExportButtonChanged != null)
                ShowExportButtonChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Icon path of export button
        /// </summary>
        protected System.Uri m_refExportButtonIcon;
        /// <summary>
        /// Icon path of export button
        /// </summary>
        [IFWComposer(Description = "Sharing icon", DisplayedName = "Sharing", Category = "Tools", SubCategory = "Sharing tool", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        [IFWViewModelInterfaceProperty]
        public System.Uri ExportButtonIcon
        {
            get { return m_refExportButtonIcon; }
            set
            {
                System.Uri refOldValue = m_refExportButtonIcon;

                // The Uri comparison uses the != operator, so Uri equality applies. A null old
                // value and a null new value compare equal, and then nothing changes.
                if (ValidateExportButtonIconChange(refOldValue, value))
                {
                    m_refExportButtonIcon = value;
                    // The handle hook runs before the notification. Overrides can update dependent
                    // state first, so listeners see that state already in place.
                    HandleExportButtonIconChanged(refOldValue, m_refExportButtonIcon);
                    NotifyPropertyChanged("ExportButtonIcon");

                    RaiseExportButtonIconChanged(refOldValue, m_refExportButtonIcon);
                }
            }
        }

        /// <summary>
        /// Raised when ExportButtonIcon has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> ExportButtonIconChanged;

        /// <summary>
        /// Raises ExportButtonIconChanged.
        /// </summary>
        /// <param name="refOldValue">The previous value of ExportButtonIcon property</param>
        /// <param name="refNewValue">The new value of ExportButtonIcon property</param>
        protected void RaiseExportButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (ExportButtonIconChanged != null)
                ExportButtonIconChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Checks if the new value of the property ExportButtonIcon interferes with the current state of the class and may cancel the changement or adjusts its value
        /// </summary>
        /// <param name="refOldValue">The previous value for the property ExportButtonIcon</param>
        /// <param name="refRequestedValue">The requested value for the property ExportButtonIcon</param>
        /// <returns>True to accept the new value, false to cancel. If true is returned, the object may adjust the value for an agnostic value to the class</returns>
        protected virtual bool ValidateExportButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            // A change is accepted only when the value differs. Overrides can reject it, or adjust
            // it before it is stored.
            if (refOldValue != refRequestedValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the change of the ExportButtonIcon property.
        /// </summary>
        /// <param name="refOldValue">The previous value for the property ExportButtonIcon</param>
        /// <param name="refNewValue">The current value for the property ExportButtonIcon</param>
        protected virtual void HandleExportButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
        }

        /// <summary>
        /// Icon path of export button when activated
        /// </summary>
        protected System.Uri m_refExportButtonIconSelected;
        /// <summary>
        /// Icon path of export button when activated
        /// </summary>
        [IFWComposer(Description = "Selected for sharing icon", DisplayedName = "Selected sharing", Category = "Tools", SubCategory = "Sharing tool", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        [IFWViewModelInterfaceProperty]
        public System.Uri ExportButtonIconSelected
        {
            get { return m_refExportButtonIconSelected; }
            set
            {
                System.Uri refOldValue = m_refExportButtonIconSelected;

                if (ValidateExportButtonIconSelectedChange(refOldValue, value))
                {
                    m_refExportButtonIconSelected = value;
                    HandleExportButtonIconSelectedChanged(refOldValue, m_refExportButtonIconSelected);
                    NotifyPropertyChanged("ExportButtonIconSelected");

                    RaiseExportButtonIconSelectedChanged(refOldValue, m_refExportButtonIconSelected);
                }
            }
        }

        /// <summary>
        /// Raised when ExportButtonIconSelected has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> ExportButtonIconSelectedChanged;

        /// <summary>
        /// Raises ExportButtonIconSelectedChanged.
        /// </summary>
        /// <param name="refOldValue">The previous value of ExportButtonIconSelected property</param>
        /// <param name="refNewValue">The new value of ExportButtonIconSelected property</param>
        protected void RaiseExportButtonIconSelectedChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (ExportButtonIconSelectedChanged != null)
                ExportButtonIconSelectedChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Checks if the new value of the property ExportButtonIconSelected interferes with the current state of the class and may cancel the changement or adjusts its value
        /// </summary>
        /// <param name="refOldValue">The previous value for the property ExportButtonIconSelected</param>
        /// <param name="refRequestedValue">The requested value for the property ExportButtonIconSelected</param>
        /// <returns>True to accept the new value, false to cancel. If true is returned, the object may adjust the value for an agnostic value to the class</returns>
        protected virtual bool ValidateExportButtonIconSelectedChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            // The same difference rule as ExportButtonIcon applies to the selected-state icon.
            if (refOldValue != refRequestedValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the change of the ExportButtonIconSelected property.
        /// </summary>
        /// <param name="refOldValue">The previous value for the property ExportButtonIconSelected</param>
        /// <param name="refNewValue">The current value for the property ExportButtonIconSelected</param>
        protected virtual void HandleExportButtonIconSelectedChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
        }
        #endregion

        #region Title

        #region Common
        /// <summary>
        /// Indicates the visibility of title
        /// </summary>
        protected bool m_refShowTitle;
        /// <summary>
        /// Indicates the visibility of title
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show title", IsBrowsable = false, Category = "Title")]
        public virtual bool ShowTitle
        {
            get { return m_refShowTitle; }
            set
            {
                // Like ShowExportButton, this setter notifies and raises the event on every
                // assignment, including a repeated value.
                bool refOldValue = m_refShowTitle;

                m_refShowTitle = value;
                NotifyPropertyChanged("ShowTitle");

                RaiseShowTitleChanged(refOldValue, m_refShowTitle);
            }
        }

        /// <summary>
        /// Raised when ShowTitle has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowTitleChanged;

        /// <summary>
        /// Raises ShowTitleChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ShowTitle property</param>
        /// <param name="refNewValue">The new value of ShowTitle property</param>
        protected void RaiseShowTitleChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowTitleChanged != null)
                ShowTitleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion

        #region Style
        /// <summary>
        /// Indicates whether title style is flat or not
        /// </summary>
        protected bool m_refTitleFlat;
        /// <summary>
        /// Indicates whether title style is flat or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public bool TitleFlat
        {
            get { return m_refTitleFlat; }
            set
            {
                bool refOldValue = m_refTitleFlat;

                // Only a real change notifies and raises the event. The ToolButtons and Controls
                // boolean setters follow the same rule.
                if (m_refTitleFlat != value)
                {
                    m_refTitleFlat = value;
                    NotifyPropertyChanged("TitleFlat");

                    RaiseTitleFlatChanged(refOldValue, m_refTitleFlat);
                }
            }
        }

        /// <summary>
        /// Raised when TitleFlat has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> TitleFlatChanged;

        /// <summary>
        /// Raises TitleFlatChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of TitleFlat property</param>
        /// <param name="refNewValue">The new value of TitleFlat property</param>
        protected void RaiseTitleFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (TitleFlatChanged != null)
                TitleFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Corners radius
        /// </summary>
        protected double m_refTitleRadius = 10;
        /// <summary>
        /// Corners radius
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public double TitleRadius
        {
            get { return m_refTitleRadius; }
            set
            {
                double refOldValue = m_refTitleRadius;

                // IFWMathHelper.Equal decides whether the radius changed, rather than exact double
                // equality. A value judged equal by that helper causes no notification.
                if (!IFWMathHelper.Equal(m_refTitleRadius, value))
                {
                    m_refTitleRadius = value;
                    NotifyPropertyChanged("TitleRadius");

                    RaiseTitleRadiusChanged(refOldValue, m_refTitleRadius);
                }
            }
        }

        /// <summary>
        /// Raised when TitleRadius has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> TitleRadiusChanged;

        /// <summary>
        /// Raises TitleRadiusChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of TitleRadius property</param>
        /// <param name="refNewValue">The new value of TitleRadius property</param>
        protected void RaiseTitleRadiusChanged(double refOldValue, double refNewValue)
        {
            if (TitleRadiusChanged != null)
                TitleRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Color of the text
        /// </summary>
        protected IFWColor m_refTextColor = new IFWColor("#FFFFFFFF");
        /// <summary>
        /// Color of the text
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Text color", IsBrowsable = false, Category = "Title")]
        public virtual IFWColor TextColor
        {
            get { return m_refTextColor; }
            set
            {
                IFWColor refOldValue = m_refTextColor;

                if (ValidateTextColorChange(refOldValue, value))
                {
                    m_refTextColor = value;
                    NotifyPropertyChanged("TextColor");

                    RaiseTextColorChanged(refOldValue, m_refTextColor);
                }
            }
        }

        /// <summary>
        /// Checks if the new value of the property TextColor interferes with the current state of the class and may cancel the changement or adjusts its value
        /// </summary>
        /// <param name="refOldValue">The previous value for the property TextColor</param>
        /// <param name="refRequestedValue">The requested value for the property TextColor</param>
        /// <returns>True to accept the new value, false to cancel. If true is returned, the object may adjust the value for an agnostic value to the class</returns>
        private bool ValidateTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Text color must be a full string of the form IFWColor.ColorRegex accepts. A rejected
            // value is logged and the previous color is kept, and no event is raised. A null value
            // would fail when ToString is called, because nothing checks for null before that
            // call.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                return false;
            }

            // Not same objects ?
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Raised when TextColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;

        /// <summary>
        /// Raises TextColorChanged.
        /// </summary>
        /// <param name="refOldValue">The previous value of TextColor property</param>
        /// <param name="refNewValue">The new value of TextColor property</param>
        protected void RaiseTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TextColorChanged != null)
                TextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Fill color of the title. Set to null for no fill color.
        /// </summary>
        protected IFWColor m_refTitleFillColor = new IFWColor("#CC000000");
        /// <summary>
        /// Fill color of the title. Set to null for no fill color.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public IFWColor TitleFillColor
        {
            get { return m_refTitleFillColor; }
            set
            {
                IFWColor refOldValue = m_refTitleFillColor;

                // The check uses reference or operator inequality for IFWColor. Null is a valid
                // value and means no fill.
                if (m_refTitleFillColor != value)
                {
                    m_refTitleFillColor = value;
                    NotifyPropertyChanged("TitleFillColor");

                    RaiseTitleFillColorChanged(refOldValue, m_refTitleFillColor);
                }
            }
        }

        /// <summary>
        /// Raised when TitleFillColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TitleFillColorChanged;

        /// <summary>
        /// Raises TitleFillColorChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of TitleFillColor property</param>
        /// <param name="refNewValue">The new value of TitleFillColor property</param>
        protected void RaiseTitleFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TitleFillColorChanged != null)
                TitleFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Outline color of the title. Set to null for no outline color
        /// </summary>
        protected IFWColor m_refTitleOutlineColor = new IFWColor("#C0AAAAAA");
        /// <summary>
        /// Outline color of the title. Set to null for no outline color
        /// </summary>
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor TitleOutlineColor
        {
            get { return m_refTitleOutlineColor; }
            set
            {
                IFWColor refOldValue = m_refTitleOutlineColor;

                // Null is allowed here and removes the outline. The change test is the same as for
                // the fill color.
                if (m_refTitleOutlineColor != value)
                {
                    m_refTitleOutlineColor = value;
                    NotifyPropertyChanged("TitleOutlineColor");

                    RaiseTitleOutlineColorChanged(refOldValue, m_refTitleOutlineColor);
                }
            }
        }

        /// <summary>
        /// Raised when TitleOutlineColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TitleOutlineColorChanged;

        /// <summary>
        /// Raises TitleOutlineColorChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of TitleOutlineColor property</param>
        /// <param name="refNewValue">The new value of TitleOutlineColor property</param>
        protected void RaiseTitleOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TitleOutlineColorChanged != null)
                TitleOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }
        #endregion
        #endregion

        #region Tools
        /// <summary>
        /// Indicates whether buttons style is flat or not
        /// </summary>
        protected bool m_refToolButtonsFlat;
        /// <summary>
        /// Indicates whether buttons style is flat or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public bool ToolButtonsFlat
        {
            get { return m_refToolButtonsFlat; }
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

        /// <summary>
        /// Raised when ToolButtonsFlat has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsFlatChanged;

        /// <summary>
        /// Raises ToolButtonsFlatChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ToolButtonsFlat property</param>
        /// <param name="refNewValue">The new value of ToolButtonsFlat property</param>
        protected void RaiseToolButtonsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ToolButtonsFlatChanged != null)
                ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Indicates whether buttons style has a shadow or not
        /// </summary>
        protected bool m_refToolButtonsShadow;
        /// <summary>
        /// Indicates whether buttons style has a shadow or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public bool ToolButtonsShadow
        {
            get { return m_refToolButtonsShadow; }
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

        /// <summary>
        /// Raised when ToolButtonsShadow has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsShadowChanged;

        /// <summary>
        /// Raises ToolButtonsShadowChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ToolButtonsShadow property</param>
        /// <param name="refNewValue">The new value of ToolButtonsShadow property</param>
        protected void RaiseToolButtonsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ToolButtonsShadowChanged != null)
                ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Corners radius
        /// </summary>
        protected double m_refToolButtonsRadius = 5;
        /// <summary>
        /// Corners radius
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 20, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public double ToolButtonsRadius
        {
            get { return m_refToolButtonsRadius; }
            set
            {
                double refOldValue = m_refToolButtonsRadius;

                if (!IFWMathHelper.Equal(m_refToolButtonsRadius, value))
                {
                    m_refToolButtonsRadius = value;
                    NotifyPropertyChanged("ToolButtonsRadius");

                    RaiseToolButtonsRadiusChanged(refOldValue, m_refToolButtonsRadius);
                }
            }
        }

        /// <summary>
        /// Raised when ToolButtonsRadius has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;

        /// <summary>
        /// Raises ToolButtonsRadiusChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ToolButtonsRadius property</param>
        /// <param name="refNewValue">The new value of ToolButtonsRadius property</param>
        protected void RaiseToolButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ToolButtonsRadiusChanged != null)
                ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Colors the fill of a tool
        /// </summary>
        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000");
        /// <summary>
        /// Colors the fill of a tool
        /// </summary>
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsFillColor
        {
            get { return m_refToolButtonsFillColor; }
            set
            {
                IFWColor refOldValue = m_refToolButtonsFillColor;

                if (m_refToolButtonsFillColor != value)
                {
                    m_refToolButtonsFillColor = value;
                    NotifyPropertyChanged("ToolButtonsFillColor");

                    RaiseToolButtonsFillColorChanged(refOldValue, m_refToolButtonsFillColor);
                }
            }
        }

        /// <summary>
        /// Raised when ToolButtonsFillColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;

        /// <summary>
        /// Raises ToolButtonsFillColorChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ToolButtonsFillColor property</param>
        /// <param name="refNewValue">The new value of ToolButtonsFillColor property</param>
        protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsFillColorChanged != null)
                ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Colors the outline of a tool
        /// </summary>
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000");
        /// <summary>
        /// Colors the outline of a tool
        /// </summary>
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsOutlineColor
        {
            get { return m_refToolButtonsOutlineColor; }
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

        /// <summary>
        /// Raised when ToolButtonsOutlineColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;

        /// <summary>
        /// Raises ToolButtonsOutlineColorChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ToolButtonsOutlineColor property</param>
        /// <param name="refNewValue">The new value of ToolButtonsOutlineColor property</param>
        protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsOutlineColorChanged != null)
                ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Colors the checked state of a tool
        /// </summary>
        protected IFWColor m_refToolButtonsActivatedColor = new IFWColor("#B2DEDEDE");
        /// <summary>
        /// Colors the checked state of a tool
        /// </summary>
        [IFWComposer(DisplayedName = "Checked color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsActivatedColor
        {
            get { return m_refToolButtonsActivatedColor; }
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
        /// Raised when ToolButtonsActivatedColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsActivatedColorChanged;

        /// <summary>
        /// Raises ToolButtonsActivatedColorChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ToolButtonsActivatedColor property</param>
        /// <param name="refNewValue">The new value of ToolButtonsActivatedColor property</param>
        protected void RaiseToolButtonsActivatedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsActivatedColorChanged != null)
                ToolButtonsActivatedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Colors the pressed state of a tool
        /// </summary>
        protected IFWColor m_refToolButtonsPressedColor = new IFWColor("#7F000000");
        /// <summary>
        /// Colors the pressed state of a tool
        /// </summary>
        [IFWComposer(DisplayedName = "Pressed color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsPressedColor
        {
            get { return m_refToolButtonsPressedColor; }
            set
            {
                IFWColor refOldValue = m_refToolButtonsPressedColor;

                if (m_refToolButtonsPressedColor != value)
                {
                    m_refToolButtonsPressedColor = value;
                    NotifyPropertyChanged("ToolButtonsPressedColor");

                    RaiseToolButtonsPressedColorChanged(refOldValue, m_refToolButtonsPressedColor);
                }
            }
        }

        /// <summary>
        /// Raised when ToolButtonsPressedColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsPressedColorChanged;

        /// <summary>
        /// Raises ToolButtonsPressedColorChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ToolButtonsPressedColor property</param>
        /// <param name="refNewValue">The new value of ToolButtonsPressedColor property</param>
        protected void RaiseToolButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsPressedColorChanged != null)
                ToolButtonsPressedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates whether or not the tool buttons are activated
        /// </summary>
        protected bool m_refIsToolActivated;
        /// <summary>
        /// Indicates whether or not the tool buttons are activated
        /// </summary>
        public bool IsToolActivated
        {
            get { return m_refIsToolActivated; }
            set
            {
                bool refOldValue = m_refIsToolActivated;
                // A request equal to the current state is dropped. The handler, notification and
                // event fire only on a real toggle.
                if (ValidateIsToolActivatedChange(refOldValue, value))
                {
                    m_refIsToolActivated = value;
                    // This hook runs before the notification, in the same order as the icon
                    // properties.
                    HandleIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                    NotifyPropertyChanged("IsToolActivated");

                    RaiseIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                }
            }
        }

        /// <summary>
        /// Raised when IsToolActivated has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged;

        /// <summary>
        /// Raises IsToolActivatedChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of IsToolActivated property</param>
        /// <param name="refNewValue">The new value of IsToolActivated property</param>
        protected void RaiseIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsToolActivatedChanged != null)
                IsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Checks if the new value of the property IsToolActivated interferes with the current state of the class and may cancel the changement or adjusts its value
        /// </summary>
        /// <param name="refOldValue">The previous value for the property IsToolActivated</param>
        /// <param name="refRequestedValue">The requested value for the property IsToolActivated</param>
        /// <returns>True to accept the new value, false to cancel. If true is returned, the object may adjust the value for an agnostic value to the class</returns>
        protected virtual bool ValidateIsToolActivatedChange(bool refOldValue, bool refRequestedValue)
        {
            // Not same objects ?
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the change of the IsToolActivated property.
        /// </summary>
        /// <param name="refOldValue">The previous value for the property IsToolActivated</param>
        /// <param name="refNewValue">The current value for the property IsToolActivated</param>
        protected virtual void HandleIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region Background color and class description

        /// <summary>
        /// Color of the document. May be overrided by the background color of a component viewmodel layered behind.
        /// </summary>
        protected IFWColor m_refColor;
        /// <summary>
        /// Color of the document. May be overrided by the background color of a component viewmodel layered behind.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Color", IsBrowsable = false, Category = "Appearance")]
        public virtual IFWColor Color
        {
            get { return m_refColor; }
            set
            {
                IFWColor refOldValue = m_refColor;

                // Validation can veto a change. When it does, the field, the notification and the
                // event all stay untouched.
                if (ValidateColorChange(refOldValue, value))
                {
                    m_refColor = value;
                    NotifyPropertyChanged("Color");

                    RaiseColorChanged(refOldValue, m_refColor);
                }
            }
        }

        /// <summary>
        /// Checks if the new value of the property Color interferes with the current state of the class and may cancel the changement or adjusts its value
        /// </summary>
        /// <param name="refOldValue">The previous value for the property Color</param>
        /// <param name="refRequestedValue">The requested value for the property Color</param>
        /// <returns>True to accept the new value, false to cancel. If true is returned, the object may adjust the value for an agnostic value to the class</returns>
        protected virtual bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // A null color is always accepted, even when the current value is already null. In
            // that case the setter still notifies and raises ColorChanged.
            if (refRequestedValue == null)
                return true;

            // This uses the class's own colorRegex, which needs '#' followed by exactly eight hex
            // digits. For example, "#FF336699" passes, while "#336699" and "FF336699" are
            // rejected.
            bool res = colorRegex.IsMatch(refRequestedValue.ToString());
            if (!res)
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Color is not within the interval [#FF000000, #FFFFFFFF]", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);

            // When the value matches the pattern, it is accepted even if it equals the current
            // color. So assigning the same color notifies and raises ColorChanged again.
            return res;
        }

        /// <summary>
        /// Raised when Color has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;

        /// <summary>
        /// Raises ColorChanged.
        /// </summary>
        /// <param name="refOldValue">The previous value of Color property</param>
        /// <param name="refNewValue">The new value of Color property</param>
        protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ColorChanged != null)
                ColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }
        #endregion

        #region Controls
        /// <summary>
        /// Indicates whether or not the controls bar is visible
        /// </summary>
        protected bool m_refShowControls = true;
        /// <summary>
        /// Indicates whether or not the controls bar is visible
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show controls", IsBrowsable = true, Category = "Controls")]
        public bool ShowControls
        {
            get { return m_refShowControls; }
            set
            {
                bool refOldValue = m_refShowControls;

                if (m_refShowControls != value)
                {
                    m_refShowControls = value;
                    NotifyPropertyChanged("ShowControls");

                    RaiseShowControlsChanged(refOldValue, m_refShowControls);
                }
            }
        }

        /// <summary>
        /// Raised when ShowControls has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;

        /// <summary>
        /// Raises ShowControlsChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ShowControls property</param>
        /// <param name="refNewValue">The new value of ShowControls property</param>
        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowControlsChanged != null)
                ShowControlsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates whether the controls bar style is flat or not
        /// </summary>
        protected bool m_refControlsFlat;
        /// <summary>
        /// Indicates whether the controls bar style is flat or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public bool ControlsFlat
        {
            get { return m_refControlsFlat; }
            set
            {
                bool refOldValue = m_refControlsFlat;

                if (m_refControlsFlat != value)
                {
                    m_refControlsFlat = value;
                    NotifyPropertyChanged("ControlsFlat");

                    RaiseControlsFlatChanged(refOldValue, m_refControlsFlat);
                }
            }
        }

        /// <summary>
        /// Raised when ControlsFlat has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

        /// <summary>
        /// Raises ControlsFlatChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ControlsFlat property</param>
        /// <param name="refNewValue">The new value of ControlsFlat property</param>
        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsFlatChanged != null)
                ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates whether the controls bar style has a shadow or not
        /// </summary>
        protected bool m_refControlsShadow;
        /// <summary>
        /// Indicates whether the controls bar style has a shadow or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public bool ControlsShadow
        {
            get { return m_refControlsShadow; }
            set
            {
                bool refOldValue = m_refControlsShadow;

                if (m_refControlsShadow != value)
                {
                    m_refControlsShadow = value;
                    NotifyPropertyChanged("ControlsShadow");

                    RaiseControlsShadowChanged(refOldValue, m_refControlsShadow);
                }
            }
        }

        /// <summary>
        /// Raised when ControlsShadow has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;

        /// <summary>
        /// Raises ControlsShadowChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ControlsShadow property</param>
        /// <param name="refNewValue">The new value of ControlsShadow property</param>
        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsShadowChanged != null)
                ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Corners radius
        /// </summary>
        protected double m_refControlsRadius = 10;
        /// <summary>
        /// Corners radius
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 60, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public double ControlsRadius
        {
            get { return m_refControlsRadius; }
            set
            {
                double refOldValue = m_refControlsRadius;

                if (!IFWMathHelper.Equal(m_refControlsRadius, value))
                {
                    m_refControlsRadius = value;
                    NotifyPropertyChanged("ControlsRadius");

                    RaiseControlsRadiusChanged(refOldValue, m_refControlsRadius);
                }
            }
        }

        /// <summary>
        /// Raised when ControlsRadius has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

        /// <summary>
        /// Raises ControlsRadiusChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ControlsRadius property</param>
        /// <param name="refNewValue">The new value of ControlsRadius property</param>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ControlsRadiusChanged != null)
                ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// "Colors the fill of the control bar
        /// </summary>
        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");
        /// <summary>
        /// "Colors the fill of the control bar
        /// </summary>
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ControlsFillColor
        {
            get { return m_refControlsFillColor; }
            set
            {
                IFWColor refOldValue = m_refControlsFillColor;

                // Any IFWColor is stored here, null included. Unlike TextColor and Color, this
                // setter does no pattern check.
                if (m_refControlsFillColor != value)
                {
                    m_refControlsFillColor = value;
                    NotifyPropertyChanged("ControlsFillColor");

                    RaiseControlsFillColorChanged(refOldValue, m_refControlsFillColor);
                }
            }
        }

        /// <summary>
        /// Raised when ControlsFillColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

        /// <summary>
        /// Raises ControlsFillColorChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ControlsFillColor property</param>
        /// <param name="refNewValue">The new value of ControlsFillColor property</param>
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsFillColorChanged != null)
                ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Colors the outline of the control bar
        /// </summary>
        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");
        /// <summary>
        /// Colors the outline of the control bar
        /// </summary>
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ControlsOutlineColor
        {
            get { return m_refControlsOutlineColor; }
            set
            {
                IFWColor refOldValue = m_refControlsOutlineColor;

                if (m_refControlsOutlineColor != value)
                {
                    m_refControlsOutlineColor = value;
                    NotifyPropertyChanged("ControlsOutlineColor");

                    RaiseControlsOutlineColorChanged(refOldValue, m_refControlsOutlineColor);
                }
            }
        }

        /// <summary>
        /// Raised when ControlsOutlineColor has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

        /// <summary>
        /// Raises ControlsOutlineColorChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of ControlsOutlineColor property</param>
        /// <param name="refNewValue">The new value of ControlsOutlineColor property</param>
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsOutlineColorChanged != null)
                ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }
        #endregion

        #region DocumentLoadingRequesting
        /// <summary>
        /// True when a document loading has been requested
        /// </summary>
        protected bool m_refIsDocumentLoadingRequested;
        /// <summary>
        /// True when a document loading has been requested
        /// </summary>
        protected bool IsDocumentLoadingRequested
        {
            // This flag is protected and raises no typed event. Its setter is the single place
            // where document data registration starts or stops.
            get { return m_refIsDocumentLoadingRequested; }
            set
            {
                bool refOldValue = m_refIsDocumentLoadingRequested;
                // An unchanged value is rejected here. That stops
                // HandleIsDocumentLoadingRequestedChanged from registering or unregistering a
                // second time for the same state.
                if (ValidateIsDocumentLoadingRequestedChange(refOldValue, value))
                {
                    m_refIsDocumentLoadingRequested = value;
                    // The registration step runs before the property-changed notification.
                    // Listeners that react to the notification therefore see the domain component
                    // already registered or unregistered.
                    HandleIsDocumentLoadingRequestedChanged(refOldValue, m_refIsDocumentLoadingRequested);
                    NotifyPropertyChanged("IsDocumentLoadingRequested");
                }
            }
        }
        /// <summary>
        /// Checks if the new value of the property IsDocumentLoadingRequested interferes with the current state of the class and may cancel the changement or adjusts its value
        /// </summary>
        /// <param name="refOldValue">The previous value for the property IsDocumentLoadingRequested</param>
        /// <param name="refRequestedValue">The requested value for the property IsDocumentLoadingRequested</param>
        /// <returns>True to accept the new value, false to cancel. If true is returned, the object may adjust the value for an agnostic value to the class</returns>
        protected virtual bool ValidateIsDocumentLoadingRequestedChange(bool refOldValue, bool refRequestedValue)
        {
            // Not same objects ?
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the change of the IsDocumentLoadingRequested property.
        /// </summary>
        /// <param name="refOldValue">The previous value for the property IsDocumentLoadingRequested</param>
        /// <param name="refNewValue">The current value for the property IsDocumentLoadingRequested</param>
        protected virtual void HandleIsDocumentLoadingRequestedChanged(bool refOldValue, bool refNewValue)
        {
            // The document data client is registered with the domain component only while loading
            // is requested. A change from true to false unregisters, and a change from false to
            // true registers. The validator passes only real changes, so a client is never
            // registered twice or unregistered without a prior registration.
            if (DomainComponent != null)
            {
                // The unregister step runs before the register step. A handler that gets both
                // flags true would release the old registration before taking a new one, so the
                // count stays balanced.
                if (refOldValue == true)
                    DomainComponent.UnregisterDocumentDataClient();
                // When DomainComponent is null, nothing is registered.
                // HandleDomainComponentChanged registers the client later, when a component is
                // assigned while loading is still requested.
                if (refNewValue == true)
                    DomainComponent.RegisterDocumentDataClient();
            }
        }

        #endregion

        #region NavigationIcon

        /// <summary>
        /// Indicates the navigation by page of a document
        /// </summary>
        protected System.Uri m_refNavigationIcon;
        /// <summary>
        /// Indicates the navigation by page of a document
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates navigation icon", DisplayedName = "Navigation", Category = "Controls", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        public System.Uri NavigationIcon
        {
            get { return m_refNavigationIcon; }
            set
            {
                System.Uri refOldValue = m_refNavigationIcon;

                if (ValidateNavigationIconChange(refOldValue, value))
                {
                    m_refNavigationIcon = value;
                    // Overrides see the new value before bound listeners are notified.
                    HandleNavigationIconChanged(refOldValue, m_refNavigationIcon);
                    NotifyPropertyChanged("NavigationIcon");

                    RaiseNavigationIconChanged(refOldValue, m_refNavigationIcon);
                }
            }
        }

        /// <summary>
        /// Raised when NavigationIcon has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> NavigationIconChanged;

        /// <summary>
        /// Raises NavigationIconChanged
        /// </summary>
        /// <param name="refOldValue">The previous value of NavigationIcon property</param>
        /// <param name="refNewValue">The new value of NavigationIcon property</param>
        protected void RaiseNavigationIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (NavigationIconChanged != null)
                NavigationIconChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Checks if the new value of the property NavigationIcon interferes with the current state of the class and may cancel the changement or adjusts its value
        /// </summary>
        /// <param name="refOldValue">The previous value for the property NavigationIcon</param>
        /// <param name="refRequestedValue">The requested value for the property NavigationIcon</param>
        /// <returns>True to accept the new value, false to cancel. If true is returned, the object may adjust the value for an agnostic value to the class</returns>
        protected virtual bool ValidateNavigationIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            // This uses the same Uri difference rule as the export icons.
            if (refOldValue != refRequestedValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the change of the NavigationIcon property.
        /// </summary>
        /// <param name="refOldValue">The previous value for the property NavigationIcon</param>
        /// <param name="refNewValue">The current value for the property NavigationIcon</param>
        protected virtual void HandleNavigationIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
        }
        #endregion

        #region Events

        #region MovedToPreviousPage
        /// <summary>
        /// Raised when moved to the previous page.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when moved to the previous page.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = TreeViewModel.IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the previous page", Description = "Raised when moved to the previous page.", IsBrowsable = true)]
        public event TreeViewModel.IFWTreeEventHandler MovedToPreviousPage
        {
            add
            {
                // Handlers are kept by the tree event system under MovedToPreviousPageTreeEvent,
                // not in a field of this class.
                AddTreeEventHandler(MovedToPreviousPageTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(MovedToPreviousPageTreeEvent, value);
            }
        }
        /// <summary>
        /// Represents the MovedToPreviousPage event
        /// </summary>
        public static new TreeViewModel.IFWTreeEvent MovedToPreviousPageTreeEvent = new TreeViewModel.IFWTreeEvent("MovedToPreviousPage", TreeViewModel.IFWRoutingMode.Bubbling);

        /// <summary>
        /// Method to raise the MovedToPreviousPage event
        /// </summary>
        public void RaiseMovedToPreviousPage()
        {
            // The event is raised with this view as the source. Ancestors in the tree then receive
            // it through bubbling.
            RaiseEvent(new TreeViewModel.IFWTreeEventArgs(MovedToPreviousPageTreeEvent, this));
        }
        #endregion

        #region MovedToNextPage
        /// <summary>
        /// Raised when moved to the next page.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when moved to the next page.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = TreeViewModel.IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the next page", Description = "Raised when moved to the next page.", IsBrowsable = true)]
        public event TreeViewModel.IFWTreeEventHandler MovedToNextPage
        {
            add
            {
                AddTreeEventHandler(MovedToNextPageTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(MovedToNextPageTreeEvent, value);
            }
        }
        /// <summary>
        /// Represents the MovedToNextPage event
        /// </summary>
        public static new TreeViewModel.IFWTreeEvent MovedToNextPageTreeEvent = new TreeViewModel.IFWTreeEvent("MovedToNextPage", TreeViewModel.IFWRoutingMode.Bubbling);

        /// <summary>
        /// Method to raise the MovedToNextPage event
        /// </summary>
        public void RaiseMovedToNextPage()
        {
            // This bubbles MovedToNextPage up from this view, in the same way as the previous-page
            // event.
            RaiseEvent(new TreeViewModel.IFWTreeEventArgs(MovedToNextPageTreeEvent, this));
        }
        #endregion

        #region MovedToFirstPage
        /// <summary>
        /// Raised when the first page has been reached.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the first page has been reached.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = TreeViewModel.IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the first page", Description = "Raised when the first page has been reached.", IsBrowsable = true)]
        public event TreeViewModel.IFWTreeEventHandler MovedToFirstPage
        {
            add
            {
                AddTreeEventHandler(MovedToFirstPageTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(MovedToFirstPageTreeEvent, value);
            }
        }
        /// <summary>
        /// Represents the MovedToFirstPage event
        /// </summary>
        public static new TreeViewModel.IFWTreeEvent MovedToFirstPageTreeEvent = new TreeViewModel.IFWTreeEvent("MovedToFirstPage", TreeViewModel.IFWRoutingMode.Bubbling);

        /// <summary>
        /// Method to raise the MovedToFirstPage event
        /// </summary>
        public void RaiseMovedToFirstPage()
        {
            // This bubbles MovedToFirstPage from this view.
            RaiseEvent(new TreeViewModel.IFWTreeEventArgs(MovedToFirstPageTreeEvent, this));
        }
        #endregion

        #region MovedToLastPage
        /// <summary>
        /// Raised when the last page has been reached.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the last page has been reached.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = TreeViewModel.IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the last page", Description = "Raised when the last page has been reached.", IsBrowsable = true)]
        public event TreeViewModel.IFWTreeEventHandler MovedToLastPage
        {
            add
            {
                AddTreeEventHandler(MovedToLastPageTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(MovedToLastPageTreeEvent, value);
            }
        }
        /// <summary>
        /// Represents the MovedToLastPage event
        /// </summary>
        public static new TreeViewModel.IFWTreeEvent MovedToLastPageTreeEvent = new TreeViewModel.IFWTreeEvent("MovedToLastPage", TreeViewModel.IFWRoutingMode.Bubbling);

        /// <summary>
        /// Method to raise the MovedToLastPage event
        /// </summary>
        public void RaiseMovedToLastPage()
        {
            // This bubbles MovedToLastPage from this view.
            RaiseEvent(new TreeViewModel.IFWTreeEventArgs(MovedToLastPageTreeEvent, this));
        }
        #endregion

        #region PageChanged
        /// <summary>
        /// Event being raised when the current page has changed.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Event being raised when the current page has changed")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = TreeViewModel.IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Page is changed", Description = "Event being raised when the current page has changed.", IsBrowsable = true)]
        public event IFWPageChangedTreeEventHandler PageChanged
        {
            add
            {
                // PageChanged uses the shared PAGE_CHANGED tree event defined by
                // IFWPageChangedTreeEventArgs, not a static field of this class.
                AddTreeEventHandler(IFWPageChangedTreeEventArgs.PAGE_CHANGED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWPageChangedTreeEventArgs.PAGE_CHANGED, value);
            }
        }
        /// <summary>
        /// Method to raise the PageChanged event
        /// </summary>
        public void RaisePageChanged(int nNewValue)
        {
            // The event arguments carry the new page number and use this view as the source.
            RaiseEvent(new IFWPageChangedTreeEventArgs(this, nNewValue));
        }
        #endregion
        #endregion

        #region Commands

        /// <summary>
        /// Go to the next page
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the next page.")]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Next page", Description = "Go to the next page.", IsBrowsable = true)]
        public void GoToNextPage()
        {
            // This method does nothing unless a viewer has attached NextPageCommand. The view
            // model passes the request on and keeps no page state.
            if (NextPageCommand != null)
                NextPageCommand(this, EventArgs.Empty);
        }
        /// <summary>
        /// This is a public field, not an event, so any code holding the view model can replace or
        /// clear the handler.
        /// </summary>
        public EventHandler NextPageCommand;

        /// <summary>
        /// Go to the previous page
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the previous page.")]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Previous page", Description = "Go to the previous page.", IsBrowsable = true)]
        public void GoToPreviousPage()
        {
            // This does nothing when PreviousPageCommand is unset.
            if (PreviousPageCommand != null)
                PreviousPageCommand(this, EventArgs.Empty);
        }
        public EventHandler PreviousPageCommand;

        /// <summary>
        /// Go to the first page
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the first page.")]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "First page", Description = "Go to the first page.", IsBrowsable = true)]
        public void GoToFirstPage()
        {
            // This does nothing when FirstPageCommand is unset.
            if (FirstPageCommand != null)
                FirstPageCommand(this, EventArgs.Empty);
        }
        public EventHandler FirstPageCommand;

        /// <summary>
        /// Go to the last page
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the last page.")]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Last page", Description = "Go to the last page.", IsBrowsable = true)]
        public void GoToLastPage()
        {
            // This does nothing when LastPageCommand is unset.
            if (LastPageCommand != null)
                LastPageCommand(this, EventArgs.Empty);
        }
        public EventHandler LastPageCommand;

        /// <summary>
        /// Go to the specified page.
        /// </summary>
        /// <param name="pageNumber">The target page number</param>
        [IFWViewModelInterfaceMethod(Description = "Go to a specfic page in the document.")]
        [IFWComposer(Category = "Document", SubCategory = " ", Family = " ", DisplayedName = "Go to page", Description = "Go to a specfic page in the document.", IsBrowsable = true)]
        public void GoToPage([IFWComposer(DisplayedName="Page number")][IFWViewModelInterfaceMethodArgument(Description="The target page number", DefaultValue=1)] int pageNumber)
        {
            // The page number is passed on unchecked. Range handling, and whether numbering starts
            // at 1, are left to the handler. The composer default for the argument is 1.
            if (GoToPageCommand != null)
                GoToPageCommand(this, new PageNumberEventArgs(pageNumber));
        }
        public EventHandler<PageNumberEventArgs> GoToPageCommand;

        #endregion

        #region Event handlers

        #region Handle IsOnScreen

        /// <summary>
        /// Loading is requested only when two things hold at once: the view is on screen and its
        /// parent visual is visible. This override and OnParentVisualIsVisibleChanged compute the
        /// same condition, so both must be changed together.
        /// </summary>
        protected override void HandleIsOnScreenChanged(bool refOldValue, bool refNewValue)
        {
            // The base handler runs first, so base logic sees the new on-screen state before any
            // registration changes.
            base.HandleIsOnScreenChanged(refOldValue, refNewValue);
            
            // Compute the value for DocumentLoadingRequested
            this.IsDocumentLoadingRequested = refNewValue == true && ParentVisual != null && ParentVisual.IsVisible == true;
        }

        #endregion

        #region Handle DomainComponent

        protected override void HandleDomainComponentChanged(IIFWDocumentContract refOldValue, IIFWDocumentContract refNewValue)
        {
            base.HandleDomainComponentChanged(refOldValue, refNewValue);

            // This keeps the registration with whichever component is current. It applies only
            // while loading is requested. Otherwise no component holds a registration for this
            // view, and none must be released.
            if (this.IsDocumentLoadingRequested == true)
            {
                // The old component got a registration when it was assigned or when loading was
                // requested, so that registration is released here. Skipping this would leave the
                // old component counting a client that no longer exists.
                if (refOldValue != null)
                    refOldValue.UnregisterDocumentDataClient();

                // A null new component means the view has no document, so there is nothing to
                // register with.
                if (refNewValue != null)
                    refNewValue.RegisterDocumentDataClient();
            }
        }

        #endregion

        #region Handle ParentVisual

        /// <summary>
        /// This reacts to the parent's visibility with the same rule as HandleIsOnScreenChanged.
        /// For example, hiding the parent of an on-screen view sets the flag to false and
        /// unregisters the data client.
        /// </summary>
        protected override void OnParentVisualIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // The base handler runs first, in the same order as the on-screen handler.
            base.OnParentVisualIsVisibleChanged(sender, args);

            // Compute the value for DocumentLoadingRequested
            this.IsDocumentLoadingRequested = IsOnScreen == true && ParentVisual != null && ParentVisual.IsVisible == true;
        
        }
        #endregion 

        #endregion

        #region TakeSnapshot

        /// <summary>
        /// Save a snapshot of the entire document for export.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        [IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the document for export.", IsBrowsable = true)]
        public override void TakeSnapshot()
        {
            // This only delegates to the base snapshot. It is overridden here so the interface and
            // composer attributes expose it for documents.
            base.TakeSnapshot();
        }

        #endregion

        #endregion
    }
}
