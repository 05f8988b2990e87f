/*
 * Edits a composer visual's text inline in a WPF RichTextBox and keeps it in sync with the
 * visual's design properties. When a TextContentManipulator view model arrives, the control looks
 * up named design properties on its visual manipulator's design composite and subscribes to their
 * changes. Any such change rebuilds the box's content and formatting through UpdateTextProperties.
 * User edits flow back the other way: OnTextChanged writes the plain text into the Text property
 * inside an undo recording, and losing focus copies it into SampleText. The m_bTextChanging flag
 * stops each direction from re-triggering the other.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using System;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SellaNex.Composer.Extension.DotNet
{
	public class TextContentManipulatorControl : ContentManipulatorControl
	{

		/// <summary>
		/// True when the Text property holds a binding or undetermined value; while true, typed
		/// text is not written back and the caret is not placed. Only UpdateBindingState sets it.
		/// </summary>
		public static readonly DependencyProperty IsBoundProperty = DependencyProperty.Register("IsBound", typeof(Boolean), typeof(TextContentManipulatorControl),
				new FrameworkPropertyMetadata(false));
		public Boolean IsBound
		{
			get { return (Boolean)GetValue(IsBoundProperty); }
			set { SetValue(IsBoundProperty, value); }
		}

		static TextContentManipulatorControl()
		{
			// Makes WPF look up the default style, and with it the template holding
			// PART_RichTextBox, keyed by this type rather than by the base control's type.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextContentManipulatorControl), new FrameworkPropertyMetadata(typeof(TextContentManipulatorControl)));
		}

		/// <summary>
		/// The view model cast to TextContentManipulator; null when the view model is some other
		/// ContentManipulator, in which case no design properties are tracked.
		/// </summary>
		private TextContentManipulator m_refTextContentManipulator;

		/// <summary>
		/// Handles resolved by name in UpdateImpactedProperties; any of them is null when the
		/// composite lacks that name, and each is null-checked before use.
		/// </summary>
		private DesignPropertyVM m_refSampleTextPropertyVM;
		private DesignPropertyVM m_refTextDesignPropertyVM;
		private DesignPropertyVM m_refFontDesignPropertyVM;
		private DesignPropertyVM m_refFontSizeDesignPropertyVM;
		private DesignPropertyVM m_refFontColorDesignPropertyVM;
		private DesignPropertyVM m_refBoldDesignPropertyVM;
		private DesignPropertyVM m_refItalicDesignPropertyVM;
		private DesignPropertyVM m_refUnderlineDesignPropertyVM;
		private DesignPropertyVM m_refLineWrapDesignPropertyVM;
		private DesignPropertyVM m_refAlignmentDesignPropertyVM;
		private DesignPropertyVM m_refVerticalAlignmentDesignPropertyVM;

		/// <summary>
		/// Re-entrancy guard, set while the box is rebuilt from design values or while typed text
		/// is pushed into Text. It makes the TextChanged raised by Blocks.Clear or Load, and the
		/// ValueChanged raised by SetValue, return without looping back.
		/// </summary>
		private bool m_bTextChanging;

		protected Grid m_refPARTRoot;
		protected RichTextBox m_refTextBox;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template must provide a RichTextBox named PART_RichTextBox, because the lines
			// below dereference it directly.
			m_refTextBox = GetTemplateChild("PART_RichTextBox") as RichTextBox;

			m_refTextBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
			// Empties the default document so that content comes only from UpdateTextProperties.
			m_refTextBox.Document.Blocks.Clear();

			m_refTextBox.LostFocus += OnLostFocus;
			m_refTextBox.TextChanged += OnTextChanged;
			IsVisibleChanged += OnIsVisibleChanged;

			// On_Unloaded detaches itself and the LostFocus and IsVisibleChanged handlers; within
			// this class they are attached only here.
			Unloaded += On_Unloaded;

			// The view model may have been set before the template existed, and
			// UpdateTextProperties returned early then because the box was null, so the box is
			// filled now.
			UpdateTextProperties();
			SetCaretPositionOnTextBox();
		}

		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Skips changes made by UpdateTextProperties (flag set), a missing Text property, and
			// bound text, so only edits that did not start here are written back.
			if (m_bTextChanging == false && m_refTextDesignPropertyVM != null && !IsBound)
			{
				m_bTextChanging = true;

				// Brackets the write between the start and stop of an undo recording labelled
				// "Update Text", so each TextChanged becomes one undoable action.
				SellaNex.Composer.Extensibility.Helpers.UndoHelper.TryStartActionRecording(m_refTextDesignPropertyVM.ServicesLocator, "Update Text");
				m_refTextDesignPropertyVM.SetValue(new DesignExplicityValueVM(GetText()));
				UndoHelper.TryStopActionRecording(m_refTextDesignPropertyVM.ServicesLocator);

				m_bTextChanging = false;
			}
		}

		private void On_Unloaded(object sender, RoutedEventArgs e)
		{
			Unloaded -= On_Unloaded;
			m_refTextBox.LostFocus -= OnLostFocus;
			IsVisibleChanged -= OnIsVisibleChanged;
		}

		/// <summary>
		/// Refreshes content and places the caret each time the control becomes visible; becoming
		/// hidden does nothing.
		/// </summary>
		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				UpdateTextProperties();
				SetCaretPositionOnTextBox();
			}
		}

		/// <summary>
		/// Detaches from the old view model and all its design properties before attaching to the
		/// new one, so a replaced view model leaves no handlers that still update this control. If
		/// the new view model is not a TextContentManipulator, the handles stay null and the
		/// refresh below just clears the box.
		/// </summary>
		protected override void OnViewModelChanged(ContentManipulator oldViewModel, ContentManipulator newViewModel)
		{

			base.OnViewModelChanged(oldViewModel, newViewModel);

			if (oldViewModel != null)
			{
				#region release oldViewModel

				if (m_refTextContentManipulator != null)
				{
					this.m_refTextContentManipulator.DesignCompositeChangedOrUpdated -= this.OnDesignCompositeChangedOrUpdated;
				}
				if (m_refTextContentManipulator != null)
				{
					(oldViewModel as TextContentManipulator).IsVisibleChanged -= OnTextContentManipulator_IsVisibleChanged;
				}

				this.m_refTextContentManipulator = null;

				CleanUpImpactedProperties();

				#endregion release oldViewModel
			}

			if (newViewModel != null)
			{
				#region manage newViewModel

				this.m_refTextContentManipulator = newViewModel as TextContentManipulator;
				
				if (this.m_refTextContentManipulator != null)
				{
					this.m_refTextContentManipulator.DesignCompositeChangedOrUpdated += this.OnDesignCompositeChangedOrUpdated;
					this.m_refTextContentManipulator.IsVisibleChanged += OnTextContentManipulator_IsVisibleChanged;
					UpdateImpactedProperties();
				}

				UpdateTextProperties();
				SetCaretPositionOnTextBox();

				#endregion manage newViewModel
			}

		}

		/// <summary>
		/// Unsubscribes every tracked property from the handlers it was given and nulls all the
		/// handles, including SampleText, which never had a subscription.
		/// </summary>
		private void CleanUpImpactedProperties()
		{
			#region clean up Text properties

			if (m_refTextDesignPropertyVM != null)
				m_refTextDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refTextDesignPropertyVM != null)
				m_refTextDesignPropertyVM.ValueChanged -= OnTextPropertyValueChanged;

			if (m_refFontDesignPropertyVM != null)
				m_refFontDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refFontSizeDesignPropertyVM != null)
				m_refFontSizeDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refFontColorDesignPropertyVM != null)
				m_refFontColorDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refBoldDesignPropertyVM != null)
				m_refBoldDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refItalicDesignPropertyVM != null)
				m_refItalicDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refUnderlineDesignPropertyVM != null)
				m_refUnderlineDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refLineWrapDesignPropertyVM != null)
				m_refLineWrapDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refAlignmentDesignPropertyVM != null)
				m_refAlignmentDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			if (m_refVerticalAlignmentDesignPropertyVM != null)
				m_refVerticalAlignmentDesignPropertyVM.CurrentValueChanged -= OnTextDesignProperties_CurrentValueChanged;

			m_refTextDesignPropertyVM = null;
			m_refFontDesignPropertyVM = null;
			m_refFontSizeDesignPropertyVM = null;
			m_refFontColorDesignPropertyVM = null;
			m_refBoldDesignPropertyVM = null;
			m_refItalicDesignPropertyVM = null;
			m_refUnderlineDesignPropertyVM = null;
			m_refLineWrapDesignPropertyVM = null;
			m_refAlignmentDesignPropertyVM = null;
			m_refVerticalAlignmentDesignPropertyVM = null;
			m_refSampleTextPropertyVM = null;

			#endregion clean up Text properties
		}

		/// <summary>
		/// Requires m_refTextContentManipulator and its VisualManipulator to be non-null.
		/// Subscribes the shared refresh handler to each property that exists. If the composite is
		/// null, nothing is resolved and the handles keep their values, which every caller has
		/// already cleared.
		/// </summary>
		private void UpdateImpactedProperties()
		{
			if (m_refTextContentManipulator.VisualManipulator.DesignComposite != null)
			{
				// SampleText is only written, by OnLostFocus, and never subscribed.
				m_refSampleTextPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("SampleText");

				#region update Text properties

				// Text alone also gets ValueChanged, and its binding state is computed before any
				// change can arrive.
				m_refTextDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Text");
				if (m_refTextDesignPropertyVM != null)
				{
					UpdateBindingState();

					m_refTextDesignPropertyVM.ValueChanged += OnTextPropertyValueChanged;
					m_refTextDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;
				}

				m_refFontDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Font");
				if (m_refFontDesignPropertyVM != null)
					m_refFontDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				// Lookups use these exact display strings; a name that is not found leaves that
				// handle null and that part of the formatting untouched.
				m_refFontSizeDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Font size");
				if (m_refFontSizeDesignPropertyVM != null)
					m_refFontSizeDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				m_refFontColorDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Font color");
				if (m_refFontColorDesignPropertyVM != null)
					m_refFontColorDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				m_refBoldDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Bold");
				if (m_refBoldDesignPropertyVM != null)
					m_refBoldDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				m_refItalicDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Italic");
				if (m_refItalicDesignPropertyVM != null)
					m_refItalicDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				m_refUnderlineDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Underline");
				if (m_refUnderlineDesignPropertyVM != null)
					m_refUnderlineDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				m_refLineWrapDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Line wrap");
				if (m_refLineWrapDesignPropertyVM != null)
					m_refLineWrapDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				m_refAlignmentDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Horizontal alignment");
				if (m_refAlignmentDesignPropertyVM != null)
					m_refAlignmentDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				m_refVerticalAlignmentDesignPropertyVM = m_refTextContentManipulator.VisualManipulator.DesignComposite.GetProperty("Vertical alignment");
				if (m_refVerticalAlignmentDesignPropertyVM != null)
					m_refVerticalAlignmentDesignPropertyVM.CurrentValueChanged += OnTextDesignProperties_CurrentValueChanged;

				#endregion update Text properties
			}
		}

		/// <summary>
		/// Raised when the composite is replaced or updated. The old subscriptions are dropped
		/// before properties are resolved again, so a property that survives the update is not
		/// subscribed twice.
		/// </summary>
		private void OnDesignCompositeChangedOrUpdated(object sender, EventArgs e)
		{
			CleanUpImpactedProperties();
			UpdateImpactedProperties();

			UpdateTextProperties();
			SetCaretPositionOnTextBox();
		}

		/// <summary>
		/// Any tracked change rebuilds the whole box first, then re-evaluates IsBound, since Text
		/// may have switched between an explicit value and a bound one.
		/// </summary>
		private void OnTextPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			UpdateTextProperties();
			UpdateBindingState();
		}

		private void OnTextDesignProperties_CurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
		{
			UpdateTextProperties();
			UpdateBindingState();
		}

		private void OnTextContentManipulator_IsVisibleChanged(object sender, IFWPropertyChangedEventArgs<Boolean> args)
		{
			if (m_refTextContentManipulator != null && m_refTextContentManipulator.IsVisible)
				SetCaretPositionOnTextBox();
		}

		/// <summary>
		/// Queued at Background priority so that it runs after pending layout work. Inside the
		/// callback it bails out if the box is missing or its layout is not yet valid, and
		/// otherwise focuses the box and puts the caret at the point nearest the mouse pointer.
		/// Nothing is queued while IsBound is true.
		/// </summary>
		protected virtual void SetCaretPositionOnTextBox()
		{
			if (!IsBound)
			{
				Dispatcher.CurrentDispatcher.BeginInvoke((Action) (() =>
				{
					if (m_refTextBox != null && m_refTextBox.IsArrangeValid && m_refTextBox.IsMeasureValid)
					{
						m_refTextBox.Focus();
						// With snapToText set to true, GetPositionFromPoint returns the nearest
						// insertion position rather than null when the pointer is not over text.
						m_refTextBox.CaretPosition = m_refTextBox.GetPositionFromPoint(Mouse.GetPosition(m_refTextBox), true);
					}
				}), DispatcherPriority.Background);
			}
		}

		/// <summary>
		/// Copies the box's plain text into SampleText when focus leaves, and does so even while
		/// IsBound is true.
		/// </summary>
		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			if (m_refSampleTextPropertyVM != null)
				m_refSampleTextPropertyVM.SetValue(new DesignExplicityValueVM(GetText()));
		}

		/// <summary>
		/// IsBound is true only for a binding or undetermined value; an explicit value, a null
		/// value or a missing Text property all give false.
		/// </summary>
		protected void UpdateBindingState()
		{
			if (m_refTextDesignPropertyVM != null && m_refTextDesignPropertyVM.Value != null)
			{
				if (m_refTextDesignPropertyVM.Value is DesignBindingValueVM || m_refTextDesignPropertyVM.Value is DesignUndeterminateValueVM)
				{
					IsBound = true;
				}
				else
				{
					IsBound = false;
				}
			}
			else
				IsBound = false;
		}

		/// <summary>
		/// Saves the whole document as plain text, decodes it as UTF-8 (the same encoding
		/// UpdateTextProperties uses when loading) and normalises line breaks. For example, saved
		/// text "ab\r\ncd\r\n" becomes "ab\ncd\n" after Replace, and the trims return "ab\ncd".
		/// </summary>
		protected String GetText()
		{
			var range = new TextRange(this.m_refTextBox.Document.ContentStart, this.m_refTextBox.Document.ContentEnd);
			var memoryStream = new MemoryStream();
			range.Save(memoryStream, DataFormats.Text);
			var xmlAsBytes = memoryStream.ToArray();
			var xml = System.Text.Encoding.UTF8.GetString(xmlAsBytes);

			xml = xml.Replace("\r\n", "\n");

			// Trailing newlines are trimmed first, then any trailing carriage returns left over.
			return xml.TrimEnd('\n').TrimEnd('\r');
		}

		/// <summary>
		/// Rebuilds the box from the design values: it clears the document, loads Text as plain
		/// text, then applies font, size, colour, underline and alignments. Family, weight,
		/// stretch, style, size, brush and vertical alignment go on the RichTextBox itself, while
		/// underline and horizontal alignment go on the document content. Does nothing before the
		/// template is applied or while m_bTextChanging is already set.
		/// </summary>
		protected void UpdateTextProperties()
		{
			// Get the text parameters
			if (m_refTextBox != null && !m_bTextChanging)
			{
				m_bTextChanging = true;
				m_refTextBox.Document.Blocks.Clear();

				TextRange paragraph = null;
				if (m_refTextDesignPropertyVM != null && m_refTextDesignPropertyVM.CurrentValue != null)
				{
					// The current Text value is cast directly to String, so a non-string value
					// throws here.
					var memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes((String)m_refTextDesignPropertyVM.CurrentValue));

					paragraph = new TextRange(this.m_refTextBox.Document.ContentStart, this.m_refTextBox.Document.ContentEnd);
					paragraph.Load(memoryStream, DataFormats.Text);
				}

				m_refTextBox.Document.LineHeight = 1.0;

				// Bold and italic default to false and are parsed from the string form of their
				// values. Boolean.Parse accepts "True" or "False" in any case and throws
				// FormatException for anything else.
				Boolean bold = false;
				if (m_refBoldDesignPropertyVM != null && m_refBoldDesignPropertyVM.CurrentValue != null)
					bold = Boolean.Parse(m_refBoldDesignPropertyVM.CurrentValue.ToString());

				Boolean italic = false;
				if (m_refItalicDesignPropertyVM != null && m_refItalicDesignPropertyVM.CurrentValue != null)
					italic = Boolean.Parse(m_refItalicDesignPropertyVM.CurrentValue.ToString());

				if (m_refFontDesignPropertyVM != null && m_refFontDesignPropertyVM.CurrentValue != null)
				{
					// The font is applied only when the value is an IFWTypeface with a non-null
					// Font. IFWFontHelper merges bold and italic with the typeface's own weight
					// and style, so bold and italic have no effect when no typeface applies.
					IFWTypeface iInFontFamily = m_refFontDesignPropertyVM.CurrentValue as IFWTypeface;

					if (iInFontFamily != null && iInFontFamily.Font != null)
					{
						m_refTextBox.FontFamily = iInFontFamily.Font.FontFamily;
						m_refTextBox.FontWeight = IFWFontHelper.ComputeFontWeight(iInFontFamily.Weight, bold);
						m_refTextBox.FontStretch = iInFontFamily.Stretch;
						m_refTextBox.FontStyle = IFWFontHelper.ComputeFontStyle(iInFontFamily.Style, italic);
					}
				}

				// Double.Parse uses the current culture, so the decimal separator in the stored
				// size must match that culture.
				if (m_refFontSizeDesignPropertyVM != null && m_refFontSizeDesignPropertyVM.CurrentValue != null)
					m_refTextBox.FontSize = Double.Parse(m_refFontSizeDesignPropertyVM.CurrentValue.ToString());

				// The colour string goes through WPF's BrushConverter, so names such as "Red" or
				// hex such as "#FF0000" work; a result that is not a SolidColorBrush becomes null.
				if (m_refFontColorDesignPropertyVM != null && m_refFontColorDesignPropertyVM.CurrentValue != null)
					m_refTextBox.Foreground = new BrushConverter().ConvertFromString(m_refFontColorDesignPropertyVM.CurrentValue.ToString()) as SolidColorBrush;

				// Underline requires loaded text, since the paragraph range exists only when Text
				// had a value. True applies TextDecorations.Underline, and false clears
				// decorations by passing null.
				if ((paragraph != null && m_refUnderlineDesignPropertyVM != null && m_refUnderlineDesignPropertyVM.CurrentValue != null))
					paragraph.ApplyPropertyValue(Paragraph.TextDecorationsProperty, (Boolean.Parse(m_refUnderlineDesignPropertyVM.CurrentValue.ToString()) == true) ? TextDecorations.Underline : null);

				if (m_refAlignmentDesignPropertyVM != null && m_refAlignmentDesignPropertyVM.CurrentValue != null)
				{
					// Only these four exact strings are recognised; any other value is ignored and
					// the loaded text keeps its default alignment.
					switch (m_refAlignmentDesignPropertyVM.CurrentValue.ToString())
					{
						case "Center":
							SetAlignment(TextAlignment.Center);
							break;
						case "Justify":
							SetAlignment(TextAlignment.Justify);
							break;
						case "Left":
							SetAlignment(TextAlignment.Left);
							break;
						case "Right":
							SetAlignment(TextAlignment.Right);
							break;
					}
				}

				// Enum.Parse is called without ignoreCase, so the string must name a
				// VerticalAlignment member in matching case, such as "Top". The result positions
				// the box within its parent rather than aligning the text inside it.
				if (m_refVerticalAlignmentDesignPropertyVM != null && m_refVerticalAlignmentDesignPropertyVM.CurrentValue != null)
					m_refTextBox.VerticalAlignment = (VerticalAlignment) Enum.Parse(typeof(VerticalAlignment), m_refVerticalAlignmentDesignPropertyVM.CurrentValue.ToString());

				m_bTextChanging = false;
			}
		}

		/// <summary>
		/// Applies the alignment to every paragraph at once through a range spanning the whole
		/// document, so it must run after the text is loaded.
		/// </summary>
		private void SetAlignment(TextAlignment value)
		{
			var range = new TextRange(m_refTextBox.Document.ContentStart, m_refTextBox.Document.ContentEnd);
			range.ApplyPropertyValue(Paragraph.TextAlignmentProperty, value);
		}
	}
}
