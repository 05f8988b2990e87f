using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common {
	/// <summary>
	/// Defines a service giving access to design information of enums.
	/// </summary>
    public interface IEnumDesignLibrary : IIFWService, IIFWServicesClient {
		/// <summary>
		/// Lists design information for every enum currently known to the library.
		/// </summary>
		List<EnumDesignInfos> ListAvailableEnums();
		/// <summary>
		/// Looks up design information for the given enum type.
		/// </summary>
		EnumDesignInfos GetInfos(Type typEnum);
	}
}
