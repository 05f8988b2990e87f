/*
 * Password editor contract: displayed text with a change event, a focus flag and an update method.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common {
    public interface IPasswordEditor {
		string TextToDisplay {
			get;
			set;
		}

		event IFWPropertyChangedEventHandler<string> TextToDisplayChanged;

		bool IsInternalChangeTextToDisplay {
			get;
		}

		bool IsFocused {
			get;
			set;
		}

		/// <summary>
		/// The offset and both lengths default to 0, so callers may pass only the text.
		/// </summary>
		void UpdateTextToDisplay(string strText, int nOffset = 0, int nAddedLength = 0, int nRemovedLength = 0);
	}
}
