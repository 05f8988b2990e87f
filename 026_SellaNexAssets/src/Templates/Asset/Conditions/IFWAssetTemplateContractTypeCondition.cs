/*
 * This template condition matches a visual when its Domain part is of the contract type registered
 * under a given name. The name is turned into a System.Type through the contracts library whenever
 * the name or the services locator changes. The result is cached in m_typContractType, so
 * MatchesCondition does no lookup. With no locator, no name or no registered contract, the cached
 * type is null and nothing matches.
 */
using System;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Services;
using SellaNex.Assets.Templates.Generic.Conditions;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Assets.Templates.Asset.Conditions
{
	public class IFWAssetTemplateContractTypeCondition : IFWTemplateCondition<IFWVisualVM>
	{
		protected string m_strAwaitedContractTypeName = "";
		public string AwaitedContractTypeName
		{
			get { return m_strAwaitedContractTypeName; }
			set
			{
				var refOldValue = m_strAwaitedContractTypeName;

				// Setting the same string again is ignored, so the handler, the notification and
				// the event run only on a real change.
				if (ValidateAwaitedContractTypeNameChange(refOldValue, value))
				{
					m_strAwaitedContractTypeName = value;

					// The cached type is refreshed before listeners are notified, so they already
					// see the new match behaviour.
					HandleAwaitedContractTypeNameChanged(refOldValue, m_strAwaitedContractTypeName);
					NotifyPropertyChanged("AwaitedContractTypeName");

					RaiseAwaitedContractTypeNameChanged(refOldValue, m_strAwaitedContractTypeName);
				}
			}
		}


		public event IFWPropertyChangedEventHandler<string> AwaitedContractTypeNameChanged;
		protected void RaiseAwaitedContractTypeNameChanged(string refOldValue, string refNewValue)
		{
			var refHandler = AwaitedContractTypeNameChanged;

			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}


		protected virtual bool ValidateAwaitedContractTypeNameChange(string refOldValue, string refRequestedValue)
		{ return refOldValue != refRequestedValue; }

		protected virtual void HandleAwaitedContractTypeNameChanged(string refOldValue, string refNewValue)
		{
			UpdateContractType();
		}

		protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{
			UpdateContractType();

			base.HandleServicesLocatorChanged(refOldValue, refNewValue);
		}

		protected System.Type m_typContractType;
		protected void UpdateContractType()
		{
			// The lookup needs both a locator and a name; if either is missing, the cache is
			// cleared rather than keeping a type for an old name.
			if (ServicesLocator != null && AwaitedContractTypeName != null)
			{
				var refContractInfos = ServicesLocator.Resolve<IIFWContractsLibrary>().GetInfos(AwaitedContractTypeName);
				if (refContractInfos != null)
				{
					m_typContractType = refContractInfos.Type;
				}
				else m_typContractType = null;
			}
			else m_typContractType = null;
		}


		public override bool MatchesCondition(IFWVisualVM refCandidate, IFWTemplateContext refContext)
		{
			if (refCandidate != null && m_typContractType != null)
			{
				var refDomain = refCandidate.GetPart(IFWCompositePartTypes.Domain);
				if (refDomain != null)
				{
					// This compares the runtime type of the Domain part, not its declared type,
					// against the cached contract type.
					return refDomain.GetType().IsInheritingType(m_typContractType);
				}
			}

			return false;
		}

		public override void Dispose()
		{
			// Setting the name to null also runs UpdateContractType, which clears the cached type;
			// the next line clears it again directly.
			AwaitedContractTypeName = null;

			m_typContractType = null;

			base.Dispose();
		}
	}
}
