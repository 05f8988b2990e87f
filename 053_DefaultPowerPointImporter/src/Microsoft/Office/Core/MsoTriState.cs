/*
 * Tri-state flags used by the PowerPoint calls; true is -1.
 */
namespace Microsoft.Office.Core
{
    public enum MsoTriState : int
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }
}
