/*
 * Settable Name plus three icon strings: Icon, IconOver and BigIcon.
 */
namespace SellaNex.Composer.Common {

    public interface IIconifiableValue {
		string Icon {
			get;
			set;
		}

		string IconOver {
			get;
			set;
		}

		string BigIcon {
			get;
			set;
		}

		string Name {
			get;
			set;
		}

	}
}
