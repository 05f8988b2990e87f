using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
	//////////////////////////////////////////////////////////////////////////
	///<summary>
	///Represents a action argument editor viewmodel that allow user to edit a value.
	///</summary>	
	//////////////////////////////////////////////////////////////////////////
	public abstract class ActionArgumentEditor : NamedValueEditor
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionArgumentEditor"/> class.
		/// </summary>
		/// <param name="refServicesLocator">The services locator viewmodel.</param>
		/// <param name="refDesignActionArgument">The design actino argument to edit.</param>
        public ActionArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
			: base(refServicesLocator, refDesignActionArgument)
		{
		}
		#endregion		
	}
}
