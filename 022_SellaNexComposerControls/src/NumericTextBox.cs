/*
 * A text box that rolls back any edit that leaves non-numeric text: after each change it checks
 * the whole text and, on failure, queues Undo on the dispatcher so the revert runs after the
 * current change completes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.Controls
{
    public class NumericTextBox : TextBoxEx
    {
        public static readonly DependencyProperty AcceptFloatingPointValuesProperty =
            DependencyProperty.Register("AcceptFloatingPointValues", typeof(bool), typeof(NumericTextBox),
            new FrameworkPropertyMetadata(false));

        public bool AcceptFloatingPointValues
        {
            get { return (bool)GetValue(AcceptFloatingPointValuesProperty); }
            set { SetValue(AcceptFloatingPointValuesProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            if (!AreAllValidNumericChars(Text))
            {
                Dispatcher.BeginInvoke(new Action(() => Undo()));
            }
        }

        private bool AreAllValidNumericChars(string str)
        {
            // Integer mode accepts empty text and any characters that pass Char.IsNumber, except
            // code point 178, which gets past that test but is refused.
            if (!AcceptFloatingPointValues)
            {
                foreach (Char c in str)
                {
                    if (!Char.IsNumber(c)) return false;

                    if (c == 178) return false;
                }
            }
            else
            {
                // Floating-point mode needs at least one leading digit, so empty text fails; "12."
                // and "3.25" pass, while ".5" and "1.2.3" fail.
                Match match = Regex.Match(str, @"^\d+\.?\d*$");
                return match.Success;
            }

            return true;
        }
    }
}
