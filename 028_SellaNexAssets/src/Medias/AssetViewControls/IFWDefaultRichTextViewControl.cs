/*
 * Binds a WPF rich text box from the control template to a domain component's text and to
 * formatting requests raised by a view model. Stored text comes in through ManageText. It is
 * loaded directly when it is Section or FlowDocument XAML that passes a markup filter; otherwise
 * it is converted from HTML to XAML. Edits go out through TextChanged to a delayed UpdateText,
 * which saves the content as XAML, or as HTML when the domain asks for it. Formatting commands act
 * on the selection, or on the whole text when nothing is selected (select all, apply, then
 * Unselect, which saves at once). Each command then recomputes SelectionState and hands it to the
 * view model. Edition mode switches the box between read-only and editable and attaches or
 * detaches the edit, selection and paste handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.Controls;
using SellaNex.Common;
using SellaNex.Converters;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Parsers.Html;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using ListBox = System.Windows.Controls.ListBox;
using TextBox = System.Windows.Controls.TextBox;
using Binding = System.Windows.Data.Binding;
using DataFormats = System.Windows.DataFormats;
using MultiBinding = System.Windows.Data.MultiBinding;
using SellaNex.Assets.ViewControls;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// Declared as the view control for IFWDefaultRichTextViewVM. GetTemplateParts fetches the
    /// IFWRichTextBox from the applied template by name, and every editing path works on that one
    /// instance.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultRichTextViewVM))]
    [TemplatePart(Name = "PART_Text", Type = typeof(IFWRichTextBox))]
    public class IFWDefaultRichTextViewControl : IFWAbstractAssetViewControl<IFWDefaultRichTextViewVM, IIFWRichTextContract>
    {
        #region Attributes

        /// <summary>
        /// Exclusive upper bound used by SetFontSize: a size of 0 or less, or of this value or
        /// more, is ignored and nothing changes.
        /// </summary>
        const double MAX_FONT_SIZE = 35791.0;

        /// <summary>
        /// Rich text box taken from the template. It is null until GetTemplateParts runs, and null
        /// again after UnbindFromTemplateParts or ClearTemplateParts, which is why several entry
        /// points test it first.
        /// </summary>
        protected IFWRichTextBox m_refPARTRichText = null;
        /// <summary>
        /// Set by AddEditionEventHandler and cleared by RemoveEditionEventHandler. While false,
        /// ToggleBold, ToggleItalic and ToggleUnderline act on the whole text even if a range is
        /// selected, and RefreshTextSelection does not move focus to the box.
        /// </summary>
        protected bool refEditionMode = false;

        /// <summary>
        /// Formatting flags and font values of the current selection. UpdateSelectionState fills it
        /// in and hands it to the view model. A fresh instance replaces it when the template is
        /// loaded and when edition mode is left.
        /// </summary>
        protected SelectionState SelectionState;

        /// <summary>
        /// True while a delayed save is waiting for edits to pause. It is read and written both on
        /// the UI thread and by the background wait action in UpdateText(bool).
        /// </summary>
        bool hasOperationPending;
        /// <summary>
        /// Signalled on each further change during a pending wait so the wait restarts, and on an
        /// immediate save or Dispose so the wait ends. It is also the lock object for scheduling a
        /// delayed save.
        /// </summary>
        private readonly ManualResetEventSlim waitEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Collapses a burst of Selection.Changed events into a single queued UpdateSelectionState.
        /// </summary>
        private bool _queuedChange;

        #endregion

        static IFWDefaultRichTextViewControl()
        {
            // Points the default style key at this type, so the theme style and template defined
            // for this control are used rather than those of the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultRichTextViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultRichTextViewControl)));
        }

        /// <summary>
        /// Moves the TextChanged subscription from the old domain component to the new one.
        /// Unsubscribing first stops a replaced component from still pushing its text into this
        /// box.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWRichTextContract refOldValue, IIFWRichTextContract refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.TextChanged -= OnDomainComponentTextChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.TextChanged += OnDomainComponentTextChanged;
                // Loads the current text immediately, since TextChanged only reports later
                // changes.
                ManageText(refNewValue.Text);
            }
        }

        /// <summary>
        /// Rewires every formatting request and property-change event from the old view model to
        /// the new one. It then reloads the text and reapplies the new model's edition mode. Each
        /// handler is removed from the old instance before the new one is subscribed.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWDefaultRichTextViewVM refOldValue, IFWDefaultRichTextViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.ToggleBoldRequested -= OnToggleBoldRequested;
                refOldValue.ToggleItalicRequested -= OnToggleItalicRequested;
                refOldValue.ToggleUnderlineRequested -= OnToggleUnderlineRequested;
                refOldValue.ToggleSuperscriptRequested -= OnToggleSuperscriptRequested;
                refOldValue.ToggleSubscriptRequested -= OnToggleSubscriptRequested;
                refOldValue.SetFontColorRequested -= OnSetFontColorRequested;
                refOldValue.SetFontRequested -= OnSetFontRequested;
                refOldValue.SetFontSizeRequested -= OnSetFontSizeRequested;
                refOldValue.ToggleAlignCenterRequested -= OnSetAlignCenterRequested;
                refOldValue.ToggleAlignJustifyRequested -= OnSetAlignJustifyRequested;
                refOldValue.ToggleAlignLeftRequested -= OnSetAlignLeftRequested;
                refOldValue.ToggleAlignRightRequested -= OnSetAlignRightRequested;
                refOldValue.ToggleNumberingRequested -= OnToggleNumberingRequested;
                refOldValue.ToggleBulletsRequested -= OnToggleBulletsRequested;
                refOldValue.UnselectRequested -= OnUnselectRequested;
                refOldValue.EditionModeChanged -= OnEditionModeChanged;
                refOldValue.DecreaseIndentationRequested -= OnDecreaseIndentationRequested;
                refOldValue.IncreaseIndentationRequested -= OnIncreaseIndentationRequested;
                refOldValue.ResultingFontWeightChanged -= OnResultingFontWeightChanged;
                refOldValue.ResultingFontStyleChanged -= OnResultingFontStyleChanged;
                refOldValue.UnderlineChanged -= OnUnderlineChanged;
                refOldValue.LineWrapChanged -= OnLineWrapChanged;
                refOldValue.FontColorChanged -= OnFontColorChanged;
                refOldValue.FontSizeChanged -= OnFontSizeChanged;
                refOldValue.FontChanged -= OnFontChanged;
                refOldValue.SetTextRequested -= OnSetTextRequested;
            }

            if (refNewValue != null)
            {
                refNewValue.ToggleBoldRequested += OnToggleBoldRequested;
                refNewValue.ToggleItalicRequested += OnToggleItalicRequested;
                refNewValue.ToggleUnderlineRequested += OnToggleUnderlineRequested;
                refNewValue.ToggleSuperscriptRequested += OnToggleSuperscriptRequested;
                refNewValue.ToggleSubscriptRequested += OnToggleSubscriptRequested;
                refNewValue.SetFontColorRequested += OnSetFontColorRequested;
                refNewValue.SetFontRequested += OnSetFontRequested;
                refNewValue.SetFontSizeRequested += OnSetFontSizeRequested;
                refNewValue.ToggleAlignJustifyRequested += OnSetAlignJustifyRequested;
                refNewValue.ToggleAlignLeftRequested += OnSetAlignLeftRequested;
                refNewValue.ToggleAlignRightRequested += OnSetAlignRightRequested;
                refNewValue.ToggleAlignCenterRequested += OnSetAlignCenterRequested;
                refNewValue.ToggleNumberingRequested += OnToggleNumberingRequested;
                refNewValue.ToggleBulletsRequested += OnToggleBulletsRequested;
                refNewValue.UnselectRequested += OnUnselectRequested;
                refNewValue.EditionModeChanged += OnEditionModeChanged;
                refNewValue.DecreaseIndentationRequested += OnDecreaseIndentationRequested;
                refNewValue.IncreaseIndentationRequested += OnIncreaseIndentationRequested;
                refNewValue.ResultingFontWeightChanged += OnResultingFontWeightChanged;
                refNewValue.ResultingFontStyleChanged += OnResultingFontStyleChanged;
                refNewValue.UnderlineChanged += OnUnderlineChanged;
                refNewValue.LineWrapChanged += OnLineWrapChanged;
                refNewValue.FontColorChanged += OnFontColorChanged;
                refNewValue.FontSizeChanged += OnFontSizeChanged;
                refNewValue.FontChanged += OnFontChanged;
                refNewValue.SetTextRequested += OnSetTextRequested;

                // Reloads the box from the new view model's domain component text.
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }

            // Brings the read-only state and edit handlers in line with the new model's
            // EditionMode. With no view model, the box becomes read-only and whole-text state is
            // computed.
            UpdateEditionEventHandlers();
        }

        /// <summary>
        /// Reloads the box when the domain text is changed elsewhere. UpdateText detaches this
        /// handler while it writes, so the box's own saves do not come back here and rebuild the
        /// content.
        /// </summary>
        protected void OnDomainComponentTextChanged(object sender, IFWTreeEventArgs e)
        {
                if (this.DomainComponent != null)
                {
                    ManageText(this.DomainComponent.Text);
                }
        }

        #region Commands

        /// <summary>
        /// Collapses the selection to the caret, moves the caret to the content start, then writes
        /// the text to the domain at once. The formatting methods call this after a whole-text
        /// SelectAll, so the change is saved immediately and no selection is left behind.
        /// </summary>
        public void Unselect()
        {
            if (m_refPARTRichText != null)
            {
                TextPointer pointer = m_refPARTRichText.CaretPosition;
                m_refPARTRichText.Selection.Select(pointer, pointer);
                m_refPARTRichText.CaretPosition = m_refPARTRichText.Document.ContentStart;

                // Immediate save, bypassing the delay used for typing.
                UpdateText();
            }
        }

        /// <summary>
        /// Selects all text before computing SelectionState, so the view model receives the
        /// formatting of the whole text rather than of the caret position. It then collapses the
        /// selection to the content start. Unlike Unselect, it does not write the text back to the
        /// domain.
        /// </summary>
        public void UnSelectAndUpdateState()
        {
            if (m_refPARTRichText != null)
            {
                m_refPARTRichText.SelectAll();
                UpdateSelectionState();

                TextPointer pointer = m_refPARTRichText.CaretPosition;
                m_refPARTRichText.Selection.Select(pointer, pointer);
                m_refPARTRichText.CaretPosition = m_refPARTRichText.Document.ContentStart;
            }
        }

        /// <summary>
        /// With nothing selected, or outside edition mode, bold is flipped for the whole text:
        /// uniformly bold text becomes normal, and anything else becomes bold. Otherwise the
        /// built-in ToggleBold editing command acts on the selected range.
        /// </summary>
        public void ToggleBold()
        {
            if (m_refPARTRichText.Selection.IsEmpty || refEditionMode == false)
            {
                m_refPARTRichText.SelectAll();
                var fontWeight = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontWeightProperty);
                // GetPropertyValue returns DependencyProperty.UnsetValue when the range mixes
                // weights. That fails this type test, so mixed text is made fully bold.
                if (fontWeight is FontWeight)
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, ((FontWeight)(fontWeight) == FontWeights.Bold) ? FontWeights.Normal : FontWeights.Bold);
                }
                else
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                }

                // Collapses the temporary whole-text selection and saves at once.
                Unselect();
            }
            else
            {
                //Execute applying Bold in richTextbox
                EditingCommands.ToggleBold.Execute(this, m_refPARTRichText);
            }
            // Reselects the current range and, in edition mode, returns focus to the box so the
            // user's selection survives the command.
            RefreshTextSelection();

        }

        /// <summary>
        /// Same whole-text rule as ToggleBold. With a selection, the style is set directly rather
        /// than through an editing command: a range that is entirely italic becomes normal, and a
        /// normal or mixed range becomes italic.
        /// </summary>
        public void ToggleItalic()
        {
            if (m_refPARTRichText.Selection.IsEmpty || refEditionMode == false)
            {
                m_refPARTRichText.SelectAll();
                var fontStyle = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontStyleProperty);

                if (fontStyle is FontStyle)
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontStyleProperty,
                                                                   ((FontStyle)(fontStyle) == FontStyles.Italic) ? FontStyles.Normal : FontStyles.Italic);
                }
                else
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                }

                Unselect();
            }
            else
            {
                var props = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontStyleProperty);
                m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontStyleProperty,
                                                               ((props is FontStyle && (FontStyle)props == FontStyles.Italic) ? FontStyles.Normal : FontStyles.Italic));
            }
            RefreshTextSelection();
        }

        /// <summary>
        /// The whole-text case is driven by the view model's Underline flag, not by the text. A
        /// flag that is null or false asks for underline on, and true asks for it off. A selected
        /// range in edition mode uses the built-in ToggleUnderline command.
        /// </summary>
        public void ToggleUnderline()
        {
            if (m_refPARTRichText.Selection.IsEmpty || refEditionMode == false)
            {
                Underline(TypedInterface.Underline != true);
            }
            else
            {
                //Execute applying Underline in richTextbox
                EditingCommands.ToggleUnderline.Execute(this, m_refPARTRichText);
                // Gives keyboard focus back to the box after the command has run.
                m_refPARTRichText.Focus();
            }
            RefreshTextSelection();
        }

        /// <summary>
        /// Always goes through the built-in command on the caret paragraph or the selection; there
        /// is no whole-text branch. OnToggleBulletsRequested recomputes the selection state
        /// afterwards.
        /// </summary>
        public void ToggleBullets()
        {
            EditingCommands.ToggleBullets.Execute(this, m_refPARTRichText);
            RefreshTextSelection();
        }

        /// <summary>
        /// Same shape as ToggleBullets, using the numbering command; OnToggleNumberingRequested
        /// refreshes the state afterwards.
        /// </summary>
        public void ToggleNumbering()
        {
            EditingCommands.ToggleNumbering.Execute(this, m_refPARTRichText);
            RefreshTextSelection();

        }

        /// <summary>
        /// Switches baseline alignment between Superscript and Center, on the whole text when
        /// nothing is selected. Edition mode is not consulted here, unlike bold and italic.
        /// </summary>
        public void ToggleSuperscript()
        {
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                m_refPARTRichText.SelectAll();
                // The nullable cast gives null for a mixed range. Null never equals Superscript,
                // so mixed text becomes Superscript.
                var props = m_refPARTRichText.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty) as BaselineAlignment?;
                m_refPARTRichText.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, (props == BaselineAlignment.Superscript) ? BaselineAlignment.Center : BaselineAlignment.Superscript);

                Unselect();
            }
            else
            {
                var props = m_refPARTRichText.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty) as BaselineAlignment?;
                m_refPARTRichText.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, (props == BaselineAlignment.Superscript) ? BaselineAlignment.Center : BaselineAlignment.Superscript);
            }
            RefreshTextSelection();
        }

        /// <summary>
        /// Mirror of ToggleSuperscript using Subscript: uniformly subscript text returns to Center,
        /// and anything else, mixed included, becomes Subscript.
        /// </summary>
        public void ToggleSubscript()
        {
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                m_refPARTRichText.SelectAll();
                m_refPARTRichText.SelectAll();
                var props = m_refPARTRichText.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty) as BaselineAlignment?;
                m_refPARTRichText.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, (props == BaselineAlignment.Subscript) ? BaselineAlignment.Center : BaselineAlignment.Subscript);
                Unselect();
            }
            else
            {
                var props = m_refPARTRichText.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty) as BaselineAlignment?;
                m_refPARTRichText.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, (props == BaselineAlignment.Subscript) ? BaselineAlignment.Center : BaselineAlignment.Subscript);
            }
            RefreshTextSelection();
        }

        /// <summary>
        /// Left is the value the other alignment toggles fall back to, so this one only sets and
        /// never toggles. With an empty selection only the caret's paragraph changes, and a caret
        /// outside any paragraph changes nothing.
        /// </summary>
        public void ToggleAlignLeft()
        {
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                TextPointer pointer = m_refPARTRichText.CaretPosition;
                if (pointer.Paragraph != null)
                {
                    pointer.Paragraph.TextAlignment = TextAlignment.Left;
                }
            }
            else
            {
                m_refPARTRichText.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, TextAlignment.Left);
            }

            UpdateSelectionState();
            RefreshTextSelection();
        }

        /// <summary>
        /// Toggles between Right and Left, on the caret's paragraph or on every paragraph in the
        /// selection.
        /// </summary>
        public void ToggleAlignRight()
        {
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                TextPointer pointer = m_refPARTRichText.CaretPosition;

                if (pointer.Paragraph != null)
                {
                    pointer.Paragraph.TextAlignment = (pointer.Paragraph.TextAlignment == TextAlignment.Right) ? TextAlignment.Left : TextAlignment.Right;
                }
            }
            else
            {
                // The nullable cast gives null when the selected paragraphs differ. Null is not
                // Right, so a mixed selection is made fully right aligned.
                var props = m_refPARTRichText.Selection.GetPropertyValue(FlowDocument.TextAlignmentProperty) as TextAlignment?;

                m_refPARTRichText.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, ((props == TextAlignment.Right) ? TextAlignment.Left : TextAlignment.Right));
            }

            // Recomputes the alignment flags before reselecting, so the view model's buttons match
            // the new alignment.
            UpdateSelectionState();
            RefreshTextSelection();
        }

        /// <summary>
        /// Toggles between Center and Left. The selection branch reads Block.TextAlignmentProperty
        /// and writes FlowDocument.TextAlignmentProperty, and a mixed selection becomes Center.
        /// </summary>
        public void ToggleAlignCenter()
        {
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                TextPointer pointer = m_refPARTRichText.CaretPosition;
                if (pointer.Paragraph != null)
                {
                    pointer.Paragraph.TextAlignment = (pointer.Paragraph.TextAlignment == TextAlignment.Center) ? TextAlignment.Left : TextAlignment.Center;
                }
            }
            else
            {
                var props = m_refPARTRichText.Selection.GetPropertyValue(Block.TextAlignmentProperty) as TextAlignment?;
                m_refPARTRichText.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, ((props == TextAlignment.Center) ? TextAlignment.Left : TextAlignment.Center));
            }

            UpdateSelectionState();
            RefreshTextSelection();
        }

        /// <summary>
        /// Toggles between Justify and Left. As with the other alignments, a mixed selection reads
        /// as null and becomes Justify.
        /// </summary>
        public void ToggleAlignJustify()
        {
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                TextPointer pointer = m_refPARTRichText.CaretPosition;
                if (pointer.Paragraph != null)
                {
                    pointer.Paragraph.TextAlignment = (pointer.Paragraph.TextAlignment == TextAlignment.Justify) ? TextAlignment.Left : TextAlignment.Justify;
                }
            }
            else
            {
                var props = m_refPARTRichText.Selection.GetPropertyValue(FlowDocument.TextAlignmentProperty) as TextAlignment?;
                m_refPARTRichText.Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, ((props == TextAlignment.Justify) ? TextAlignment.Left : TextAlignment.Justify));
            }

            UpdateSelectionState();
            RefreshTextSelection();
        }

        /// <summary>
        /// With nothing selected, it sets the FlowDocument foreground, applies that brush to all
        /// text and recolours the list of every paragraph holding text, then saves through
        /// Unselect. With a selection, it colours the range and recolours lists only when the range
        /// spans more than one paragraph.
        /// </summary>
        public void SetFontColor(Color color)
        {
            
                if (m_refPARTRichText.Selection.IsEmpty)
                {
                    m_refPARTRichText.Document.Foreground = new SolidColorBrush(color);
                    m_refPARTRichText.SelectAll();
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, m_refPARTRichText.Document.Foreground);
                    // Walks the content one context position at a time. Each position followed by
                    // text passes its paragraph to ChangeBulletColor. A paragraph with several
                    // runs is visited once per run and simply receives the same colour again.
                    for (var position = m_refPARTRichText.Selection.Start; position != null && position.CompareTo(m_refPARTRichText.Selection.End) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
                    {
                        if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                        {
                            ChangeBulletColor(position.Paragraph, color);
                        }
                    }

                    Unselect();
                }
                else
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(color));

                    var startParagraph = m_refPARTRichText.Selection.Start.Paragraph;
                    var lastParagraph = m_refPARTRichText.Selection.End.Paragraph;

                    // Inside a single paragraph the list keeps its colour; only a selection that
                    // crosses paragraphs recolours the lists it touches.
                    if (!ReferenceEquals(startParagraph, lastParagraph))
                    {
                        for (var position = m_refPARTRichText.Selection.Start; position != null && position.CompareTo(m_refPARTRichText.Selection.End) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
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

        /// <summary>
        /// Applies only the typeface's font family and stretch; its weight and style are not
        /// applied here. A missing box or a null typeface makes this a no-op, and with nothing
        /// selected the whole text changes and is saved at once.
        /// </summary>
        public void SetFontTypeface(IFWTypeface typeface)
        {
            if (m_refPARTRichText != null && typeface != null)
            {
                if (m_refPARTRichText.Selection.IsEmpty)
                {
                    m_refPARTRichText.SelectAll();
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, typeface.Font.FontFamily);
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontStretchProperty, typeface.Stretch);

                    Unselect();
                }
                else
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, typeface.Font.FontFamily);
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontStretchProperty, typeface.Stretch);
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// Example: size 12 with nothing selected sets the document size to 12, applies 12 to all
        /// text and to every list that holds text, then saves. A size of 0, or of 40000, falls
        /// outside the range and changes nothing.
        /// </summary>
        public void SetFontSize(double size)
        {
            if (size > 0.0 && size < MAX_FONT_SIZE)
            {
                if (m_refPARTRichText.Selection.IsEmpty)
                {
                    m_refPARTRichText.Document.FontSize = size;
                    m_refPARTRichText.SelectAll();
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, size);

                    // Resizes the list of each paragraph that holds text, using the same walk as
                    // SetFontColor.
                    for (var position = m_refPARTRichText.Selection.Start; position != null && position.CompareTo(m_refPARTRichText.Selection.End) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
                    {
                        if(position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                            ChangeBulletSize(position.Paragraph, size);
                    }

                    Unselect();
                }
                else
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, size);

                    var startParagraph = m_refPARTRichText.Selection.Start.Paragraph;
                    var lastParagraph = m_refPARTRichText.Selection.End.Paragraph;

                    // As with colour, lists are resized only when the selection spans more than
                    // one paragraph.
                    if (!ReferenceEquals(startParagraph, lastParagraph))
                    {
                        for (var position = m_refPARTRichText.Selection.Start; position != null && position.CompareTo(m_refPARTRichText.Selection.End) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
                        {
                            if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                                ChangeBulletSize(position.Paragraph, size);
                        }
                    }
                }

                UpdateSelectionState();
                RefreshTextSelection();
            }
        }

        /// <summary>
        /// With nothing selected, the built-in command indents every paragraph of the temporarily
        /// selected whole text, and the result is saved at once. A selection is indented as it
        /// stands.
        /// </summary>
        public void IncreaseIndentation()
        {
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                m_refPARTRichText.SelectAll();

                EditingCommands.IncreaseIndentation.Execute(this, m_refPARTRichText);
                Unselect();
            }
            else
            {
                EditingCommands.IncreaseIndentation.Execute(this, m_refPARTRichText);
            }
            RefreshTextSelection();
        }

        /// <summary>
        /// Counterpart of IncreaseIndentation, outdenting the whole text or the selected
        /// paragraphs.
        /// </summary>
        public void DecreaseIndentation()
        {
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                m_refPARTRichText.SelectAll();

                EditingCommands.DecreaseIndentation.Execute(this, m_refPARTRichText);
                Unselect();
            }
            else
            {
                EditingCommands.DecreaseIndentation.Execute(this, m_refPARTRichText);
            }
            RefreshTextSelection();
        }

        /// <summary>
        /// Sets a given weight instead of toggling it. It runs when the view model's resulting font
        /// weight changes, and acts on the whole text when nothing is selected.
        /// </summary>
        public void SetFontWeight(FontWeight weight)
        {
            var currentFontWeight = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontWeightProperty) as FontWeight?;
            if (m_refPARTRichText.Selection.IsEmpty)
            {
                m_refPARTRichText.SelectAll();
                m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, weight);
                Unselect();
            }

            else
            {
                m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, weight);
            }
            RefreshTextSelection();
        }

        /// <summary>
        /// Sets a given style instead of toggling it, on the whole text when nothing is selected,
        /// mirroring SetFontWeight.
        /// </summary>
        public void SetFontStyle(FontStyle style)
        {
            var currentFontStyle = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontStyleProperty) as FontStyle?;

            if (m_refPARTRichText.Selection.IsEmpty)
            {
                m_refPARTRichText.SelectAll();
                m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, style);
                Unselect();
            }

            else
            {
                m_refPARTRichText.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, style);
            }
            RefreshTextSelection();
        }

        public void LineWrap(bool value)
        {
        }

        /// <summary>
        /// Adds underline, or clears decorations, only when the range does not already match the
        /// requested state. Clearing applies null, which removes every text decoration on the
        /// range, not only underline.
        /// </summary>
        public void Underline(bool value)
        {
            // Read before SelectAll, so in the empty-selection branch this is the value at the
            // caret, not that of the whole text.
            var currentDecorations = m_refPARTRichText.Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;

            if (m_refPARTRichText.Selection.IsEmpty)
            {
                m_refPARTRichText.SelectAll();

                if (value == true && currentDecorations != TextDecorations.Underline)
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                }
                else if (value == false && currentDecorations == TextDecorations.Underline)
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                }

                Unselect();
            }
            else
            {
                if (value == true && currentDecorations != TextDecorations.Underline)
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                }
                else if (value == false && currentDecorations == TextDecorations.Underline)
                {
                    m_refPARTRichText.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                }
            }

            RefreshTextSelection();
        }


        /// <summary>
        /// Handles pasting in edition mode. Data without an HTML format is left to the default
        /// paste. For HTML, the first body element's inner markup is converted to XAML, placed on
        /// the clipboard in XAML format, and pasted through the box.
        /// </summary>
        private void OnPasteEvent(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Html, true))
            {
                return;
            }

            // Marked handled before the body is searched for.
            var dataStr = e.SourceDataObject.GetData(DataFormats.Html, true) as string;

            e.Handled = true;

            // Singleline lets the dot span newlines, the lazy group stops at the first closing
            // body tag, and the surrounding whitespace patterns keep leading and trailing
            // whitespace out of group 1.
            var regex = new Regex("<body>\\s*(.+?)\\s*</body>", RegexOptions.Singleline);

            if (dataStr != null)
            {
                var match = regex.Match(dataStr);

                if (match.Success)
                {
                    var body = match.Groups[1].Value;

                    var htmlStr = HtmlToXamlConverter.ConvertHtmlToXaml(body, false);
                    // Setting data replaces the clipboard contents with the XAML alone.
                    Clipboard.SetData(DataFormats.Xaml, htmlStr);
                    // This paste raises the pasting event again, but the clipboard now holds XAML
                    // and no HTML, so the handler returns at its first check and the XAML is
                    // pasted.
                    m_refPARTRichText.Paste();
                }
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Entering edition mode makes the box writable and attaches the edit handlers. Leaving it
        /// detaches them and sends the whole-text formatting to the view model.
        /// </summary>
        protected void OnEditionModeChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue == true)
            {
                AddEditionEventHandler();
            }
            else
            {
                RemoveEditionEventHandler();
                UnSelectAndUpdateState();
            }
        }

        #endregion

        /// <summary>
        /// Loads the view model's domain text into the box; a null view model does nothing.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultRichTextViewVM refAssetViewVM)
        {
            if (refAssetViewVM == null)
                return;

            ManageText(refAssetViewVM.DomainComponent.Text);
        }

        /// <summary>
        /// Each request handler wraps its command in a try block, so an exception from the rich
        /// text box is logged at medium priority rather than propagating to whoever raised the
        /// event.
        /// </summary>
        protected void OnToggleBoldRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleBold();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Bold", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnToggleItalicRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleItalic();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Italic", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnToggleUnderlineRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleUnderline();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Underline", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnToggleSuperscriptRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleSuperscript();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Superscript", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnToggleSubscriptRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleSubscript();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Subscript", ex, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Numbering and bullets recompute the selection state here, because ToggleNumbering and
        /// ToggleBullets do not do so themselves.
        /// </summary>
        protected void OnToggleNumberingRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleNumbering();
                UpdateSelectionState();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Numbering", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnToggleBulletsRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleBullets();
                UpdateSelectionState();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Bullet", ex, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Sends whole-text formatting to the view model and clears the selection, without saving.
        /// </summary>
        protected void OnUnselectRequested(object sender, EventArgs e)
        {
            UnSelectAndUpdateState();
        }

        /// <summary>
        /// This handler and the three property-change handlers below have no try block, so any
        /// exception reaches the code that raised the event.
        /// </summary>
        protected void OnSetFontColorRequested(object sender, ColorEventArgs e)
        {
            SetFontColor(e.Color);
        }

        protected void OnFontColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> color)
        {
            // Converts the view model's IFWColor to a WPF Color before applying it.
            SetFontColor(color.NewValue.ToColor());
        }

        protected void OnFontSizeChanged(object sender, IFWPropertyChangedEventArgs<int> size)
        {
            // The integer size from the view model widens to double, and SetFontSize ignores
            // values outside its range.
            SetFontSize(size.NewValue);
        }

        protected void OnFontChanged(object sender, IFWPropertyChangedEventArgs<IFWTypeface> font)
        {
            SetFontTypeface(font.NewValue);
        }

        /// <summary>
        /// Wraps SetFontTypeface and logs failures, unlike the OnFontChanged path above.
        /// </summary>
        protected void OnSetFontRequested(object sender, FontTypefaceEventArgs e)
        {
            try
            {
                SetFontTypeface(e.Typeface);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Font typeface", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnSetFontSizeRequested(object sender, FontSizeEventArgs e)
        {
            SetFontSize(e.Size);
        }

        /// <summary>
        /// On failure the selection state is recomputed before logging, so the view model shows
        /// whatever alignment was actually applied.
        /// </summary>
        protected void OnSetAlignCenterRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleAlignCenter();
            }
            catch (Exception ex)
            {
                UpdateSelectionState();
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Center", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnSetAlignJustifyRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleAlignJustify();
            }
            catch (Exception ex)
            {
                UpdateSelectionState();
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Justify", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnSetAlignRightRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleAlignRight();
            }
            catch (Exception ex)
            {
                UpdateSelectionState();
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Align right", ex, IFWLogPriority.Medium);
            }
        }

        protected void OnSetAlignLeftRequested(object sender, EventArgs e)
        {
            try
            {
                ToggleAlignLeft();
            }
            catch (Exception ex)
            {
                UpdateSelectionState();
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Align Left", ex, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Logs a failed indentation at medium priority, like the other request handlers.
        /// </summary>
        protected void OnIncreaseIndentationRequested(object sender, EventArgs e)
        {
            try
            {
                IncreaseIndentation();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Indentation", ex, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Applies the weight the view model now reports, as opposed to the toggle request handled
        /// by OnToggleBoldRequested.
        /// </summary>
        protected void OnResultingFontWeightChanged(object sender, IFWPropertyChangedEventArgs<FontWeight> args)
        {
            try
            {
                SetFontWeight(args.NewValue);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Bold", e, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Applies the style the view model now reports, as opposed to the italic toggle request.
        /// </summary>
        protected void OnResultingFontStyleChanged(object sender, IFWPropertyChangedEventArgs<FontStyle> args)
        {
            try
            {
                SetFontStyle(args.NewValue);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Italic", e, IFWLogPriority.Medium);
            }
        }

        protected void OnLineWrapChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            try
            {
                LineWrap(args.NewValue);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying LineWrap", e, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Passes the view model's new underline state to Underline, which changes the text only
        /// when it differs.
        /// </summary>
        protected void OnUnderlineChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            try
            {
                Underline(args.NewValue);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Exception while applying Underline", e, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Returns RichTextBox first paragraph.
        /// </summary>
        /// <returns>Paragraph or null if no paragraph is found.</returns>
        protected Paragraph GetFirstParagraph()
        {
            // Stays null when no position in the content is followed by text.
            Paragraph firstParagraph = null;

            // Scans from the content start and stops at the first position that is followed by
            // text and lies in a paragraph, so paragraphs without text are skipped.
            for (var position = m_refPARTRichText.Document.ContentStart; position != null && position.CompareTo(m_refPARTRichText.Document.ContentEnd) < 0; position = position.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text
                    && position.Paragraph != null)
                {
                    firstParagraph = position.Paragraph;
                    break;
                }
            }

            return firstParagraph;
        }

        /// <summary>
        /// Replaces the text but keeps the look of its start. The first inline of the old first
        /// text paragraph passes its family, size, foreground, style, weight and decorations to the
        /// first inline of the new one. If either side has no text paragraph, the new text keeps
        /// its own formatting.
        /// </summary>
        protected void OnSetTextRequested(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // Captured before ManageText clears the blocks; the removed paragraph object stays
            // readable afterwards.
            var paragraph = GetFirstParagraph();
            ManageText(args.NewValue);

            if (paragraph != null)
            {
                var newParagraph = GetFirstParagraph();

                if (newParagraph == null)
                {
                    return;
                }

                if (paragraph.Inlines.FirstInline.FontFamily != null)
                {
                    newParagraph.Inlines.FirstInline.FontFamily = paragraph.Inlines.FirstInline.FontFamily;
                }

                // A size of 0 counts as unset and is not copied.
                if (!IFWMathHelper.Equal(paragraph.Inlines.FirstInline.FontSize, 0))
                {
                    newParagraph.Inlines.FirstInline.FontSize = paragraph.Inlines.FirstInline.FontSize;
                }

                if (paragraph.Inlines.FirstInline.Foreground != null)
                {
                    newParagraph.Inlines.FirstInline.Foreground = paragraph.Inlines.FirstInline.Foreground;
                }

                // Style and weight are structs, so they are copied without a null test.
                newParagraph.Inlines.FirstInline.FontStyle = paragraph.Inlines.FirstInline.FontStyle;
                newParagraph.Inlines.FirstInline.FontWeight = paragraph.Inlines.FirstInline.FontWeight;

                if (paragraph.Inlines.FirstInline.TextDecorations != null)
                {
                    newParagraph.Inlines.FirstInline.TextDecorations = paragraph.Inlines.FirstInline.TextDecorations;
                }
            }
        }

        /// <summary>
        /// Failures here are swallowed without logging, unlike the increase handler.
        /// </summary>
        protected void OnDecreaseIndentationRequested(object sender, EventArgs e)
        {
            try
            {
                DecreaseIndentation();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acts only on a paragraph whose direct parent is a ListItem. It colours the list's border
        /// and foreground and the item's foreground. Any other paragraph, or null, is ignored.
        /// </summary>
        private void ChangeBulletColor(Paragraph paragraph, Color color)
        {
            if (paragraph != null && paragraph.Parent is ListItem)
            {
                var list = (paragraph.Parent as ListItem).List;
                if (list != null)
                {
                    list.BorderBrush = new SolidColorBrush(color);
                    list.Foreground = new SolidColorBrush(color);
                }
                (paragraph.Parent as ListItem).Foreground = new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Sets the enclosing list's font size. The item and paragraph themselves are not touched,
        /// and paragraphs outside a ListItem are ignored.
        /// </summary>
        private void ChangeBulletSize(Paragraph paragraph, double size)
        {
            if (paragraph != null && paragraph.Parent is ListItem)
            {
                var list = (paragraph.Parent as ListItem).List;
                if(list!=null)
                    list.FontSize = size;
            }
        }

        protected override void BindToTemplateParts()
        {
        }

        /// <summary>
        /// Disposes the box and drops the reference, so later calls that check for null become
        /// no-ops.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTRichText != null)
            {
                m_refPARTRichText.Dispose();
                m_refPARTRichText = null;
            }
        }

        protected override void GetTemplateParts()
        {
            // Null when the template has no element of that name or of that type.
            m_refPARTRichText = GetTemplateChild("PART_RichText") as IFWRichTextBox;

            IIFWRuntimeService refRenderService = null;

            // The runtime service is optional; without it the control behaves as outside design
            // mode.
            if (ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                refRenderService = ServicesLocator.Resolve<IIFWRuntimeService>();
            }

            //Initialize SelectionState
            SelectionState = new SelectionState();

            // Runs after SelectionState is created, because entering edition mode calls
            // UpdateSelectionState, which writes into that object.
            UpdateEditionEventHandlers();

            // The design-mode check comes after the handlers are set, so in the designer only the
            // cursor and highlight stay at their defaults.
            if (refRenderService != null && refRenderService.IsInDesignMode)
                return;

            if (m_refPARTRichText != null)
            {
                // Outside design mode the box shows an arrow cursor and, with SelectionOpacity 0,
                // no visible selection highlight.
                m_refPARTRichText.Cursor = Cursors.Arrow;
                m_refPARTRichText.SelectionOpacity = 0;
            }
        }

        /// <summary>
        /// Chooses between edit and read-only wiring from the view model's EditionMode. With no
        /// view model it takes the read-only path, which also computes whole-text formatting.
        /// </summary>
        private void UpdateEditionEventHandlers()
        {
            if (TypedInterface != null && TypedInterface.EditionMode)
            {
                AddEditionEventHandler();
            }
            else
            {
                RemoveEditionEventHandler();
                UnSelectAndUpdateState();
            }
        }

        /// <summary>
        /// Makes the box writable with a visible caret, and subscribes to text edits, selection
        /// moves and pasting. The paste handler is registered with handledEventsToo, so it runs
        /// even after another handler has marked the event handled.
        /// </summary>
        private void AddEditionEventHandler()
        {
            if (m_refPARTRichText != null)
            {
                refEditionMode = true;

                m_refPARTRichText.IsReadOnly = false;
                m_refPARTRichText.IsReadOnlyCaretVisible = true;

                m_refPARTRichText.TextChanged += OnPARTRichText_TextChanged;
                m_refPARTRichText.Selection.Changed += OnSelection_Changed;

                // Paste XAML instead of html
                m_refPARTRichText.AddHandler(DataObject.PastingEvent, new DataObjectPastingEventHandler(this.OnPasteEvent), true);

                // Sends the state of the current selection to the view model as editing starts.
                UpdateSelectionState();
            }
        }

        /// <summary>
        /// Detaches everything AddEditionEventHandler attached. The new delegate passed to
        /// RemoveHandler still matches the one that was added, because delegate equality compares
        /// target and method.
        /// </summary>
        private void RemoveEditionEventHandler()
        {
            if (m_refPARTRichText != null)
            {
                refEditionMode = false;

                m_refPARTRichText.IsReadOnly = true;
                m_refPARTRichText.IsReadOnlyCaretVisible = false;

                m_refPARTRichText.TextChanged -= OnPARTRichText_TextChanged;
                m_refPARTRichText.Selection.Changed -= OnSelection_Changed;

                m_refPARTRichText.RemoveHandler(DataObject.PastingEvent, new DataObjectPastingEventHandler(this.OnPasteEvent));

                // Reset SelectionState
                SelectionState = new SelectionState();
            }
        }

        private void OnPARTRichText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit takes the delayed path, so the domain text is written once edits pause
            // for about half a second.
            UpdateText(true);
        }

        /// <summary>
        /// Delayed path: the first change sets hasOperationPending and starts a background wait,
        /// and each later change only signals waitEvent, which restarts the 500 ms window. Example:
        /// edits at 0, 300 and 600 ms produce one save at about 1100 ms. The immediate path cancels
        /// any pending wait, whose loop then exits without saving, and saves now.
        /// </summary>
        private void UpdateText(bool delayed)
        {
            if(delayed)
            {
                lock (waitEvent)
                {
                    // A wait is already running: signal it so it restarts its window instead of a
                    // second wait being started.
                    if (hasOperationPending)
                    {
                        waitEvent.Set();
                        return;
                    }

                    hasOperationPending = true;
                    Action cancelPendingAction = () =>
                    {
                        // Wait returns true when signalled, and the window is reset and waited
                        // again while a save is still pending. A 500 ms timeout returns false and
                        // ends the loop.
                        while (waitEvent.Wait(500) && hasOperationPending)
                        {
                            waitEvent.Reset();
                        }

                        // False here means an immediate save or Dispose cancelled this wait, so
                        // nothing is queued.
                        if (hasOperationPending)
                        {
                            // The FlowDocument belongs to the UI thread, so the save is queued on
                            // the Dispatcher instead of running on this thread.
                            Dispatcher.BeginInvoke(new Action(UpdateText), null);
                            hasOperationPending = false;
                        }
                    };
                    // Delegate.BeginInvoke runs the wait asynchronously on a thread-pool thread,
                    // leaving the UI thread free.
                    cancelPendingAction.BeginInvoke(null, null);
                }
            }
            else
            {
                // Cancels a pending delayed save before saving directly, so the same content is
                // not written twice.
                if (hasOperationPending)
                {
                    hasOperationPending = false;
                    waitEvent.Set();
                }

                UpdateText();
            }
        }

        /// <summary>
        /// Saves the whole FlowDocument content as XAML on the domain component, converted to HTML
        /// when SaveAsHTML is set. TextChanged is detached during the write, so setting Text does
        /// not call ManageText and rebuild the box from what was just saved.
        /// </summary>
        private void UpdateText()
        {
            if (DomainComponent != null && m_refPARTRichText != null && m_refPARTRichText.Document!=null)
            {
                DomainComponent.TextChanged -= OnDomainComponentTextChanged;

                var docRange = new TextRange(m_refPARTRichText.Document.ContentStart, m_refPARTRichText.Document.ContentEnd);
                using (var stream = new MemoryStream())
                {
                    docRange.Save(stream, DataFormats.Xaml);
                    // Decoded as UTF-8, the same encoding ParseFlowDocument and ParseXAML use when
                    // loading it back.
                    var result = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                    DomainComponent.Text = DomainComponent.SaveAsHTML ? HtmlFromXamlConverter.ConvertXamlToHtml(result, false) : result;
                }

                // Resubscribed after the write, so later outside changes reload the box again.
                DomainComponent.TextChanged += OnDomainComponentTextChanged;
            }
        }

        /// <summary>
        /// Detaches TextChanged and drops the reference; unlike UnbindFromTemplateParts, it does
        /// not dispose the box.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPARTRichText != null)
            {
                m_refPARTRichText.TextChanged -= OnPARTRichText_TextChanged;
                m_refPARTRichText = null;
            }
        }

        /// <summary>
        /// Rebuilds the box from stored text. Section or FlowDocument XAML is loaded, and the
        /// document takes its size, style, weight, line height and foreground. Other text is
        /// treated as HTML; when conversion gives no Section, one empty paragraph is inserted. Null
        /// or empty text just clears the box.
        /// </summary>
        protected void ManageText(string text)
        {
            if (m_refPARTRichText != null && string.IsNullOrEmpty(text) == false)
            {
                // TextChanged stays detached while blocks are replaced, so loading never schedules
                // a save back to the domain.
                m_refPARTRichText.TextChanged -= OnPARTRichText_TextChanged;
                m_refPARTRichText.Document.Blocks.Clear();

                var document = ParseFlowDocument(text);

                if (document != null)
                {
                    // Copied from the loaded Section, so the document-level defaults match those
                    // of the stored text.
                    m_refPARTRichText.Document.FontSize = document.FontSize;
                    m_refPARTRichText.Document.FontStyle = document.FontStyle;
                    m_refPARTRichText.Document.FontWeight = document.FontWeight;
                    m_refPARTRichText.Document.LineHeight = document.LineHeight;
                    m_refPARTRichText.Document.Foreground = document.Foreground;

                    m_refPARTRichText.Document.Blocks.Add(document);
                }
                else
                {
                    // Line height is forced to 1 for content that came from HTML.
                    m_refPARTRichText.Document.LineHeight = 1;
                    var xaml = HtmlToXamlConverter.ConvertHtmlToXaml(text, false);
                    var section = ParseXAML(xaml);

                    if (section == null)
                    {
                        // An empty Run in a Section keeps one paragraph in the box when the text
                        // could not be converted.
                        var newSection = new Section();
                        var paragraph = new Paragraph(new Run(""));
                        newSection.Blocks.Add(paragraph);

                        m_refPARTRichText.Document.Blocks.Add(newSection);
                    }
                    else
                    {
                        m_refPARTRichText.Document.Blocks.Add(section);
                    }

                    // The foreground and size for HTML content come from the view model, not from
                    // the text.
                    m_refPARTRichText.Document.Foreground = new SolidColorBrush(TypedInterface.FontColor.ToColor());
                    // Example: a view model FontSize of 0 gives 38, and 14 gives 14.
                    m_refPARTRichText.Document.FontSize = TypedInterface.FontSize > 0 ? TypedInterface.FontSize : 38;
                }
                m_refPARTRichText.TextChanged += OnPARTRichText_TextChanged;
            }
            else if (m_refPARTRichText != null)
            {
                // Empty text clears the content without triggering a save.
                m_refPARTRichText.TextChanged -= OnPARTRichText_TextChanged;
                m_refPARTRichText.Document.Blocks.Clear();
                m_refPARTRichText.TextChanged += OnPARTRichText_TextChanged;
            }
        }

        /// <summary>
        /// Reselects the current range, then focuses the box in edition mode when some element has
        /// keyboard focus. The type test is exact, so only a plain TextBox keeps focus; a subclass
        /// of TextBox loses it to the box.
        /// </summary>
        private void RefreshTextSelection()
        {
            if (m_refPARTRichText != null && m_refPARTRichText.Selection != null && !m_refPARTRichText.Selection.IsEmpty)
            {
                TextPointer startSelect = m_refPARTRichText.Selection.Start;
                TextPointer endSelect = m_refPARTRichText.Selection.End;
                m_refPARTRichText.Selection.Select(startSelect, endSelect);
            }

            // Focus Rich text when selecting anything
            if (m_refPARTRichText != null && refEditionMode && Keyboard.FocusedElement != null &&
                Keyboard.FocusedElement.GetType() != typeof(TextBox))
            {
                m_refPARTRichText.Focus();
            }
        }

        /// <summary>
        /// Returns a Section, or null so that ManageText falls back to HTML conversion. The text
        /// must start with a FlowDocument or Section tag and pass IsDocumentMarkup before
        /// XamlReader sees it. A FlowDocument yields its first block only when that block is a
        /// Section, and parse errors are written to the console.
        /// </summary>
        protected Section ParseFlowDocument(string source)
        {
            // Text with leading whitespace or an XML declaration fails this test and goes the HTML
            // route.
            if (!source.StartsWith("<FlowDocument") && !source.StartsWith("<Section"))
                return null;

            using (var source_byte_str = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                //first pass - test if the flow document is valid
                var parserContext = new ParserContext();
                // The default and x prefixes are mapped, so markup without its own namespace
                // declarations still resolves.
                parserContext.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                parserContext.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                try
                {
                    // Markup that is not plain document content is never handed to the loader.
                    if (!IsDocumentMarkup(source))
                        return null;

                    // XamlReader.Load builds whatever types the markup names, so the
                    // IsDocumentMarkup check above decides which markup reaches this call. A DTD
                    // rejected by that check throws here inside the try block and ends as null.
                    var result = XamlReader.Load(source_byte_str, parserContext);

                    //if not, return null to try other method
                    if (result is FlowDocument)
                    {
                        //assure filling of the rich text box by returning a section full of rich text stuff
                        return (result as FlowDocument).Blocks.FirstBlock as Section;
                    }
                    else if (result is Section)
                    {
                        // Returned as loaded; a root of any other type falls through to null.
                        return result as Section;
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Can't parse flow document. " + e.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Every element must be in the presentation namespace (or none) and name a document
        /// element of System.Windows.Documents, or a Freezable of System.Windows.Media or
        /// System.Windows; only x:Name, x:Key and x:Uid are allowed, and no markup extension.
        /// </summary>
        private static bool IsDocumentMarkup(string source)
        {
            // DTD processing is prohibited and no resolver is set. A DOCTYPE therefore makes Read
            // throw an XmlException, which ParseFlowDocument catches, and the text is not loaded.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(source), settings))
            {
                while (reader.Read())
                {
                    // Text, comments and processing instructions are passed over unchecked; only
                    // elements and their attributes are tested.
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;
                    // A property element such as "Paragraph.TextAlignment" is checked by its owner type.
                    if (!IsPresentationNamespace(reader.NamespaceURI) || !IsDocumentType(reader.LocalName.Split('.')[0]))
                        return false;
                    // Every attribute is checked. A single rejected one makes the whole markup
                    // fail.
                    while (reader.MoveToNextAttribute())
                    {
                        var ns = reader.NamespaceURI;
                        // Namespace declarations and xml attributes such as xml:space or xml:lang
                        // are allowed.
                        if (ns == "http://www.w3.org/2000/xmlns/" || ns == "http://www.w3.org/XML/1998/namespace")
                            continue;
                        if (ns == "http://schemas.microsoft.com/winfx/2006/xaml")
                        {
                            // Any other x: attribute, such as x:Class, rejects the markup.
                            if (reader.LocalName != "Name" && reader.LocalName != "Key" && reader.LocalName != "Uid")
                                return false;
                            continue;
                        }
                        // Attributes from any other namespace reject the markup.
                        if (!IsPresentationNamespace(ns))
                            return false;
                        // "{}" escapes a literal value; any other leading "{" is a markup extension.
                        var value = reader.Value.TrimStart();
                        // Example: "{StaticResource b}" is rejected, while "{}{literal}" and "Red"
                        // pass.
                        if (value.StartsWith("{") && !value.StartsWith("{}"))
                            return false;
                    }
                    // Returns the reader to the element so that Read continues from there.
                    reader.MoveToElement();
                }
            }
            return true;
        }

        private static bool IsPresentationNamespace(string ns)
        {
            // An empty namespace counts, because ParseFlowDocument maps the default prefix to the
            // presentation namespace.
            return string.IsNullOrEmpty(ns) || ns == "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        }

        /// <summary>
        /// Example: Paragraph is found under System.Windows.Documents and is a
        /// FrameworkContentElement, so it passes. SolidColorBrush is found under
        /// System.Windows.Media and is a Freezable. Button is in neither namespace, so it fails.
        /// </summary>
        private static bool IsDocumentType(string name)
        {
            // Only the assembly that holds FlowDocument is searched for document types. A name
            // found there settles the result and is not looked up again below.
            var type = typeof(FlowDocument).Assembly.GetType("System.Windows.Documents." + name);
            if (type != null)
                return typeof(FrameworkContentElement).IsAssignableFrom(type);
            // The assembly holding Brush is searched, first under System.Windows.Media and then
            // under System.Windows.
            type = typeof(Brush).Assembly.GetType("System.Windows.Media." + name) ?? typeof(Brush).Assembly.GetType("System.Windows." + name);
            return type != null && typeof(Freezable).IsAssignableFrom(type);
        }

        /// <summary>
        /// Used for the output of HtmlToXamlConverter. It returns the root when that root is a
        /// Section; any other root, or a parse error logged to the console, gives null.
        /// </summary>
        protected Section ParseXAML(string source)
        {
            //no test here, exception is the way to determine if it's a valid XAML
            using (var source_byte_str = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                var parserContext = new ParserContext();
                parserContext.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                parserContext.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                try
                {
                    var result = XamlReader.Load(source_byte_str, parserContext);

                    if (result is Section)
                    {
                        return result as Section;
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Can't parse XAML. " + e.Message);
                }
            }

            return null;
        }

        #region Selection

        /// <summary>
        /// Many Changed events from one drag or keystroke queue a single refresh at Background
        /// priority, which runs after input and rendering work. The flag is cleared inside the
        /// callback, so the next change queues a new refresh.
        /// </summary>
        protected void OnSelection_Changed(object sender, EventArgs e)
        {
            if (!_queuedChange)
            {
                _queuedChange = true;

                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    _queuedChange = false;
                    UpdateSelectionState();
                }));
            }
        }

        /// <summary>
        /// Converts HTML to XAML. Null or empty input, or a conversion that throws, gives an empty
        /// string.
        /// </summary>
        protected string GetBoundDocument(string source)
        {
            var str = string.Empty;

            if (!string.IsNullOrEmpty(source))
            {
                try
                {
                    str = HtmlToXamlConverter.ConvertHtmlToXaml(source, false);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Invalid HTML containts : " + e.Message);
                }
            }

            return str;
        }

        /// <summary>
        /// Recomputes every flag and value for the current selection, then assigns the
        /// SelectionState object to the view model.
        /// </summary>
        private void UpdateSelectionState()
        {
            if (m_refPARTRichText != null)
            {
                UpdateToggleButtonState();
                UpdateSelectionListType();
                UpdateSelectedFontTypeface();
                UpdateSelectedFontSize();
                UpdateSelectedColor();

                if (TypedInterface != null)
                    TypedInterface.SelectionState = SelectionState;
            }
        }

        private void UpdateToggleButtonState()
        {
            // Each flag is true only when the entire selection carries that value; a mixed range
            // reads as false.
            SelectionState.Bold = UpdateItemCheckedState(TextElement.FontWeightProperty, FontWeights.Bold);
            SelectionState.Italic = UpdateItemCheckedState(TextElement.FontStyleProperty, FontStyles.Italic);
            SelectionState.Underline = UpdateItemCheckedState(Inline.TextDecorationsProperty, TextDecorations.Underline);

            // The alignment flags are exclusive: the first of Left, Right, Center and Justify that
            // matches wins. A selection with mixed alignments matches none, so all four are
            // cleared.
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
        /// The result is true only for a single uniform value equal to the expected one. A missing
        /// box or selection, or a null property, gives false.
        /// </summary>
        protected bool UpdateItemCheckedState(DependencyProperty formattingProperty, object expectedValue)
        {
            if (m_refPARTRichText != null && m_refPARTRichText.Selection != null && formattingProperty != null)
            {
                // Get the current value of the formatting property for the selection.
                object currentValue = m_refPARTRichText.Selection.GetPropertyValue(formattingProperty);

                // Check whether the current value matches the expected.
                return ((currentValue != DependencyProperty.UnsetValue) &&
                         (currentValue != null) &&
                         (currentValue.Equals(expectedValue)));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Bullets or numbering are set only when both ends of the selection lie in items of the
        /// same list. Disc sets bullets and Decimal sets numbering. Any other marker style, or a
        /// null List, leaves both flags unchanged.
        /// </summary>
        private void UpdateSelectionListType()
        {
            var start = m_refPARTRichText.Selection.Start.Paragraph;
            var end = m_refPARTRichText.Selection.End.Paragraph;

            if (start != null && end != null && start.Parent is ListItem && end.Parent is ListItem
             && ReferenceEquals((start.Parent as ListItem).List, (end.Parent as ListItem).List))
            {
                var list = (start.Parent as ListItem).List;

                if (list != null)
                {
                    var markerStyle = list.MarkerStyle;

                    if (markerStyle == TextMarkerStyle.Disc)
                    {
                        SelectionState.Bullets = true;
                        SelectionState.Numbering = false;
                    }
                    else if (markerStyle == TextMarkerStyle.Decimal)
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


        /// <summary>
        /// Maps the selection's family, stretch, weight and style to an IFWTypeface known to
        /// IFWFontHelper. A mixed stretch, weight or style falls back to Normal. A mixed family, or
        /// a family with no font info, leaves the previous Typeface in place. Font info with no
        /// exact match gives the default typeface.
        /// </summary>
        private void UpdateSelectedFontTypeface()
        {
            object font = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontFamilyProperty);
            var fontFamily = (font == DependencyProperty.UnsetValue) ? null : (FontFamily)font;

            object fontStretch = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontStretchProperty);
            FontStretch currentFontStretch = (fontStretch == DependencyProperty.UnsetValue) ? FontStretches.Normal : (FontStretch)fontStretch;

            object fontWeight = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontWeightProperty);
            FontWeight currentFontWeight = (fontWeight == DependencyProperty.UnsetValue) ? FontWeights.Normal : (FontWeight)fontWeight;

            object fontStyle = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontStyleProperty);
            FontStyle currentFontStyle = (fontStyle == DependencyProperty.UnsetValue) ? FontStyles.Normal : (FontStyle)fontStyle;

            if (fontFamily != null)
            {
                var fontName = fontFamily.Source;

                // Example: a family source of "./#Arial" is looked up as "Arial".
                if (fontName.StartsWith("./#"))
                {
                    fontName = fontName.Substring(3);
                }

                var info = IFWFontHelper.GetFontInfo(fontName);

                if (info != null)
                {
                    // The match must agree on stretch, weight and style together; the first
                    // typeface that does is taken.
                    var typeface = info.Typefaces.FirstOrDefault(t => t.Stretch == currentFontStretch && t.Weight == currentFontWeight && t.Style == currentFontStyle);

                    SelectionState.Typeface = typeface != null ? typeface : IFWFontHelper.DefaultTypeface;
                }
            }
        }

        private void UpdateSelectedFontSize()
        {
            // Font size comes back as UnsetValue when the selection mixes sizes.
            var size = m_refPARTRichText.Selection.GetPropertyValue(TextElement.FontSizeProperty);

            // A mixed selection leaves the previous FontSize in place.
            if (size != DependencyProperty.UnsetValue)
            {
                SelectionState.FontSize = (double)size;
            }
        }

        private void UpdateSelectedColor()
        {
            var color = m_refPARTRichText.Selection.GetPropertyValue(TextElement.ForegroundProperty);

            // A selection with mixed foregrounds reports White.
            SelectionState.Color = color != DependencyProperty.UnsetValue ? ((SolidColorBrush)color).Color : Colors.White;
        }

        #endregion

        /// <summary>
        /// Cancels any pending delayed save, saves the current text at once, then disposes the wait
        /// event. Because hasOperationPending is cleared and the event is set before the save, a
        /// background wait that wakes finds nothing pending and queues nothing.
        /// </summary>
        public override void Dispose()
        {

            hasOperationPending = false;
            waitEvent.Set();
            UpdateText();
            waitEvent.Dispose();
            base.Dispose();
        }
    }
}
