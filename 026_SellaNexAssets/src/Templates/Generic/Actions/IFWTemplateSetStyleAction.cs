/*
 * This generic template action looks up a style by name for the runtime type of the visual's view
 * and assigns it to that view. Unlike the view and container actions, it does no lookup when the
 * name changes. The style library is queried on each Apply.
 */
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Assets.Templates.Generic.Actions
{
	public class IFWTemplateSetStyleAction<T> : IFWTemplateAction<T> where T : IFWVisualVM
	{
		protected string m_strAwaitedStyleName;
		public string AwaitedStyleName 
		{
			get { return m_strAwaitedStyleName; }
			set
			{
				var refOldValue = m_strAwaitedStyleName;

				if (m_strAwaitedStyleName != value)
				{
					m_strAwaitedStyleName = value;

					HandleAwaitedStyleNameChanged(refOldValue, m_strAwaitedStyleName);
					NotifyPropertyChanged("AwaitedStyleName");
				}
			}
		}
		
		protected virtual void HandleAwaitedStyleNameChanged(string refOldValue, string refNewValue)
		{
		}

		public override IFWTemplatesApplyResult Apply(T refVisual, IFWTemplateContext refContext)
		{
			// The action needs a locator with a style library, a name and an existing view;
			// otherwise nothing is set.
			if (ServicesLocator != null && ServicesLocator.HasService<IIFWStylesLibrary>() &&
				this.AwaitedStyleName != null && refVisual.View != null)
			{
				var refStyleToApply = ServicesLocator.Resolve<IIFWStylesLibrary>().GetStyleByName(refVisual.View.GetType(), this.AwaitedStyleName);
				// The looked-up style is assigned as returned, replacing any style the view had.
				refVisual.View.Style = refStyleToApply;

				return new IFWTemplatesApplyResult { AffectsStyle = true };
			}
			return IFWTemplatesApplyResult.EmptyResult;
		}

		public override void Dispose()
		{
			AwaitedStyleName = null;

			base.Dispose();
		}
	}
}
