// Stands in for AvalonEdit's code folding (ICSharpCode.AvalonEdit.Folding): the types a caller
// keeps references to.
namespace ICSharpCode.AvalonEdit.Folding
{
    public class FoldingManager
    {
    }

    public abstract class AbstractFoldingStrategy
    {
    }
}
