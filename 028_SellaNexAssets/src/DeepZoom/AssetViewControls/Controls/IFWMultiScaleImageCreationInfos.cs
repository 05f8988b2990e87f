/*
 * Holds a source and a destination string, set once at construction, together with a task id that
 * callers can change at any time.
 */
namespace SellaNex.Assets.DeepZoom.AssetViewControls.Controls
{
    public class IFWMultiScaleImageCreationInfos
    {
        public IFWMultiScaleImageCreationInfos(string strSource, string strDestination)
        {
            Source = strSource;
            Destination = strDestination;
        }

        public int TaskId { get; set; }

        public string Source { get; protected set; }

        public string Destination { get; protected set; }
    }
}
