/*
 * Turns a rotation angle into the resize cursor that matches the rotated direction. The rotation
 * is rounded to the nearest 45-degree step, and the cursor given as the parameter is rotated that
 * many times.
 */
using System;
using System.Windows.Input;
using System.Windows.Data;
using System.Globalization;

namespace SellaNex.Composer.Utilities
{
    [ValueConversion(typeof(Double), typeof(System.Windows.Input.Cursor))]
    public class OrientedCursorConverter : IValueConverter
    {
        #region IValueConverter Membres

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The C# remainder keeps the sign, so -90 becomes -90 here and 270 after the
            // correction below.
            Double rotation = ((double)value) % 360;
            Cursor cursor = (Cursor)parameter;
            Cursor newCursor = cursor;

            if (rotation < 0)
                rotation += 360;

            // Rounds to the nearest step, giving 0 to 8: 100 degrees gives 2.72, truncated to 2,
            // and 350 gives 8, a full double cycle back to the start.
            int rotCount = (int)((rotation / 45) + 0.5);

            for (int i = 0; i < rotCount; i++)
            {
                // Each step turns the cursor 45 degrees through NS, NESW, WE, NWSE; any other
                // cursor is returned unchanged.
                if (newCursor == Cursors.SizeNS) newCursor = Cursors.SizeNESW;
                else if (newCursor == Cursors.SizeNESW) newCursor = Cursors.SizeWE;
                else if (newCursor == Cursors.SizeWE) newCursor = Cursors.SizeNWSE;
                else if (newCursor == Cursors.SizeNWSE) newCursor = Cursors.SizeNS;
            }

            return newCursor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
