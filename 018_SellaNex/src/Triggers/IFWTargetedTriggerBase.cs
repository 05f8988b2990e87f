using System.Windows;
using System.Windows.Interactivity;
using SellaNex.MGRE.Gestures;

namespace SellaNex.Triggers
{
	/// <summary>
	/// Exposes the source object typed as T. Source is null when the source object is not a T.
	/// </summary>
	public abstract class IFWTargetedTriggerBase<T> : IFWTargetedTriggerBase where T : class
	{
		protected T Source { get; private set; }

		protected virtual void OnSourceAttached()
		{
		}

		protected virtual void OnSourceDetaching()
		{
		}

		protected override void OnSourceObjectAttached()
		{
			base.OnSourceObjectAttached();
			UpdateSource(SourceObject as T);
		}

		/// <summary>
		/// The detach hook runs for the old source before the swap, and the attach hook runs after
		/// it.
		/// </summary>
		private void UpdateSource(T newSource)
		{
			if (!Equals(newSource, Source))
			{
				if (Source != null)
					OnSourceDetaching();
				Source = newSource;
				if (SourceObject != null)
					OnSourceAttached();
			}
		}

		protected override void OnSourceObjectDetaching()
		{
			base.OnSourceObjectDetaching();
			if (Source != null)
				OnSourceDetaching();
			Source = null;
		}
	}
}
