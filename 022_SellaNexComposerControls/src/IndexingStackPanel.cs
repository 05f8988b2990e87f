using System.Windows.Controls;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// Stack panel of the search menu: the search box behavior finds it among its ancestors to follow
    /// its visibility and keys.
    /// </summary>
    public class IndexingStackPanel : StackPanel
    {
    }
}
