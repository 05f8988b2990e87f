using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ViewModel ;
using SellaNex.Presentation.Model.Common ;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Contracts.Services {
	/// <summary>
	/// Defines the interface o a service which allows composer to edit a converter (preview it, edit setting).
	/// </summary>
	public interface IConverterEditionService : IIFWService {
	    /// <summary>
	    /// Asks for edition of the converter between the input and output values of a binding.
	    /// </summary>
	    void RequestConverterEdition(DesignNamedValueVM refInputValue, DesignNamedValueVM refOutputValue, OriginalBindingTypes eOriginalBindingType, CompositeModel refSourceComposite, string strSourcePropertyPath);
	}
}
