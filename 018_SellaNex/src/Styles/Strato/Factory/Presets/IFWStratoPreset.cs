using SellaNex.Interfaces;
using System;

namespace SellaNex.Styles.Strato.Factory.Presets
{
	/// <summary>
	/// Reference-counted base for cached presets; the factory discards presets whose count is zero
	/// or less.
	/// </summary>
	public class IFWStratoPreset :IIFWReferencable
	{
		public int ReferencesCount { get; protected set; }

		public event EventHandler NoMoreReferenced;

		protected void RaiseNoMoreReferenced()
		{
			if (NoMoreReferenced != null)
				NoMoreReferenced(this, new EventArgs());
		}

		public IFWStratoPreset()
		{
			ReferencesCount = 0;
		}
		/// <summary>
		/// Add a reference on this preset
		/// </summary>
		public void AddReference(string strReferenceTag = null)
		{
			ReferencesCount++;
		}
		/// <summary>
		/// Remove a references on this preset. Raise NoMoreReferenced if number of references reaches 0
		/// </summary>
		public void RemoveReference(string strReferenceTag = null)
		{
			// The event fires only on the exact transition to zero; extra removals drive the count
			// negative without raising it again.
			ReferencesCount--;
			if (ReferencesCount == 0)
				RaiseNoMoreReferenced();
		}
	}
}
