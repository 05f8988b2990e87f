/*
 * Event data holding one page number, set at construction and read-only afterwards.
 */
using System;
namespace SellaNex.Assets.Medias.AssetViews
{
    public class PageNumberEventArgs : EventArgs
    {
        public readonly int PageNumber;

        public PageNumberEventArgs(int PageNumber)
        {
            this.PageNumber = PageNumber;
        }
    }
}
