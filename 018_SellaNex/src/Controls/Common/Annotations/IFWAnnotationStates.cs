/*
 * Names three annotation states: read-only, editing and disabled.
 */
namespace SellaNex.Controls.Common.Annotations
{
    public enum IFWAnnotationStates
    {
        ReadOnly,
        Editing,
        Disabled
    }
}
