/*
 * Serves as the view model for a rich-text asset view. It holds the default formatting (color,
 * size, typeface, bold, italic, underline, wrapping and text) and passes editing commands on to
 * the view through events. Each property setter runs the same steps: a virtual Validate hook
 * accepts or rejects the value, an optional Handle hook updates dependent state, then
 * NotifyPropertyChanged fires, followed by a typed event carrying the old and new values.
 * Typeface, Bold and Italic feed the derived weight and style. The command methods never edit text
 * themselves; they raise request events and use SelectionState to skip redundant requests.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Common;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Attribute = SellaNex.Attributes;

namespace SellaNex.Assets.Medias.AssetViews
{
    [Attribute.IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    [IFWAssetViewDefinitionAttribute(Name = "DefaultRichText", ContractType = typeof(Contracts.IIFWRichTextContract))]
    public class IFWDefaultRichTextViewVM : SellaNex.Assets.AssetViews.IFWAssetViewVM<Contracts.IIFWRichTextContract>
    {
        #region Attributes
        /// <summary>
        /// Backing fields for the properties below. In this class the two Resulting fields are
        /// written only through ComputeFontWeight and ComputeFontStyle, and the others only through
        /// their property setters.
        /// </summary>
        protected bool m_refEditionMode;
        /// <summary>
        /// Default text color used when nothing is selected; UpdateColor replaces it only while
        /// SelectionState is null.
        /// </summary>
        protected IFWColor m_refFontColor = new IFWColor("#FFFFFF");
        /// <summary>
        /// Default size of 38 lies inside the 1 to 1638 range that ValidateFontSizeChange enforces
        /// on later assignments.
        /// </summary>
        protected int m_refFontSize = 38;
        protected IFWTypeface m_refFont = IFWFontHelper.DefaultTypeface;
        /// <summary>
        /// These start at Normal and are not derived from the default typeface until Font, Bold or
        /// Italic changes and triggers a recompute.
        /// </summary>
        protected FontWeight m_refResultingFontWeight = FontWeights.Normal;
        protected FontStyle m_refResultingFontStyle = FontStyles.Normal;
        protected bool m_refBold;
        protected bool m_refItalic;
        protected bool m_refUnderline;
        /// <summary>
        /// Wrapping starts enabled, although the lineWrap argument of SetFontStyleAction defaults
        /// to false, so calling that action with defaults turns wrapping off.
        /// </summary>
        protected bool m_refLineWrap = true;
        /// <summary>
        /// A null selection state means no selection is tracked; UpdateColor, UpdateFontTypeface
        /// and UpdateFontSize take their fallback branch in that case.
        /// </summary>
        protected SelectionState m_refSelectionState;
        /// <summary>
        /// Starts as an empty string rather than null, so the first non-empty assignment counts as
        /// a change.
        /// </summary>
        protected string m_refText = "";
        #endregion
        #region Properties
        public bool EditionMode
        {
            get { return m_refEditionMode; }
            set
            {
                bool refOldValue = m_refEditionMode;
                // Only a real change is stored and announced; assigning the current value raises
                // nothing.
                if (refOldValue != value)
                {
                    m_refEditionMode = value;
                    NotifyPropertyChanged("EditionMode");
                    // The generic property notification fires first, then the typed event with
                    // both values, so typed handlers see the bound property already updated.
                    RaiseEditionModeChanged(refOldValue, m_refEditionMode);
                }
            }
        }
        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<bool> EditionModeChanged;

        /// <summary>
        /// Every Raise helper in this class follows this shape: it invokes the event only when at
        /// least one handler is attached, passing this as sender.
        /// </summary>
        protected void RaiseEditionModeChanged(bool refOldValue, bool refNewValue)
        {
            if (EditionModeChanged != null)
            {
                EditionModeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public IFWColor FontColor
        {
            get { return m_refFontColor; }
            set
            {
                IFWColor refOldValue = m_refFontColor;
                // No equality check here: a valid color equal to the current one is stored again
                // and still raises both notifications.
                if (ValidateFontColorChange(refOldValue, value))
                {
                    m_refFontColor = value;
                    NotifyPropertyChanged("FontColor");
                    RaiseFontColorChanged(refOldValue, m_refFontColor);
                }
            }
        }
        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<IFWColor> FontColorChanged;

        protected void RaiseFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (FontColorChanged != null)
            {
                FontColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Rejects null silently. Otherwise it matches the color's string form against
        /// IFWColor.ColorRegex, logging a low-priority debug entry and rejecting the value on a
        /// mismatch. Subclasses may override to add rules.
        /// </summary>
        protected virtual bool ValidateFontColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            if (ReferenceEquals(refRequestedValue, null))
            {
                return false;
            }

            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Low);
                return false;
            }
            return true;
        }

        public int FontSize
        {
            get { return m_refFontSize; }
            set
            {
                int refOldValue = m_refFontSize;
                // The int arguments widen implicitly to double for validation. Since only the
                // range is checked, reassigning the same size still notifies.
                if (ValidateFontSizeChange(refOldValue, value))
                {
                    m_refFontSize = value;
                    NotifyPropertyChanged("FontSize");
                    RaiseFontSizeChanged(refOldValue, m_refFontSize);
                }
            }
        }
        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<int> FontSizeChanged;

        protected void RaiseFontSizeChanged(int refOldValue, int refNewValue)
        {
            if (FontSizeChanged != null)
            {
                FontSizeChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Both bounds are inclusive: 1 and 1638 pass, while 0 or 1639 are logged and rejected. The
        /// log test and the returned result use the same limits, so a rejected value is always
        /// logged.
        /// </summary>
        protected virtual bool ValidateFontSizeChange(double refOldValue, double refRequestedValue)
        {
            if (refRequestedValue < 1.0d || refRequestedValue > 1638.0d)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font size is not within the interval [1,1638]", IFWLogPriority.Low);
            }
            return (refRequestedValue >= 1.0d && refRequestedValue <= 1638.0d);
        }

        public IFWTypeface Font
        {
            get { return m_refFont; }
            set
            {
                IFWTypeface refOldValue = m_refFont;
                // ValidateFontChange accepts any value that differs by != from the current
                // typeface, including null, so assigning the same typeface twice does nothing.
                if (ValidateFontChange(refOldValue, value))
                {
                    m_refFont = value;
                    // The handler runs before the Font notification, so ResultingFontWeight and
                    // ResultingFontStyle are recomputed, and their own events fire, before
                    // listeners hear that Font changed.
                    HandleFontChanged(refOldValue, m_refFont);
                    NotifyPropertyChanged("Font");
                    RaiseFontChanged(refOldValue, m_refFont);
                }
            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<IFWTypeface> FontChanged;

        protected void RaiseFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (FontChanged != null)
            {
                FontChanged(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateFontChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// A typeface carries both a weight and a style, so both derived values are recomputed
        /// here; a Bold or Italic change refreshes only one of them.
        /// </summary>
        protected virtual void HandleFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            ComputeFontWeight();
            ComputeFontStyle();
        }

        public FontWeight ResultingFontWeight
        {
            get { return m_refResultingFontWeight; }
            // The setter is protected. In this class it is only assigned by ComputeFontWeight, and
            // it notifies only when the computed weight actually differs.
            protected set
            {
                FontWeight refOldValue = m_refResultingFontWeight;
                if (ValidateResultingFontWeightChange(refOldValue, value))
                {
                    m_refResultingFontWeight = value;
                    HandleResultingFontWeightChanged(refOldValue, m_refResultingFontWeight);
                    NotifyPropertyChanged("ResultingFontWeight");
                    RaiseResultingFontWeightChanged(refOldValue, m_refResultingFontWeight);
                }
            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<FontWeight> ResultingFontWeightChanged;

        protected void RaiseResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
            if (ResultingFontWeightChanged != null)
            {
                ResultingFontWeightChanged(this, new IFWPropertyChangedEventArgs<FontWeight>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateResultingFontWeightChange(FontWeight refOldValue, FontWeight refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// This empty hook runs after the field is stored but before any notification, giving
        /// subclasses a place to react first.
        /// </summary>
        protected virtual void HandleResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
        }

        public FontStyle ResultingFontStyle
        {
            get { return m_refResultingFontStyle; }
            // The setter is protected; ComputeFontStyle is its only caller here, and an unchanged
            // style raises nothing.
            protected set
            {
                FontStyle refOldValue = m_refResultingFontStyle;
                if (ValidateResultingFontStyleChange(refOldValue, value))
                {
                    m_refResultingFontStyle = value;
                    HandleResultingFontStyleChanged(refOldValue, m_refResultingFontStyle);
                    NotifyPropertyChanged("ResultingFontStyle");
                    RaiseResultingFontStyleChanged(refOldValue, m_refResultingFontStyle);
                }
            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<FontStyle> ResultingFontStyleChanged;

        protected void RaiseResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
            if (ResultingFontStyleChanged != null)
            {
                ResultingFontStyleChanged(this, new IFWPropertyChangedEventArgs<FontStyle>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateResultingFontStyleChange(FontStyle refOldValue, FontStyle refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// This empty hook for subclasses runs before the ResultingFontStyle notifications.
        /// </summary>
        protected virtual void HandleResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
        }

        public bool Bold
        {
            get { return m_refBold; }
            set
            {
                bool refOldValue = m_refBold;
                // Only a real change passes. HandleBoldChanged then recomputes ResultingFontWeight
                // before Bold itself is announced.
                if (ValidateBoldChange(refOldValue, value))
                {
                    m_refBold = value;
                    HandleBoldChanged(refOldValue, m_refBold);
                    NotifyPropertyChanged("Bold");
                    RaiseBoldChanged(refOldValue, m_refBold);
                }
            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<bool> BoldChanged;

        protected void RaiseBoldChanged(bool refOldValue, bool refNewValue)
        {
            if (BoldChanged != null)
            {
                BoldChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateBoldChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Bold influences only the weight, so the style is left as it is.
        /// </summary>
        protected virtual void HandleBoldChanged(bool refOldValue, bool refNewValue)
        {
            ComputeFontWeight();
        }

        public bool Italic
        {
            get { return m_refItalic; }
            set
            {
                bool refOldValue = m_refItalic;
                // Same order as Bold: store, recompute ResultingFontStyle, then announce Italic.
                if (ValidateItalicChange(refOldValue, value))
                {
                    m_refItalic = value;
                    HandleItalicChanged(refOldValue, m_refItalic);
                    NotifyPropertyChanged("Italic");
                    RaiseItalicChanged(refOldValue, m_refItalic);
                }
            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<bool> ItalicChanged;

        protected void RaiseItalicChanged(bool refOldValue, bool refNewValue)
        {
            if (ItalicChanged != null)
            {
                ItalicChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateItalicChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Italic influences only the style; the weight is left as it is.
        /// </summary>
        protected virtual void HandleItalicChanged(bool refOldValue, bool refNewValue)
        {
            ComputeFontStyle();
        }

        public bool Underline
        {
            get { return m_refUnderline; }
            set
            {
                // This setter has no validation or equality test. Every assignment notifies, even
                // when the value is unchanged; for example, SetFontStyleAction with underline
                // false while it is already false still raises UnderlineChanged.
                bool refOldValue = m_refUnderline;
                m_refUnderline = value;
                NotifyPropertyChanged("Underline");
                RaiseUnderlineChanged(refOldValue, m_refUnderline);
            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<bool> UnderlineChanged;

        protected void RaiseUnderlineChanged(bool refOldValue, bool refNewValue)
        {
            if (UnderlineChanged != null)
            {
                UnderlineChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public bool LineWrap
        {
            get { return m_refLineWrap; }
            set
            {
                bool refOldValue = m_refLineWrap;
                // A plain comparison with no validation hook; an unchanged value raises nothing.
                if (m_refLineWrap != value)
                {
                    m_refLineWrap = value;
                    NotifyPropertyChanged("LineWrap");
                    RaiseLineWrapChanged(refOldValue, m_refLineWrap);
                }

            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<bool> LineWrapChanged;

        protected void RaiseLineWrapChanged(bool refOldValue, bool refNewValue)
        {
            if (LineWrapChanged != null)
            {
                LineWrapChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This property is reachable through the view-model interface but hidden from the
        /// composer. The view can push the current selection's formatting into it.
        /// </summary>
        [IFWComposer(DisplayedName = "SelectionState", IsBrowsable = false, Category = "")]
        [IFWViewModelInterfaceProperty]
        public SelectionState SelectionState
        {
            get { return m_refSelectionState; }
            set
            {
                // Assignment is unconditional: storing the same reference again still raises
                // PropertyChanged and SelectionStateChanged.
                SelectionState refOldValue = m_refSelectionState;
                m_refSelectionState = value;
                NotifyPropertyChanged("SelectionState");
                RaiseSelectionStateChanged(refOldValue, m_refSelectionState);
            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<SelectionState> SelectionStateChanged;

        protected void RaiseSelectionStateChanged(SelectionState refOldValue, SelectionState refNewValue)
        {
            if (SelectionStateChanged != null)
            {
                SelectionStateChanged(this, new IFWPropertyChangedEventArgs<SelectionState>(refOldValue, refNewValue));
            }
        }

        public string Text
        {
            get { return m_refText; }
            set
            {
                var refOldValue = m_refText;
                // String != compares by value, so assigning equal text is ignored. Null and the
                // empty string count as different, so either one replacing the other raises
                // TextChanged.
                if (m_refText != value)
                {
                    m_refText = value;
                    NotifyPropertyChanged("Text");
                    RaiseTextChanged(refOldValue, m_refText);
                }
            }
        }

        #endregion
        #region Events

        public event IFWPropertyChangedEventHandler<string> TextChanged;

        protected void RaiseTextChanged(string refOldValue, string refNewValue)
        {
            if (TextChanged != null)
            {
                TextChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The parameterless request events below pass null as their event args, so handlers must
        /// not read from the args parameter.
        /// </summary>
        public event EventHandler ToggleBoldRequested;

        protected void RaiseToggleBold()
        {
            if (ToggleBoldRequested != null)
            {
                ToggleBoldRequested(this, null);
            }
        }

        public event EventHandler ToggleItalicRequested;

        protected void RaiseToggleItalic()
        {
            if (ToggleItalicRequested != null)
            {
                ToggleItalicRequested(this, null);
            }
        }

        public event EventHandler ToggleUnderlineRequested;

        protected void RaiseToggleUnderline()
        {
            if (ToggleUnderlineRequested != null)
            {
                ToggleUnderlineRequested(this, null);
            }
        }

        public event EventHandler ToggleSuperscriptRequested;

        protected void RaiseToggleSuperscript()
        {
            if (ToggleSuperscriptRequested != null)
            {
                ToggleSuperscriptRequested(this, null);
            }
        }

        public event EventHandler ToggleSubscriptRequested;

        protected void RaiseToggleSubscript()
        {
            if (ToggleSubscriptRequested != null)
            {
                ToggleSubscriptRequested(this, null);
            }
        }

        public event EventHandler ToggleBulletsRequested;

        protected void RaiseToggleBullets()
        {
            if (ToggleBulletsRequested != null)
            {
                ToggleBulletsRequested(this, null);
            }
        }

        public event EventHandler ToggleNumberingRequested;

        protected void RaiseToggleNumbering()
        {
            if (ToggleNumberingRequested != null)
            {
                ToggleNumberingRequested(this, null);
            }
        }

        /// <summary>
        /// Carries the requested color to the view, which applies it to the text or selection.
        /// </summary>
        public event EventHandler<ColorEventArgs> SetFontColorRequested;

        protected void RaiseSetFontColorRequested(Color color)
        {
            if (SetFontColorRequested != null)
            {
                SetFontColorRequested(this, new ColorEventArgs(color));
            }
        }

        public event EventHandler<FontTypefaceEventArgs> SetFontRequested;

        protected void RaiseSetFontRequested(IFWTypeface typeface)
        {
            if (SetFontRequested != null)
            {
                SetFontRequested(this, new FontTypefaceEventArgs(typeface));
            }
        }

        public event EventHandler<FontSizeEventArgs> SetFontSizeRequested;

        protected void RaiseSetFontSizeRequested(double size)
        {
            if (SetFontSizeRequested != null)
            {
                SetFontSizeRequested(this, new FontSizeEventArgs(size));
            }
        }

        /// <summary>
        /// The alignment requests are declared with FontSizeEventArgs but raised with null args, so
        /// handlers receive no size or other data through them.
        /// </summary>
        public event EventHandler<FontSizeEventArgs> ToggleAlignLeftRequested;

        protected void RaiseToggleAlignLeftRequested()
        {
            if (ToggleAlignLeftRequested != null)
            {
                ToggleAlignLeftRequested(this, null);
            }
        }

        public event EventHandler<FontSizeEventArgs> ToggleAlignCenterRequested;

        protected void RaiseToggleAlignCenterRequested()
        {
            if (ToggleAlignCenterRequested != null)
            {
                ToggleAlignCenterRequested(this, null);
            }
        }

        public event EventHandler<FontSizeEventArgs> ToggleAlignRightRequested;

        protected void RaiseToggleAlignRightRequested()
        {
            if (ToggleAlignRightRequested != null)
            {
                ToggleAlignRightRequested(this, null);
            }
        }

        public event EventHandler<FontSizeEventArgs> ToggleAlignJustifyRequested;

        protected void RaiseToggleAlignJustifyRequested()
        {
            if (ToggleAlignJustifyRequested != null)
            {
                ToggleAlignJustifyRequested(this, null);
            }
        }

        /// <summary>
        /// Asks the view to drop its current selection; SelectionState is not changed here.
        /// </summary>
        public event EventHandler UnselectRequested;

        protected void RaiseUnselectRequested()
        {
            if (UnselectRequested != null)
            {
                UnselectRequested(this, null);
            }
        }

        public event EventHandler IncreaseIndentationRequested;

        protected void RaiseIncreaseIndentationRequested()
        {
            if (IncreaseIndentationRequested != null)
            {
                IncreaseIndentationRequested(this, null);
            }
        }

        public event EventHandler DecreaseIndentationRequested;

        protected void RaiseDecreaseIndentationRequested()
        {
            if (DecreaseIndentationRequested != null)
            {
                DecreaseIndentationRequested(this, null);
            }
        }

        /// <summary>
        /// Reuses the property-changed args with a null old value and the requested text as the new
        /// value. The Text property itself is not touched.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> SetTextRequested;

        protected void RaiseSetTextRequested(string value)
        {
            if (SetTextRequested != null)
            {
                SetTextRequested(this, new IFWPropertyChangedEventArgs<string>(null, value));
            }
        }

        /// <summary>
        /// These public commands only raise request events. The Bold, Italic and Underline
        /// properties are left unchanged, so the view must report any resulting state back.
        /// </summary>
        public void ToggleBold()
        {
            RaiseToggleBold();
        }

        public void ToggleItalic()
        {
            RaiseToggleItalic();
        }

        public void ToggleUnderline()
        {
            RaiseToggleUnderline();
        }

        public void ToggleSuperscript()
        {
            RaiseToggleSuperscript();
        }

        public void ToggleSubscript()
        {
            RaiseToggleSubscript();
        }

        public void ToggleNumbering()
        {
            RaiseToggleNumbering();
        }

        public void ToggleBullets()
        {
            RaiseToggleBullets();
        }

        public void ToggleAlignLeft()
        {
            RaiseToggleAlignLeftRequested();
        }

        public void ToggleAlignRight()
        {
            RaiseToggleAlignRightRequested();
        }

        public void ToggleAlignJustify()
        {
            RaiseToggleAlignJustifyRequested();
        }

        public void ToggleAlignCenter()
        {
            RaiseToggleAlignCenterRequested();
        }

        /// <summary>
        /// With a selection, the request is raised only when the color differs from the selection's
        /// color, and FontColor stays unchanged. Without a selection, the request is always raised
        /// and FontColor is also replaced, built from the color's string form.
        /// </summary>
        public void UpdateColor(Color color)
        {
            if (SelectionState != null)
            {
                if (color != SelectionState.Color)
                {
                    RaiseSetFontColorRequested(color);
                }
            }
            else
            {
                RaiseSetFontColorRequested(color);
                // This assignment passes through ValidateFontColorChange, so a string that fails
                // IFWColor.ColorRegex leaves FontColor as it was, even though the request event
                // already fired.
                FontColor = new IFWColor(color.ToString());
            }
        }

        /// <summary>
        /// A request is skipped only when a selection exists and its typeface equals the requested
        /// one. The Font property is not changed on either branch.
        /// </summary>
        public void UpdateFontTypeface(IFWTypeface typeface)
        {
            if (SelectionState != null)
            {
                if (typeface != SelectionState.Typeface)
                {
                    RaiseSetFontRequested(typeface);
                }
            }
            else
            {
                RaiseSetFontRequested(typeface);
            }
        }

        /// <summary>
        /// With a selection, sizes that IFWMathHelper.Equal treats as equal to the selection's size
        /// are skipped. Without a selection, the request is raised and FontSize is also updated.
        /// </summary>
        public void UpdateFontSize(double size)
        {
            if (SelectionState != null)
            {
                if (!SellaNex.Maths.IFWMathHelper.Equal(size, SelectionState.FontSize))
                {
                    RaiseSetFontSizeRequested(size);
                }
            }
            else
            {
                RaiseSetFontSizeRequested(size);
                // The cast truncates: 12.7 becomes 12, and 0.5 becomes 0. Zero is then rejected
                // and logged by ValidateFontSizeChange, although the request event was already
                // raised with 0.5.
                FontSize = (int)size;
            }
        }

        /// <summary>
        /// This and the indentation commands only relay requests to the view; no state in this
        /// class changes.
        /// </summary>
        public void UnSelect()
        {
            RaiseUnselectRequested();
        }

        public void DecreaseIndentation()
        {
            RaiseDecreaseIndentationRequested();
        }

        public void IncreaseIndentation()
        {
            RaiseIncreaseIndentationRequested();
        }

        #endregion

        #region IViewModel Methods

        /// <summary>
        /// Script-facing entry point for setting the typeface; it delegates to UpdateFontTypeface,
        /// so its selection comparison applies.
        /// </summary>
        [IFWComposer(IsBrowsable = true, Category = "Text", SubCategory = "Font", Family = " ", DisplayedName = "Set font", Description = "Change the font of the text.")]
        [IFWViewModelInterfaceMethod(Description = "Change the font of the text.")]
        public void SetFontAction([IFWComposer(DisplayedName = "Font"), IFWViewModelInterfaceMethodArgument(Description = "Font")] IFWTypeface value)
        {
            UpdateFontTypeface(value);
        }

        [IFWComposer(IsBrowsable = true, Category = "Text", SubCategory = "Font", Family = " ", DisplayedName = "Set font color", Description = "Change the color of the text.")]
        [IFWViewModelInterfaceMethod(Description = "Change the color of the text.")]
        public void SetFontColorAction([IFWComposer(DisplayedName = "Font color"), IFWViewModelInterfaceMethodArgument(Description = "Font color", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues), DefaultValueResourceName = "DEFAULT_FONT_COLOR")] IFWColor value)
        {
            // A null color is ignored. Otherwise the alpha, red, green and blue channels are
            // copied into a WPF Color and handed to UpdateColor.
            if (!ReferenceEquals(value, null))
            {
                Color color = new Color()
                {
                    A = value.A,
                    R = value.R,
                    G = value.G,
                    B = value.B
                };

                UpdateColor(color);
            }
        }

        [IFWComposer(IsBrowsable = true, Category = "Text", SubCategory = "Font", Family = " ", DisplayedName = "Set font size", Description = "Change the size of the text.")]
        [IFWViewModelInterfaceMethod(Description = "Change the size of the text.")]
        public void SetFontSizeAction([IFWComposerRangeConstraint(Min = 1.0, Max = 1638.0, Precision = 1.0), IFWComposer(DisplayedName = "Font size"), IFWViewModelInterfaceMethodArgument(Description = "Font size", DefaultValue = 12)] double value)
        {
            // The range attribute on the argument uses the same 1 to 1638 bounds as
            // ValidateFontSizeChange. Fractional values are still truncated when no selection
            // exists.
            UpdateFontSize(value);
        }

        [IFWComposer(IsBrowsable = true, Category = "Text", SubCategory = "Font", Family = " ", DisplayedName = "Set font style", Description = "Change the style of the text.")]
        [IFWViewModelInterfaceMethod(Description = "Change the style of the text.")]
        public void SetFontStyleAction([IFWComposer(DisplayedName = "Bold"), IFWViewModelInterfaceMethodArgument(Description = "Bold", DefaultValue = false)] bool bold, [IFWComposer(DisplayedName = "Italics"), IFWViewModelInterfaceMethodArgument(Description = "Italics", DefaultValue = false)] bool italic,
                                       [IFWComposer(DisplayedName = "Underlined"), IFWViewModelInterfaceMethodArgument(Description = "Underlined", DefaultValue = false)] bool underline, [IFWComposer(DisplayedName = "Line Wrap"), IFWViewModelInterfaceMethodArgument(Description = "Line Wrap", DefaultValue = false)] bool lineWrap)
        {
            // Sets the style properties in the order Bold, Underline, Italic, LineWrap. Bold and
            // Italic each update their derived value before the next assignment runs, and
            // Underline always notifies.
            Bold = bold;
            Underline = underline;
            Italic = italic;
            LineWrap = lineWrap;
        }

        [IFWComposer(IsBrowsable = true, Category = "Text", SubCategory = " ", Family = " ", DisplayedName = "Set text", Description = "Change the text. Use either simple text or text with HTML formatting.")]
        [IFWViewModelInterfaceMethod(Description = "Change the text. Use either simple text or text with HTML formatting.")]
        public void SetText([IFWComposer(DisplayedName = "HTML Text"), IFWViewModelInterfaceMethodArgument(Description = "Text")] string value)
        {
            // Only raises SetTextRequested; the view is expected to parse the plain or formatted
            // text and may report back through Text.
            RaiseSetTextRequested(value);
        }

        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        [IFWComposer(IsBrowsable = true, Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the text for export.")]
        public override void TakeSnapshot()
        {
            // Overridden only so this action carries the composer and interface attributes; the
            // behavior is entirely the base implementation.
            base.TakeSnapshot();
        }

        #endregion
        protected void ComputeFontStyle()
        {
            // A null typeface falls back to the normal style, so Italic is still applied when no
            // font is set.
            var style = Font != null ? Font.Style : FontStyles.Normal;

            // The combining rule belongs to IFWFontHelper; assigning through the protected setter
            // raises notifications only when the combined style differs from the stored one.
            this.ResultingFontStyle = IFWFontHelper.ComputeFontStyle(style, this.Italic);
        }

        protected void ComputeFontWeight()
        {
            // A null typeface falls back to the normal weight before Bold is combined in.
            var weight = Font != null ? Font.Weight : FontWeights.Normal;

            // The assignment goes through the protected setter, so an unchanged combined weight
            // produces no ResultingFontWeight events.
            this.ResultingFontWeight = IFWFontHelper.ComputeFontWeight(weight, this.Bold);
        }
    }
}
