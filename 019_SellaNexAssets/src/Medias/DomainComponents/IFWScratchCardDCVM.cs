/*
 * Tracks how much of a scratch card has been scratched and lets a caller ask the view to wipe the
 * scratched layer. UpdateScratchedRatio is the public way in. It goes through the protected
 * setter, which validates, stores, calls an overridable hook, notifies bindings and then raises
 * the bubbling ScratchedRatioChanged tree event carrying the new value. ResetScratch only raises a
 * separate bubbling request event and leaves the stored ratio unchanged.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.DomainComponents.Events;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Medias.DomainComponents
{
	[SellaNex.Assets.Attributes.IFWDomainComponentDefinition(Name = "DefaultScratchCard", DefaultContractType = typeof(IIFWScratchCardContract))]
	[SellaNex.Attributes.IFWComposer(DisplayedName = "Scratch Card", IsBrowsable = true)]
	public class IFWScratchCardDCVM : IFWDataVM, IIFWScratchCardContract
	{
		#region Members
		/// <summary>
		/// No range is enforced; any int passing ValidateScratchedRatioChange is stored.
		/// </summary>
		protected int m_refScratchedRatio;
		#endregion

		#region Properties

		#region ScratchedRatio
		[IFWComposer(Description = "Indicates the percentage of scratched surface compared to the whole card surface", DisplayedName = "Scratched percentage", Category = "Scratch card", IsBrowsable = true, IsReadOnly = true)]
		[IFWViewModelInterfaceProperty()]
		public int ScratchedRatio
		{
			get
			{
				return m_refScratchedRatio;
			}
			protected set
			{
				// The old value is captured before assignment so both the validator and the hook
				// can compare it with the requested one.
				int valRefOldValue = m_refScratchedRatio;

				if (ValidateScratchedRatioChange(valRefOldValue, value))
				{
					m_refScratchedRatio = value;

					HandleScratchedRatioChanged(valRefOldValue, m_refScratchedRatio);
					NotifyPropertyChanged("ScratchedRatio");
					RaiseScratchedRatioChanged(m_refScratchedRatio);
				}
			}
		}

		/// <summary>
		/// The default rule only rejects an unchanged value, so repeating the same ratio raises
		/// nothing.
		/// </summary>
		protected virtual bool ValidateScratchedRatioChange(int refOldValue, int refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Empty hook that runs after the field is updated but before any notification, so
		/// overrides already see the new value stored.
		/// </summary>
		protected virtual void HandleScratchedRatioChanged(int refOldValue, int refNewValue)
		{
			
		}
		#endregion

		#region Source
		/// <summary>
		/// Setter / Getter of the default image source
		/// </summary>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Content", IsBrowsable = true, Category = "Container & content", Role = IFWComposerResourceRole.Icon)]
		public override Uri Source
		{
			get
			{
				return m_refSource;
			}
			set
			{
				Uri valRefOldValue = m_refSource;
				// Uri's equality operator compares values, so assigning an equal Uri is ignored.
				if (valRefOldValue != value)
				{
					m_refSource = value;
					HandleSourceChanged(valRefOldValue, m_refSource);
					NotifyPropertyChanged("Source");
					RaiseSourceChanged();
				}
			}
		} 
		#endregion

		#endregion

		#region Public events

		/// <summary>
		/// A single static instance shared by the ResetScratchedRatioAsked accessors and
		/// RaiseResetScratchedRatioAsked, so registered handlers and raised events refer to the
		/// same tree event.
		/// </summary>
		public static IFWTreeEvent ResetScratchedRatioAskedTreeEvent = new IFWTreeEvent("ScratchedRatioReseted", IFWRoutingMode.Bubbling);
		/// <summary>
		/// Event asking the View to delete the scratched content
		/// </summary>
		public event IFWTreeEventHandler ResetScratchedRatioAsked
		{
			add
			{
				AddTreeEventHandler(IFWScratchCardDCVM.ResetScratchedRatioAskedTreeEvent, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWScratchCardDCVM.ResetScratchedRatioAskedTreeEvent, value);
			}
		}

		protected void RaiseResetScratchedRatioAsked()
		{
			RaiseEvent(new IFWTreeEventArgs(IFWScratchCardDCVM.ResetScratchedRatioAskedTreeEvent, this));
		}
		

		/// <summary>
		/// Event being raised when the scratched percentage has changed
		/// </summary>
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
		[IFWViewModelInterfaceEvent(Description = "Event being raised when the scratched percentage has changed")]
		public event ScratchedRatioChangedTreeEventHandler ScratchedRatioChanged
		{
			add
			{
				base.AddTreeEventHandler(IFWScratchedRatioChangedTreeEventArgs.SCRATCHED_RATIO_CHANGED, value);
			}

			remove
			{
				base.RemoveTreeEventHandler(IFWScratchedRatioChangedTreeEventArgs.SCRATCHED_RATIO_CHANGED, value);
			}
		}

		public void RaiseScratchedRatioChanged(int nNewValue)
		{
			this.RaiseEvent(new IFWScratchedRatioChangedTreeEventArgs(this, nNewValue));
		}
		
		#endregion

		#region Public methods

		public void UpdateScratchedRatio(int nScratchedRatio)
		{
			// The setter is protected, so callers outside the class hierarchy update the ratio
			// through here, with the same validation and events.
			ScratchedRatio = nScratchedRatio;
		}


		/// <summary>
		/// Re-initialize the scratched area
		/// </summary>
		[IFWComposer(Category = "Scratch card",SubCategory = " ",Family = " ", DisplayedName = "Reset scratch", Description = "Re-initialize the scratched area", IsBrowsable = true)]
		[IFWViewModelInterfaceMethod(Description = "Re-initialize the scratched area")]
		public virtual void ResetScratch()
		{
			// Only asks listeners to clear; ScratchedRatio keeps its value until
			// UpdateScratchedRatio is called.
			RaiseResetScratchedRatioAsked();
		}

		#endregion
	}
}
