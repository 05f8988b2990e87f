/*
 * Defines the concrete argument definition view models for designed method actions. Each class
 * closes the generic DesignMethodActionArgumentDefinitionVM over one editor type and only forwards
 * the services locator and parameter info to it. The editor type argument is what tells these
 * classes apart. The content variant also keeps a resource family string, and the analytics
 * variant binds an event name editor.
 */
using System;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore.Reflection;

using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{

	#region Base
	#region TIP:02-01-06 Basic data args definitions
	/// <summary>
	/// Pairs the generic base with DefaultActionArgumentEditor. The range, latitude, longitude,
	/// font and password classes below follow the same pattern and differ only in the editor type
	/// argument.
	/// </summary>
	public class DesignMethodActionArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<DefaultActionArgumentEditor>
	{
		public DesignMethodActionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
			: base(refServicesLocator, refParameterInfos)
		{
		}
	}
	public class DesignMethodActionRangeNumericArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<RangeArgumentEditor>
	{
		public DesignMethodActionRangeNumericArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
			: base(refServicesLocator, refParameterInfos)
		{
		}
	}
	public class DesignMethodActionLatitudeArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<LatitudeArgumentEditor>
	{
		public DesignMethodActionLatitudeArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
			: base(refServicesLocator, refParameterInfos)
		{
		}
	}
	public class DesignMethodActionLongitudeArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<LongitudeArgumentEditor>
	{
		public DesignMethodActionLongitudeArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
			: base(refServicesLocator, refParameterInfos)
		{
		}
	}
	public class DesignMethodActionFontArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<FontArgumentEditor>
	{
		public DesignMethodActionFontArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
			: base(refServicesLocator, refParameterInfos)
		{
		}
	}
	public class DesignMethodActionPasswordArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<PasswordArgumentEditor>
	{
		public DesignMethodActionPasswordArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
			: base(refServicesLocator, refParameterInfos)
		{
		}
	}
	#endregion

	#region TIP:02-01-07 Contents related data args definitions
	/// <summary>
	/// Content argument definition: the only class here that carries extra state beyond what the
	/// generic base holds.
	/// </summary>
	public class DesignMethodActionContentArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<ContentActionArgumentEditor>
	{
		#region Properties
		/// <summary>
		/// Holds the string given to the constructor; null until the constructor assigns it.
		/// </summary>
		protected string m_refResourceFamily = null;
		public string ResourceFamily
		{
			get
			{
				return m_refResourceFamily;
			}
			set
			{
				// Assigning an equal value raises no change notification.
				if (m_refResourceFamily != value)
				{
					m_refResourceFamily = value;
					NotifyPropertyChanged("ContractType");
				}
			}
		}
		#endregion

		#region Constructors, Destructors
		/// <summary>
		/// The resource family goes through the property setter, so a non-null value raises a
		/// notification during construction.
		/// </summary>
		public DesignMethodActionContentArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos, String strResourceFamily)
			: base(refServicesLocator, refParameterInfos)
		{
			ResourceFamily = strResourceFamily;
		}
		#endregion
	}
	#endregion

    #region TIP:02-01-08 Analytics related data args definitions

    /// <summary>
    /// Analytics event name argument, backed by AnalyticsEventNameArgumentEditor and built exactly
    /// like the basic definitions.
    /// </summary>
    public class DesignAnalyticsEventNameActionArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<AnalyticsEventNameArgumentEditor>
    {
        public DesignAnalyticsEventNameActionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
            : base(refServicesLocator, refParameterInfos)
        {
        }
    }

    #endregion
	#endregion
}
