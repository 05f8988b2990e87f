/*
 * This abstract base is for template conditions. Subclasses decide in MatchesCondition whether a
 * visual fits, and they get a HandleServicesLocatorChanged hook to refresh any cached lookups when
 * the locator changes.
 */
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Assets.Templates.Generic.Conditions
{
	public abstract class IFWTemplateCondition<T> : IFWTreeViewModel where T : IFWVisualVM
	{
		protected IIFWServicesLocator m_refServicesLocator;

		/// <summary>
		/// Use this to check if an asset matching the condition has been found
		/// </summary>
		/// <param name="refCandidate"></param>
		/// <returns></returns>
		public abstract bool MatchesCondition(T refCandidate, IFWTemplateContext refContext);

		public IIFWServicesLocator ServicesLocator
		{
			get { return m_refServicesLocator; }
			set
			{
				var refOldValue = m_refServicesLocator;

				if (m_refServicesLocator != value)
				{
					m_refServicesLocator = value;

					// The hook runs before the property notification, so caches are current when
					// listeners react.
					HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);

					NotifyPropertyChanged("ServicesLocator");
				}
			}
		}

		protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{

		}

		public override void Dispose()
		{
			// Setting the locator to null runs the hook, so subclasses can drop their cached
			// lookups.
			ServicesLocator = null;

			base.Dispose();
		}
	}
}
