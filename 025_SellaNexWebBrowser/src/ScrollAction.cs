/*
 * Plain holder for a scroll position, its X and Y deltas and a cancelled flag.
 */
using System.Windows;

namespace SellaNex.WebBrowser
{
    class ScrollAction
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int DeltaX { get; set; }
        public int DeltaY { get; set; }
        public bool Cancelled { get; set; }
    }
}
