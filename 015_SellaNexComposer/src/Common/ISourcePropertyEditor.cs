/*
 * Referencable editor exposing a settable source type name as a string.
 */
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common {
    public interface ISourcePropertyEditor : IIFWReferencable {
		string SourceTypeName {
			get;
			set;
		}
	}
}
