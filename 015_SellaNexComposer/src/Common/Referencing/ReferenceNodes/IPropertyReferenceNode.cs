namespace SellaNex.Composer.Common.Referencing.ReferenceNodes {
	/// <summary>
	/// Defines the interface of any sort of reference node that could be a property one
	/// </summary>
	public interface IPropertyReferenceNode {
		/// <summary>
		/// Design property this reference node points to.
		/// </summary>
		DesignPropertyVM DesignProperty {
			get;
			set;
		}
	}

}
