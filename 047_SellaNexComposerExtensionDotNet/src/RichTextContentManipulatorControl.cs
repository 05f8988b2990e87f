/*
 * Edits rich text in a WPF RichTextBox and keeps it in step with a design view model. Text comes
 * in from the "HTML Text" design property through UpdateTextProperty and ManageText, which parse
 * it as XAML or convert it from HTML. It goes back out through the TextChanged handler and
 * UpdateText, which serialize the document to XAML and convert that to HTML. Formatting changes
 * arrive as change events on named design properties and are routed to the Toggle and Set methods.
 * These act on the selection or, when nothing is selected, on the whole document. After most edits
 * UpdateSelectionState reads the selection's formatting into one shared SelectionState object and
 * publishes it through the "Selection" property.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Parsers.Html;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Derives from ContentManipulatorControl, whose OnViewModelChanged hook is overridden below to
    /// wire up the view-model properties. The visual tree comes from the default style keyed to
    /// this type in the static constructor.
    /// </summary>
    public class RichTextContentManipulatorControl : ContentManipulatorControl
    {
        /// <summary>
        /// True when the text design property holds a binding or undeterminate value, as set by
        /// UpdateBindingState. While it is true, UpdateText does not write the document back to the
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsBoundProperty;

        /// <summary>
        /// Design properties of the current view model, looked up by name in OnViewModelChanged.
        /// Each one may be null when the composite has no property of that name, so every use is
        /// guarded.
        /// </summary>
        private DesignPropertyVM m_refTextDesignPropertyVM;
        private DesignPropertyVM m_refClearTextProperty;
        private DesignPropertyVM m_refBoldDesignPropertyVM;
        private DesignPropertyVM m_refItalicDesignPropertyVM;
        private DesignPropertyVM m_refUnderlineDesignPropertyVM;
        private DesignPropertyVM m_refSelectionStateDesignPropertyVM;
        private DesignPropertyVM m_refFontFamiliesListDesignPropertyVM;
        private DesignPropertyVM m_refIsAlignCenterDesignPropertyVM;
        private DesignPropertyVM m_refIsAlignJustifyDesignPropertyVM;
        private DesignPropertyVM m_refIsAlignLeftDesignPropertyVM;
        private DesignPropertyVM m_refIsAlignRightDesignPropertyVM;
        private DesignPropertyVM m_refIsNumberingDesignPropertyVM;
        private DesignPropertyVM m_reIsBulletsDesignPropertyVM;
        private DesignPropertyVM m_reIsSubScriptDesignPropertyVM;
        private DesignPropertyVM m_reIsSuperScriptDesignPropertyVM;
        private DesignPropertyVM m_refFontDesignPropertyVM;
        private DesignPropertyVM m_refFontColorDesignPropertyVM;
        private DesignPropertyVM m_refFontSizeDesignPropertyVM;

        /// <summary>
        /// One instance is created in OnApplyTemplate and refilled in place by the UpdateSelected
        /// and UpdateToggleButtonState methods. UpdateSelectionState then assigns that same object
        /// to the Selection property.
        /// </summary>
        protected SelectionState SelectionState;

        /// <summary>
        /// Set while a delayed UpdateText is waiting in the background. It is cleared either when
        /// that update is dispatched or when an immediate update cancels it.
        /// </summary>
        private bool hasOperationPending;
        /// <summary>
        /// True only while UpdateTextProperty is loading the design value into the document.
        /// </summary>
        private bool m_bTextChanging;

        protected Grid m_refPARTRoot;
        /// <summary>
        /// The PART_RichTextBox template part. It stays null until OnApplyTemplate runs, which is
        /// why nearly every method tests it first.
        /// </summary>
        protected RichTextBox m_refRichTextBox;

        /// <summary>
        /// Registers IsBound with a default of false and overrides DefaultStyleKey, so that the
        /// theme style keyed by this type supplies the template.
        /// </summary>
        static RichTextContentManipulatorControl()
        {
            IsBoundProperty = DependencyProperty.Register("IsBound", typeof(bool), typeof(RichTextContentManipulatorControl), new FrameworkPropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RichTextContentManipulatorControl), new FrameworkPropertyMetadata(typeof(RichTextContentManipulatorControl)));
        }

        public bool IsBound
        {
            get { return (bool)GetValue(IsBoundProperty); }
            set { SetValue(IsBoundProperty, value); }
        }

        /// <summary>
        /// Collapses the selection to an empty range at the caret, then moves the caret to the
        /// start of the document. The whole-document branches of the formatting methods call this
        /// after SelectAll, to drop their temporary selection and leave Selection.IsEmpty true
        /// again.
        /// </summary>
        public void Unselect()
        {
            if (m_refRichTextBox != null)
            {
                TextPointer start = m_refRichTextBox.CaretPosition;
                m_refRichTextBox.Selection.Select(start, start);
                m_refRichTextBox.CaretPosition = m_refRichTextBox.Document.ContentStart;
            }
        }

        /// <summary>
        /// Selects the whole document before UpdateSelectionState, so the published state describes
        /// all the text, and then collapses the selection as Unselect does. Formatting that varies
        /// over the document reads as unset; for example, half-bold text reports Bold as false.
        /// </summary>
        public void UnSelectAndUpdateState()
        {
            if (m_refRichTextBox != null)
            {
                m_refRichTextBox.SelectAll();
                UpdateSelectionState();
                TextPointer start = m_refRichTextBox.CaretPosition;
                m_refRichTextBox.Selection.Select(start, start);
                m_refRichTextBox.CaretPosition = m_refRichTextBox.Document.ContentStart;
            }
        }

        /// <summary>
        /// With nothing selected, the toggle works on the whole document: it selects all, reads the
        /// weight, and turns Bold into Normal and any other weight into Bold. A mixed weight is
        /// UnsetValue, not a FontWeight, so it becomes Bold; a null value applies nothing. With a
        /// selection, it uses the built-in ToggleBold editing command.
        /// </summary>
        public void ToggleBold()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    m_refRichTextBox.SelectAll();
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontWeightProperty);
                    if (currentValue != null)
                    {
                        if (currentValue is FontWeight)
                            m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, ((FontWeight)currentValue == FontWeights.Bold) ? FontWeights.Normal : FontWeights.Bold);
                        else
                            m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                    }
                    Unselect();
                }
                else
                {
                    EditingCommands.ToggleBold.Execute(this, m_refRichTextBox);
                }

                RefreshTextSelection();
            }
        }

        /// <summary>
        /// With nothing selected, the whole document flips between Italic and Normal, and a mixed
        /// style is set to Italic. With a selection, it flips only when the entire selection shares
        /// one style; a mixed selection reads as UnsetValue and is left as it is.
        /// </summary>
        public void ToggleItalic()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    m_refRichTextBox.SelectAll();
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontStyleProperty);
                    if (currentValue is FontStyle)
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, ((FontStyle)currentValue == FontStyles.Italic) ? FontStyles.Normal : FontStyles.Italic);
                    else
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                    Unselect();
                }
                else
                {
                    if (m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontStyleProperty) != DependencyProperty.UnsetValue)
                    {
                        var fontStyle = (FontStyle)m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontStyleProperty);
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, (fontStyle == FontStyles.Italic) ? FontStyles.Normal : FontStyles.Italic);
                    }
                }

                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Acts only on a non-empty selection, through the built-in ToggleUnderline command, then
        /// refocuses the box. With an empty selection only the refresh runs and no text changes.
        /// </summary>
        public void ToggleUnderline()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (!m_refRichTextBox.Selection.IsEmpty)
                {
                    EditingCommands.ToggleUnderline.Execute(this, m_refRichTextBox);
                    m_refRichTextBox.Focus();
                }
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Runs the built-in bullet command whatever the selection state. UpdateSelectionListType
        /// later reads the resulting marker style back into SelectionState.
        /// </summary>
        public void ToggleBullets()
        {
            if (m_refRichTextBox != null)
            {
                EditingCommands.ToggleBullets.Execute(this, m_refRichTextBox);
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Same as ToggleBullets, using the built-in numbering command.
        /// </summary>
        public void ToggleNumbering()
        {
            if (m_refRichTextBox != null)
            {
                EditingCommands.ToggleNumbering.Execute(this, m_refRichTextBox);
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Flips BaselineAlignment between Superscript and Center: Superscript becomes Center and
        /// any other alignment becomes Superscript. Over the whole document a mixed value is set to
        /// Superscript. In a selection, a mixed value is not a BaselineAlignment, so the text is
        /// left unchanged.
        /// </summary>
        public void ToggleSuperscript()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    m_refRichTextBox.SelectAll();
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty);
                    if (currentValue is BaselineAlignment)
                    {
                        var value = (BaselineAlignment)currentValue;
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, (value == BaselineAlignment.Superscript) ? BaselineAlignment.Center : BaselineAlignment.Superscript);
                    }
                    else
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, BaselineAlignment.Superscript);
                    }
                    Unselect();
                }
                else
                {
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty);
                    if (currentValue is BaselineAlignment)
                    {
                        var value = (BaselineAlignment)currentValue;
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, (value == BaselineAlignment.Superscript) ? BaselineAlignment.Center : BaselineAlignment.Superscript);
                    }
                }
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Same scheme as ToggleSuperscript with Subscript in its place. For example, text at
        /// Subscript returns to Center, while text at Superscript becomes Subscript.
        /// </summary>
        public void ToggleSubscript()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    m_refRichTextBox.SelectAll();
                    m_refRichTextBox.SelectAll();
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty);
                    if (currentValue is BaselineAlignment)
                    {
                        var value = (BaselineAlignment)currentValue;
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, (value == BaselineAlignment.Subscript) ? BaselineAlignment.Center : BaselineAlignment.Subscript);
                    }
                    else
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, BaselineAlignment.Subscript);
                    }
                    Unselect();
                }
                else
                {
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty);
                    if (currentValue is BaselineAlignment)
                    {
                        var value = (BaselineAlignment)currentValue;
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, (value == BaselineAlignment.Subscript) ? BaselineAlignment.Center : BaselineAlignment.Subscript);
                    }
                }
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Unlike the other alignment methods this one does not flip; both branches set Left. With
        /// an empty selection only the caret's paragraph changes, and nothing happens when the
        /// caret has no enclosing Paragraph. UpdateSelectionState runs afterwards so the four
        /// alignment flags show the change.
        /// </summary>
        public void ToggleAlignLeft()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    var pointer = m_refRichTextBox.CaretPosition;
                    if (pointer.Paragraph != null)
                        pointer.Paragraph.TextAlignment = TextAlignment.Left;
                }
                else
                {
                    m_refRichTextBox.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, TextAlignment.Left);
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Right and Left swap: text already aligned Right goes back to Left, and any other
        /// alignment becomes Right. An empty selection changes only the caret's paragraph. A
        /// selection whose paragraphs have different alignments reads as UnsetValue and is left
        /// unchanged.
        /// </summary>
        public void ToggleAlignRight()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    var pointer = m_refRichTextBox.CaretPosition;
                    if (pointer.Paragraph != null)
                        pointer.Paragraph.TextAlignment = pointer.Paragraph.TextAlignment == TextAlignment.Right ? TextAlignment.Left : TextAlignment.Right;
                }
                else
                {
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(FlowDocument.TextAlignmentProperty);
                    if (currentValue is TextAlignment)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, (TextAlignment)currentValue == TextAlignment.Right ? TextAlignment.Left : TextAlignment.Right);
                    }
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Center goes back to Left and any other alignment becomes Center. Unlike
        /// ToggleAlignRight, a selection with mixed alignment is set to Center rather than left
        /// alone.
        /// </summary>
        public void ToggleAlignCenter()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    var pointer = m_refRichTextBox.CaretPosition;
                    if (pointer.Paragraph != null)
                        pointer.Paragraph.TextAlignment = pointer.Paragraph.TextAlignment == TextAlignment.Center ? TextAlignment.Left : TextAlignment.Center;
                }
                else
                {
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(Block.TextAlignmentProperty);
                    if (currentValue is TextAlignment)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, (TextAlignment)currentValue == TextAlignment.Center ? TextAlignment.Left : TextAlignment.Center);
                    }
                    else
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, TextAlignment.Center);
                    }
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Justify goes back to Left and any other alignment becomes Justify. As in
        /// ToggleAlignCenter, a mixed selection is set to Justify.
        /// </summary>
        public void ToggleAlignJustify()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    var pointer = m_refRichTextBox.CaretPosition;
                    if (pointer.Paragraph != null)
                        pointer.Paragraph.TextAlignment = pointer.Paragraph.TextAlignment == TextAlignment.Justify ? TextAlignment.Left : TextAlignment.Justify;
                }
                else
                {
                    var currentValue = m_refRichTextBox.Selection.GetPropertyValue(FlowDocument.TextAlignmentProperty);
                    if (currentValue is TextAlignment)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, (TextAlignment)currentValue == TextAlignment.Justify ? TextAlignment.Left : TextAlignment.Justify);
                    }
                    else
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, TextAlignment.Justify);
                    }
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// With no selection, it sets the document Foreground, applies the same brush to all text
        /// through a temporary SelectAll, and recolours each list containing text, so bullet and
        /// number markers match. With a selection, it colours the selected text. Lists are
        /// recoloured only when the selection starts and ends in different paragraphs, so a
        /// selection inside one list item leaves its marker colour as it was.
        /// </summary>
        public void SetFontColor(Color color)
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty) // SelectAll TextRange
                {
                    m_refRichTextBox.Document.Foreground = new SolidColorBrush(color);
                    m_refRichTextBox.SelectAll();
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, m_refRichTextBox.Document.Foreground);
                    // GetNextContextPosition steps from one element or text boundary to the next.
                    // Only positions followed by text are used, so empty paragraphs are skipped. A
                    // paragraph with several runs can be visited more than once, which just
                    // reapplies the same colour.
                    for (TextPointer position = m_refRichTextBox.Selection.Start; position != null && position.CompareTo(m_refRichTextBox.Selection.End) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
                    {
                        if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                        {
                            ChangeBulletColor(position.Paragraph, color);
                        }
                    }
                    Unselect();
                }
                else // change font color for selection
                {
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(color));
                    var start = m_refRichTextBox.Selection.Start.Paragraph;
                    var end = m_refRichTextBox.Selection.End.Paragraph;
                    if (!object.ReferenceEquals(start, end))
                    {
                        for (TextPointer position = m_refRichTextBox.Selection.Start; position != null && position.CompareTo(m_refRichTextBox.Selection.End) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
                        {
                            if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                            {
                                ChangeBulletColor(position.Paragraph, color);
                            }
                        }
                    }
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Applies all four parts of the typeface (family, weight, stretch and style), so picking a
        /// bold italic face also makes the text bold and italic. A null typeface is ignored. With
        /// nothing selected, the face goes to the whole document through a temporary SelectAll.
        /// </summary>
        public void SetFontFamily(IFWTypeface typeface)
        {
            if (m_refRichTextBox != null && typeface != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    m_refRichTextBox.SelectAll();
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, typeface.Font.FontFamily);
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, typeface.Weight);
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStretchProperty, typeface.Stretch);
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, typeface.Style);
                    Unselect();
                }
                else
                {
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, typeface.Font.FontFamily);
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, typeface.Weight);
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStretchProperty, typeface.Stretch);
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, typeface.Style);
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Exclusive upper bound checked by SetFontSize. A size of 12 passes, while 0, a negative
        /// size or 40000 is ignored and nothing changes.
        /// </summary>
        private const double MAX_FONT_SIZE = 35791d;

        /// <summary>
        /// Same two-branch pattern as SetFontColor. With no selection it sets Document.FontSize and
        /// every run's size, then resizes each containing list so markers match. With a selection
        /// it resizes the selected runs and touches list sizes only when the selection crosses a
        /// paragraph boundary.
        /// </summary>
        public void SetFontSize(double size)
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null && size > 0 && size < MAX_FONT_SIZE)
            {
                if (m_refRichTextBox.Selection.IsEmpty) // SelectAll TextRange
                {
                    m_refRichTextBox.Document.FontSize = size;
                    m_refRichTextBox.SelectAll();
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, size);
                    for (TextPointer position = m_refRichTextBox.Selection.Start; position != null && position.CompareTo(m_refRichTextBox.Selection.End) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
                    {
                        if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                        {
                            ChangeBulletSize(position.Paragraph, size);
                        }
                    }

                    Unselect();
                }
                else // change font size for selection
                {
                    m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, size);
                    var start = m_refRichTextBox.Selection.Start.Paragraph;
                    var end = m_refRichTextBox.Selection.End.Paragraph;
                    if (!object.ReferenceEquals(start, end))
                    {
                        for (TextPointer position = m_refRichTextBox.Selection.Start; position != null && position.CompareTo(m_refRichTextBox.Selection.End) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
                        {
                            if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                            {
                                ChangeBulletSize(position.Paragraph, size);
                            }
                        }
                    }
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// With nothing selected, the built-in indentation command runs over a temporary
        /// whole-document selection, so every paragraph moves; otherwise only the selected
        /// paragraphs move.
        /// </summary>
        public void IncreaseIndentation()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty)
                {
                    m_refRichTextBox.SelectAll();
                    EditingCommands.IncreaseIndentation.Execute(this, m_refRichTextBox);
                    Unselect();
                }
                else
                {
                    EditingCommands.IncreaseIndentation.Execute(this, m_refRichTextBox);
                }
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Mirror of IncreaseIndentation using the built-in decrease command.
        /// </summary>
        public void DecreaseIndentation()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (m_refRichTextBox.Selection.IsEmpty) // SelectAll TextRange
                {
                    m_refRichTextBox.SelectAll();
                    EditingCommands.DecreaseIndentation.Execute(this, m_refRichTextBox);
                    Unselect();
                }
                else
                {
                    EditingCommands.DecreaseIndentation.Execute(this, m_refRichTextBox);
                }

                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Sets bold to an explicit state instead of flipping it. The weight is read before any
        /// SelectAll, so with an empty selection it is the weight at the caret. When the value is
        /// not a FontWeight, the fallback forces a change: Bold(true) falls back to Normal and then
        /// applies Bold. The comparison is with Bold exactly, so SemiBold counts as not bold:
        /// Bold(true) makes it Bold and Bold(false) leaves it.
        /// </summary>
        public void Bold(bool value)
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                var fontWeight = (m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontWeightProperty) as FontWeight?) ?? (value ? FontWeights.Normal : FontWeights.Bold);
                if (m_refRichTextBox.Selection.IsEmpty) // SelectAll TextRange
                {
                    m_refRichTextBox.SelectAll();
                    if (value && fontWeight != FontWeights.Bold)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                    }
                    else if (!value && fontWeight == FontWeights.Bold)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                    }
                    Unselect();
                }
                else // change bold for selection
                {
                    if (value && fontWeight != FontWeights.Bold)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                    }
                    else if (!value && fontWeight == FontWeights.Bold)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                    }
                }

                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Same scheme as Bold, applied to FontStyle. Italic(true) on mixed or Oblique text applies
        /// Italic, and Italic(false) removes only an exact Italic.
        /// </summary>
        public void Italic(bool value)
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                var fontStyle = (m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontStyleProperty) as FontStyle?) ?? (value ? FontStyles.Normal : FontStyles.Italic);
                if (m_refRichTextBox.Selection.IsEmpty) // SelectAll TextRange
                {
                    m_refRichTextBox.SelectAll();
                    if (value && fontStyle != FontStyles.Italic)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                    }
                    else if (!value && fontStyle == FontStyles.Italic)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                    }
                    Unselect();
                }
                else // change italic for selection
                {
                    if (value && fontStyle != FontStyles.Italic)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                    }
                    else if (!value && fontStyle == FontStyles.Italic)
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                    }
                }

                RefreshTextSelection();
            }
        }

        public void LineWrap(bool value)
        {
        }

        /// <summary>
        /// Sets or clears underline. Clearing applies a null decoration collection, which removes
        /// every text decoration on the range, not only the underline. A value that is not a
        /// TextDecorationCollection gets a fallback that forces the requested change, as in Bold.
        /// </summary>
        public void Underline(bool value)
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                var textDecoration = (m_refRichTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection) ?? (value ? null : TextDecorations.Underline);
                if (m_refRichTextBox.Selection.IsEmpty) // SelectAll TextRange
                {
                    m_refRichTextBox.SelectAll();
                    if (value && (textDecoration != TextDecorations.Underline))
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                    }
                    else if (!value && (textDecoration == TextDecorations.Underline))
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    Unselect();
                }
                else // change underline for selection
                {
                    if (value && (textDecoration != TextDecorations.Underline))
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                    }
                    else if (!value && (textDecoration == TextDecorations.Underline))
                    {
                        m_refRichTextBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                }

                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Sets FontSize on the whole List that owns the paragraph's ListItem, so the markers of
        /// every item in that list change, not only this paragraph's. Paragraphs that are not
        /// direct children of a ListItem are left alone.
        /// </summary>
        private void ChangeBulletSize(Paragraph paragraph, double size)
        {
            if (paragraph != null && paragraph.Parent is System.Windows.Documents.ListItem)
            {
                List LI = ((System.Windows.Documents.ListItem)paragraph.Parent).List;
                if (LI != null)
                {
                    LI.FontSize = size;
                }
            }
        }

        /// <summary>
        /// Recolours the owning List's BorderBrush and Foreground, plus the ListItem's own
        /// Foreground. The ListItem is recoloured even when it reports no List.
        /// </summary>
        private void ChangeBulletColor(Paragraph paragraph, Color color)
        {
            if (paragraph != null && paragraph.Parent is System.Windows.Documents.ListItem)
            {
                List LI = ((System.Windows.Documents.ListItem)paragraph.Parent).List;
                if (LI != null)
                {
                    LI.BorderBrush = new SolidColorBrush(color);
                    LI.Foreground = new SolidColorBrush(color);
                }
                ((System.Windows.Documents.ListItem)paragraph.Parent).Foreground = new SolidColorBrush(color);
            }
        }


        /// <summary>
        /// The template must contain a RichTextBox named PART_RichTextBox, because the result is
        /// used at once. The paste handler is registered with handledEventsToo set to true, so
        /// OnPasteEvent still runs when another handler has already marked the event handled. Text
        /// is loaded before UpdateSelectionState, so the first published state describes the loaded
        /// document.
        /// </summary>
        public override void OnApplyTemplate()
        {
            m_refRichTextBox = GetTemplateChild("PART_RichTextBox") as RichTextBox;
            SelectionState = new SelectionState();
            m_refRichTextBox.IsReadOnly = false;
            m_refRichTextBox.IsReadOnlyCaretVisible = true;
            m_refRichTextBox.TextChanged += OnPARTRichText_TextChanged;
            m_refRichTextBox.Selection.Changed += OnSelection_Changed;
            m_refRichTextBox.SelectionChanged += OnSelectionChanged;
            m_refRichTextBox.AddHandler(DataObject.PastingEvent, new DataObjectPastingEventHandler(OnPasteEvent), true);

            IsVisibleChanged += OnIsVisibleChanged;
            Unloaded += OnUnloaded;

            UpdateTextProperty();
            UpdateSelectionState();
        }

        /// <summary>
        /// Detaches the RichTextBox and visibility handlers on unload and arms OnLoaded to reattach
        /// them. A control that leaves and re-enters the visual tree therefore keeps one
        /// subscription per event rather than piling up duplicates.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            m_refRichTextBox.TextChanged -= OnPARTRichText_TextChanged;
            m_refRichTextBox.SelectionChanged -= OnSelectionChanged;
            m_refRichTextBox.Selection.Changed -= OnSelection_Changed;

            IsVisibleChanged -= OnIsVisibleChanged;
            Unloaded -= OnUnloaded;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Unsubscribes itself first, so it runs once per unload and reload cycle, then restores
        /// the handlers that OnUnloaded removed. It does not reload the text; that waits for the
        /// next visibility change or view-model update.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            m_refRichTextBox.TextChanged += OnPARTRichText_TextChanged;
            m_refRichTextBox.SelectionChanged += OnSelectionChanged;
            m_refRichTextBox.Selection.Changed += OnSelection_Changed;

            IsVisibleChanged += OnIsVisibleChanged;
            Unloaded += OnUnloaded;

            UpdateSelectionState();
        }

        /// <summary>
        /// On becoming visible, reloads the document from the text property and republishes the
        /// selection state. On hiding, collapses the selection and pushes the plain text into the
        /// ClearText property.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                UpdateTextProperty();
                UpdateSelectionState();
            }
            else
            {
                Unselect();
                UpdateClearText();
            }
        }

        /// <summary>
        /// Every edit, including each typed character, writes the whole document back through
        /// UpdateText. ManageText detaches this handler while it rebuilds the document.
        /// </summary>
        private void OnPARTRichText_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateText();
        }

        /// <summary>
        /// Detaches from the old view model's properties, then looks the same names up on the new
        /// one and subscribes to the text and each formatting property. ClearText, Selection and
        /// Font list are only stored, because the control writes to them instead of listening. The
        /// text is loaded as soon as "HTML Text" is found, before the other properties are fetched.
        /// </summary>
        protected override void OnViewModelChanged(ContentManipulator oldViewModel, ContentManipulator newViewModel)
        {
            base.OnViewModelChanged(oldViewModel, newViewModel);
            if (oldViewModel != null)
            {
                if (m_refTextDesignPropertyVM != null)
                {
                    m_refTextDesignPropertyVM.ValueChanged -= OnTextDesignPropertyVM_ValueChanged;
                    m_refTextDesignPropertyVM = null;
                }

                if (m_refBoldDesignPropertyVM != null)
                {
                    m_refBoldDesignPropertyVM.CurrentValueChanged -= OnBoldDesignPropertyVM_CurrentValueChanged;
                    m_refBoldDesignPropertyVM = null;
                }

                if (m_refItalicDesignPropertyVM != null)
                {
                    m_refItalicDesignPropertyVM.CurrentValueChanged -= OnItalicDesignPropertyVM_CurrentValueChanged;
                    m_refItalicDesignPropertyVM = null;
                }

                if (m_refUnderlineDesignPropertyVM != null)
                {
                    m_refUnderlineDesignPropertyVM.CurrentValueChanged -= OnUnderlineDesignPropertyVM_CurrentValueChanged;
                    m_refUnderlineDesignPropertyVM = null;
                }

                if (m_refIsAlignCenterDesignPropertyVM != null)
                {
                    m_refIsAlignCenterDesignPropertyVM.CurrentValueChanged -= OnIsAlignCenterDesignPropertyVM_CurrentValueChanged;
                    m_refIsAlignCenterDesignPropertyVM = null;
                }

                if (m_refIsAlignJustifyDesignPropertyVM != null)
                {
                    m_refIsAlignJustifyDesignPropertyVM.CurrentValueChanged -= OnIsAlignJustifyDesignPropertyVM_CurrentValueChanged;
                    m_refIsAlignJustifyDesignPropertyVM = null;
                }

                if (m_refIsAlignLeftDesignPropertyVM != null)
                {
                    m_refIsAlignLeftDesignPropertyVM.CurrentValueChanged -= OnIsAlignLeftDesignPropertyVM_CurrentValueChanged;
                    m_refIsAlignLeftDesignPropertyVM = null;
                }

                if (m_refIsAlignRightDesignPropertyVM != null)
                {
                    m_refIsAlignRightDesignPropertyVM.CurrentValueChanged -= OnIsAlignRightDesignPropertyVM_CurrentValueChanged;
                    m_refIsAlignRightDesignPropertyVM = null;
                }

                if (m_refIsNumberingDesignPropertyVM != null)
                {
                    m_refIsNumberingDesignPropertyVM.CurrentValueChanged -= OnIsNumberingDesignPropertyVM_CurrentValueChanged;
                    m_refIsNumberingDesignPropertyVM = null;
                }

                if (m_reIsBulletsDesignPropertyVM != null)
                {
                    m_reIsBulletsDesignPropertyVM.CurrentValueChanged -= OnIsBulletsDesignPropertyVM_CurrentValueChanged;
                    m_reIsBulletsDesignPropertyVM = null;
                }

                if (m_reIsSubScriptDesignPropertyVM != null)
                {
                    m_reIsSubScriptDesignPropertyVM.CurrentValueChanged -= OnIsSubScriptDesignPropertyVM_CurrentValueChanged;
                    m_reIsSubScriptDesignPropertyVM = null;
                }

                if (m_reIsSuperScriptDesignPropertyVM != null)
                {
                    m_reIsSuperScriptDesignPropertyVM.CurrentValueChanged -= OnIsSuperScriptDesignPropertyVM_CurrentValueChanged;
                    m_reIsSuperScriptDesignPropertyVM = null;
                }

                if (m_refFontDesignPropertyVM != null)
                {
                    m_refFontDesignPropertyVM.CurrentValueChanged -= OnFontDesignPropertyVM_CurrentValueChanged;
                    m_refFontDesignPropertyVM = null;
                }

                if (m_refFontColorDesignPropertyVM != null)
                {
                    m_refFontColorDesignPropertyVM.CurrentValueChanged -= OnFontColorDesignPropertyVM_CurrentValueChanged;
                    m_refFontColorDesignPropertyVM = null;
                }

                if (m_refFontSizeDesignPropertyVM != null)
                {
                    m_refFontSizeDesignPropertyVM.CurrentValueChanged -= OnFontSizeDesignPropertyVM_CurrentValueChanged;
                    m_refFontSizeDesignPropertyVM = null;
                }

                if (m_refFontFamiliesListDesignPropertyVM != null)
                {
                    m_refFontFamiliesListDesignPropertyVM = null;
                }
            }

            if (newViewModel != null)
            {
                m_refTextDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("HTML Text");
                if (m_refTextDesignPropertyVM != null)
                {
                    m_refTextDesignPropertyVM.ValueChanged += OnTextDesignPropertyVM_ValueChanged;
                    UpdateTextProperty();
                    UpdateBindingState();
                }

                m_refClearTextProperty = newViewModel.VisualManipulator.DesignComposite.GetProperty("ClearText");

                m_refBoldDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("Bold");
                if (m_refBoldDesignPropertyVM != null)
                {
                    m_refBoldDesignPropertyVM.CurrentValueChanged += OnBoldDesignPropertyVM_CurrentValueChanged;
                }

                m_refItalicDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("Italic");
                if (m_refItalicDesignPropertyVM != null)
                {
                    m_refItalicDesignPropertyVM.CurrentValueChanged += OnItalicDesignPropertyVM_CurrentValueChanged;
                }

                m_refUnderlineDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("Underline");
                if (m_refUnderlineDesignPropertyVM != null)
                {
                    m_refUnderlineDesignPropertyVM.CurrentValueChanged += OnUnderlineDesignPropertyVM_CurrentValueChanged;
                }

                m_refIsAlignCenterDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("IsAlignCenter");
                if (m_refIsAlignCenterDesignPropertyVM != null)
                {
                    m_refIsAlignCenterDesignPropertyVM.CurrentValueChanged += OnIsAlignCenterDesignPropertyVM_CurrentValueChanged;
                }

                m_refIsAlignJustifyDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("IsAlignJustify");
                if (m_refIsAlignJustifyDesignPropertyVM != null)
                {
                    m_refIsAlignJustifyDesignPropertyVM.CurrentValueChanged += OnIsAlignJustifyDesignPropertyVM_CurrentValueChanged;
                }

                m_refIsAlignLeftDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("IsAlignLeft");
                if (m_refIsAlignLeftDesignPropertyVM != null)
                {
                    m_refIsAlignLeftDesignPropertyVM.CurrentValueChanged += OnIsAlignLeftDesignPropertyVM_CurrentValueChanged;
                }

                m_refIsAlignRightDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("IsAlignRight");
                if (m_refIsAlignRightDesignPropertyVM != null)
                {
                    m_refIsAlignRightDesignPropertyVM.CurrentValueChanged += OnIsAlignRightDesignPropertyVM_CurrentValueChanged;
                }

                m_refIsNumberingDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("IsNumbering");
                if (m_refIsNumberingDesignPropertyVM != null)
                {
                    m_refIsNumberingDesignPropertyVM.CurrentValueChanged += OnIsNumberingDesignPropertyVM_CurrentValueChanged;
                }

                m_reIsBulletsDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("IsBullets");
                if (m_reIsBulletsDesignPropertyVM != null)
                {
                    m_reIsBulletsDesignPropertyVM.CurrentValueChanged += OnIsBulletsDesignPropertyVM_CurrentValueChanged;
                }

                m_reIsSubScriptDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("IsSubScript");
                if (m_reIsSubScriptDesignPropertyVM != null)
                {
                    m_reIsSubScriptDesignPropertyVM.CurrentValueChanged += OnIsSubScriptDesignPropertyVM_CurrentValueChanged;
                }

                m_reIsSuperScriptDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("IsSuperScript");
                if (m_reIsSuperScriptDesignPropertyVM != null)
                {
                    m_reIsSuperScriptDesignPropertyVM.CurrentValueChanged += OnIsSuperScriptDesignPropertyVM_CurrentValueChanged;
                }

                m_refFontDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("Font");
                if (m_refFontDesignPropertyVM != null)
                {
                    m_refFontDesignPropertyVM.CurrentValueChanged += OnFontDesignPropertyVM_CurrentValueChanged;
                }

                m_refFontColorDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("FontColor");
                if (m_refFontColorDesignPropertyVM != null)
                {
                    m_refFontColorDesignPropertyVM.CurrentValueChanged += OnFontColorDesignPropertyVM_CurrentValueChanged;
                }

                m_refFontSizeDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("FontSize");
                if (m_refFontSizeDesignPropertyVM != null)
                {
                    m_refFontSizeDesignPropertyVM.CurrentValueChanged += OnFontSizeDesignPropertyVM_CurrentValueChanged;
                }

                m_refSelectionStateDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("Selection");

                m_refFontFamiliesListDesignPropertyVM = newViewModel.VisualManipulator.DesignComposite.GetProperty("Font list");
            }
        }

        /// <summary>
        /// The event's new value is not read; each notification flips bold once through ToggleBold.
        /// The italic, underline, alignment, list and script handlers below follow the same pattern
        /// with their own Toggle method.
        /// </summary>
        private void OnBoldDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleBold();
        }

        private void OnItalicDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleItalic();
        }

        private void OnUnderlineDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleUnderline();
        }

        private void OnIsAlignCenterDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleAlignCenter();
        }

        private void OnIsAlignJustifyDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleAlignJustify();
        }

        /// <summary>
        /// ToggleAlignLeft sets instead of flipping, so repeated notifications keep the text
        /// aligned Left.
        /// </summary>
        private void OnIsAlignLeftDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleAlignLeft();
        }

        private void OnIsAlignRightDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleAlignRight();
        }

        private void OnIsNumberingDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleNumbering();
        }

        private void OnIsBulletsDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleBullets();
        }

        private void OnIsSubScriptDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleSubscript();
        }

        private void OnIsSuperScriptDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            this.ToggleSuperscript();
        }

        /// <summary>
        /// Values that are not an IFWTypeface are ignored. After applying the face, it rebuilds the
        /// Font list property from the fonts now in the document; for example, Arial text with one
        /// Calibri run gives "Arial,Calibri". The undo manager is switched off around that write,
        /// so the list update is not recorded as its own undoable step.
        /// </summary>
        private void OnFontDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            var newValue = args.NewValue as IFWTypeface;
            if (newValue != null)
            {
                this.SetFontFamily(newValue);

                if (m_refFontFamiliesListDesignPropertyVM != null)
                {
                    UndoHelper.DisableUndoManager(this.ViewModel.VisualManipulator.ServicesLocator);
                    var fontList = new SellaNex.Composer.Common.DesignExplicityValueVM(string.Join(",", GetFontList()));
                    m_refFontFamiliesListDesignPropertyVM.SetValue(fontList);
                    UndoHelper.EnableUndoManager(this.ViewModel.VisualManipulator.ServicesLocator);
                }
            }
        }

        /// <summary>
        /// NewValue must be a boxed Color; the unboxing cast throws InvalidCastException for any
        /// other non-null type.
        /// </summary>
        private void OnFontColorDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            if (args.NewValue != null)
            {
                this.SetFontColor((Color)args.NewValue);
            }
        }

        /// <summary>
        /// NewValue must be a boxed double. Unboxing a boxed int such as 12 throws instead of
        /// converting it.
        /// </summary>
        private void OnFontSizeDesignPropertyVM_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            if (args.NewValue != null)
            {
                this.SetFontSize((double)args.NewValue);
            }
        }

        /// <summary>
        /// A change to the text property made elsewhere reloads the document and re-evaluates
        /// IsBound. UpdateText detaches this handler during its own writes, so the control does not
        /// reload what it has just written.
        /// </summary>
        private void OnTextDesignPropertyVM_ValueChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Composer.Common.DesignValueVM> args)
        {
            this.UpdateTextProperty();
            this.UpdateBindingState();
        }


        /// <summary>
        /// Updates state only while IsSelectionActive is true, that is while the RichTextBox holds
        /// keyboard focus. Selection changes made in code while it is unfocused are not published
        /// here.
        /// </summary>
        protected void OnSelection_Changed(object sender, EventArgs e)
        {
            if (m_refRichTextBox != null && m_refRichTextBox.IsSelectionActive)
            {
                UpdateSelectionState();
            }
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Fills SelectionState from the current selection and then assigns the same object to the
        /// Selection property's CurrentValue. On mixed values, font size and typeface keep their
        /// previous values, colour becomes White, and bold, italic, underline and alignment become
        /// false.
        /// </summary>
        private void UpdateSelectionState()
        {
            if (m_refRichTextBox != null)
            {
                UpdateToggleButtonState();
                UpdateSelectionListType();
                UpdateSelectedFontTypeface();
                UpdateSelectedFontSize();
                UpdateSelectedColor();

                if (m_refSelectionStateDesignPropertyVM != null)
                {
                    m_refSelectionStateDesignPropertyVM.CurrentValue = SelectionState;
                }
            }
        }

        /// <summary>
        /// Alignment is tested in the order Left, Right, Center, Justify, and at most one flag ends
        /// up true. Paragraphs with different alignments read as UnsetValue and clear all four
        /// flags.
        /// </summary>
        private void UpdateToggleButtonState()
        {
            SelectionState.Bold = UpdateItemCheckedState(TextElement.FontWeightProperty, FontWeights.Bold);
            SelectionState.Italic = UpdateItemCheckedState(TextElement.FontStyleProperty, FontStyles.Italic);
            SelectionState.Underline = UpdateItemCheckedState(Inline.TextDecorationsProperty, TextDecorations.Underline);

            if (UpdateItemCheckedState(Block.TextAlignmentProperty, TextAlignment.Left))
            {
                SelectionState.AlignLeft = true;
                SelectionState.AlignRight = false;
                SelectionState.AlignCenter = false;
                SelectionState.AlignJustify = false;
            }
            else if (UpdateItemCheckedState(Block.TextAlignmentProperty, TextAlignment.Right))
            {
                SelectionState.AlignLeft = false;
                SelectionState.AlignRight = true;
                SelectionState.AlignCenter = false;
                SelectionState.AlignJustify = false;
            }
            else if (UpdateItemCheckedState(Block.TextAlignmentProperty, TextAlignment.Center))
            {
                SelectionState.AlignLeft = false;
                SelectionState.AlignRight = false;
                SelectionState.AlignCenter = true;
                SelectionState.AlignJustify = false;
            }
            else if (UpdateItemCheckedState(Block.TextAlignmentProperty, TextAlignment.Justify))
            {
                SelectionState.AlignLeft = false;
                SelectionState.AlignRight = false;
                SelectionState.AlignCenter = false;
                SelectionState.AlignJustify = true;
            }
            else
            {
                SelectionState.AlignLeft = false;
                SelectionState.AlignRight = false;
                SelectionState.AlignCenter = false;
                SelectionState.AlignJustify = false;
            }
        }

        /// <summary>
        /// Returns true only when the whole selection shares the expected value. A mixed selection
        /// yields UnsetValue and an absent value yields null, and both give false. For example,
        /// text that is Bold throughout gives true, and half-bold text gives false.
        /// </summary>
        protected bool UpdateItemCheckedState(DependencyProperty formattingProperty, object expectedValue)
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null && formattingProperty != null)
            {
                var currentValue = m_refRichTextBox.Selection.GetPropertyValue(formattingProperty);
                return (currentValue != DependencyProperty.UnsetValue) && (currentValue != null) && (currentValue.Equals(expectedValue));
            }
            return false;
        }

        /// <summary>
        /// Reports a list type only when the selection starts and ends in paragraphs that are
        /// direct children of items in the same List. Disc sets Bullets and Decimal sets Numbering.
        /// Other marker styles, such as Square, leave both flags unchanged. A selection outside
        /// lists, or across different lists, clears both.
        /// </summary>
        private void UpdateSelectionListType()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                var paraStart = m_refRichTextBox.Selection.Start.Paragraph;
                var paraEnd = m_refRichTextBox.Selection.End.Paragraph;
                if (paraStart != null && paraEnd != null && paraStart.Parent is System.Windows.Documents.ListItem && paraEnd.Parent is System.Windows.Documents.ListItem && ReferenceEquals(((System.Windows.Documents.ListItem)paraStart.Parent).List, ((System.Windows.Documents.ListItem)paraEnd.Parent).List))
                {
                    var list = ((System.Windows.Documents.ListItem)paraStart.Parent).List;
                    if (list != null)
                    {
                        var currentValue = list.MarkerStyle;
                        if (currentValue == System.Windows.TextMarkerStyle.Disc)
                        {
                            SelectionState.Bullets = true;
                            SelectionState.Numbering = false;
                        }
                        else if (currentValue == System.Windows.TextMarkerStyle.Decimal)
                        {
                            SelectionState.Numbering = true;
                            SelectionState.Bullets = false;
                        }
                    }
                }
                else
                {
                    SelectionState.Bullets = false;
                    SelectionState.Numbering = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds a typeface from the selection's family, stretch, weight and style and finds it
        /// in IFWFontHelper's font info. Unset stretch, weight and style default to Normal. A mixed
        /// family, or one with no font info, leaves Typeface unchanged. When no face matches all
        /// three attributes, for example Condensed Bold in a family with no condensed face,
        /// DefaultTypeface is used.
        /// </summary>
        private void UpdateSelectedFontTypeface()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                var currentFontValue = m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontFamilyProperty);
                var currentFontFamily = (currentFontValue == DependencyProperty.UnsetValue) ? null : (currentFontValue as FontFamily);
                currentFontValue = m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontStretchProperty);
                var currentFontStretch = (currentFontValue == DependencyProperty.UnsetValue) ? FontStretches.Normal : (FontStretch)currentFontValue;
                currentFontValue = m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontWeightProperty);
                var currentFontWeight = (currentFontValue == DependencyProperty.UnsetValue) ? FontWeights.Normal : (FontWeight)currentFontValue;
                currentFontValue = m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontStyleProperty);
                var currentFontStyle = (currentFontValue == DependencyProperty.UnsetValue) ? FontStyles.Normal : (FontStyle)currentFontValue;

                if (currentFontFamily != null)
                {
                    var currentFontSource = currentFontFamily.Source;
                    // A family source carrying the "./#" prefix, such as "./#Arial", is looked up
                    // as "Arial".
                    if (currentFontSource.StartsWith("./#")) currentFontSource = currentFontSource.Substring(3);
                    var fontInfo = IFWFontHelper.GetFontInfo(currentFontSource);
                    if (fontInfo != null)
                    {
                        var faces = fontInfo.Typefaces.FirstOrDefault(t => t.Stretch == currentFontStretch &&
                                                                      t.Weight == currentFontWeight &&
                                                                      t.Style == currentFontStyle);

                        SelectionState.Typeface = faces != null ? faces : IFWFontHelper.DefaultTypeface;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves FontSize at its previous value when the selection mixes sizes.
        /// </summary>
        private void UpdateSelectedFontSize()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                var currentValue = m_refRichTextBox.Selection.GetPropertyValue(TextElement.FontSizeProperty);
                if (currentValue != DependencyProperty.UnsetValue)
                {
                    SelectionState.FontSize = (double)currentValue;
                }
            }
        }

        /// <summary>
        /// A selection with mixed foregrounds reports White. The foreground must be a
        /// SolidColorBrush, which is what SetFontColor applies; any other brush type makes the cast
        /// throw.
        /// </summary>
        private void UpdateSelectedColor()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                var currentValue = m_refRichTextBox.Selection.GetPropertyValue(TextElement.ForegroundProperty);
                SelectionState.Color = (currentValue != DependencyProperty.UnsetValue) ? ((SolidColorBrush)currentValue).Color : Colors.White;
            }
        }

        #region Paste Event

        /// <summary>
        /// Pastes without HTML data go through unchanged. For HTML, it takes the text between the
        /// body tags, converts it to XAML, puts that on the system clipboard and calls Paste, so
        /// the RichTextBox inserts the converted content. The clipboard then holds the XAML instead
        /// of its earlier contents.
        /// </summary>
        void OnPasteEvent(object sender, DataObjectPastingEventArgs e)
        {
            if (m_refRichTextBox != null)
            {
                if (!e.SourceDataObject.GetDataPresent(DataFormats.Html, true))
                {
                    return;
                }
                var htmlString = e.SourceDataObject.GetData(DataFormats.Html, true) as string;
                e.Handled = true;

                // Singleline lets the dot match line breaks, and the lazy group stops at the first
                // closing body tag, with whitespace at both ends trimmed. The opening tag must be
                // exactly <body>, so a body tag with attributes does not match.
                var regEx = new Regex("<body>\\s*(.+?)\\s*</body>", RegexOptions.Singleline);
                if (htmlString != null)
                {
                    var match = regEx.Match(htmlString);
                    if (match.Success)
                    {
                        string htmlBody = match.Groups[1].Value;
                        var xaml = HtmlToXamlConverter.ConvertHtmlToXaml(htmlBody, false);
                        Clipboard.SetData(System.Windows.DataFormats.Xaml, xaml);
                        m_refRichTextBox.Paste();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// IsBound is true for a binding or undeterminate value. It is false for an explicit value,
        /// a null value or a missing text property.
        /// </summary>
        protected void UpdateBindingState()
        {
            if (m_refTextDesignPropertyVM != null && m_refTextDesignPropertyVM.Value != null)
            {
                if (m_refTextDesignPropertyVM.Value is SellaNex.Composer.Common.DesignBindingValueVM || m_refTextDesignPropertyVM.Value is SellaNex.Composer.Common.DesignUndeterminateValueVM)
                {
                    this.IsBound = true;
                }
                else
                {
                    this.IsBound = false;
                }
            }
            else
            {
                this.IsBound = false;
            }
        }

        /// <summary>
        /// Null or empty text leaves the document untouched. Otherwise the blocks are cleared and
        /// the text is read first as a XAML FlowDocument or Section, and failing that as HTML
        /// converted to XAML.
        /// </summary>
        protected void ManageText(string text)
        {
            if (m_refRichTextBox != null && !string.IsNullOrEmpty(text))
            {
                // Detached during the rebuild so that clearing and refilling the document does not
                // call UpdateText. Without this, half-built content would be written back to the
                // design property.
                m_refRichTextBox.TextChanged -= OnPARTRichText_TextChanged;
                m_refRichTextBox.Document.Blocks.Clear();

                var content = ParseFlowDocument(text);
                if (content != null)
                {
                    // The Section's font size, style, weight, line height and foreground are
                    // copied to the document, so runs without their own values inherit them.
                    m_refRichTextBox.Document.FontSize = content.FontSize;
                    m_refRichTextBox.Document.FontStyle = content.FontStyle;
                    m_refRichTextBox.Document.FontWeight = content.FontWeight;
                    m_refRichTextBox.Document.LineHeight = content.LineHeight;
                    m_refRichTextBox.Document.Foreground = content.Foreground;
                    m_refRichTextBox.Document.Blocks.Add(content);
                }
                else
                {
                    // HTML path. If the converted XAML does not load as a Section, one empty
                    // paragraph is added, so the document holds a paragraph instead of no blocks.
                    m_refRichTextBox.Document.LineHeight = 1;
                    var xamlString = HtmlToXamlConverter.ConvertHtmlToXaml(text, false);
                    var parsedContent = ParseXAML(xamlString);
                    if (parsedContent == null)
                    {
                        var section = new System.Windows.Documents.Section();
                        var paragraph = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(""));
                        section.Blocks.Add(paragraph);
                        m_refRichTextBox.Document.Blocks.Add(section);
                    }
                    else
                    {
                        m_refRichTextBox.Document.Blocks.Add(parsedContent);
                    }
                }

                m_refRichTextBox.TextChanged += OnPARTRichText_TextChanged;
            }
        }

        /// <summary>
        /// Selects the current start and end again, keeping a non-empty selection in place after a
        /// formatting change. It then gives the RichTextBox keyboard focus, except when nothing has
        /// focus or the focused element is exactly a TextBox. A TextBox subclass does not count,
        /// because the exact type is compared.
        /// </summary>
        private void RefreshTextSelection()
        {
            if (m_refRichTextBox != null && m_refRichTextBox.Selection != null)
            {
                if (!m_refRichTextBox.Selection.IsEmpty)
                {
                    System.Windows.Documents.TextPointer start = m_refRichTextBox.Selection.Start;
                    System.Windows.Documents.TextPointer end = m_refRichTextBox.Selection.End;

                    m_refRichTextBox.Selection.Select(start, end);
                }
            }

            if (m_refRichTextBox != null && Keyboard.FocusedElement != null && Keyboard.FocusedElement.GetType() != typeof(TextBox))
            {
                m_refRichTextBox.Focus();
            }
        }

        #region DesignProperty Management

        /// <summary>
        /// Only an explicit value is loaded; its ExplicitValue must be a string or null. A binding,
        /// an undeterminate value or a missing property leaves the document as it is. Because
        /// ManageText ignores empty strings, clearing the property does not clear the box.
        /// </summary>
        protected void UpdateTextProperty()
        {
            if (m_refRichTextBox != null)
            {
                m_bTextChanging = true;
                if (m_refTextDesignPropertyVM != null && m_refTextDesignPropertyVM.Value is SellaNex.Composer.Common.DesignExplicityValueVM)
                {
                    var explicitValue = m_refTextDesignPropertyVM.Value as SellaNex.Composer.Common.DesignExplicityValueVM;
                    ManageText((string)explicitValue.ExplicitValue);
                }
                m_bTextChanging = false;
            }
        }

        #region Delayed Text Update

        /// <summary>
        /// Used both as the lock object and as the signal for the delayed update. Setting it
        /// restarts the quiet period or, after an immediate update, ends the wait.
        /// </summary>
        readonly ManualResetEventSlim waitEvent = new ManualResetEventSlim(false);

        /// <summary>
        /// Debounces the write-back. The first delayed call marks an update pending and starts a
        /// background loop; later delayed calls only set the event. The loop keeps waiting in 500
        /// ms steps while the event fires, so the update is sent to the UI thread 500 ms after the
        /// last call. A non-delayed call clears the flag and sets the event, so the loop ends
        /// without dispatching, then updates immediately.
        /// </summary>
        private void UpdateText(bool delayed)
        {
            if (delayed)
            {
                lock (waitEvent)
                {
                    if (hasOperationPending)
                    {
                        waitEvent.Set();
                        return;
                    }
                    hasOperationPending = true;
                }

                Action startDelayedOperation = () =>
                {
                    while (waitEvent.Wait(500) && hasOperationPending)
                        waitEvent.Reset();

                    if (hasOperationPending)
                    {
                        Dispatcher.BeginInvoke((Action)UpdateText);
                        hasOperationPending = false;
                    }
                };
                // Delegate.BeginInvoke runs the waiting loop asynchronously on a thread-pool
                // thread, and the method returns straight away.
                startDelayedOperation.BeginInvoke(null, null);

                return;
            }

            if (hasOperationPending)
            {
                hasOperationPending = false;
                waitEvent.Set();
            }

            UpdateText();
        }

        #endregion Delayed Text Update

        /// <summary>
        /// Publishes the document's plain text to the ClearText property. It is called when the
        /// control is hidden.
        /// </summary>
        private void UpdateClearText()
        {
            if (m_refClearTextProperty != null)
            {
                m_refClearTextProperty.CurrentValue = this.GetClearText();
            }
        }

        /// <summary>
        /// Saves the whole document as XAML with TextRange.Save, converts it to HTML and stores it
        /// as an explicit value on the text property. It is skipped while IsBound. An "Update Text"
        /// undo action is opened only if none is already recording, and closed only if this call
        /// opened it, so the change joins any enclosing action.
        /// </summary>
        private void UpdateText()
        {
            if (m_refTextDesignPropertyVM != null && m_refRichTextBox != null && m_refRichTextBox.Document != null && !IsBound)
            {
                // Detached during the write, so that setting the value does not reload the
                // document the control just serialized.
                m_refTextDesignPropertyVM.ValueChanged -= OnTextDesignPropertyVM_ValueChanged;

                bool recording = false;
                if (!UndoHelper.IsRecordingAction(m_refTextDesignPropertyVM.ServicesLocator))
                {
                    recording = UndoHelper.TryStartActionRecording(m_refTextDesignPropertyVM.ServicesLocator, "Update Text");
                }

                TextRange range = new TextRange(m_refRichTextBox.Document.ContentStart, m_refRichTextBox.Document.ContentEnd); ;
                using (System.IO.MemoryStream oMemory = new System.IO.MemoryStream())
                {
                    range.Save(oMemory, DataFormats.Xaml);
                    var xamlString = Encoding.UTF8.GetString(oMemory.ToArray());
                    m_refTextDesignPropertyVM.SetValue(new SellaNex.Composer.Common.DesignExplicityValueVM(HtmlFromXamlConverter.ConvertXamlToHtml(xamlString, false)));
                }

                if (recording)
                {
                    UndoHelper.TryStopActionRecording(m_refTextDesignPropertyVM.ServicesLocator);
                }

                m_refTextDesignPropertyVM.ValueChanged += OnTextDesignPropertyVM_ValueChanged;
            }
        }

        /// <summary>
        /// Saves the document as plain text, then trims trailing newlines followed by trailing
        /// carriage returns; for example, "Hello\r\n" becomes "Hello". Before the template is
        /// applied it returns an empty string.
        /// </summary>
        protected string GetClearText()
        {
            if (m_refRichTextBox != null)
            {
                TextRange range = new TextRange(m_refRichTextBox.Document.ContentStart, m_refRichTextBox.Document.ContentEnd); ;
                using (System.IO.MemoryStream oMemory = new System.IO.MemoryStream())
                {
                    range.Save(oMemory, DataFormats.Text);
                    var retVal = Encoding.UTF8.GetString(oMemory.ToArray());
                    retVal = retVal.TrimEnd('\n');
                    retVal = retVal.TrimEnd('\r');

                    return retVal;
                }

            }
            return "";
        }


        /// <summary>
        /// Walks every position where text begins and collects each paragraph's font family and
        /// each top-level inline's family, in order of first appearance. Contains skips duplicates,
        /// so a font used in many runs is listed once. Paragraph sources have the "./#" prefix
        /// removed.
        /// </summary>
        private List<string> GetFontList()
        {
            List<string> fontList = new List<string>();
            if (m_refRichTextBox != null && m_refRichTextBox.Document != null)
            {
                for (TextPointer position = m_refRichTextBox.Document.ContentStart; position != null && position.CompareTo(m_refRichTextBox.Document.ContentEnd) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
                {
                    if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                    {
                        if (position.Paragraph != null)
                        {
                            if (position.Paragraph.FontFamily != null)
                            {
                                var currentFontSource = position.Paragraph.FontFamily.Source;
                                if (currentFontSource.StartsWith("./#")) currentFontSource = currentFontSource.Substring(3);
                                if (position.Paragraph.FontFamily != null && !(fontList.Contains(currentFontSource)))
                                {
                                    fontList.Add(currentFontSource);
                                }
                            }
                            if (position.Paragraph.Inlines != null)
                            {
                                foreach (var inline in position.Paragraph.Inlines)
                                {
                                    if (inline.FontFamily != null && !(fontList.Contains(inline.FontFamily.Source)))
                                    {
                                        fontList.Add(inline.FontFamily.Source);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return fontList;
        }

        #endregion

        #region Document Management

        /// <summary>
        /// Accepts only text that starts with a FlowDocument or Section tag; anything else returns
        /// null, which sends ManageText to the HTML path. The ParserContext maps the default and x
        /// prefixes to the WPF presentation and XAML namespaces, so markup without xmlns
        /// declarations still loads.
        /// </summary>
        protected Section ParseFlowDocument(string source)
        {
            if (!source.StartsWith("<FlowDocument") && !source.StartsWith("<Section"))
            {
                return null;
            }

            using (System.IO.MemoryStream oMemory = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                var context = new ParserContext();
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

                try
                {
                    // The markup is checked by IsDocumentMarkup before XamlReader.Load. Because
                    // the check is inside the try, an XmlException from malformed or DTD-bearing
                    // input is logged like a load failure and null is returned.
                    if (!IsDocumentMarkup(source))
                    {
                        return null;
                    }

                    var result = System.Windows.Markup.XamlReader.Load(oMemory, context);
                    if (result is System.Windows.Documents.FlowDocument)
                    {
                        // A FlowDocument gives a result only when its first block is a Section;
                        // otherwise the cast yields null.
                        return ((result as System.Windows.Documents.FlowDocument).Blocks.FirstBlock) as System.Windows.Documents.Section;
                    }
                    else if (result is Section)
                    {
                        return result as Section;
                    }
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("Can't parse flow document. " + ex.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Namespace names compared by IsDocumentMarkup. They are the same as the mappings given to
        /// the ParserContext.
        /// </summary>
        private const string PresentationXmlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlXmlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Reads every element and accepts the markup only if each element is unqualified or in the
        /// presentation namespace and names a document type. Each attribute must be an xmlns or xml
        /// attribute, an x:Name, x:Key or x:Uid, or an unqualified or presentation attribute whose
        /// value is not a markup extension. The first failing node returns false.
        /// </summary>
        private static bool IsDocumentMarkup(string source)
        {
            // DTDs are prohibited, so a document that declares one raises an XmlException. With no
            // resolver, no external resources are fetched.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(source), settings))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;
                    // Property elements such as Paragraph.Foreground are checked by the owner name
                    // before the dot, here Paragraph.
                    if (!IsPresentationNamespace(reader.NamespaceURI) || !IsDocumentType(reader.LocalName.Split('.')[0]))
                        return false;
                    while (reader.MoveToNextAttribute())
                    {
                        var ns = reader.NamespaceURI;
                        if (ns == "http://www.w3.org/2000/xmlns/" || ns == "http://www.w3.org/XML/1998/namespace")
                            continue;
                        if (ns == XamlXmlNamespace)
                        {
                            // In the XAML namespace only Name, Key and Uid are allowed; for
                            // example, x:Class makes the markup fail.
                            if (reader.LocalName != "Name" && reader.LocalName != "Key" && reader.LocalName != "Uid")
                                return false;
                            continue;
                        }
                        if (!IsPresentationNamespace(ns))
                            return false;
                        var value = reader.Value.TrimStart();
                        // A value starting with a brace is a markup extension and is rejected; for
                        // example, Foreground="{Binding X}" fails. The "{}" escape marks literal
                        // text, so "{}{note}" passes.
                        if (value.StartsWith("{") && !value.StartsWith("{}"))
                            return false;
                    }
                    // Moves the reader from its last attribute back to the element, so the next
                    // Read advances to the following node.
                    reader.MoveToElement();
                }
            }
            return true;
        }

        /// <summary>
        /// A missing namespace counts as presentation, matching the default mapping that
        /// ParseFlowDocument gives the XAML parser.
        /// </summary>
        private static bool IsPresentationNamespace(string ns)
        {
            return string.IsNullOrEmpty(ns) || ns == PresentationXmlNamespace;
        }

        /// <summary>
        /// First looks in the assembly holding FlowDocument under System.Windows.Documents, where
        /// the type must derive from FrameworkContentElement (Paragraph passes). Otherwise it looks
        /// in the assembly holding Brush under System.Windows.Media or System.Windows, where the
        /// type must be Freezable (SolidColorBrush passes). A name such as Button is found in
        /// neither place and fails.
        /// </summary>
        private static bool IsDocumentType(string name)
        {
            var type = typeof(FlowDocument).Assembly.GetType("System.Windows.Documents." + name);
            if (type != null)
                return typeof(FrameworkContentElement).IsAssignableFrom(type);
            type = typeof(Brush).Assembly.GetType("System.Windows.Media." + name) ?? typeof(Brush).Assembly.GetType("System.Windows." + name);
            return type != null && typeof(Freezable).IsAssignableFrom(type);
        }

        /// <summary>
        /// Loads XAML produced by HtmlToXamlConverter with the same namespace mappings as
        /// ParseFlowDocument. It returns the result only when the root is a Section; any other
        /// root, or a load exception written to the console, gives null.
        /// </summary>
        protected Section ParseXAML(string source)
        {
            using (System.IO.MemoryStream oMemory = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                var context = new ParserContext();
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                try
                {
                    var result = System.Windows.Markup.XamlReader.Load(oMemory, context);
                    if (result is Section)
                    {
                        return result as Section;
                    }
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("Can't parse XAML. " + ex.Message);
                }
            }
            return null;
        }

        #endregion

    }
}
