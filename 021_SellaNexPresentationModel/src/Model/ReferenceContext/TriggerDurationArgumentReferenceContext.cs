/*
 * Builds a trigger argument context from a trigger alone, finding the composite among the
 * trigger's ancestors.
 */
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
	/// <summary>
	/// trigger duration argument reference context
	/// </summary>
	public class TriggerDurationArgumentReferenceContext
		: TriggerArgumentReferenceContext
	{
		public TriggerDurationArgumentReferenceContext(TriggerModel refTrigger)
        {
            Trigger = refTrigger;
            // Reads the Trigger property, so it has to follow the assignment above.
            Composite = Trigger.FindAncestor<CompositeModel>(true);
        }

		public override void Dispose()
		{
			// Adds nothing to the base disposal, which clears Composite and Trigger.
			base.Dispose();
		}
	}
}
