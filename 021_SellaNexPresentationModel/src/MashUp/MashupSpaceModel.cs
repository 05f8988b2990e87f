/*
 * Wraps a SpaceModel as a mashup visual. It derives from MashupVisualModel directly, so it has no
 * target layer or collection-sibling flag.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.MashUp
{
  public class MashupSpaceModel : MashupVisualModel
	{
    public MashupSpaceModel()
			: base()
    {
    }

    public MashupSpaceModel(string strName, MashupBuilderProcessingContext refContext, SpaceModel refSpaceModel)
			: base(strName, refContext, refSpaceModel)
    {
    }
	}
}
