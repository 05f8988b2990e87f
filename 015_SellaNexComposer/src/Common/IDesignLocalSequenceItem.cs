using SellaNex.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SellaNex.Composer.Common {
	/// <summary>
	/// Defines the interface of elements of a local sequence
	/// </summary>
	public interface IDesignLocalSequenceItem : ISelectableObject, IIFWReferencable {
		/// <summary>
		/// Returns the named model backing this sequence item.
		/// </summary>
		INamedModel GetNamedModel();

		/// <summary>
		/// Tells whether this item lies inside the given sequence item.
		/// </summary>
		bool IsInside(DesignLocalSequenceVM refSequenceItem);

		/// <summary>
		/// Notifies the item that the thumbnail with the given name has been regenerated.
		/// </summary>
		void NotifySpaceThumbnailUpdated(string strModifiedThumbnailName);
	}
}
