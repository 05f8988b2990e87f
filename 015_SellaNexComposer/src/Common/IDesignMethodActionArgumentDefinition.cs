/*
 * Exposes, read-only, the reflected parameter information behind a method action argument.
 */
using SellaNex.SystemCore.Reflection ;

namespace SellaNex.Composer.Common {
	#region IDesignMethodActionArgumentDefinition
    public interface IDesignMethodActionArgumentDefinition {
		IFWParameterInfo ParameterInfo {
			get;
		}

	}
	#endregion
}
