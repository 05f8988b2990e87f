/*
 * This abstract base is for actions that give a visual a view chosen by name. It caches the view
 * infos for the awaited name by calling the subclass's GetViewInfos whenever the name or the
 * services locator changes. Apply can then use m_refViewInfos without a lookup.
 */
using SellaNex.Assets.Infos;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Assets.Templates.Generic.Actions
{
	public abstract class IFWTemplateSetViewAction<T> : IFWTemplateAction<T> where T : IFWVisualVM
	{
		protected string m_strAwaitedViewName;
		protected IFWViewInfos m_refViewInfos;//This memorizes the viewinfos once the awaitedviewname is found in any library. If not it's null.

		public string AwaitedViewName
		{
			get { return m_strAwaitedViewName; }
			set
			{
				var refOldValue = m_strAwaitedViewName;

				if (m_strAwaitedViewName != value)
				{
					m_strAwaitedViewName = value;

					HandleAwaitedViewNameChanged(refOldValue, m_strAwaitedViewName);
					NotifyPropertyChanged("AwaitedViewName");
				}
			}
		}

		protected virtual void HandleAwaitedViewNameChanged(string refOldValue, string refNewValue)
		{
			// The infos are refreshed before the change notification, so listeners already see the
			// infos for the new name.
			m_refViewInfos = GetViewInfos();
		}

		protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{
			m_refViewInfos = GetViewInfos();

			base.HandleServicesLocatorChanged(refOldValue, refNewValue);
		}

		protected abstract IFWViewInfos GetViewInfos();

		public abstract override IFWTemplatesApplyResult Apply(T refVisual, IFWTemplateContext refContext);

		public override void Dispose()
		{
			// Clearing the name runs GetViewInfos one more time; the infos are then set to null
			// whatever that call returned.
			AwaitedViewName = null;
			m_refViewInfos = null;

			base.Dispose();
		}
	}
}
