using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.PlugIns.Styles
{
    /// <summary>
    /// Resource entry describing one style; it carries metadata and the ControlTemplate the plug-in
    /// indexes.
    /// </summary>
    public class IFWStyleDefinition : DependencyObject
    {
        #region Properties
        /// <summary>
		/// StyleName DependencyProperty
		/// </summary>
		public static readonly DependencyProperty StyleNameProperty = DependencyProperty.Register(
			"StyleName",
			typeof(string),
			typeof(IFWStyleDefinition),
			new FrameworkPropertyMetadata(""/* default value */
														, OnStyleNameChanged /* property changed callback */
			));

		/// <summary>
		/// Gets or sets the StyleName property. This dependency property 
		/// indicates the name of the style.
		/// </summary>
		public string StyleName
		{
			get { return (string)GetValue(StyleNameProperty); }
			set { SetValue(StyleNameProperty, value); }
		}
		private static void OnStyleNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWStyleDefinition target = (IFWStyleDefinition)d;
			string oldStyleName = (string)e.OldValue;
			string newStyleName = target.StyleName;
			target.OnStyleNameChanged(oldStyleName, newStyleName);
		}
		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the StyleName property.
		/// </summary>
		protected virtual void OnStyleNameChanged(string oldStyleName, string newStyleName)
		{
			// Copies the name into the displayed name only while no displayed name is set, so an
			// explicit displayed name is never overwritten.
			if(!string.IsNullOrEmpty(newStyleName) && string.IsNullOrEmpty(StyleDisplayedName))
			{
				StyleDisplayedName = newStyleName;
			}
		}

		/// <summary>
		/// StyleDescription DependencyProperty
		/// </summary>
		public static readonly DependencyProperty StyleDescriptionProperty = DependencyProperty.Register(
			"StyleDescription",
			typeof(string),
			typeof(IFWStyleDefinition),
			new FrameworkPropertyMetadata("" /* default value */
			));

		/// <summary>
		/// Gets or sets the StyleDescription property. This dependency property 
		/// indicates the description of the style.
		/// </summary>
		public string StyleDescription
		{
			get { return (string)GetValue(StyleDescriptionProperty); }
			set { SetValue(StyleDescriptionProperty, value); }
		}

		/// <summary>
		/// StyleDisplayedName DependencyProperty
		/// </summary>
		public static readonly DependencyProperty StyleDisplayedNameProperty = DependencyProperty.Register(
			"StyleDisplayedName",
			typeof(string),
			typeof(IFWStyleDefinition),
			new FrameworkPropertyMetadata(""/* default value */
                    , OnStyleDisplayedNameChanged /* property changed callback */
					, CoerceStyleDisplayedName /* coerce value callback */
			));

		/// <summary>
		/// Gets or sets the StyleDisplayedName property. This dependency property 
		/// indicates the name displayed in the visual tree for this style.
		/// </summary>
		public string StyleDisplayedName
		{
			get { return (string)GetValue(StyleDisplayedNameProperty); }
			set { SetValue(StyleDisplayedNameProperty, value); }
		}
		private static void OnStyleDisplayedNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWStyleDefinition target = (IFWStyleDefinition)d;
			string oldStyleDisplayedName = (string)e.OldValue;
			string newStyleDisplayedName = target.StyleDisplayedName;
			target.OnStyleDisplayedNameChanged(oldStyleDisplayedName, newStyleDisplayedName);
		}
		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the StyleDisplayedName property.
		/// </summary>
		protected virtual void OnStyleDisplayedNameChanged(string oldStyleDisplayedName, string newStyleDisplayedName)
		{
		}
		/// <summary>
		/// An empty or null displayed name falls back to StyleName, so the displayed name is empty
		/// only when StyleName is too.
		/// </summary>
		private static object CoerceStyleDisplayedName(DependencyObject d, object value)
		{
			IFWStyleDefinition styleDefinition = (IFWStyleDefinition)d;
			string strValue = (string)value;

			// Example: StyleName "Dark", displayed name set to "" gives "Dark".
			return string.IsNullOrEmpty(strValue) ? styleDefinition.StyleName : strValue;
		}

		/// <summary>
		/// StyleCategory DependencyProperty
		/// </summary>
		public static readonly DependencyProperty StyleCategoryProperty = DependencyProperty.Register(
			"StyleCategory",
			typeof(string),
			typeof(IFWStyleDefinition),
			new FrameworkPropertyMetadata(""/* default value */
			));
		/// <summary>
		/// Gets or sets the StyleCategory property. This dependency property 
		/// indicates the category of the style.
		/// </summary>
		public string StyleCategory
		{
			get { return (string)GetValue(StyleCategoryProperty); }
			set { SetValue(StyleCategoryProperty, value); }
		}

		/// <summary>
		/// StyleIsBrowsable DependencyProperty
		/// </summary>
		public static readonly DependencyProperty StyleIsBrowsableProperty = DependencyProperty.Register(
			"StyleIsBrowsable",
			typeof(bool),
			typeof(IFWStyleDefinition),
			new FrameworkPropertyMetadata(true /* default value */
			));

		/// <summary>
		/// Gets or sets the StyleIsBrowsable property.  This dependency property 
		/// indicates if the style is browsable.
		/// </summary>
		public bool StyleIsBrowsable
		{
			get { return (bool)GetValue(StyleIsBrowsableProperty); }
			set { SetValue(StyleIsBrowsableProperty, value); }
		}


		///<summary>
		/// Template DependencyProperty
		///</summary>
		public static readonly DependencyProperty TemplateProperty =
			DependencyProperty.Register("Template",
			typeof(ControlTemplate),
			typeof(IFWStyleDefinition),
			new FrameworkPropertyMetadata((ControlTemplate)null));

		/// <summary>
		/// Gets or sets the Template property.  This dependency property 
		/// indicates the template associated with the style.
		/// </summary>
		[Category("IFWStyleDefinition Properties"), Description("Gets or sets the Template property. This dependency property indicates the template associated with the style.")]
		public ControlTemplate Template
		{
			get { return (ControlTemplate)GetValue(TemplateProperty); }
			set { SetValue(TemplateProperty, value); }
		}
        #endregion
    }
}
