using System;
using System.Windows;
using SellaNex.Assets.AssetViews;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Common;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Attributes;

namespace SellaNex.Assets.Activities.AssetViews
{
    /// <summary>
    /// This is the view model for a toggle-button trigger. Each editable property follows the same
    /// order: validate, store, derived recompute if any, NotifyPropertyChanged, then a typed change
    /// event carrying the old and new values.
    /// </summary>
    public class IFWAbstractToggleButtonTriggerViewVM : IFWAssetViewVM<IIFWToggleTriggerContract>
    {
        /// <summary>
        /// These bounds must stay equal to the Min and Max of the range attribute on FontSize. The
        /// composer constrains input with the attribute, but the setter enforces these constants.
        /// </summary>
        private const int c_nFONTSIZE_MINIMUM = 1;
        private const int c_nFONTSIZE_MAXIMUM = 1638;

        #region Text

        protected String m_strText = "";

        /// <summary>
        /// Get / set the text of the label
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName="Text", IsBrowsable=true, Category="Text")]
        public string Text
		{
            get
            {
			    return m_strText;
            }
		    set
		    {
				// The old value is captured before assignment so that TextChanged can report both
				// the old and the new value.
				var refOldValue = m_strText;
				// Equal strings cause no notification, so setting the same text repeatedly is a
				// no-op. A null value differs from the initial empty string and is stored.
				if (m_strText != value)
				{
					m_strText = value;
					NotifyPropertyChanged("Text");
					RaiseTextChanged(refOldValue, m_strText);
				}
            }
		}

        /// <summary>
        /// Invoked when the text of the label has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TextChanged;

        /// <summary>
        /// Notify the clients that Text changed
        /// </summary>
        protected void RaiseTextChanged(string refOldValue, string refNewValue)
        {
            // The delegate is copied to a local first, so that an unsubscribe on another thread
            // between the null check and the call cannot cause a null invocation. The other Raise
            // methods follow the same pattern.
            IFWPropertyChangedEventHandler<string> refEvent = TextChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Background color

        /// <summary>
        /// The default fill uses an alpha of 7F, so the fill is drawn half-transparent by default.
        /// </summary>
        protected IFWColor m_refBackgroundColor = new IFWColor("#7F000000");
        
	    /// <summary>
	    /// Get/Set the background color
	    /// </summary>
	    [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Style")]
	    public virtual IFWColor BackgroundColor
	    {
		    get
            {
			    return m_refBackgroundColor;
		    }
		    set
		    {
                var refOldValue = m_refBackgroundColor;
                // Unlike FontColor, this setter has no equality guard. Assigning a valid colour
                // equal to the current one still raises NotifyPropertyChanged and
                // BackgroundColorChanged.
                if (ValidateBackgroundColorChange(refOldValue, value))
                {
				    m_refBackgroundColor = value;
				    NotifyPropertyChanged("BackgroundColor");
				    RaiseBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                }
		    }
	    }
        /// <summary>
        /// Invoked when the background color changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;
        /// <summary>
        /// Notify the clients that the Background color changed
        /// </summary>
        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> refEvent = BackgroundColorChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Check if the requested value can be changed
        /// </summary>
        /// <param name="refOldValue">Current value</param>
        /// <param name="refRequestedValue">New value to validate</param>
        /// <returns>Flag indicating if this object can be changed</returns>
        protected virtual bool ValidateBackgroundColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return ValidateColorChange(refOldValue, refRequestedValue, "Background color");
        }

		#endregion

        #region Font size

        protected int m_refFontSize = 36;
	    /// <summary>
	    /// Get/Set the font size.
	    /// The property is limited to [1,1638] without specifying the unit.
	    /// </summary>
	    [IFWComposerRangeConstraint(Min = c_nFONTSIZE_MINIMUM, Max = c_nFONTSIZE_MAXIMUM, Precision = 1)]
	    [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Font size", IsBrowsable = true, Category = "Text")]
	    public int FontSize
	    {
		    get
            {
			    return m_refFontSize;
		    }
		    set
		    {
                var refOldValue = m_refFontSize;
                if (ValidateFontSizeChange(refOldValue, value))
                {
				    m_refFontSize = value;
					NotifyPropertyChanged("FontSize");
                    RaiseFontSizeChanged(refOldValue, m_refFontSize);
                }
		    }
	    }
        /// <summary>
        /// Invoked when the font size changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Int32> FontSizeChanged;
        /// <summary>
        /// Notify the clients that the Font size changed
        /// </summary>
        protected void RaiseFontSizeChanged(int refOldValue, int refNewValue)
        {
            IFWPropertyChangedEventHandler<Int32> refEvent = FontSizeChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<Int32>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Check if the requested value can be changed
        /// </summary>
        /// <param name="refOldValue">Current value</param>
        /// <param name="refRequestedValue">New value to validate</param>
        /// <returns>Flag indicating if this object can be changed</returns>
        protected virtual bool ValidateFontSizeChange(double refOldValue, double refRequestedValue)
        {
            // The parameters are double, so the int constants and the int FontSize widen without
            // loss. Both bounds are inclusive: 1 and 1638 pass, while 0 and 1639 are logged and
            // rejected.
            if (refRequestedValue < c_nFONTSIZE_MINIMUM || refRequestedValue > c_nFONTSIZE_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font size is not within the interval [" + c_nFONTSIZE_MINIMUM + "," + c_nFONTSIZE_MAXIMUM + "]", IFWLogPriority.Medium);
            }
            // When the check fails, the setter leaves the old size unchanged and raises no event.
            // The warning above is the only trace of the rejected value.
            return refRequestedValue >= c_nFONTSIZE_MINIMUM && refRequestedValue <= c_nFONTSIZE_MAXIMUM;
        }
        
        #endregion

        #region Font color
		
        protected IFWColor m_refFontColor = new IFWColor("#FFFFFFFF");

	    /// <summary>
	    /// Get/Set the color of the font.
	    /// </summary>
	    [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Font color", IsBrowsable = true, Category = "Text")]
	    public IFWColor FontColor
	    {
		    get
            {
			    return m_refFontColor;
		    }
		    set
		    {
                var refOldValue = m_refFontColor;
                // This guard skips validation and events when the same value is assigned again.
                // For reference types, the comparison depends on how IFWColor defines "!=".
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
        /// Invoked when the font color changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> FontColorChanged;
        /// <summary>
        /// Notify the clients that the Font color changed
        /// </summary>
        protected void RaiseFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> refEvent = FontColorChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Check if the requested value can be changed
        /// </summary>
        /// <param name="refOldValue">Current value</param>
        /// <param name="refRequestedValue">New value to validate</param>
        /// <returns>Flag indicating if this object can be changed</returns>
        protected virtual bool ValidateFontColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return ValidateColorChange(refOldValue, refRequestedValue, "Font color");
        }
        #endregion

        #region Font

        protected IFWTypeface m_refFont = IFWFontHelper.DefaultTypeface;

        /// <summary>
        /// Get/Set the font typeface
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the font of the label.", DisplayedName = "Font", Category="Text", IsBrowsable = true)]
        public IFWTypeface Font
        {
            get
            {
				return m_refFont;
            }
            set
            {
                var refOldValue = m_refFont;
                if (ValidateFontChange(refOldValue, value))
                {
                    m_refFont = value;
                    // The derived weight and style are recomputed before Font listeners are
                    // notified. A handler of FontChanged therefore already sees
                    // ResultingFontWeight and ResultingFontStyle that match the new typeface, and
                    // their own change events fire first.
                    HandleFontChanged(refOldValue, m_refFont);
					NotifyPropertyChanged("Font");
                    RaiseFontChanged(refOldValue, m_refFont);
                }
            }
        }

        /// <summary>
        /// Invoked when the font typeface changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWTypeface> FontChanged;

        /// <summary>
        /// Notify the clients that Font typeface changed
        /// </summary>
        protected void RaiseFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWTypeface> refEvent = FontChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Check if the requested value can be changed
        /// </summary>
        /// <param name="refOldValue">Current value</param>
        /// <param name="refRequestedValue">New value to validate</param>
        /// <returns>Flag indicating if you can change this object</returns>
        protected virtual bool ValidateFontChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
        {
            // Accepting any differing value, including null, is what makes the null checks in
            // ComputeFontStyle and ComputeFontWeight necessary.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler for the FontChanged event. It's called before the event FontChanged is raised
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            // Both values depend on the typeface, so both are recomputed. Each one raises its own
            // change notification only if its value actually differs.
            ComputeFontWeight();
            ComputeFontStyle();
        }

        /// <summary>
        /// Get the resulting font weight computed from the font weight property and the bold property
        /// </summary>
        public FontWeight ResultingFontWeight
        {
            get
            {
				return m_refResultingFontWeight;
            }
            // The setter is protected, so these values change only through ComputeFontWeight and
            // ComputeFontStyle, driven by Font, Bold and Italic.
            protected set
            {
                var refOldValue = m_refResultingFontWeight;
                if (ValidateResultingFontWeightChange(refOldValue, value))
                {
                    m_refResultingFontWeight = value;
                    HandleResultingFontWeightChanged(refOldValue, m_refResultingFontWeight);
					NotifyPropertyChanged("ResultingFontWeight");
                    RaiseResultingFontWeightChanged(refOldValue, m_refResultingFontWeight);
                }
            }
        }

        /// <summary>
        /// Invoked when the ResultingFontWeight changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<FontWeight> ResultingFontWeightChanged;
        /// <summary>
        /// Notify the clients that the ResultingFontWeight changed
        /// </summary>
        protected void RaiseResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
            IFWPropertyChangedEventHandler<FontWeight> refEvent = ResultingFontWeightChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<FontWeight>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Check if the requested value can be changed
        /// </summary>
        /// <param name="refOldValue">Current value</param>
        /// <param name="refRequestedValue">New value to validate</param>
        /// <returns>Flag indicating if you can change this object</returns>
        protected virtual bool ValidateResultingFontWeightChange(FontWeight refOldValue, FontWeight refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
        }
        /// <summary>
        /// Get the resulting font style. Computed from the Italic property and FontStyle of the font if defined
        /// </summary>
        public FontStyle ResultingFontStyle
        {
            get
            {
				return m_refResultingFontStyle;
            }
            protected set
            {
                var refOldValue = m_refResultingFontStyle;
                if (ValidateResultingFontStyleChange(refOldValue, value))
                {
                    m_refResultingFontStyle = value;
                    HandleResultingFontStyleChanged(refOldValue, m_refResultingFontStyle);
					NotifyPropertyChanged ("ResultingFontStyle");
                    RaiseResultingFontStyleChanged(refOldValue, m_refResultingFontStyle);
                }
            }
        }

        /// <summary>
        /// Invoked when the ResultingFontStyle changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<FontStyle> ResultingFontStyleChanged;
        /// <summary>
        /// Notify the clients that the ResultingFontStyle changed
        /// </summary>
        protected void RaiseResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
            IFWPropertyChangedEventHandler<FontStyle> refEvent = ResultingFontStyleChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<FontStyle>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Check if the requested value can be changed
        /// </summary>
        /// <param name="refOldValue">Current value</param>
        /// <param name="refRequestedValue">New value to validate</param>
        /// <returns>Flag indicating if you can change this object</returns>
        protected virtual bool ValidateResultingFontStyleChange(FontStyle refOldValue, FontStyle refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
        }

		/// <summary>
		/// These start at Normal and are not computed at construction. They are refreshed only when
		/// Font, Bold or Italic change, even though the default Font may carry its own weight or
		/// style.
		/// </summary>
		protected FontWeight m_refResultingFontWeight = FontWeights.Normal;
		protected FontStyle m_refResultingFontStyle = FontStyles.Normal;

        protected bool m_refBold = false;

        /// <summary>
        /// Get/Set the font weight bold
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Bold", Category="Text", IsBrowsable = true)]
        public bool Bold
        {
            get
            {
                return m_refBold;
            }
            set
            {
                var refOldValue = m_refBold;
                if (ValidateBoldChange(refOldValue, value))
                {
                    m_refBold = value;
                    // Bold feeds ResultingFontWeight. The weight is recomputed, and its events
                    // fire before the Bold notification, so observers of Bold see a consistent
                    // resulting weight.
                    HandleBoldChanged(refOldValue, m_refBold);
					NotifyPropertyChanged("Bold");
                    RaiseBoldChanged(refOldValue, m_refBold);
                }
            }
        }

        #region BoldChanged event
        /// <summary>
        /// Invoked when the bold property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> BoldChanged;

        /// <summary>
        /// Notify the clients that Bold changed
        /// </summary>
        protected void RaiseBoldChanged(Boolean refOldValue, Boolean refNewValue)
        {
            IFWPropertyChangedEventHandler<Boolean> refEvent = BoldChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Check if the requested value can be changed
        /// </summary>
        /// <param name="refRequestedValue">New value to validate</param>
        /// <returns>True if the change requested shall be done</returns>
        protected virtual bool ValidateBoldChange(Boolean refOldValue, Boolean refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler for the BoldChanged event. It's called before the event BoldChanged is raised
        /// </summary> 
        /// <param name="refNewValue">New value</param>
        /// <param name="refOldValue">Old value</param>
        protected virtual void HandleBoldChanged(Boolean refOldValue, Boolean refNewValue)
        {
            ComputeFontWeight();
        }
        #endregion //BoldChanged event

        protected bool m_refItalic = false;

        /// <summary>
        /// Get/Set the font style italic
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Italic", Category = "Text", IsBrowsable = true)]
        public bool Italic
        {
            get
            {
                return m_refItalic;
            }
            set
            {
                var refOldValue = m_refItalic;
                if (ValidateItalicChange(refOldValue, value))
                {
                    m_refItalic = value;
                    // Italic feeds ResultingFontStyle. The style is recomputed first, so
                    // ResultingFontStyleChanged fires before ItalicChanged.
                    HandleItalicChanged(refOldValue, m_refItalic);
					NotifyPropertyChanged("Italic");
                    RaiseItalicChanged(refOldValue, m_refItalic);
                }
            }
        }

        #region ItalicChanged event
        /// <summary>
        /// Invoked when the italic property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> ItalicChanged;

        /// <summary>
        /// Notify the clients that Italic changed
        /// </summary>
        protected void RaiseItalicChanged(Boolean refOldValue, Boolean refNewValue)
        {
            IFWPropertyChangedEventHandler<Boolean> refEvent = ItalicChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Check if the requested value can be changed
        /// </summary>
        /// <param name="refRequestedValue">New value to validate</param>
        /// <returns>True if the change requested shall be done</returns>
        protected virtual bool ValidateItalicChange(Boolean refOldValue, Boolean refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler for the ItalicChanged event. It's called before the event ItalicChanged is raised
        /// </summary> 
        /// <param name="refNewValue">New value</param>
        /// <param name="refOldValue">Old value</param>
        protected virtual void HandleItalicChanged(Boolean refOldValue, Boolean refNewValue)
        {
            ComputeFontStyle();
        }
        #endregion //ItalicChanged event

        protected bool m_refUnderline = false;

        /// <summary>
        /// Property defining the under line property of the text
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Under line", IsBrowsable = true, Category = "Text")]
        public bool Underline
        {
            get
            {
                return m_refUnderline;
            }
            set
            {
                var refOldValue = m_refUnderline;
                if (m_refUnderline != value)
                {
                    m_refUnderline = value;
                    NotifyPropertyChanged("Underline");
                    RaiseUnderlineChanged(refOldValue, m_refUnderline);
                }
            }
        }

        /// <summary>
        /// Invoked when the Underline changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> UnderlineChanged;

        /// <summary>
        /// Notify the clients that Underline changed
        /// </summary>
        protected void RaiseUnderlineChanged(Boolean refOldValue, Boolean refNewValue)
        {
            IFWPropertyChangedEventHandler<Boolean> refEvent = UnderlineChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

		protected bool m_refLineWrap = true;

        /// <summary>
        /// Property defining the line wrap attribute
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Line wrap", IsBrowsable = true, Category = "Text")]
        public bool LineWrap
        {
            get
            {
                return m_refLineWrap;
            }
            set
            {
                var refOldValue = m_refLineWrap;
                if (m_refLineWrap != value)
                {
                    m_refLineWrap = value;
                    NotifyPropertyChanged("LineWrap");
                    RaiseLineWrapChanged(refOldValue, m_refLineWrap);
                }
            }
        }

        /// <summary>
        /// Invoked when the LineWrap changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> LineWrapChanged;

        /// <summary>
        /// Notify the clients that LineWrap changed
        /// </summary>
        protected void RaiseLineWrapChanged(Boolean refOldValue, Boolean refNewValue)
        {
            IFWPropertyChangedEventHandler<Boolean> refEvent = LineWrapChanged;
            if (refEvent != null)
            {
                refEvent(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }
        
        #endregion //Font

		#region Text Horizontal Alignment

		protected IFWHorizontalAlignment m_refTextHorizontalAlignment = IFWHorizontalAlignment.Center;

		/// <summary>
		/// Property defining the text horizontal alignment
		/// </summary>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Horizontal alignment", IsBrowsable = true, Category = "Text")]
		public IFWHorizontalAlignment TextHorizontalAlignment
		{
			get
			{
				return m_refTextHorizontalAlignment;
			}
			set
			{
				var refOldValue = m_refTextHorizontalAlignment;
				if (m_refTextHorizontalAlignment != value)
				{
					m_refTextHorizontalAlignment = value;
					NotifyPropertyChanged("TextHorizontalAlignment");
					RaiseTextHorizontalAlignmentChanged(refOldValue, m_refTextHorizontalAlignment);
				}
			}
		}

		/// <summary>
		/// Invoked when the TextHorizontalAlignment changed
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWHorizontalAlignment> TextHorizontalAlignmentChanged;

		/// <summary>
		/// Notify the clients that TextHorizontalAlignment changed
		/// </summary>
		protected void RaiseTextHorizontalAlignmentChanged(IFWHorizontalAlignment refOldValue, IFWHorizontalAlignment refNewValue)
		{
			IFWPropertyChangedEventHandler<IFWHorizontalAlignment> refEvent = TextHorizontalAlignmentChanged;
			if (refEvent != null)
			{
				refEvent(this, new IFWPropertyChangedEventArgs<IFWHorizontalAlignment>(refOldValue, refNewValue));
			}
		}

		#endregion //Text Horizontal Alignment
	
		#region Text Vertical Alignment

		protected IFWVerticalAlignment m_refTextVerticalAlignment = IFWVerticalAlignment.Center;

		/// <summary>
		/// Property defining the Text VerticalAlignment of the text
		/// </summary>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Vertical alignment", IsBrowsable = true, Category = "Text")]
		public IFWVerticalAlignment TextVerticalAlignment
		{
			get
			{
				return m_refTextVerticalAlignment;
			}
			set
			{
				var refOldValue = m_refTextVerticalAlignment;
				if (m_refTextVerticalAlignment != value)
				{
					m_refTextVerticalAlignment = value;
					NotifyPropertyChanged("TextVerticalAlignment");
					RaiseTextVerticalAlignmentChanged(refOldValue, m_refTextVerticalAlignment);
				}
			}
		}

		/// <summary>
		/// Invoked when the TextVerticalAlignment changed
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWVerticalAlignment> TextVerticalAlignmentChanged;

		/// <summary>
		/// Notify the clients that TextVerticalAlignment changed
		/// </summary>
		protected void RaiseTextVerticalAlignmentChanged(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refNewValue)
		{
			IFWPropertyChangedEventHandler<IFWVerticalAlignment> refEvent = TextVerticalAlignmentChanged;
			if (refEvent != null)
			{
				refEvent(this, new IFWPropertyChangedEventArgs<IFWVerticalAlignment>(refOldValue, refNewValue));
			}
		}

		#endregion //Text Vertical Alignment

		#region TextMargin

		protected Int32 m_refTextMargin = 0;

		/// <summary>
		/// Property defining the text margin attribute
		/// </summary>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Margin", IsBrowsable = true, Category = "Text")]
		public int TextMargin
		{
			get
			{
				return m_refTextMargin;
			}
			set
			{
				var refOldValue = m_refTextMargin;
				// There is no range check, so negative margins are stored and broadcast like any
				// other value.
				if (m_refTextMargin != value)
				{
					m_refTextMargin = value;
					NotifyPropertyChanged("TextMargin");
					RaiseTextMarginChanged(refOldValue, m_refTextMargin);
				}
			}
		}
		/// <summary>
		/// Invoked when the Margin changed
		/// </summary>
		public event IFWPropertyChangedEventHandler<System.Int32> TextMarginChanged;

		/// <summary>
		/// Notify the clients that Margin changed
		/// </summary>
		protected void RaiseTextMarginChanged(Int32 refOldValue, Int32 refNewValue)
		{
			IFWPropertyChangedEventHandler<System.Int32> refEvent = TextMarginChanged;
			if (refEvent != null)
			{
				refEvent(this, new IFWPropertyChangedEventArgs<System.Int32>(refOldValue, refNewValue));
			}
		}

		#endregion //TextMargin

        // Create a new instance of the class IFWTreeEvent.
        public static IFWTreeEvent ReleasedTreeEvent = new IFWTreeEvent("Released", IFWRoutingMode.Direct);
        /// <summary>
        /// Raised when the button is released.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the button is released.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Toggle Button", SubCategory = " ", Family = " ", DisplayedName = "Is released", Description = "Raised when the button is released.", IsBrowsable = false)]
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
        /// Raise the event Released
        /// </summary>
        public void RaiseReleased()
        {
            // The event is raised only when this method is called. This class never calls it
            // itself, so the press/release state comes from whoever drives the button.
            RaiseEvent(new IFWTreeEventArgs(ReleasedTreeEvent, this));
        }



        // Create a new instance of the class IFWTreeEvent.
        public static IFWTreeEvent PressedTreeEvent = new IFWTreeEvent("Pressed", IFWRoutingMode.Direct);
        /// <summary>
        /// Raised when the button is pressed.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the button is pressed.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Toggle Button", SubCategory = " ", Family = " ", DisplayedName = "Is pressed", Description = "Raised when the button is pressed.", IsBrowsable = false)]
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
        /// Raise the event Pressed
        /// </summary>
        public void RaisePressed()
        {
            RaiseEvent(new IFWTreeEventArgs(PressedTreeEvent, this));
        }


		#region Event: Tapped

		/// <summary>
        /// Raised when item is tapped
		/// </summary>
		[IFWViewModelInterfaceEvent(Description = "Raised when item is tapped")]
        [IFWComposer(Category = "Touch and Gestures", SubCategory = " ", Family = " ", DisplayedName = "Is tapped", Description = "Raised when item is tapped", IsBrowsable = false)]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		public override event IFWTappedTreeEventHandler Tapped
		{
			add
			{
				// The handlers are stored under the base class's TappedTreeEvent. Overriding the
				// event only changes the attributes exposed to the composer, not where the
				// handlers live.
				AddTreeEventHandler(IFWAbstractViewVM.TappedTreeEvent, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWAbstractViewVM.TappedTreeEvent, value);
			}
		}
		#endregion

		#region Event: DoubleTapped

		/// <summary>
		/// Raised when item is double tapped
		/// </summary>
		[IFWViewModelInterfaceEvent(Description = "Raised when item is double-tapped")]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Touch and Gestures", SubCategory = " ", Family = " ", DisplayedName = "Is double tapped", Description = "Raised when item is double tapped", IsBrowsable = false)]
        public override event IFWTappedTreeEventHandler DoubleTapped
		{
			add
			{
				AddTreeEventHandler(IFWAbstractViewVM.DoubleTappedTreeEvent, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWAbstractViewVM.DoubleTappedTreeEvent, value);
			}
		}
		#endregion
        
        #region Event: SnapshotTaken
        /// <summary>
        /// Raised when a snapshot is taken
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "a snapshot is taken")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		[IFWComposer(Category = "Snapshot", DisplayedName = "Snapshot is taken", Description = "Raised when a snapshot is taken", IsBrowsable = false)]
		public override event IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            add
            {
                // The event key is the SNAPSHOT_TAKEN constant of the args type, so a raiser must
                // use that same key for these handlers to run.
                AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
        }
        #endregion
        
        #region Private methods

        /// <summary>
        /// Check if the color change is allowed
        /// </summary>
        /// <param name="refOldValue">current color</param>
        /// <param name="refRequestedValue">New color</param>
        /// <param name="strPropertyName">Name of the property (for logging purpose)</param>
        /// <returns>Flag indicating if the color change is allowed</returns>
        protected bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue, string strPropertyName)
        {
            // A null colour is rejected silently, with no log entry. The property then keeps its
            // previous colour.
            if (null == refRequestedValue)
            {
                return false;
            }
            // The colour is validated through its string form, so IFWColor.ToString must produce
            // text that ColorRegex accepts for every valid colour. Rejected values are logged with
            // the property name and are not stored.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, strPropertyName + " is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Medium);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compute the resulting font style according to the Italic property
        /// </summary>
        protected void ComputeFontStyle()
        {
            // Font may be null, because the Font setter's validator checks only inequality, so a
            // null typeface is accepted. Normal is then used as the base style, and Italic alone
            // decides the result.
            FontStyle refBaseFontStyle = Font != null ? Font.Style : FontStyles.Normal;
            ResultingFontStyle = IFWFontHelper.ComputeFontStyle(refBaseFontStyle, Italic);
        }

        /// <summary>
        /// Compute the resulting font weight according to the Bold property
        /// </summary>
        protected void ComputeFontWeight()
        {
            // As with the style, a null Font falls back to a Normal base weight, so that Bold can
            // still be applied without dereferencing null.
            var refBaseFontWeight = Font != null ? Font.Weight : FontWeights.Normal;
            ResultingFontWeight = IFWFontHelper.ComputeFontWeight(refBaseFontWeight, Bold);
        }

        #endregion        
    }
}
