using System;
using SellaNex.Assets.Constraints.Common;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Assets.Templates.Generic
{
	/// <summary>
	/// Base template: tests whether it matches a visual and applies its actions to it.
	/// </summary>
	public abstract class IFWTemplate : IFWTreeViewModel
	{
		protected IIFWServicesLocator m_refServicesLocator;

		public abstract bool IsMatching(IFWVisualVM refCandidate, IFWTemplateContext refContext);

		public abstract IFWTemplatesApplyResult Apply(IFWVisualVM refVisual, IFWTemplateContext refContext);

		public IIFWServicesLocator ServicesLocator
		{
			get { return m_refServicesLocator; }
			set
			{
				var refOldValue = m_refServicesLocator;

				if (m_refServicesLocator != value)
				{
					m_refServicesLocator = value;

					HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);

					NotifyPropertyChanged("ServicesLocator");
				}
			}
		}

		/// <summary>
		/// A plain flag with no change notification, unlike ServicesLocator.
		/// </summary>
		public bool PropagateTemplate { get; set; }


		/// <summary>
		/// Lets a template ask its owner to run it again; the event is fired with empty arguments.
		/// </summary>
		public event EventHandler RequestApplyTemplate;
		protected void RaiseRequestApplyTemplate()
		{
			var refDelegate = RequestApplyTemplate;

			if (refDelegate != null)
			{
				refDelegate(this, EventArgs.Empty);
			}
		}

		protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{

		}
	}
}
