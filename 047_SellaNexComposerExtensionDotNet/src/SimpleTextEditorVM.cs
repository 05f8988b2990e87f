/*
 * Keeps a set of text formatting values (font, size, color, bold, italic, underline and alignment)
 * in step with named design properties of a properties view, in both directions. The constructor
 * looks up each design property by name, subscribes its CurrentValueChanged to
 * UpdateTextProperties, and fetches the matching property editor for the view.
 * UpdateTextProperties then copies design values into the bindable properties. Going the other
 * way, the font, size and color change handlers and the toggle commands write a string value back
 * with SetValue inside an undo recording. The shared m_bChanging flag marks a refresh in progress,
 * and every write-back path checks it so values just read are not written back.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
	/// <summary>
	/// Simple text editor - ViewModel
	/// </summary>
	public class SimpleTextEditorVM : IFWViewModel
	{
		#region Attributes

		/// <summary>
		/// Editor entry for the rich text property, found by definition name in the constructor. It
		/// is null when the properties view has no such entry; then IsBound stays false and no
		/// binding-state handler is attached.
		/// </summary>
		private NamedValueViewVM m_refTextProperty;

		//Design property for text database link bounding
		private DesignPropertyVM m_refTextDesignPropertyVM;
		/// <summary>
		/// Design properties looked up by name in the constructor. Any of them may be null when the
		/// properties provider lacks that name, and every read or write below checks for null
		/// first.
		/// </summary>
		private DesignPropertyVM m_refFontDesignPropertyVM;
		private DesignPropertyVM m_refFontSizeDesignPropertyVM;
		private DesignPropertyVM m_refFontColorDesignPropertyVM;
		private DesignPropertyVM m_refBoldDesignPropertyVM;
		private DesignPropertyVM m_refItalicDesignPropertyVM;
		private DesignPropertyVM m_refUnderlineDesignPropertyVM;
		private DesignPropertyVM m_refAlignmentDesignPropertyVM;

		/// <summary>
		/// True only while UpdateTextProperties is copying design values into this view model. The
		/// change handlers and commands test it so a refresh does not write the same values back as
		/// new undo steps. UpdateTextProperties tests it so a nested call made during a refresh
		/// returns at once.
		/// </summary>
		private bool m_bChanging = false;

		#endregion

		#region Properties

		protected bool m_refIsBound;
		/// <summary>
		/// True when the rich text editor's binding state is anything but eNone; set in the
		/// constructor and then kept current by OnEditor_BindingStateChanged.
		/// </summary>
		public bool IsBound
		{
			get
			{
				return m_refIsBound;
			}
			set
			{
				if (m_refIsBound != value)
				{
					m_refIsBound = value;
					NotifyPropertyChanged("IsBound");
				}
			}
		}

		/// <summary>
		/// Starts as white until UpdateTextProperties reads a Font color value.
		/// </summary>
		protected Color m_refSelectedColor = Colors.White;
		public Color SelectedColor
		{
			get
			{
				return m_refSelectedColor;
			}
			set
			{
				// The old value is captured before assignment so OnSelectedColorChanged receives
				// both; setting the same color again does nothing.
				var refOldColor = m_refSelectedColor;
				if (m_refSelectedColor != value)
				{
					m_refSelectedColor = value;
					OnSelectedColorChanged(refOldColor, m_refSelectedColor);
					NotifyPropertyChanged("SelectedColor");
				}
			}
		}

		/// <summary>
		/// SelectedColor change event handler
		/// </summary>
		/// <param name="oldValue">Old property value</param>
		/// <param name="newValue">New property value</param>
		protected void OnSelectedColorChanged(Color oldValue, Color newValue)
		{
			// Writes the color's string form, such as #FFFF0000 for opaque red, which
			// ColorConverter.ConvertFromString in UpdateTextProperties reads back. The start and
			// stop calls bracket the write so it forms one undo step under the given label.
			if (m_refFontColorDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refFontColorDesignPropertyVM.ServicesLocator, "Text color change");
				m_refFontColorDesignPropertyVM.SetValue(new DesignExplicityValueVM(newValue.ToString()));
				UndoHelper.TryStopActionRecording(m_refFontColorDesignPropertyVM.ServicesLocator);
			}
		}

		protected NamedValueViewVM m_refSelectedColorEdition;
		public NamedValueViewVM SelectedColorEdition
		{
			get
			{
				return m_refSelectedColorEdition;
			}
			set
			{
				if (m_refSelectedColorEdition != value)
				{
					m_refSelectedColorEdition = value;
					NotifyPropertyChanged("SelectedColorEdition");
				}
			}
		}

		private List<IFWFontInfo> m_refCollectionViewSource;
		/// <summary>
		/// The setter notifies even when the same list is assigned. UpdateTextProperties needs this
		/// list to be non-null to match the Font value, and Dispose sets it to null.
		/// </summary>
		public List<IFWFontInfo> AvailableFonts
		{
			get
			{
				return m_refCollectionViewSource;
			}
			set
			{
				m_refCollectionViewSource = value;
				NotifyPropertyChanged("AvailableFonts");
			}
		}

		protected NamedValueViewVM m_refFontEdition;
		public NamedValueViewVM FontEdition
		{
			get
			{
				return m_refFontEdition;
			}
			set
			{
				if (m_refFontEdition != value)
				{
					m_refFontEdition = value;
					NotifyPropertyChanged("FontEdition");
				}
			}
		}

		protected IFWFontInfo m_refSelectedFontFamily;
		public IFWFontInfo SelectedFontFamily
		{
			get
			{
				return m_refSelectedFontFamily;
			}
			set
			{
				// The change passes through HandleSelectedFontFamilyChanged before the
				// notification, so SelectedFont is already updated when listeners hear of the new
				// family.
				var refOldFontFamily = m_refSelectedFontFamily;
				if (m_refSelectedFontFamily != value)
				{
					m_refSelectedFontFamily = value;
					HandleSelectedFontFamilyChanged(refOldFontFamily, m_refSelectedFontFamily);
					NotifyPropertyChanged("SelectedFontFamily");
				}
			}
		}

		/// <summary>
		/// SelectedFontFamily change event handler
		/// </summary>
		/// <param name="refOldValue">Old property value</param>
		/// <param name="refNewValue">New property value</param>
		protected virtual void HandleSelectedFontFamilyChanged(IFWFontInfo refOldValue, IFWFontInfo refNewValue)
		{
			// A null family leaves SelectedFont unchanged; UpdateTextProperties produces null when
			// the Font value names no available font. Otherwise a new FontFamily is built from the
			// font's Name, and the SelectedFont setter carries the change on to the Font design
			// property.
			if (refNewValue != null)
			{
				SelectedFont = new FontFamily(refNewValue.Name);
			}
		}

		private FontFamily m_refSelectedFont;
		/// <summary>
		/// Becomes true on the first assignment to SelectedFont or at the end of the constructor,
		/// whichever comes first, and never goes back to false.
		/// </summary>
		private bool fontList_Initialized = false;
		public FontFamily SelectedFont
		{
			get
			{
				return m_refSelectedFont;
			}
			set
			{
				// An assignment made before construction completes only stores the font and
				// notifies, without writing to the Font design property or recording an undo step.
				// Every change after construction goes through OnSelectedFontChanged.
				if (fontList_Initialized)
				{
					// An equal value does nothing; a different one reaches OnSelectedFontChanged
					// before the notification.
					var refOldSelectedFont = m_refSelectedFont;
					if (m_refSelectedFont != value)
					{
						m_refSelectedFont = value;
						OnSelectedFontChanged(refOldSelectedFont, m_refSelectedFont);
						NotifyPropertyChanged("SelectedFont");
					}
				}
				else
				{
					// The first assignment ever takes this branch and sets the flag itself, so
					// only that one assignment skips OnSelectedFontChanged. When the constructor's
					// refresh matches a font, that first assignment happens inside
					// UpdateTextProperties.
					fontList_Initialized = true;
					m_refSelectedFont = value;
					NotifyPropertyChanged("SelectedFont");
				}
			}
		}

		/// <summary>
		/// SelectedFont change event handler
		/// </summary>
		/// <param name="oldValue">Old property value</param>
		/// <param name="newValue">New property value</param>
		protected void OnSelectedFontChanged(FontFamily oldValue, FontFamily newValue)
		{
			// Stores the family's string form. UpdateTextProperties later compares it against each
			// available font's Name to select SelectedFontFamily again.
			if (m_refFontDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refFontDesignPropertyVM.ServicesLocator, "Font change");
				m_refFontDesignPropertyVM.SetValue(new DesignExplicityValueVM(newValue.ToString()));
				UndoHelper.TryStopActionRecording(m_refFontDesignPropertyVM.ServicesLocator);
			}
		}

		/// <summary>
		/// Backing field for FontSizeEdition, declared apart from its property.
		/// </summary>
		protected NamedValueViewVM m_refFontSizeEdition;

		/// <summary>
		/// The default size of 38 holds until a Font size value is read.
		/// </summary>
		private double m_refSelectedFontSize = 38;
		public double SelectedFontSize
		{
			get
			{
				return m_refSelectedFontSize;
			}
			set
			{
				// Unlike the other setters, there is no equality check. Every assignment, even of
				// the same size, calls OnSelectedFontSizeChanged and raises a notification. Values
				// below 1 are raised to 1 first: setting 0.5 stores 1 and writes "1" to the design
				// property.
				var refOldFontSize = m_refSelectedFontSize;
				m_refSelectedFontSize = value;
				if (m_refSelectedFontSize < 1)
				{
					m_refSelectedFontSize = 1;
				}
				OnSelectedFontSizeChanged(refOldFontSize, m_refSelectedFontSize);
				NotifyPropertyChanged("SelectedFontSize");
			}
		}

		/// <summary>
		/// SelectedFontSize change event handler
		/// </summary>
		/// <param name="oldValue">Old property value</param>
		/// <param name="newValue">New property value</param>
		protected void OnSelectedFontSizeChanged(double oldValue, double newValue)
		{
			if (m_refFontSizeDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refFontSizeDesignPropertyVM.ServicesLocator, "Font size change");
				// The number is written with double.ToString under the current culture, and
				// UpdateTextProperties reads it back with double.Parse under the same culture.
				m_refFontSizeDesignPropertyVM.SetValue(new DesignExplicityValueVM(newValue.ToString()));
				UndoHelper.TryStopActionRecording(m_refFontSizeDesignPropertyVM.ServicesLocator);
			}
		}

		public NamedValueViewVM FontSizeEdition
		{
			get
			{
				return m_refFontSizeEdition;
			}
			set
			{
				if (m_refFontSizeEdition != value)
				{
					m_refFontSizeEdition = value;
					NotifyPropertyChanged("FontSizeEdition");
				}
			}
		}

		protected bool m_refIsBold;
		/// <summary>
		/// A plain flag with no write-back of its own; ExecuteToggleBoldCommand reads it to decide
		/// what to store. IsItalic and IsUnderline follow the same pattern.
		/// </summary>
		public bool IsBold
		{
			get
			{
				return m_refIsBold;
			}
			set
			{
				if (m_refIsBold != value)
				{
					m_refIsBold = value;
					NotifyPropertyChanged("IsBold");
				}
			}
		}

		protected NamedValueViewVM m_refIsBoldEdition;
		public NamedValueViewVM IsBoldEdition
		{
			get
			{
				return m_refIsBoldEdition;
			}
			set
			{
				if (m_refIsBoldEdition != value)
				{
					m_refIsBoldEdition = value;
					NotifyPropertyChanged("IsBoldEdition");
				}
			}
		}

		protected bool m_refIsItalic;
		public bool IsItalic
		{
			get
			{
				return m_refIsItalic;
			}
			set
			{
				if (m_refIsItalic != value)
				{
					m_refIsItalic = value;
					NotifyPropertyChanged("IsItalic");
				}
			}
		}

		protected NamedValueViewVM m_refIsItalicEdition;
		public NamedValueViewVM IsItalicEdition
		{
			get
			{
				return m_refIsItalicEdition;
			}
			set
			{
				if (m_refIsItalicEdition != value)
				{
					m_refIsItalicEdition = value;
					NotifyPropertyChanged("IsItalicEdition");
				}
			}
		}

		protected bool m_refIsUnderline;
		public bool IsUnderline
		{
			get
			{
				return m_refIsUnderline;
			}
			set
			{
				if (m_refIsUnderline != value)
				{
					m_refIsUnderline = value;
					NotifyPropertyChanged("IsUnderline");
				}
			}
		}

		protected NamedValueViewVM m_refIsUnderlineEdition;
		public NamedValueViewVM IsUnderlineEdition
		{
			get
			{
				return m_refIsUnderlineEdition;
			}
			set
			{
				if (m_refIsUnderlineEdition != value)
				{
					m_refIsUnderlineEdition = value;
					NotifyPropertyChanged("IsUnderlineEdition");
				}
			}
		}

		protected NamedValueViewVM m_refHorizontalAlignmentEdition;
		public NamedValueViewVM HorizontalAlignmentEdition
		{
			get
			{
				return m_refHorizontalAlignmentEdition;
			}
			set
			{
				if (m_refHorizontalAlignmentEdition != value)
				{
					m_refHorizontalAlignmentEdition = value;
					NotifyPropertyChanged("HorizontalAlignmentEdition");
				}
			}
		}

		/// <summary>
		/// The four alignment flags are each set from the Horizontal alignment value in
		/// UpdateTextProperties, so at most one is true. None has a setter side effect; changes
		/// reach the design property only through the alignment commands.
		/// </summary>
		protected bool m_refIsAlignLeft;
		public bool IsAlignLeft
		{
			get
			{
				return m_refIsAlignLeft;
			}
			set
			{
				if (m_refIsAlignLeft != value)
				{
					m_refIsAlignLeft = value;
					NotifyPropertyChanged("IsAlignLeft");
				}
			}
		}

		protected bool m_refIsAlignRight;
		public bool IsAlignRight
		{
			get
			{
				return m_refIsAlignRight;
			}
			set
			{
				if (m_refIsAlignRight != value)
				{
					m_refIsAlignRight = value;
					NotifyPropertyChanged("IsAlignRight");
				}
			}
		}

		protected bool m_refIsAlignCenter;
		public bool IsAlignCenter
		{
			get
			{
				return m_refIsAlignCenter;
			}
			set
			{
				if (m_refIsAlignCenter != value)
				{
					m_refIsAlignCenter = value;
					NotifyPropertyChanged("IsAlignCenter");
				}
			}
		}

		protected bool m_refIsAlignJustify;
		public bool IsAlignJustify
		{
			get
			{
				return m_refIsAlignJustify;
			}
			set
			{
				if (m_refIsAlignJustify != value)
				{
					m_refIsAlignJustify = value;
					NotifyPropertyChanged("IsAlignJustify");
				}
			}
		}

		/// <summary>
		/// Set from the constructor argument and cleared in Dispose. The undo calls use each design
		/// property's own ServicesLocator, not this one.
		/// </summary>
		protected IIFWServicesLocator m_refServicesLocator;

		public IIFWServicesLocator ServicesLocator
		{
			get
			{
				return m_refServicesLocator;
			}
			set
			{
				if (m_refServicesLocator != value)
				{
					m_refServicesLocator = value;
					NotifyPropertyChanged("ServicesLocator");
				}
			}
		}

		#endregion

		#region Commands

		protected IFWDelegateCommand m_cmdToggleBoldCommand;
		public virtual IFWDelegateCommand ToggleBoldCommand
		{
			get
			{
				return m_cmdToggleBoldCommand;
			}
		}

		/// <summary>
		/// Writes the current IsBold value as "true" or "false" rather than flipping it, so IsBold
		/// must already hold the wanted state when the command runs. The write is one undo step.
		/// Nothing happens when the Bold property is missing or a refresh is under way.
		/// </summary>
		protected void ExecuteToggleBoldCommand(object objArguments)
		{
			if (m_refBoldDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refBoldDesignPropertyVM.ServicesLocator, "Text Bold format");
				DesignExplicityValueVM designValue;
				if (IsBold)
				{
					designValue = new DesignExplicityValueVM("true");
				}
				else
				{
					designValue = new DesignExplicityValueVM("false");
				}
				m_refBoldDesignPropertyVM.SetValue(designValue);
				UndoHelper.TryStopActionRecording(m_refBoldDesignPropertyVM.ServicesLocator);
			}
		}

		protected IFWDelegateCommand m_cmdToggleItalicCommand;
		public virtual IFWDelegateCommand ToggleItalicCommand
		{
			get
			{
				return m_cmdToggleItalicCommand;
			}
		}

		/// <summary>
		/// Same pattern as bold: stores IsItalic as "true" or "false", which bool.Parse in
		/// UpdateTextProperties reads back.
		/// </summary>
		protected void ExecuteToggleItalicCommand(object objArguments)
		{
			if (m_refItalicDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refItalicDesignPropertyVM.ServicesLocator, "Italic format");
				DesignExplicityValueVM designValue;
				if (IsItalic)
				{
					designValue = new DesignExplicityValueVM("true");
				}
				else
				{
					designValue = new DesignExplicityValueVM("false");
				}
				m_refItalicDesignPropertyVM.SetValue(designValue);
				UndoHelper.TryStopActionRecording(m_refItalicDesignPropertyVM.ServicesLocator);
			}
		}

		protected IFWDelegateCommand m_cmdToggleUnderlineCommand;
		public virtual IFWDelegateCommand ToggleUnderlineCommand
		{
			get
			{
				return m_cmdToggleUnderlineCommand;
			}
		}

		/// <summary>
		/// Stores IsUnderline as "true" or "false" in one undo step, under the same null and
		/// refresh checks as bold.
		/// </summary>
		protected void ExecuteToggleUnderlineCommand(object objArguments)
		{
			if (m_refUnderlineDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refUnderlineDesignPropertyVM.ServicesLocator, "Underline format");
				DesignExplicityValueVM designValue;
				if (IsUnderline)
				{
					designValue = new DesignExplicityValueVM("true");
				}
				else
				{
					designValue = new DesignExplicityValueVM("false");
				}
				m_refUnderlineDesignPropertyVM.SetValue(designValue);
				UndoHelper.TryStopActionRecording(m_refUnderlineDesignPropertyVM.ServicesLocator);
			}
		}

		protected IFWDelegateCommand m_cmdToggleAlignCenterCommand;
		public virtual IFWDelegateCommand ToggleAlignCenterCommand
		{
			get
			{
				return m_cmdToggleAlignCenterCommand;
			}
		}

		/// <summary>
		/// Always stores "Center" whatever the current alignment, so running it twice leaves the
		/// text centered. The string matches TextAlignment.Center.ToString(), which
		/// UpdateTextProperties compares against to set IsAlignCenter.
		/// </summary>
		protected void ExecuteToggleAlignCenterCommand(object objArguments)
		{
			if (m_refAlignmentDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refAlignmentDesignPropertyVM.ServicesLocator, "Toggle align center");

				m_refAlignmentDesignPropertyVM.SetValue(new DesignExplicityValueVM("Center"));
				UndoHelper.TryStopActionRecording(m_refAlignmentDesignPropertyVM.ServicesLocator);
			}
		}

		protected IFWDelegateCommand m_cmdToggleAlignLeftCommand;
		public virtual IFWDelegateCommand ToggleAlignLeftCommand
		{
			get
			{
				return m_cmdToggleAlignLeftCommand;
			}
		}

		/// <summary>
		/// Stores "Left". Like the other alignment commands, it sets a fixed value and does not
		/// toggle back.
		/// </summary>
		protected void ExecuteToggleAlignLeftCommand(object objArguments)
		{
			if (m_refAlignmentDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refAlignmentDesignPropertyVM.ServicesLocator, "Toggle align left");

				m_refAlignmentDesignPropertyVM.SetValue(new DesignExplicityValueVM("Left"));
				UndoHelper.TryStopActionRecording(m_refAlignmentDesignPropertyVM.ServicesLocator);
			}
		}

		protected IFWDelegateCommand m_cmdToggleAlignRightCommand;
		public virtual IFWDelegateCommand ToggleAlignRightCommand
		{
			get
			{
				return m_cmdToggleAlignRightCommand;
			}
		}

		/// <summary>
		/// Stores "Right", which UpdateTextProperties matches against TextAlignment.Right to set
		/// IsAlignRight.
		/// </summary>
		protected void ExecuteToggleAlignRightCommand(object objArguments)
		{
			if (m_refAlignmentDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refAlignmentDesignPropertyVM.ServicesLocator, "Toggle align right");
				m_refAlignmentDesignPropertyVM.SetValue(new DesignExplicityValueVM("Right"));
				UndoHelper.TryStopActionRecording(m_refAlignmentDesignPropertyVM.ServicesLocator);
			}
		}

		protected IFWDelegateCommand m_cmdToggleAlignJustifyCommand;
		public virtual IFWDelegateCommand ToggleAlignJustifyCommand
		{
			get
			{
				return m_cmdToggleAlignJustifyCommand;
			}
		}

		/// <summary>
		/// Stores "Justify", which is matched against TextAlignment.Justify.ToString() to set
		/// IsAlignJustify.
		/// </summary>
		protected void ExecuteToggleAlignJustifyCommand(object objArguments)
		{
			if (m_refAlignmentDesignPropertyVM != null && m_bChanging == false)
			{
				UndoHelper.TryStartActionRecording(m_refAlignmentDesignPropertyVM.ServicesLocator, "Toggle align justify");

				m_refAlignmentDesignPropertyVM.SetValue(new DesignExplicityValueVM("Justify"));
				UndoHelper.TryStopActionRecording(m_refAlignmentDesignPropertyVM.ServicesLocator);
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Constructor
		/// </summary>
		public SimpleTextEditorVM(IIFWServicesLocator refServicesLocator, PropertiesViewVM refPropertiesViewVM)
		{
			// refPropertiesViewVM must not be null, since its Editors, PropertiesProvider and
			// GetPropertyEditor are used without checks.
			this.ServicesLocator = refServicesLocator;

			// Takes the first editor whose definition name is the rich text property name;
			// FirstOrDefault gives null when none matches.
			m_refTextProperty = refPropertiesViewVM.Editors.Where(x => x.Definition.Name == DesignRichTextPropertyDefinitionVM.PROPERTY_NAME)
				.FirstOrDefault();

			if (m_refTextProperty is NamedValueViewVM)
			{
				IsBound = m_refTextProperty.Editor.BindingState != ValueEditorBindingStates.eNone;
				// The handler keeps IsBound in step with later binding changes of the same editor.
				m_refTextProperty.Editor.BindingStateChanged += new IFWPropertyChangedEventHandler<ValueEditorBindingStates>(OnEditor_BindingStateChanged);
			}

			// The font list is copied into a new List before the refresh at the end, because
			// UpdateTextProperties needs AvailableFonts to match the Font value.
			AvailableFonts = new List<IFWFontInfo>(IFWFontHelper.AvailableFonts);

			// Commands are created before any design property is read, so they exist even when
			// some properties are missing. Each command checks its own property for null when it
			// runs.
			m_cmdToggleBoldCommand = new IFWDelegateCommand(ExecuteToggleBoldCommand);
			m_cmdToggleItalicCommand = new IFWDelegateCommand(ExecuteToggleItalicCommand);
			m_cmdToggleUnderlineCommand = new IFWDelegateCommand(ExecuteToggleUnderlineCommand);

			m_cmdToggleAlignJustifyCommand = new IFWDelegateCommand(ExecuteToggleAlignJustifyCommand);
			m_cmdToggleAlignCenterCommand = new IFWDelegateCommand(ExecuteToggleAlignCenterCommand);
			m_cmdToggleAlignLeftCommand = new IFWDelegateCommand(ExecuteToggleAlignLeftCommand);
			m_cmdToggleAlignRightCommand = new IFWDelegateCommand(ExecuteToggleAlignRightCommand);

			//Text
			m_refTextDesignPropertyVM = refPropertiesViewVM.PropertiesProvider.GetProperty("Text");
			// Text has no view-model counterpart. A change to it just reruns UpdateTextProperties,
			// which reads no Text value.
			if (m_refTextDesignPropertyVM != null)
			{
				m_refTextDesignPropertyVM.CurrentValueChanged += (param0, param1) => UpdateTextProperties();
			}

			//Font
			m_refFontDesignPropertyVM = refPropertiesViewVM.PropertiesProvider.GetProperty("Font");
			if (m_refFontDesignPropertyVM != null)
			{
				m_refFontDesignPropertyVM.CurrentValueChanged += (param0, param1) => UpdateTextProperties();
			}
			// Each editor is fetched by the same name and exposed for the view, whether or not the
			// design property itself was found.
			FontEdition = refPropertiesViewVM.GetPropertyEditor("Font");

			//Font size
			m_refFontSizeDesignPropertyVM = refPropertiesViewVM.PropertiesProvider.GetProperty("Font size");
			if (m_refFontSizeDesignPropertyVM != null)
			{
				m_refFontSizeDesignPropertyVM.CurrentValueChanged += (param0, param1) => UpdateTextProperties();
			}
			FontSizeEdition = refPropertiesViewVM.GetPropertyEditor("Font size");

			//Font color
			m_refFontColorDesignPropertyVM = refPropertiesViewVM.PropertiesProvider.GetProperty("Font color");
			if (m_refFontColorDesignPropertyVM != null)
			{
				m_refFontColorDesignPropertyVM.CurrentValueChanged += (param0, param1) => UpdateTextProperties();
			}
			SelectedColorEdition = refPropertiesViewVM.GetPropertyEditor("Font color");


			//Bold
			m_refBoldDesignPropertyVM = refPropertiesViewVM.PropertiesProvider.GetProperty("Bold");
			if (m_refBoldDesignPropertyVM != null)
			{
				m_refBoldDesignPropertyVM.CurrentValueChanged += (param0, param1) => UpdateTextProperties();
			}
			IsBoldEdition = refPropertiesViewVM.GetPropertyEditor("Bold");

			//Italic
			m_refItalicDesignPropertyVM = refPropertiesViewVM.PropertiesProvider.GetProperty("Italic");
			if (m_refItalicDesignPropertyVM != null)
			{
				m_refItalicDesignPropertyVM.CurrentValueChanged += (param0, param1) => UpdateTextProperties();
			}
			IsItalicEdition = refPropertiesViewVM.GetPropertyEditor("Italic");

			//Underline
			m_refUnderlineDesignPropertyVM = refPropertiesViewVM.PropertiesProvider.GetProperty("Underline");
			if (m_refUnderlineDesignPropertyVM != null)
			{
				m_refUnderlineDesignPropertyVM.CurrentValueChanged += (param0, param1) => UpdateTextProperties();
			}
			IsUnderlineEdition = refPropertiesViewVM.GetPropertyEditor("Underline");

			//Alignment
			m_refAlignmentDesignPropertyVM = refPropertiesViewVM.PropertiesProvider.GetProperty("Horizontal alignment");
			if (m_refAlignmentDesignPropertyVM != null)
			{
				m_refAlignmentDesignPropertyVM.CurrentValueChanged += (param0, param1) => UpdateTextProperties();
			}
			HorizontalAlignmentEdition = refPropertiesViewVM.GetPropertyEditor("Horizontal alignment");

			// The initial refresh runs after all lookups and handlers are in place. The flag is
			// set afterwards so that, when no font was assigned during that refresh, the first
			// later assignment to SelectedFont still writes to the Font design property.
			UpdateTextProperties();
			fontList_Initialized = true;
		}

		/// <summary>
		/// Takes the new state from the event arguments; any value other than eNone counts as
		/// bound.
		/// </summary>
		void OnEditor_BindingStateChanged(object sender, IFWPropertyChangedEventArgs<ValueEditorBindingStates> args)
		{
			IsBound = args.NewValue != ValueEditorBindingStates.eNone;
		}

		/// <summary>
		/// Update text properties method
		/// </summary>
		protected void UpdateTextProperties()
		{
			// Each design property with a non-null current value overwrites its matching
			// view-model property; missing or null values leave the current one alone. The flag is
			// raised for the whole pass so the setters' change handlers skip write-back.
			if (m_bChanging == false)
			{
				m_bChanging = true;

				if (m_refFontDesignPropertyVM != null && m_refFontDesignPropertyVM.CurrentValue != null && AvailableFonts != null)
				{
					// The cast requires the Font value to be a string. When no font has that Name,
					// FirstOrDefault gives null: SelectedFontFamily becomes null while
					// SelectedFont keeps its previous family.
					SelectedFontFamily = AvailableFonts
						.Where(x => x.Name == (string)m_refFontDesignPropertyVM.CurrentValue)
						.FirstOrDefault();
				}

				if (m_refFontSizeDesignPropertyVM != null && m_refFontSizeDesignPropertyVM.CurrentValue != null)
				{
					// Parsed from text with double.Parse. The setter then raises values below 1 to
					// 1, so "0" becomes 1.
					SelectedFontSize = double.Parse(m_refFontSizeDesignPropertyVM.CurrentValue.ToString());
				}

				if (m_refFontColorDesignPropertyVM != null && m_refFontColorDesignPropertyVM.CurrentValue != null)
				{
					// ConvertFromString accepts the #AARRGGBB form written by
					// OnSelectedColorChanged; for example, #FFFFFFFF gives white.
					SelectedColor = (Color)ColorConverter.ConvertFromString(m_refFontColorDesignPropertyVM.CurrentValue.ToString());
				}

				if (m_refBoldDesignPropertyVM != null && m_refBoldDesignPropertyVM.CurrentValue != null)
				{
					// bool.Parse ignores case, so "True" from a boolean's ToString and "true" from
					// the toggle commands both parse.
					IsBold = bool.Parse(m_refBoldDesignPropertyVM.CurrentValue.ToString());
				}

				if (m_refUnderlineDesignPropertyVM != null && m_refUnderlineDesignPropertyVM.CurrentValue != null)
				{
					IsUnderline = bool.Parse(m_refUnderlineDesignPropertyVM.CurrentValue.ToString());
				}

				if (m_refItalicDesignPropertyVM != null && m_refItalicDesignPropertyVM.CurrentValue != null)
				{
					IsItalic = bool.Parse(m_refItalicDesignPropertyVM.CurrentValue.ToString());
				}

				if (m_refAlignmentDesignPropertyVM != null && m_refAlignmentDesignPropertyVM.CurrentValue != null)
				{
					// The four alignment checks compare the same value to different TextAlignment
					// names. For "Right", only IsAlignRight ends true, and a value matching none
					// of the four clears all four flags.
					IsAlignCenter = m_refAlignmentDesignPropertyVM.CurrentValue.ToString() == TextAlignment.Center.ToString();
				}

				if (m_refAlignmentDesignPropertyVM != null && m_refAlignmentDesignPropertyVM.CurrentValue != null)
				{
					IsAlignJustify = m_refAlignmentDesignPropertyVM.CurrentValue.ToString() == TextAlignment.Justify.ToString();
				}

				if (m_refAlignmentDesignPropertyVM != null && m_refAlignmentDesignPropertyVM.CurrentValue != null)
				{
					IsAlignLeft = m_refAlignmentDesignPropertyVM.CurrentValue.ToString() == TextAlignment.Left.ToString();
				}

				if (m_refAlignmentDesignPropertyVM != null && m_refAlignmentDesignPropertyVM.CurrentValue != null)
				{
					IsAlignRight = m_refAlignmentDesignPropertyVM.CurrentValue.ToString() == TextAlignment.Right.ToString();
				}

				// Cleared after the pass so later edits in the view write back again.
				m_bChanging = false;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Release all references method
		/// </summary>
		public override void Dispose()
		{
			// Clears the font list and services locator through their setters, so bound views are
			// notified, before the base class releases its own references.
			AvailableFonts = null;

			this.ServicesLocator = null;
			base.Dispose();
		}

		#endregion
	}
}
