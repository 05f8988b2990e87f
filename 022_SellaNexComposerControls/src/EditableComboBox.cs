/*
 * A ComboBox whose free-text editing is switched by AllowCustomValue. That one flag sets
 * IsEditable and makes the template's PART_EditZone border accept or ignore mouse hits.
 * OnApplyTemplate reapplies the flag to the border, because the flag can be set before the
 * template exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.Controls
{
    [TemplatePart(Name = "PART_EditZone", Type = typeof(Border))]
    public class EditableComboBox : ComboBox
    {
        #region Private fields

        private Border m_refEditZone;
        private TextBox m_refTextBox;

        #endregion

        #region AllowCustomValue

        public bool AllowCustomValue
        {
            get { return (bool)this.GetValue(AllowCustomValueProperty); }
            set { this.SetValue(AllowCustomValueProperty, value); }
        }

        /// <summary>
        /// Defaults to false, the type default, since the metadata supplies only a callback. The
        /// link runs one way: setting IsEditable directly does not update this property.
        /// </summary>
        public static readonly DependencyProperty AllowCustomValueProperty = DependencyProperty.Register(
                "AllowCustomValue", typeof(bool), typeof(EditableComboBox),
                new UIPropertyMetadata(OnAllowCustomValueChanged)
        );

        private static void OnAllowCustomValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            EditableComboBox comboInstance = (EditableComboBox)sender;
            bool newValue = (bool)e.NewValue;

            // The border is null until OnApplyTemplate runs; in that case OnApplyTemplate applies
            // the value later.
            if (comboInstance.m_refEditZone != null)
            {
                comboInstance.m_refEditZone.IsHitTestVisible = newValue;
            }

            comboInstance.IsEditable = newValue;
        }
        #endregion

        #region Constructors

        static EditableComboBox()
        {
            // Keeps the stock ComboBox theme style for this class; subclasses such as
            // ComboMiniContentLibrary override the key again to get their own style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableComboBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
        }

        public EditableComboBox()
        {
        }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Reapplies the current AllowCustomValue to the border, because the property callback
            // may have run while no template was present.
            m_refEditZone = GetTemplateChild("PART_EditZone") as Border;
            if (m_refEditZone != null)
            {
                m_refEditZone.IsHitTestVisible = this.AllowCustomValue;
            }

            m_refTextBox = (this.GetTemplateChild("PART_EditableTextBox") as TextBox);
        }

        #endregion
    }
}
