/*
 * Icon set whose constructor fills the six names IconsSetDefinition holds, a normal and an Over
 * name at small, default and big sizes, from the IFWXpsDocumentIcon names.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class BookIconDefinition : IconsSetDefinition
    {

        public BookIconDefinition()
        {
            SmallIcon = "SmallIFWXpsDocumentIcon";
            SmallIconOver = "SmallIFWXpsDocumentIconOver";
            Icon = "IFWXpsDocumentIcon";
            IconOver = "IFWXpsDocumentIconOver";
            BigIcon = "BigIFWXpsDocumentIcon";
            BigIconOver = "BigIFWXpsDocumentIconOver";
        }

    }
}
