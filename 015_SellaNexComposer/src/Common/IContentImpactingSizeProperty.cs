/*
 * Exposes two settable flags that an implementer keeps for content sizing.
 */
using SellaNex.Composer.Common;


namespace SellaNex.Composer.Common {
	public interface IContentImpactingSizeProperty {
		bool DontImpactContentSize {
			get;
			set;
		}

		bool IsResizingPerLowerBound {
			get;
			set;
		}

	}
}
