namespace SellaNex.Composer.Controls
{
    #region Using Directives
    using System.Windows.Input;
    #endregion

    #region Class ColorTextBox_Ex - Extended ColorTextBox
    /// <summary>
    /// Extended ColorTextBox with KeyPresser which only allows to enter Color Text
    /// </summary>
    public class ColorTextBox : TextBoxEx
    {
        #region PROTECTED METHODS

        /// <summary>
        /// Event allowing to enter characters, only if allowed
        /// </summary>
        /// <param name="e">Arguments for entered character</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Setting Handled blocks the whole input chunk if any character in it is not a hex
            // digit or '#'. Where '#' appears and how long the text is are not checked.
            e.Handled = !AreAllValidColorChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Function which returns whether given string is allowed
        /// </summary>
        /// <param name="str">String, which character should be checked</param>
        /// <returns>Returns whetehr all characters in string are allowed</returns>
        private bool AreAllValidColorChars(string str)
        {
            // An empty string passes.
            foreach (char c in str)
            {
                if (!((c >= '0' && c <= '9') ||
                      (c >= 'a' && c <= 'f') ||
                      (c >= 'A' && c <= 'F') ||
                      (c == '#')))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
    #endregion
}
