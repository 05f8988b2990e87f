using SellaNex.Composer.Common.Referencing.ReferenceNodes;
namespace SellaNex.Composer.Common.Referencing.Summaries {
	/// <summary>
	/// Defines the interface of all reference summaries
	/// </summary>
    public interface ISummaryWithBindingSourceProperty {
		/// <summary>
		/// Reference to the property used as binding source.
		/// </summary>
		IPropertyReferenceNode BindingSourcePropertyReference {
			get;
		}

		/// <summary>
		/// True when the binding goes through a converter.
		/// </summary>
		bool HasConverter {
			get;
		}
	}
}
