/*
 * Adds nothing to CompositeDesignInfos; it serves as the common base for the visual design infos.
 */
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extensibility.Infos
{
    public class VisualDesignInfos : CompositeDesignInfos
    {
    }
}
