using System.Collections.Generic;
using SellaNex.Helpers;

namespace SellaNex.Composer.Common {
	/// <summary>
	/// Common Interface dedicated to edit fonts
	/// </summary>
    public interface IFontEditor {
		/// <summary>
		/// Fonts the editor can offer for selection.
		/// </summary>
		List<IFWFontInfo> AvailableFonts {
			get;
		}

		/// <summary>
		/// Changing the selected font may change which typefaces are valid for SelectedTypeface.
		/// </summary>
		IFWFontInfo SelectedFont {
			get;
			set;
		}

		IFWTypeface SelectedTypeface {
			get;
			set;
		}
	}
}
