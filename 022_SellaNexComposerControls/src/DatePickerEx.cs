namespace SellaNex.Composer.Controls
{    
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Represents a control that lets the user select a date.
    /// </summary>
    public class DatePickerEx : DatePicker
    {
        private DatePickerTextBox textBox;

        /// <summary>
        /// This runs each time a template is applied. The text box part is looked up again so that
        /// the TextChanged handler is attached to the current template's part.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.textBox = this.GetTemplateChild("PART_TextBox") as DatePickerTextBox;
            //No need to check the null. DatePicker always create the part.
            this.textBox.TextChanged += new TextChangedEventHandler(this.OnTextChanged); 
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
