/*
 * Plain data carriers for text formatting: a snapshot of style flags, typeface, size and color,
 * plus EventArgs wrappers that hand event handlers either the whole snapshot or a single color,
 * typeface or size value.
 */
using System;
using System.Windows.Media;
using SellaNex.Helpers;

namespace SellaNex.Assets.Medias.AssetViews
{
    public class SelectionState
    {
        public bool Bold;
        public bool Italic;
        public bool Underline;
        /// <summary>
        /// The four alignment flags are independent fields, so nothing here keeps only one of them
        /// true.
        /// </summary>
        public bool AlignLeft;
        public bool AlignCenter;
        public bool AlignRight;
        public bool AlignJustify;
        public bool Bullets;
        public bool Numbering;
        public IFWTypeface Typeface;
        public double FontSize;
        public Color Color;
        public bool SubScript;
        public bool SuperScript;
    }

    public class SelectionStateEventArgs : EventArgs
    {
        public SelectionState State { get; set; }

        /// <summary>
        /// Stores the reference, so later changes to that SelectionState show through State.
        /// </summary>
        public SelectionStateEventArgs(SelectionState c)
        {
            State = c;
        }
    }

    public class ColorEventArgs : EventArgs
    {
        public Color Color { get; set; }

        public ColorEventArgs(Color c)
        {
            Color = c;
        }
    }

    public class FontTypefaceEventArgs : EventArgs
    {
        public IFWTypeface Typeface { get; set; }

        public FontTypefaceEventArgs(IFWTypeface typeface)
        {
            Typeface = typeface;
        }
    }

    public class FontSizeEventArgs : EventArgs
    {
        public double Size { get; set; }

        public FontSizeEventArgs(double c)
        {
            Size = c;
        }
    }
}
