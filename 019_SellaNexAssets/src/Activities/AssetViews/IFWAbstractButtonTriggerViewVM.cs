using System;
using SellaNex.Assets.AssetViews;
using System.Windows;
using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Common;
using SellaNex.Assets.Common;
using System.Windows.Media;
using System.Windows.Resources;
using SellaNex.Helpers;

namespace SellaNex.Assets.Activities.AssetViews
{
    /// <summary>
    /// This is the base for button widgets with a trigger contract. Each property follows the same
    /// order: validate, store, optional handle step, notify the view, then raise the typed changed
    /// event. Derived classes customise through the virtual Validate and Handle methods.
    /// </summary>
    public abstract class IFWAbstractButtonTriggerViewVM : IFWAssetViewVM<IIFWTriggerContract>
    {
        #region Fields
        /// <summary>
        /// These bounds are shared by the composer range attribute on FontSize and by
        /// ValidateFontSizeChange, so that the editor and runtime checks agree.
        /// </summary>
        private const int c_nFONTSIZE_MINIMUM = 1;
        private const int c_nFONTSIZE_MAXIMUM = 1638;

        /// <summary>
        /// Tree event raised when the button is triggered.
        /// </summary>
        public static IFWTreeEvent TriggeredTreeEvent = new IFWTreeEvent("Triggered", default(IFWRoutingMode));

        /// <summary>
        /// Tree event raised when the button is released.
        /// </summary>
        public static IFWTreeEvent ReleasedTreeEvent = new IFWTreeEvent("Released", default(IFWRoutingMode));

        /// <summary>
        /// Tree event raised when the button is pressed.
        /// </summary>
        public static IFWTreeEvent PressedTreeEvent = new IFWTreeEvent("Pressed", default(IFWRoutingMode));
        #endregion

        #region Properties

        #region Text

        // Property of the View

        protected string m_strText = "";

        /// <summary>
        /// Gets or sets the text that have to be displayed on the IFWButton widget.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Text", IsBrowsable = true, Category = "Text")]
        public string Text
        {
            get
            {
                return m_strText;
            }
            set
            {
                // The old value is captured before assignment so that TextChanged can report both
                // states.
                string refOldValue = m_strText;
                // The plain inequality check lets null through as a new value, which replaces the
                // empty default. Re-setting the same text raises nothing.
                if (m_strText != value)
                {
                    m_strText = value;
                    // The view is notified before the typed TextChanged event. Handlers of the
                    // event therefore run after bindings have seen the new text.
                    NotifyPropertyChanged("Text");
                    RaiseTextChanged(refOldValue, m_strText);
                }
            }
        }

        /// <summary>
        /// Occurs when the text displayed has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TextChanged;

        /// <summary>
        /// Raises the TextChanged event.
        /// </summary>
        /// <param name="refOldValue">Old text selected.</param>
        /// <param name="refNewValue">New text selected.</param>
        protected void RaiseTextChanged(string refOldValue, string refNewValue)
        {
            // The null check keeps raising safe when no handler is subscribed.
            if (TextChanged != null)
            {
                TextChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Appearance

        #region Background Color

        // Property of the View
        protected IFWColor m_refBackgroundColor = new IFWColor("#7F000000");

        /// <summary>
        /// Gets or sets the background color of the IFWButton widget.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Fill color", IsBrowsable = true, Category = "Style")]
        public virtual IFWColor BackgroundColor
        {
            get
            {
                return m_refBackgroundColor;
            }
            set
            {

                IFWColor refOldValue = m_refBackgroundColor;
                // Validation checks only the format, not equality. A valid colour that equals the
                // current one is still stored, notified and raised as BackgroundColorChanged.
                if (ValidateBackgroundColorChange(refOldValue, value))
                {
                    m_refBackgroundColor = value;
                    NotifyPropertyChanged("BackgroundColor");
                    RaiseBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                }
            }
        }

        /// <summary>
        /// Occurs when the value selected has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;

        /// <summary>
        /// Raises the BackgroundColorChanged event.
        /// </summary>
        /// <param name="refOldValue">Old color selected.</param>
        /// <param name="refNewValue">New color selected.</param>
        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundColorChanged != null)
            {
                BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Checks if the color selected can be change or not.
        /// </summary>
        /// <param name="refOldValue">Old color selected.</param>
        /// <param name="refRequestedValue">Requested new color to select.</param>
        /// <returns>True if the new color is valid, false otherwise.</returns>
        protected virtual bool ValidateBackgroundColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // The label passed here only appears in the log text when the colour does not match
            // the expected format.
            return ValidateColorChange(refOldValue, refRequestedValue, "Background color");
        }

        #endregion

        #region Font Size

        // Property of the View
        protected int m_refFontSize = 36;

        /// <summary>
        /// Gets or sets the value that indicates the size of the button Text.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerRangeConstraintAttribute(Min = c_nFONTSIZE_MINIMUM, Max = c_nFONTSIZE_MAXIMUM, Precision = 1)]
        [IFWComposerAttribute(DisplayedName = "Font size", IsBrowsable = true, Category = "Text")]
        public int FontSize
        {
            get
            {
                return m_refFontSize;
            }
            set
            {
                int refOldValue = m_refFontSize;
                // The int values widen to double in this call. Equal values pass validation, so
                // setting the same size again still notifies and raises FontSizeChanged.
                if (ValidateFontSizeChange(refOldValue, value))
                {
                    m_refFontSize = value;
                    NotifyPropertyChanged("FontSize");
                    RaiseFontSizeChanged(refOldValue, m_refFontSize);
                }
            }
        }

        /// <summary>
        /// Occurs when the cell FontSize has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> FontSizeChanged;

        /// <summary>
        /// Raises the FontSizeChanged event.
        /// </summary>
        /// <param name="refOldValue">Old font size selected.</param>
        /// <param name="refNewValue">New font size selected.</param>
        protected void RaiseFontSizeChanged(int refOldValue, int refNewValue)
        {
            if (FontSizeChanged != null)
            {
                FontSizeChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Checks if the font size selected can be change or not.
        /// </summary>
        /// <param name="refOldValue">Old font size selected.</param>
        /// <param name="refRequestedValue">Requested new font size to select.</param>
        /// <returns>True if the new font size is within the allowed interval, false otherwise.</returns>
        protected virtual bool ValidateFontSizeChange(double refOldValue, double refRequestedValue)
        {
            // Both bounds are inclusive. With the constants 1 and 1638, a size of 1638 is accepted
            // and 1639 or 0 is rejected. Rejected values are logged and the current size is kept,
            // so the setter never throws.
            if (refRequestedValue < c_nFONTSIZE_MINIMUM || refRequestedValue > c_nFONTSIZE_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font size is not within the interval [" + c_nFONTSIZE_MINIMUM + "," + c_nFONTSIZE_MAXIMUM + "]", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
            // This check repeats the condition above instead of returning from inside the if. An
            // override that changes the bounds must change both places so that logging and the
            // result agree.
            return (refRequestedValue >= c_nFONTSIZE_MINIMUM && refRequestedValue <= c_nFONTSIZE_MAXIMUM);
        }
        #endregion

        #region Font Color

        // Property of the View
        protected IFWColor m_refFontColor = new IFWColor("#FFFFFFFF");

        /// <summary>
        /// Gets or sets the value that indicates the font color of the button.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Font color", IsBrowsable = true, Category = "Text")]
        public IFWColor FontColor
        {
            get
            {
                return m_refFontColor;
            }
            set
            {
                IFWColor refOldValue = m_refFontColor;
                // This equality check comes before validation, so setting the current colour again
                // neither logs nor raises FontColorChanged.
                if (m_refFontColor != value)
                {
                    if (ValidateFontColorChange(refOldValue, value))
                    {
                        m_refFontColor = value;
                        NotifyPropertyChanged("FontColor");
                        RaiseFontColorChanged(refOldValue, m_refFontColor);
                    }
                }
            }
        }


        /// <summary>
        /// Occurs when the FontColor has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> FontColorChanged;

        /// <summary>
        /// Raises the FontColorChanged event.
        /// </summary>
        /// <param name="refOldValue">Old font color selected.</param>
        /// <param name="refNewValue">New font color selected.</param>
        protected void RaiseFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (FontColorChanged != null)
            {
                FontColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Checks if the font color selected can be change or not.
        /// </summary>
        /// <param name="refOldValue">Old font color selected.</param>
        /// <param name="refRequestedValue">Requested new font color to select.</param>
        /// <returns>True if the new font color is valid, false otherwise.</returns>
        protected virtual bool ValidateFontColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // The label passed here only appears in the log text when the colour does not match
            // the expected format.
            return ValidateColorChange(refOldValue, refRequestedValue, "Font color");
        }

        #endregion

        #region Typeface

        // Property of the View
        protected IFWTypeface m_refFont = IFWFontHelper.DefaultTypeface;

        /// <summary>
        /// Gets or sets the value that indicates the font of the text .
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(Description = "Indicates the font of the label.",
            DisplayedName = "Font", Category = "Text", IsBrowsable = true)]
        public IFWTypeface Font
        {
            get
            {
                return m_refFont;
            }
            set
            {
                IFWTypeface refOldValue = m_refFont;
                if (ValidateFontChange(refOldValue, value))
                {
                    // This assignment must come before HandleFontChanged, because the compute
                    // methods read Font rather than the value passed to them.
                    m_refFont = value;
                    // The resulting weight and style are recomputed before the Font notification
                    // and the FontChanged event. Listeners of either one therefore already see
                    // ResultingFontWeight and ResultingFontStyle that match the new font.
                    // ComputeFontWeight and ComputeFontStyle read the Font property, so the field
                    // must be assigned first.
                    HandleFontChanged(refOldValue, m_refFont);
                    NotifyPropertyChanged("Font");
                    RaiseFontChanged(refOldValue, m_refFont);
                }
            }
        }

        /// <summary>
        /// Occurs when the cell Font has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWTypeface> FontChanged;

        /// <summary>
        /// Raises the FontChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the cell Font.</param>
        /// <param name="refNewValue">New value of the cell Font.</param>
        protected void RaiseFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (FontChanged != null)
            {
                FontChanged(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Check if it is possible to change the value of the cell Font property.
        /// </summary>
        /// <param name="refOldValue">Value of the cell Font.</param>
        /// <param name="refRequestedValue">The new value requested for the cell Font.</param>
        /// <returns>If the new value is possible: True. Else : False.</returns>
        protected virtual bool ValidateFontChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
        {
            // Any different typeface is accepted, including null. The compute methods then fall
            // back to normal weight and style.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// When the font value has changed, recompute the resulting font weight and style in consequence.
        /// </summary>
        /// <param name="refOldValue">Value of the cell Font.</param>
        /// <param name="refNewValue">New valid value of the cell Font.</param>
        protected virtual void HandleFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            // Compute the appropriate font weight for the Resulting Font Weight property
            ComputeFontWeight();

            // Compute the appropriate font style for the ResultingFontStyle property.
            ComputeFontStyle();
        }

        #endregion

        #region Font Weight

        /// <summary>
        /// Gets or sets the resulting font weight (base on the font weight of the Font property and the Bold boolean property)
        /// that will be applied to the Text.
        /// </summary>
        public FontWeight ResultingFontWeight
        {
            get
            {
                return m_refResultingFontWeight;
            }
            protected set
            {
                FontWeight refOldValue = m_refResultingFontWeight;
                // The resulting weight only changes when it really differs. Toggling Bold on a
                // font that is already bold, for example, may give the same weight, and then no
                // notification or event is raised.
                if (ValidateResultingFontWeightChange(refOldValue, value))
                {
                    m_refResultingFontWeight = value;
                    // The hook runs before the view is notified, so an override can adjust
                    // dependent state that bindings will read right after.
                    HandleResultingFontWeightChanged(refOldValue, m_refResultingFontWeight);
                    NotifyPropertyChanged("ResultingFontWeight");
                    RaiseResultingFontWeightChanged(refOldValue, m_refResultingFontWeight);
                }
            }
        }

        /// <summary>
        /// This starts as normal to match the default Bold value of false. It is only kept in step
        /// once Font or Bold is set.
        /// </summary>
        protected FontWeight m_refResultingFontWeight = FontWeights.Normal;

        /// <summary>
        /// Occurs when the resulting font weight has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<FontWeight> ResultingFontWeightChanged;

        /// <summary>
        /// Raises the resulting font weight changed event.
        /// </summary>
        /// <param name="refOldValue">Value of the ResultingFontWeight property.</param>
        /// <param name="refNewValue">New value to set for the ResultingFontWeight property.</param>
        protected void RaiseResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
            if (ResultingFontWeightChanged != null)
            {
                ResultingFontWeightChanged(this, new IFWPropertyChangedEventArgs<FontWeight>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Allows to check if the resulting font weight change property value is valid.
        /// </summary>
        /// <param name="refOldValue">Value of the ResultingFontWeight proeprty.</param>
        /// <param name="refRequestedValue">New value to set for the ResultingFontWeight property.</param>
        /// <returns>True if the new value is valid, false otherwise.</returns>
        protected virtual bool ValidateResultingFontWeightChange(FontWeight refOldValue, FontWeight refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Allows up to perform some action when the resulting font weight has changed.
        /// </summary>
        /// <param name="refOldValue">Value of the ResultingFontWeight property.</param>
        /// <param name="refNewValue">New value to set for the ResultingFontWeight property.</param>
        protected virtual void HandleResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {

        }

        #endregion

        #region Font Style

        /// <summary>
        /// Gets or sets the resulting font style (base on the font style of the Font property and the Italic boolean property)
        /// that will be applied to the Text.
        /// </summary>
        public FontStyle ResultingFontStyle
        {
            get
            {
                return m_refResultingFontStyle;
            }
            protected set
            {
                FontStyle refOldValue = m_refResultingFontStyle;
                // The resulting style only changes when it really differs. When Italic is toggled
                // but the computed style stays the same, no notification or event is raised.
                if (ValidateResultingFontStyleChange(refOldValue, value))
                {
                    m_refResultingFontStyle = value;
                    // The hook runs before the view is notified, so an override can adjust
                    // dependent state that bindings will read right after.
                    HandleResultingFontStyleChanged(refOldValue, m_refResultingFontStyle);
                    NotifyPropertyChanged("ResultingFontStyle");
                    RaiseResultingFontStyleChanged(refOldValue, m_refResultingFontStyle);
                }
            }
        }

        /// <summary>
        /// This starts as normal to match the default Italic value of false. It is only kept in
        /// step once Font or Italic is set.
        /// </summary>
        protected FontStyle m_refResultingFontStyle = FontStyles.Normal;

        /// <summary>
        /// Occurs when the resulting font style has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<FontStyle> ResultingFontStyleChanged;

        /// <summary>
        /// Raises the resulting font style change event.
        /// </summary>
        /// <param name="refOldValue">Value of the ResultingFontStyle property.</param>
        /// <param name="refNewValue">New value to set for the ResultingFontStyle property.</param>
        protected void RaiseResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
            if (ResultingFontStyleChanged != null)
            {
                ResultingFontStyleChanged(this, new IFWPropertyChangedEventArgs<FontStyle>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Allows to check if the resulting font style change property value is valid.
        /// </summary>
        /// <param name="refOldValue">Value of the ResultingFontStyle property.</param>
        /// <param name="refRequestedValue">New value to set for the ResultingFontStyle property.</param>
        /// <returns>True if the new value is valid, false otherwise.</returns>
        protected virtual bool ValidateResultingFontStyleChange(FontStyle refOldValue, FontStyle refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Allows up to perform some action when the resulting font style has changed.
        /// </summary>
        /// <param name="refOldValue">Value of the ResultingFontStyle property.</param>
        /// <param name="refNewValue">New value to set for the ResultingFontStyle property.</param>
        protected virtual void HandleResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {

        }
        #endregion

        #region Bold

        // Property of View
        protected bool m_refBold;

        /// <summary>
        /// Gets or sets a boolean property that indicates if the font have to be bold or not when it is display on the Button.
        /// </summary> 
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Bold", Category = "Text", IsBrowsable = true)]
        public bool Bold
        {
            get
            {
                return m_refBold;
            }
            set
            {
                bool refOldValue = m_refBold;
                if (ValidateBoldChange(refOldValue, value))
                {
                    m_refBold = value;
                    // Bold is stored before HandleBoldChanged, because ComputeFontWeight reads the
                    // Bold property. Recomputing first would combine the old Bold flag with the
                    // font weight.
                    HandleBoldChanged(refOldValue, m_refBold);
                    NotifyPropertyChanged("Bold");
                    RaiseBoldChanged(refOldValue, m_refBold);
                }
            }
        }

        /// <summary>
        /// Occurs when the bold font option has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> BoldChanged;

        /// <summary>
        /// Raises the BoldChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the bold boolean property.</param>
        /// <param name="refNewValue">New value of the bold boolean property.</param>
        protected void RaiseBoldChanged(bool refOldValue, bool refNewValue)
        {
            if (BoldChanged != null)
            {
                BoldChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Check if we can change the value of the Bold property.
        /// </summary>
        /// <param name="refOldValue">Old value of the bold property.</param>
        /// <param name="refRequestedValue">The value requested for the bold property.</param>
        /// <returns>If the value requested is possible : True, Else : False.</returns>
        protected virtual bool ValidateBoldChange(bool refOldValue, bool refRequestedValue)
        {
            // Only a real change is accepted. This is what stops a redundant set from recomputing
            // the weight and raising BoldChanged.
            return (!refOldValue.Equals(refRequestedValue));
        }

        /// <summary>
        /// Handle the behavior when the value of the Bold property has changed.
        /// </summary>
        /// <param name="refOldValue">Old value of the bold property.</param>
        /// <param name="refNewValue">Value of the bold property.</param>
        protected virtual void HandleBoldChanged(bool refOldValue, bool refNewValue)
        {
            // Compute the appropriate font weight for the Resulting Font Weight property
            ComputeFontWeight();
        }

        #endregion

        #region Italic

        // Property of View
        protected bool m_refItalic;

        /// <summary>
        /// Gets or sets a boolean property that indicates if the font have to be italic or not when it is display on the Button.
        /// </summary> 
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Italic", Category = "Text", IsBrowsable = true)]
        public bool Italic
        {
            get
            {
                return m_refItalic;
            }
            set
            {
                bool refOldValue = m_refItalic;
                if (ValidateItalicChange(refOldValue, value))
                {
                    m_refItalic = value;
                    // Italic is stored before HandleItalicChanged, because ComputeFontStyle reads
                    // the Italic property. Recomputing first would combine the old Italic flag
                    // with the font style.
                    HandleItalicChanged(refOldValue, m_refItalic);
                    NotifyPropertyChanged("Italic");
                    RaiseItalicChanged(refOldValue, m_refItalic);
                }
            }
        }

        /// <summary>
        /// Occurs when the italic font option has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ItalicChanged;

        /// <summary>
        /// Raises the ItalicChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the italic boolean property.</param>
        /// <param name="refNewValue">New value of the italic boolean property.</param>
        protected void RaiseItalicChanged(bool refOldValue, bool refNewValue)
        {
            if (ItalicChanged != null)
            {
                ItalicChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Check if we can change the value of the Italic property.
        /// </summary>
        /// <param name="refOldValue">Old value of the italic property.</param>
        /// <param name="refRequestedValue">The value requested for the italic property.</param>
        /// <returns>If the value requested is possible : True, Else : False.</returns>
        protected virtual bool ValidateItalicChange(bool refOldValue, bool refRequestedValue)
        {
            // Only a real change is accepted. This is what stops a redundant set from recomputing
            // the style and raising ItalicChanged.
            return (!refOldValue.Equals(refRequestedValue));
        }

        /// <summary>
        /// This recomputes only the resulting style, since Italic does not affect the weight. An
        /// override that skips this call leaves ResultingFontStyle out of step with Italic.
        /// </summary>
        protected virtual void HandleItalicChanged(bool refOldValue, bool refNewValue)
        {
            // Compute the appropriate font style for the Resulting Font Style property
            ComputeFontStyle();
        }

        #endregion

        #region Underline

        // Property of View
        protected bool m_refUnderline = false;

        /// <summary>
        /// Gets or sets a boolean property that indicates if the text have to be underline or not.
        /// </summary> 
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Under line", IsBrowsable = true, Category = "Text")]
        public bool Underline
        {
            get
            {
                return m_refUnderline;
            }
            set
            {
                bool refOldValue = m_refUnderline;
                // Underline has no validation hook, so any different value is accepted and derived
                // classes cannot veto it.
                if (m_refUnderline != value)
                {
                    m_refUnderline = value;

                    //Notify the property changed to the view to change the appearance of the button in consequence
                    NotifyPropertyChanged("Underline");

                    RaiseUnderlineChanged(refOldValue, m_refUnderline);
                }
            }
        }

        /// <summary>
        /// Occurs when the underline option has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> UnderlineChanged;

        /// <summary>
        /// Raises the UnderlineChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the underline boolean property.</param>
        /// <param name="refNewValue">New value of the underline boolean property.</param>
        protected void RaiseUnderlineChanged(bool refOldValue, bool refNewValue)
        {
            if (UnderlineChanged != null)
            {
                UnderlineChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region Text block options

        #region Line wrap option

        // Property of View
        protected bool m_refLineWrap = true;

        /// <summary>
        /// Gets or sets the value that indicates if the text have to be on single line or have to be wrapped.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Line wrap", IsBrowsable = true, Category = "Text")]
        public bool LineWrap
        {
            get
            {
                return m_refLineWrap;
            }
            set
            {
                bool refOldValue = m_refLineWrap;
                // LineWrap has no validation hook, so any different value is accepted directly.
                if (m_refLineWrap != value)
                {
                    m_refLineWrap = value;

                    NotifyPropertyChanged("LineWrap");

                    RaiseLineWrapChanged(refOldValue, m_refLineWrap);
                }
            }
        }

        /// <summary>
        /// Occurs when the LineWrap property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> LineWrapChanged;

        /// <summary>
        /// Raises the LineWrapChanged event.
        /// </summary>
        /// <param name="refOldValue">Old line wrap value.</param>
        /// <param name="refNewValue">New line wrap value.</param>
        protected void RaiseLineWrapChanged(bool refOldValue, bool refNewValue)
        {
            if (LineWrapChanged != null)
            {
                LineWrapChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region TextHorizontalAlignment

        // Property of view
        protected IFWTextAlignment m_refTextHorizontalAlignment = IFWTextAlignment.Center;

        /// <summary>
        /// Gets or sets the TextHorizontalAlignment Asset's property
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Horizontal alignment", IsBrowsable = true, Category = "Text")]
        public IFWTextAlignment TextHorizontalAlignment
        {
            get
            {
                return m_refTextHorizontalAlignment;
            }
            set
            {
                IFWTextAlignment refOldValue = m_refTextHorizontalAlignment;
                // Alignment is not range-checked here; any value of the enum type that differs
                // from the current one is stored.
                if (m_refTextHorizontalAlignment != value)
                {
                    m_refTextHorizontalAlignment = value;

                    NotifyPropertyChanged("TextHorizontalAlignment");

                    RaiseTextHorizontalAlignmentChanged(refOldValue, m_refTextHorizontalAlignment);
                }
            }
        }

        /// <summary>
        /// Occurs when the property TextHorizontalAlignment changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWTextAlignment> TextHorizontalAlignmentChanged;

        /// <summary>
        /// Raises the TextHorizontalAlignmentChanged event.
        /// </summary>
        /// <param name="refOldValue">Old TextHorizontalAlignment value.</param>
        /// <param name="refNewValue">New TextHorizontalAlignment value.</param>
        protected void RaiseTextHorizontalAlignmentChanged(IFWTextAlignment refOldValue, IFWTextAlignment refNewValue)
        {
            if (TextHorizontalAlignmentChanged != null)
            {
                TextHorizontalAlignmentChanged(this, new IFWPropertyChangedEventArgs<IFWTextAlignment>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region TextVerticalAlignment

        // Property of view
        protected IFWVerticalAlignment m_refTextVerticalAlignment = IFWVerticalAlignment.Center;

        /// <summary>
        /// Gets or sets the TextVerticalAlignment Asset's property
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Vertical alignment", IsBrowsable = true, Category = "Text")]
        public IFWVerticalAlignment TextVerticalAlignment
        {
            get
            {
                return m_refTextVerticalAlignment;
            }
            set
            {
                IFWVerticalAlignment refOldValue = m_refTextVerticalAlignment;
                // Alignment is not range-checked here; any value of the enum type that differs
                // from the current one is stored.
                if (m_refTextVerticalAlignment != value)
                {
                    m_refTextVerticalAlignment = value;

                    NotifyPropertyChanged("TextVerticalAlignment");

                    RaiseTextVerticalAlignmentChanged(refOldValue, m_refTextVerticalAlignment);
                }
            }
        }

        /// <summary>
        /// Occurs when the property TextVerticalAlignment changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVerticalAlignment> TextVerticalAlignmentChanged;

        /// <summary>
        /// Raises the TextVerticalAlignmentChanged event.
        /// </summary>
        /// <param name="refOldValue">Old TextVerticalAlignment value.</param>
        /// <param name="refNewValue">New TextVerticalAlignment value.</param>
        protected void RaiseTextVerticalAlignmentChanged(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refNewValue)
        {
            if (TextVerticalAlignmentChanged != null)
            {
                TextVerticalAlignmentChanged(this, new IFWPropertyChangedEventArgs<IFWVerticalAlignment>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Text Margin

        // Property of View
        protected int m_refTextMargin = 0;

        /// <summary>
        /// Gets or sets the value that indicates the size of the label padings.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerRangeConstraintAttribute()]
        [IFWComposerAttribute(DisplayedName = "Margin", IsBrowsable = true, Category = "Text")]
        public int TextMargin
        {
            get
            {
                return m_refTextMargin;
            }
            set
            {
                int refOldValue = m_refTextMargin;
                // No bounds are applied in code, so negative margins are stored as given. The
                // range attribute on the property only guides the composer.
                if (m_refTextMargin != value)
                {
                    m_refTextMargin = value;
                    NotifyPropertyChanged("TextMargin");

                    RaiseTextMarginChanged(refOldValue, m_refTextMargin);
                }
            }
        }

        /// <summary>
        /// Occurs when the TextMargin property value changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> TextMarginChanged;

        /// <summary>
        /// Raises the TextMarginChanged event.
        /// </summary>
        /// <param name="refOldValue">Old margin label value.</param>
        /// <param name="refNewValue">New margin label value.</param>
        protected void RaiseTextMarginChanged(int refOldValue, int refNewValue)
        {
            if (TextMarginChanged != null)
            {
                TextMarginChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        #endregion

        #endregion
        #endregion

        #region Events

        #region Triggered

        /// <summary>
        /// Occurs when the button is triggered.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = default(IFWRoutingMode))]
        [IFWViewModelInterfaceEventAttribute]
        public event IFWTreeEventHandler Triggered
        {
            add
            {
                // Handlers are held by the tree-event store under TriggeredTreeEvent rather than
                // in a field. RaiseTriggered reaches them through RaiseEvent.
                AddTreeEventHandler(TriggeredTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(TriggeredTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the Triggered event.
        /// </summary>
        /// <param name="refX">X coordinate of the trigger point.</param>
        /// <param name="refY">Y coordinate of the trigger point.</param>
        public void RaiseTriggered(double refX, double refY)
        {
            // Triggered carries the point where it happened, while Pressed and Released carry only
            // the source.
            RaiseEvent(new IFWPointEventArgs(TriggeredTreeEvent, this, refX, refY));
        }

        #endregion

        #region Released

        /// <summary>
        /// Occurs when the button is released.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = default(IFWRoutingMode))]
        [IFWComposerAttribute(Category = "Button", SubCategory = " ", Family = " ", DisplayedName = "Is released", Description = "Raised when the button is released.", IsBrowsable = true)]
        [IFWViewModelInterfaceEventAttribute(Description = "Raised when the button is released.")]
        public event IFWTreeEventHandler Released
        {
            add
            {
                AddTreeEventHandler(ReleasedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ReleasedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the Released event.
        /// </summary>
        public void RaiseReleased()
        {
            // The event is routed through the tree with this view-model as the source.
            RaiseEvent(new IFWTreeEventArgs(ReleasedTreeEvent, this));
        }

        #endregion

        #region Pressed

        /// <summary>
        /// Occurs when the button is pressed.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = default(IFWRoutingMode))]
        [IFWViewModelInterfaceEventAttribute(Description = "Raised when the button is pressed.")]
        [IFWComposerAttribute(Category = "Button", SubCategory = " ", Family = " ", DisplayedName = "Is pressed", Description = "Raised when the button is pressed.", IsBrowsable = true)]
        public event IFWTreeEventHandler Pressed
        {
            add
            {
                AddTreeEventHandler(PressedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(PressedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the Pressed event.
        /// </summary>
        public void RaisePressed()
        {
            // The event is routed through the tree with this view-model as the source.
            RaiseEvent(new IFWTreeEventArgs(PressedTreeEvent, this));
        }

        #endregion

        #region Hidden inherited events

        /// <summary>
        /// Occurs when the item is tapped.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = default(IFWRoutingMode))]
        [IFWComposerAttribute(Category = "Touch and Gestures", SubCategory = " ", Family = " ", DisplayedName = "Is tapped", Description = "Raised when item is tapped", IsBrowsable = false)]
        [IFWViewModelInterfaceEventAttribute(Description = "Raised when item is tapped")]
        public override event IFWTappedTreeEventHandler Tapped
        {
            add
            {
                // These overrides keep the base tap event keys, so existing subscriptions keep
                // working. They only re-declare the composer attributes with IsBrowsable set to
                // false, which hides the events for this widget.
                AddTreeEventHandler(IFWAbstractViewVM.TappedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWAbstractViewVM.TappedTreeEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the item is double tapped.
        /// </summary>
        [IFWComposerAttribute(Category = "Touch and Gestures", SubCategory = " ", Family = " ", DisplayedName = "Is double tapped", Description = "Raised when item is double tapped", IsBrowsable = false)]
        [IFWViewModelInterfaceEventAttribute(Description = "Raised when item is double-tapped")]
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = default(IFWRoutingMode))]
        public override event IFWTappedTreeEventHandler DoubleTapped
        {
            add
            {
                // This uses the same shared key as the base class; only the composer visibility
                // differs.
                AddTreeEventHandler(IFWAbstractViewVM.DoubleTappedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWAbstractViewVM.DoubleTappedTreeEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a snapshot is taken.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = default(IFWRoutingMode))]
        [IFWComposerAttribute(Category = "Snapshot", DisplayedName = "Snapshot is taken", Description = "Raised when a snapshot is taken", IsBrowsable = false)]
        [IFWViewModelInterfaceEventAttribute(Description = "a snapshot is taken")]
        public override event IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            add
            {
                // Handlers register under the snapshot key defined by
                // IFWSnapshotTakenTreeEventArgs, so raisers elsewhere reach them unchanged.
                AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
        }

        #endregion

        #endregion

        #region Method
        /// <summary>
        /// Checks if a color change can be perfomed.
        /// </summary>
        /// <param name="refOldValue">Current color.</param>
        /// <param name="refRequestedValue">Requested new color..</param>
        /// <param name="strPropertyName">Property name.</param>
        /// <returns>True if the requested color is valid, false otherwise.</returns>
        protected bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue, string strPropertyName)
        {
            // A null colour is rejected without logging. The property then keeps its previous
            // colour, so BackgroundColor and FontColor never become null through their setters.
            if (refRequestedValue == null)
            {
                return false;
            }
            // The colour is checked through its string form against IFWColor.ColorRegex. A
            // rejected value is logged at error priority and leaves the property unchanged.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, strPropertyName + " is not within the interval [#00000000, #FFFFFFFF]", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compute the resulting font style value that will be applied to the tesxt of the button (with the font style depending
        /// also on the Italic boolean property.
        /// </summary>
        protected void ComputeFontStyle()
        {
            // A null Font counts as a normal style, so that clearing the font still gives a
            // defined ResultingFontStyle. Italic is then combined with that base style by the
            // helper.
            FontStyle refFontStyle = (Font != null) ? Font.Style : FontStyles.Normal;

            // The assignment goes through the protected setter, so it raises notifications only
            // when the combined style actually changes.
            ResultingFontStyle = IFWFontHelper.ComputeFontStyle(refFontStyle, Italic);
        }

        /// <summary>
        /// Compute the resulting font weight that will be applied to the text of the button (with the font weight depending
        /// also on the Bold boolean property.
        /// </summary>
        protected void ComputeFontWeight()
        {
            // A null Font counts as a normal weight, so that clearing the font still gives a
            // defined ResultingFontWeight. Bold is then combined with that base weight by the
            // helper.
            FontWeight refFontWeight = (Font != null) ? Font.Weight : FontWeights.Normal;

            // The assignment goes through the protected setter, so it raises notifications only
            // when the combined weight actually changes.
            ResultingFontWeight = IFWFontHelper.ComputeFontWeight(refFontWeight, Bold);
        }
        #endregion
    }
}
