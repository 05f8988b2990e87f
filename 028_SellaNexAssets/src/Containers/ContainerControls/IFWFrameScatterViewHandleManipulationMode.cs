/*
 * Names whether a frame scatter-view handle is idle or resizing.
 */
namespace SellaNex.Assets.Containers.ContainerControls
{
    public enum IFWFrameScatterViewHandleManipulationMode
    {
        Idle,
        Resize
    }
}
