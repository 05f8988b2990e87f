/*
 * Deep-copies a Storyboard by writing it to XAML and parsing that text back into a new object;
 * null input returns null.
 */
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace SellaNex.Helpers
{
    public static class IFWStoryboardHelper
    {
        public static Storyboard CloneStoryboard(Storyboard stbModel)
        {
            if (stbModel != null)
            {
                string xaml = XamlWriter.Save(stbModel);
                return (Storyboard)XamlReader.Parse(xaml);
            }
            return null;
        }

    }
}
