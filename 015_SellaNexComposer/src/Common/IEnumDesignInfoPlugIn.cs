using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;

namespace SellaNex.Composer.Common {
	/// <summary>
	/// Defines a plug-in exposing design information of enums.
	/// </summary>
    public interface IEnumDesignInfoPlugIn : IIFWPlugIn, IIFWServicesClient {
		/// <summary>
		/// Returns the enum design information this plug-in contributes to the enum library.
		/// </summary>
		List<EnumDesignInfos> ListAvailableEnums();
	}
}
