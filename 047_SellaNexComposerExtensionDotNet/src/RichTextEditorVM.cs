/*
 * Toolbar view model for a rich text editor. It turns formatting commands into writes on named
 * design properties, and turns selection reports back into bindable flags. The constructor finds
 * the text property's editor and fetches each formatting property by name. It also subscribes to
 * the "Selection" property, seeds "FontFamiliesList" from the fonts in the current HTML text, and
 * builds one delegate command per action. Each toggle command writes the opposite of the current
 * flag into its property. The flags change only when a selection state reaches
 * UpdateSelectionState, which raises m_refIgnoreLocalChange so typeface, size and colour updates
 * from the selection are not written back.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Media;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using AssetViews = SellaNex.Assets.Medias.AssetViews;
using Media = System.Windows.Media;
using Documents = System.Windows.Documents;

namespace SellaNex.Composer.Extension.DotNet
{
	public class RichTextEditorVM : IFWViewModel, IFontEditor
	{
		#region Properties
		private AssetViews.IFWDefaultRichTextViewVM m_refIFWAssetViewVM = null;
		/// <summary>
		/// While true, changes to typeface, font size and colour update only this view model and
		/// are not pushed into the design properties; UpdateSelectionState sets it around those
		/// assignments.
		/// </summary>
		private bool m_refIgnoreLocalChange = false;

		/// <summary>
		/// The property editor whose definition name matches the rich text property; it may stay
		/// null if no such editor exists, and GetFontList and IsBound depend on it.
		/// </summary>
		private NamedValueViewVM m_refTextProperty = null;
		private DesignPropertyVM m_refBoldTextProperty;
		private DesignPropertyVM m_refItalicTextProperty;
		private DesignPropertyVM m_refUnderlineTextProperty;
		private DesignPropertyVM m_refSelectionProperty;
		private DesignPropertyVM m_refFontFamiliesListProperty;
        private DesignPropertyVM m_refIsAlignCenterTextProperty;
        private DesignPropertyVM m_refIsAlignJustifyTextProperty;
        private DesignPropertyVM m_refIsAlignLeftTextProperty;
        private DesignPropertyVM m_refIsAlignRightTextProperty;
        private DesignPropertyVM m_refIsNumberingTextProperty;
        private DesignPropertyVM m_refIsBulletsTextProperty;
        private DesignPropertyVM m_refIsSubScriptTextProperty;
        private DesignPropertyVM m_refIsSuperScriptTextProperty;
	    
        private DesignPropertyVM m_refFontTextProperty;
		private DesignPropertyVM m_refFontColorTextProperty;
		private DesignPropertyVM m_refFontSizeProperty;

        protected Color m_refSelectedColor = Colors.White;
		protected bool m_refIsBound = false;
		/// <summary>
		/// True whenever the text editor has any binding state other than eNone; kept current by
		/// OnEditor_BindingStateChanged.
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

		public Color SelectedColor
		{
			get
			{
				return m_refSelectedColor;
			}
			// Notifies only on a real change; the FontColor property is written unless the change
			// comes from a selection update.
			set
			{
				Color refTemp = m_refSelectedColor;
				if (m_refSelectedColor != value)
				{
					m_refSelectedColor = value;
					if (!m_refIgnoreLocalChange)
						OnSelectedColorChanged(refTemp, m_refSelectedColor);

					NotifyPropertyChanged("SelectedColor");
				}
			}
		}

		protected void OnSelectedColorChanged(Color oldValue, Color newValue)
		{
			if (m_refFontColorTextProperty != null)
				m_refFontColorTextProperty.CurrentValue = newValue;
		}

		public List<IFWFontInfo> AvailableFonts
		{
			get
			{
				return IFWFontHelper.AvailableFonts; ;
			}
		}

		protected IFWFontInfo m_refSelectedFont;
		/// <summary>
		/// A new font is stored only when ValidateSelectedFontChange accepts it. It is then
		/// propagated to the typeface before listeners are notified, so handlers already see the
		/// adjusted typeface.
		/// </summary>
		public IFWFontInfo SelectedFont
		{
			get
			{
				return m_refSelectedFont;
			}
			set
			{
				IFWFontInfo refOldValue = m_refSelectedFont;

				if (ValidateSelectedFontChange(refOldValue, value))
				{
					m_refSelectedFont = value;
					HandleSelectedFontChanged(refOldValue, m_refSelectedFont);

					NotifyPropertyChanged("SelectedFont");
					RaiseSelectedFontChanged(refOldValue, m_refSelectedFont);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWFontInfo> SelectedFontChanged;
		/// <summary>
		/// Copying the null check and invoking covers the case where no listener is attached.
		/// </summary>
		protected void RaiseSelectedFontChanged(IFWFontInfo refOldValue, IFWFontInfo refNewValue)
		{
			if (SelectedFontChanged != null)
				SelectedFontChanged(this, new IFWPropertyChangedEventArgs<IFWFontInfo>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Rejects only a reference to the same font; unlike the typeface check, null is accepted.
		/// </summary>
		protected virtual bool ValidateSelectedFontChange(IFWFontInfo refOldValue, IFWFontInfo refRequestedValue)
		{
			return !(refOldValue == refRequestedValue);
		}

		/// <summary>
		/// Ignored during selection updates so a reported font does not overwrite the reported
		/// typeface. The typeface is swapped only when one exists and belongs to another font. When
		/// SelectedTypeface sets this property to its own Font, the check finds them equal and
		/// stops, which avoids a loop.
		/// </summary>
		protected virtual void HandleSelectedFontChanged(IFWFontInfo refOldValue, IFWFontInfo refNewValue)
		{
			if (m_refIgnoreLocalChange)
				return;

			if ((refNewValue != null) && (SelectedTypeface != null) && (SelectedTypeface.Font != refNewValue))
				SelectedTypeface = refNewValue.GetDefaultTypeface();
		}

		protected IFWTypeface m_refSelectedTypeface;
		/// <summary>
		/// Setting a typeface also sets SelectedFont to its font. For example, picking the bold
		/// face of font A while font B is selected stores the face, writes it to the Font property,
		/// and sets SelectedFont to A. HandleSelectedFontChanged then sees that the face already
		/// belongs to A and leaves it alone.
		/// </summary>
		public IFWTypeface SelectedTypeface
		{
			get
			{
				return m_refSelectedTypeface;
			}
			set
			{
				IFWTypeface refOldValue = m_refSelectedTypeface;

				if (ValidateSelectedTypefaceChange(refOldValue, value))
				{
					m_refSelectedTypeface = value;
					HandleSelectedTypefaceChanged(refOldValue, m_refSelectedTypeface);

					NotifyPropertyChanged("SelectedTypeface");
					RaiseSelectedTypefaceChanged(refOldValue, m_refSelectedTypeface);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWTypeface> SelectedTypefaceChanged;
		protected void RaiseSelectedTypefaceChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
		{
			if (SelectedTypefaceChanged != null)
				SelectedTypefaceChanged(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Null is refused, so a selection state without a typeface keeps the previous one.
		/// </summary>
		protected virtual bool ValidateSelectedTypefaceChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
		{
			return ((refOldValue != refRequestedValue) && (refRequestedValue != null));
		}

		protected virtual void HandleSelectedTypefaceChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
		{
			if (refNewValue != null)
			{
				// The design property is written before SelectedFont changes, so the Font property
				// gets the exact face rather than a default one.
				if (m_refFontTextProperty != null && !m_refIgnoreLocalChange)
					m_refFontTextProperty.CurrentValue = refNewValue;

				SelectedFont = refNewValue.Font;
			}
		}

		/// <summary>
		/// Starting size used until a selection state or the user supplies one.
		/// </summary>
		private double m_refSelectedFontSize = 38;
		public double SelectedFontSize
		{
			get
			{
				return m_refSelectedFontSize;
			}
			// There is no equality check, so every assignment notifies and, outside selection
			// updates, writes back. Values below 1 are clamped: setting 0.5 or -3 stores 1.
			set
			{
				m_refSelectedFontSize = value;
				if (m_refSelectedFontSize < 1)
					m_refSelectedFontSize = 1;

				if (!m_refIgnoreLocalChange && m_refFontSizeProperty != null)
				{
					m_refFontSizeProperty.CurrentValue = m_refSelectedFontSize;
				}

				NotifyPropertyChanged("SelectedFontSize");
			}
		}

		protected bool m_refIsBold = false;
		/// <summary>
		/// The formatting flags below only mirror the current selection; setting them does not
		/// touch any design property.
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
		protected bool m_refIsItalic = false;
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
		protected bool m_refIsUnderline = false;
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
		protected bool m_refIsAlignLeft = false;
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
		protected bool m_refIsAlignRight = false;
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
		protected bool m_refIsAlignCenter = false;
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
		protected bool m_refIsAlignJustify = false;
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
		protected bool m_refIsBullets = false;
		public bool IsBullets
		{
			get
			{
				return m_refIsBullets;
			}
			set
			{
				if (m_refIsBullets != value)
				{
					m_refIsBullets = value;
					NotifyPropertyChanged("IsBullets");
				}
			}
		}
		protected bool m_refIsNumbering = false;
		public bool IsNumbering
		{
			get
			{
				return m_refIsNumbering;
			}
			set
			{
				if (m_refIsNumbering != value)
				{
					m_refIsNumbering = value;
					NotifyPropertyChanged("IsNumbering");
				}
			}
		}
		protected bool m_refIsSubScript = false;
		public bool IsSubScript
		{
			get
			{
				return m_refIsSubScript;
			}
			set
			{
				if (m_refIsSubScript != value)
				{
					m_refIsSubScript = value;
					NotifyPropertyChanged("IsSubScript");
				}
			}
		}
		protected bool m_refIsSuperScript = false;
		public bool IsSuperScript
		{
			get
			{
				return m_refIsSuperScript;
			}
			set
			{
				if (m_refIsSuperScript != value)
				{
					m_refIsSuperScript = value;
					NotifyPropertyChanged("IsSuperScript");
				}
			}
		}

		protected IIFWServicesLocator m_refServicesLocator = null;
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

		protected PropertyEditor m_refEditor = null;
		public PropertyEditor Editor
		{
			get
			{
				return m_refEditor;
			}
			set
			{
				if (m_refEditor != value)
				{
					m_refEditor = value;
					NotifyPropertyChanged("Editor");
				}
			}
		}
		#endregion

		#region Command ToggleBoldCommand
		protected IFWDelegateCommand m_cmdToggleBoldCommand = null;
		public virtual IFWDelegateCommand ToggleBoldCommand
		{
			get
			{
				return m_cmdToggleBoldCommand;
			}
		}

		/// <summary>
		/// Writes the inverse of the displayed flag into the Bold property; IsBold itself changes
		/// only when the resulting selection state comes back.
		/// </summary>
		protected void ExecuteToggleBoldCommand
		(
			object objArguments
		)
		{
			m_refBoldTextProperty.CurrentValue = !IsBold;
		}
		#endregion

		#region Command ToggleItalicCommand
		protected IFWDelegateCommand m_cmdToggleItalicCommand = null;
		public virtual IFWDelegateCommand ToggleItalicCommand
		{
			get
			{
				return m_cmdToggleItalicCommand;
			}
		}

		protected void ExecuteToggleItalicCommand
		(
			object objArguments
		)
		{
			m_refItalicTextProperty.CurrentValue = !IsItalic;
		}
		#endregion

		#region Command ToggleUnderlineCommand
		protected IFWDelegateCommand m_cmdToggleUnderlineCommand = null;
		public virtual IFWDelegateCommand ToggleUnderlineCommand
		{
			get
			{
				return m_cmdToggleUnderlineCommand;
			}
		}

		protected void ExecuteToggleUnderlineCommand
		(
			object objArguments
		)
		{
			// The remaining toggles skip the write when the named property was not found by the
			// constructor.
			if (m_refUnderlineTextProperty != null) m_refUnderlineTextProperty.CurrentValue = !IsUnderline;
		}
		#endregion

		#region Command ToggleAlignCenterCommand
		protected IFWDelegateCommand m_cmdToggleAlignCenterCommand = null;
		public virtual IFWDelegateCommand ToggleAlignCenterCommand
		{
			get
			{
				return m_cmdToggleAlignCenterCommand;
			}
		}

		protected void ExecuteToggleAlignCenterCommand
		(
			object objArguments
		)
		{
			if (m_refIsAlignCenterTextProperty != null) m_refIsAlignCenterTextProperty.CurrentValue = !IsAlignCenter;
		}
		#endregion

		#region Command ToggleAlignLeftCommand
		protected IFWDelegateCommand m_cmdToggleAlignLeftCommand = null;
		public virtual IFWDelegateCommand ToggleAlignLeftCommand
		{
			get
			{
				return m_cmdToggleAlignLeftCommand;
			}
		}

		protected void ExecuteToggleAlignLeftCommand
		(
			object objArguments
		)
		{
			if (m_refIsAlignLeftTextProperty != null) m_refIsAlignLeftTextProperty.CurrentValue = !IsAlignLeft;
		}
		#endregion

		#region Command ToggleAlignRightCommand
		protected IFWDelegateCommand m_cmdToggleAlignRightCommand = null;
		public virtual IFWDelegateCommand ToggleAlignRightCommand
		{
			get
			{
				return m_cmdToggleAlignRightCommand;
			}
		}

		protected void ExecuteToggleAlignRightCommand
		(
			object objArguments
		)
		{
			if (m_refIsAlignRightTextProperty != null) m_refIsAlignRightTextProperty.CurrentValue = !IsAlignRight;
		}
		#endregion

		#region Command ToggleAlignJustifyCommand
		protected IFWDelegateCommand m_cmdToggleAlignJustifyCommand = null;
		public virtual IFWDelegateCommand ToggleAlignJustifyCommand
		{
			get
			{
				return m_cmdToggleAlignJustifyCommand;
			}
		}

		protected void ExecuteToggleAlignJustifyCommand
		(
			object objArguments
		)
		{
			if (m_refIsAlignJustifyTextProperty != null) m_refIsAlignJustifyTextProperty.CurrentValue = !IsAlignJustify;
		}
		#endregion

		#region Command ToggleSuperscriptCommand
		protected IFWDelegateCommand m_cmdToggleSuperscriptCommand = null;
		public virtual IFWDelegateCommand ToggleSuperscriptCommand
		{
			get
			{
				return m_cmdToggleSuperscriptCommand;
			}
		}

		protected void ExecuteToggleSuperscriptCommand
		(
			object objArguments
		)
		{
			if (m_refIsSuperScriptTextProperty != null) m_refIsSuperScriptTextProperty.CurrentValue = !IsSuperScript;
		}
		#endregion

		#region Command ToggleSubscriptCommand
		protected IFWDelegateCommand m_cmdToggleSubscriptCommand = null;
		public virtual IFWDelegateCommand ToggleSubscriptCommand
		{
			get
			{
				return m_cmdToggleSubscriptCommand;
			}
		}

		protected void ExecuteToggleSubscriptCommand
		(
			object objArguments
		)
		{
			if (m_refIsSubScriptTextProperty != null) m_refIsSubScriptTextProperty.CurrentValue = !IsSubScript;
		}
		#endregion

		#region Command ToggleNumberingCommand
		protected IFWDelegateCommand m_cmdToggleNumberingCommand = null;
		public virtual IFWDelegateCommand ToggleNumberingCommand
		{
			get
			{
				return m_cmdToggleNumberingCommand;
			}
		}

		protected void ExecuteToggleNumberingCommand
		(
			object objArguments
		)
		{
			if (m_refIsNumberingTextProperty != null) m_refIsNumberingTextProperty.CurrentValue = !IsNumbering;
		}
		#endregion

        #region Command IncreaseIndentationCommand
        protected IFWDelegateCommand m_cmdIncreaseIndentationCommand = null;
        public virtual IFWDelegateCommand IncreaseIndentationCommand
        {
            get
            {
                return m_cmdIncreaseIndentationCommand;
            }
        }

        protected void ExecuteIncreaseIndentationCommand
        (
            object objArguments
        )
        {
            // Indentation is applied directly to the asset view rather than through a design
            // property; while the asset view reference is null the command does nothing.
            if (m_refIFWAssetViewVM != null) m_refIFWAssetViewVM.IncreaseIndentation();
        }
		#endregion

        #region Command DecreaseIndentationCommand
        protected IFWDelegateCommand m_cmdDecreaseIndentationCommand = null;
        public virtual IFWDelegateCommand DecreaseIndentationCommand
        {
            get
            {
                return m_cmdDecreaseIndentationCommand;
            }
        }

        protected void ExecuteDecreaseIndentationCommand
        (
            object objArguments
        )
        {
            if (m_refIFWAssetViewVM != null) m_refIFWAssetViewVM.DecreaseIndentation();
        }
        #endregion

        #region Command ToggleBulletsCommand
        protected IFWDelegateCommand m_cmdToggleBulletsCommand = null;
        public virtual IFWDelegateCommand ToggleBulletsCommand
        {
            get
            {
                return m_cmdToggleBulletsCommand;
            }
        }

        protected void ExecuteToggleBulletsCommand
        (
            object objArguments
        )
        {
            if (m_refIsBulletsTextProperty != null) m_refIsBulletsTextProperty.CurrentValue = !IsBullets;
        }
		#endregion

        /// <summary>
        /// The order matters: the text property must be found before GetFontList runs, because the
        /// font list is read from that property's HTML value.
        /// </summary>
        public RichTextEditorVM(IFWCompositeVM refIFWCompositeVM, PropertiesViewVM refPropertiesViewVM)
        {
            // The composite view model must be non-null, since its locator is read first.
            ServicesLocator = refIFWCompositeVM.ServicesLocator;

            m_refTextProperty = refPropertiesViewVM.Editors.Where(x => x.Definition.Name == DesignRichTextPropertyDefinitionVM.PROPERTY_NAME).FirstOrDefault();
            if (m_refTextProperty != null)
            {
                // The initial binding state is copied once, and later changes arrive through the
                // BindingStateChanged subscription.
                IsBound = m_refTextProperty.Editor.BindingState == ValueEditorBindingStates.eNone ? false : true;
                m_refTextProperty.Editor.BindingStateChanged += OnEditor_BindingStateChanged;
                Editor = m_refTextProperty.Editor as PropertyEditor;
                
            }
            
            // GetProperty is called once per formatting property name, and each result is cached
            // for the commands and setters.
            m_refBoldTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("Bold");
            m_refItalicTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("Italic");
            m_refUnderlineTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("Underline");
            m_refIsAlignCenterTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("IsAlignCenter");
            m_refIsAlignJustifyTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("IsAlignJustify");
            m_refIsAlignLeftTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("IsAlignLeft");
            m_refIsAlignRightTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("IsAlignRight");
            m_refIsNumberingTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("IsNumbering");
            m_refIsBulletsTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("IsBullets");
            m_refIsSubScriptTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("IsSubScript");
            m_refIsSuperScriptTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("IsSuperScript");
            m_refFontTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("Font");
            m_refFontColorTextProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("FontColor");
            m_refFontSizeProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("FontSize");
            m_refSelectionProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("Selection");

            // Selection changes from the design side drive UpdateSelectionState through
            // DesignNamedValue_ValueChanged.
            if (m_refSelectionProperty != null)
                m_refSelectionProperty.CurrentValueChanged += DesignNamedValue_ValueChanged;
			
            m_refFontFamiliesListProperty = refPropertiesViewVM.PropertiesProvider.GetProperty("FontFamiliesList");
			// The found font families are joined with commas into one string; when no families are
			// found, the join has no entries.
			if (m_refFontFamiliesListProperty != null)
				m_refFontFamiliesListProperty.CurrentValue = string.Join(",", GetFontList());
			
            // Every command is built without a can-execute delegate here, and each one forwards
            // its argument-less action to the matching Execute method.
            m_cmdToggleBoldCommand = new IFWDelegateCommand(ExecuteToggleBoldCommand);
            m_cmdToggleItalicCommand = new IFWDelegateCommand(ExecuteToggleItalicCommand);
            m_cmdToggleUnderlineCommand = new IFWDelegateCommand(ExecuteToggleUnderlineCommand);
            m_cmdToggleSubscriptCommand = new IFWDelegateCommand(ExecuteToggleSubscriptCommand);
            m_cmdToggleSuperscriptCommand = new IFWDelegateCommand(ExecuteToggleSuperscriptCommand);
            m_cmdToggleAlignJustifyCommand = new IFWDelegateCommand(ExecuteToggleAlignJustifyCommand);
            m_cmdToggleAlignCenterCommand = new IFWDelegateCommand(ExecuteToggleAlignCenterCommand);
            m_cmdToggleAlignLeftCommand = new IFWDelegateCommand(ExecuteToggleAlignLeftCommand);
            m_cmdToggleAlignRightCommand = new IFWDelegateCommand(ExecuteToggleAlignRightCommand);
            m_cmdToggleBulletsCommand = new IFWDelegateCommand(ExecuteToggleBulletsCommand);
            m_cmdToggleNumberingCommand = new IFWDelegateCommand(ExecuteToggleNumberingCommand);
		    m_cmdDecreaseIndentationCommand = new IFWDelegateCommand(ExecuteDecreaseIndentationCommand);
            m_cmdIncreaseIndentationCommand = new IFWDelegateCommand(ExecuteIncreaseIndentationCommand);

		}
		
		/// <summary>
		/// A non-null value is cast directly to SelectionState, so any other type throws
		/// InvalidCastException; null values are ignored.
		/// </summary>
		private void DesignNamedValue_ValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
		{
			if (args.NewValue != null)
			{
                AssetViews.SelectionState refSelectionState = (AssetViews.SelectionState)args.NewValue;
				UpdateSelectionState(refSelectionState);
			}
				
		}
        
        /// <summary>
        /// Only an explicit design value updates IsBold, and its ExplicitValue is unboxed as bool,
        /// so any other content throws.
        /// </summary>
        private void OnBoldDesignNamedValue_ValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (args.NewValue != null && args.NewValue is DesignExplicityValueVM)
            {
                DesignExplicityValueVM refNewValue = args.NewValue as DesignExplicityValueVM;
                IsBold = (bool)refNewValue.ExplicitValue;
            }
        }

        private void OnSelectionEditionValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
        }
        
		/// <summary>
		/// Any state other than eNone counts as bound.
		/// </summary>
		private void OnEditor_BindingStateChanged(object sender, IFWPropertyChangedEventArgs<ValueEditorBindingStates> args)
		{
			IsBound = args.NewValue == ValueEditorBindingStates.eNone ? false : true;
		}
		
		/// <summary>
		/// Same path as DesignNamedValue_ValueChanged, but typed for the asset view's
		/// SelectionStateChanged event, which Dispose detaches.
		/// </summary>
		private void OnSelectionStateChanged(object sender, IFWPropertyChangedEventArgs<AssetViews.SelectionState> args)
        {
            if (args.NewValue != null)
            {
                AssetViews.SelectionState refSelectionState = args.NewValue;
                UpdateSelectionState(refSelectionState);
            }
        }
        
        /// <summary>
        /// The boolean flags are assigned first, outside the ignore window, because their setters
        /// never write back. Typeface, size and colour are set inside the window so the design
        /// properties are not rewritten with values that were just read from them.
        /// </summary>
        protected void UpdateSelectionState(AssetViews.SelectionState newValue)
        {
            if (newValue != null)
			{
				IsBold = newValue.Bold;
				IsItalic = newValue.Italic;
				IsUnderline = newValue.Underline;
				IsAlignCenter = newValue.AlignCenter;
				IsAlignJustify = newValue.AlignJustify;
				IsAlignLeft = newValue.AlignLeft;
				IsAlignRight = newValue.AlignRight;
				IsNumbering = newValue.Numbering;
				IsBullets = newValue.Bullets;
				IsSubScript = newValue.SubScript;
				IsSuperScript = newValue.SuperScript;
				m_refIgnoreLocalChange = true;
				SelectedTypeface = newValue.Typeface;
				SelectedFontSize = newValue.FontSize;
				SelectedColor = newValue.Color;				
				m_refIgnoreLocalChange = false;
			}
        }
		
		/// <summary>
		/// Collects the distinct font families used in the rich text value. It returns an empty
		/// list when the value is missing or not explicit, and when conversion or parsing fails.
		/// </summary>
		private List<Media.FontFamily> GetFontList()
		{
            List<Media.FontFamily> refResult = new List<Media.FontFamily>();
			
			// Each link in this chain is checked before the next is dereferenced, so a missing
			// editor, value or explicit content yields an empty result instead of an exception.
			if (m_refTextProperty != null && 
			    m_refTextProperty.Editor != null && 
			    m_refTextProperty.Editor.DesignNamedValue != null && 
			    m_refTextProperty.Editor.DesignNamedValue.Value is DesignExplicityValueVM && 
			    (m_refTextProperty.Editor.DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue != null)
			{
				// Any exception from conversion or traversal is swallowed, and the families
				// gathered so far are returned.
				try
			    {
			        //HTML To XAML
		            string refHtmlContent = (m_refTextProperty.Editor.DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue.ToString();
			        // The HTML is converted to XAML text so WPF can parse it into flow content;
			        // the false argument is passed as given to the converter.
			        string refXAMLContent = Parsers.Html.HtmlToXamlConverter.ConvertHtmlToXaml(refHtmlContent, false);
			        //XAML To Section
			        Documents.Section refFlowDocument = ParseXAML(refXAMLContent);
			        if (refFlowDocument != null)
			        {
			            Documents.TextPointer refCurrentTextPointer = refFlowDocument.ContentStart;
			            // Walks every context position from start to end; GetNextContextPosition
			            // returns null past the end, which the null test also handles.
			            while (refCurrentTextPointer != null && refCurrentTextPointer.CompareTo(refFlowDocument.ContentEnd) < 0)
			            {
			                // Fonts are gathered only at positions just before text, so paragraphs
			                // without text contribute nothing.
			                if (refCurrentTextPointer.GetPointerContext(Documents.LogicalDirection.Forward) == Documents.TextPointerContext.Text)
			                {
			                    if (refCurrentTextPointer.Paragraph != null)
			                    {
			                        // Contains uses FontFamily equality, so a family is added once
			                        // even though each text position in the same paragraph rescans
			                        // it.
			                        if (refCurrentTextPointer.Paragraph.FontFamily != null && !refResult.Contains(refCurrentTextPointer.Paragraph.FontFamily))
			                            refResult.Add(refCurrentTextPointer.Paragraph.FontFamily);
			                        
			                        if(refCurrentTextPointer.Paragraph.Inlines != null)
			                        {
			                            // Only the paragraph's direct inlines are examined, not
			                            // those nested inside them.
			                            foreach (Documents.Inline currentInLine in refCurrentTextPointer.Paragraph.Inlines)
                        				{
                    						if (currentInLine.FontFamily != null && !refResult.Contains(currentInLine.FontFamily))
                					            refResult.Add(currentInLine.FontFamily);
                        				}
			                        }
			                    }
			                }
			                refCurrentTextPointer = refCurrentTextPointer.GetNextContextPosition(Documents.LogicalDirection.Forward);
			            }
			        }
			    }
			    catch
			    {
			    }
			}
			return refResult;
		}
		
		/// <summary>
		/// Parses XAML text into a Section and returns null when the root is some other element or
		/// parsing fails. On failure it writes the exception message to the console.
		/// </summary>
		protected Documents.Section ParseXAML(string source)
        {
            // The string is encoded as UTF-8 so XamlReader reads it from a stream.
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                System.Windows.Markup.ParserContext context = new System.Windows.Markup.ParserContext();
                // The default and "x" prefixes are mapped to the WPF presentation and XAML
                // language namespaces, so markup without its own namespace declarations still
                // resolves.
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

                try
                {
                    Object result = System.Windows.Markup.XamlReader.Load(ms, context);
                    if (result is Documents.Section)
                        return result as Documents.Section;
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Can't parse XAML. " + exception.Message);
                }
            }
            return null;
        }
		
		/// <summary>
		/// Clears the asset view's selection and detaches the selection handler before dropping the
		/// reference, so the view no longer calls back into this object. The locator is then
		/// cleared, which raises a change notification, before the base class disposes.
		/// </summary>
		public override void Dispose()
        {
            if (m_refIFWAssetViewVM != null)
            {
                m_refIFWAssetViewVM.UnSelect();
                m_refIFWAssetViewVM.SelectionStateChanged -= OnSelectionStateChanged;
                m_refIFWAssetViewVM = null;
            }
            this.ServicesLocator = null;
            base.Dispose();
        }
	}
}
