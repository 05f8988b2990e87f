/*
 * Defines the "Set timeline" action on the default video asset view, bound to its SetTimeline
 * method. It adds one Position argument that is edited with a time-span range editor.
 */
using SellaNex.Assets.Infos;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.ServicesLocator.Interfaces;
using System.Linq;


namespace SellaNex.Composer.Extension.DotNet.Actions
{
    /// <summary>
    /// Class DesignVideoSetTimelineActionDefinition.
    /// </summary>
    public class DesignVideoSetTimelineActionDefinition : DesignMethodActionDefinitionVM
    {
        /// <summary>
        /// The SetTimeline method is looked up on IFWDefaultVideoViewVM infos and registered for
        /// the Asset part.
        /// </summary>
        public DesignVideoSetTimelineActionDefinition(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, IFWAssetViewInfos.GetInfosForType(typeof(IFWDefaultVideoViewVM)).GetTypeMethodByName("SetTimeline", false), PartEnumType.Asset, false)
        {

            Name = "Set timeline";
            Description = "Set a playback position on the timeline.";

            Category = "Video";
            SubCategory = " ";
            
            // Appends to the base-built arguments without clearing them. It binds the refPosition
            // parameter, which is null if that name is absent.
            this.Arguments.Add(new DesignMethodActionArgumentDefinitionVM<RangeTimeSpanActionArgumentEditor>(m_refServicesLocator,
                MethodInfo.Parameters.Where(i => i.Name == "refPosition").FirstOrDefault())
            { Name = "Position" });

        }

    }

}
