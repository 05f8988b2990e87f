using System.Windows;
using System.Windows.Controls;

using SellaNex.Composer.Common;

namespace SellaNex.Composer.View
{
    /// <summary>
    /// Content control that carries a NamedValueViewVM through PropertyViewVM; its look comes from
    /// the default style keyed on this type.
    /// </summary>
    public class CustomPropertyView : ContentControl
    {
        #region dp

        /// <summary>
        /// Never assigned in this class; the displayed view model lives in PropertyViewVM.
        /// </summary>
        protected NamedValueViewVM m_PropertyView = null;

        /// <summary>
        /// Identifies the <seealso cref="PropertyViewVM"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PropertyViewVMProperty =
            DependencyProperty.Register("PropertyViewVM",
                                        typeof(NamedValueViewVM),
                                        typeof(CustomPropertyView),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the PropertyViewVM property. This dependency property 
        /// indicates the view model of the displayed named value.
        /// </summary>
        public NamedValueViewVM PropertyViewVM
        {
            get { return (NamedValueViewVM)GetValue(PropertyViewVMProperty); }
            set { SetValue(PropertyViewVMProperty, value); }
        }

        #endregion

        #region ctor

        static CustomPropertyView()
        {
            // Without this override the control would use the ContentControl default style and
            // ignore a theme style written for CustomPropertyView.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomPropertyView), new FrameworkPropertyMetadata(typeof(CustomPropertyView)));
        }

        #endregion
    }
}
