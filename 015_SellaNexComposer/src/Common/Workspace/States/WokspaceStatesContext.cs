/*
 * A states context for the workspace that adds no members to ComposerStatesContext.
 */
namespace SellaNex.Composer.Common.Workspace.States
{
    public class WokspaceStatesContext : SellaNex.Composer.Common.States.ComposerStatesContext
    {
    }
}
