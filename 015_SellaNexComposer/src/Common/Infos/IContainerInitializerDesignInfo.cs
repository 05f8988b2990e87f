/*
 * Exposes a read-only DesignPropertiesSet as container initializer design information.
 */
namespace SellaNex.Composer.Common.Infos {
	#region IContainerInitializerDesignInfo
    public interface IContainerInitializerDesignInfo {
		DesignPropertiesSet PropertiesSet {
			get;
		}
	}
	#endregion
}
