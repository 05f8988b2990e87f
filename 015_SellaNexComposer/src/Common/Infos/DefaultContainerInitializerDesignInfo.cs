/*
 * Carries the design properties set used to initialize a container. The parameterless constructor
 * creates an empty set; the two-argument one chains to it, then names the container variation and
 * style.
 */
using SellaNex.Composer.Common;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Infos
{
	public class DefaultContainerInitializerDesignInfo : IContainerInitializerDesignInfo
	{
		#region Properties
		/// <summary>
		/// The protected setter lets derived classes replace the set; others can only read it.
		/// </summary>
		public DesignPropertiesSet PropertiesSet { get; protected set; }
		#endregion Properties

		#region Constructors
		public DefaultContainerInitializerDesignInfo()
			: base()
		{
			PropertiesSet = new DesignPropertiesSet();
		}
		public DefaultContainerInitializerDesignInfo(string strContainerVariationName, string strContainerStyleName)
			: this()
		{
			PropertiesSet.Container = strContainerVariationName;		// Never updated so never changed
			PropertiesSet.ContainerStyle = strContainerStyleName;		// Never updated so never changed
		}
		#endregion Constructors
	}
}
