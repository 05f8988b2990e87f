/*
 * Collection view control that builds item controls lazily. An item whose visual is ready gets its
 * real control at once. Any other item gets a loading placeholder and a deferred action queued in
 * the dispatcher's pool. When that action runs, it either builds the real control and swaps it in
 * through a resync of the synchronized collection, or, if the item is still loading, waits for the
 * item's VisualChanged event and swaps it then. DeferredActionsCount counts outstanding deferrals,
 * both queued actions and awaited items. IsSynchronized is true only while that count is zero, and
 * each change of the flag raises a bubbling routed event.
 */
namespace SellaNex.Assets.ViewControls
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using SellaNex.Assets.Collections;
	using SellaNex.Assets.Infos;
	using SellaNex.Assets.Visuals;
	using SellaNex.Base.Deferring;
	using SellaNex.Events;
	using SellaNex.MVVM.ViewModel;
	using SellaNex.SystemCore;

	public abstract class IFWDeferredCollectionViewControl<T> : IFWAbstractCollectionViewControl<T> where T : IFWCollectionViewVM
	{
		/// <summary>
		/// Hand-off slot: a control built by a deferred action or by the VisualChanged handler is
		/// stored here just before UpdateItemSynchronisation, and CreateControlForCollectionItem
		/// takes it out and returns it for that item.
		/// </summary>
		protected Dictionary<IFWCollectionRealizedItemVM, Control> m_mapRealizedItemToDeferrelyCreatedControl = new Dictionary<IFWCollectionRealizedItemVM, Control>();
		/// <summary>
		/// Maps each placeholder to its queued action, so removing a placeholder can withdraw the
		/// action from the pool and release its count.
		/// </summary>
		protected Dictionary<Control, IFWDeferredActionDelegate> m_mapLoadingControlToPendingAction = new Dictionary<Control, IFWDeferredActionDelegate>();
		// Placeholders whose item is still loading and awaits VisualChanged, with the count still raised.
		private Dictionary<Control, IFWCollectionRealizedItemVM> m_mapLoadingControlToAwaitedItem = new Dictionary<Control, IFWCollectionRealizedItemVM>();
		/// <summary>
		/// Mirrors the collection's RealizedItems into controls through the evaluation, creation
		/// and removal delegates below. It stays null until PrepareCollectionControls runs while
		/// TypedInterface is set.
		/// </summary>
		protected IFWSynchronizedCollection<IFWCollectionRealizedItemVM, Control> m_refInternalControls = null;

		/// <summary>
		/// Read-only from outside; only SetDeferredActionsCount writes it, through the key,
		/// starting from 0.
		/// </summary>
		private static readonly DependencyPropertyKey DeferredActionsCountPropertyKey = DependencyProperty.RegisterReadOnly("DeferredActionsCount", typeof(int), typeof(IFWDeferredCollectionViewControl<T>), new FrameworkPropertyMetadata(0, OnDeferredActionsCountChanged));
		public static readonly DependencyProperty DeferredActionsCountProperty = DeferredActionsCountPropertyKey.DependencyProperty;
		/// <summary>
		/// Defaults to false, so the first UpdateIsSynchronizedFlag with a count of 0 flips it to
		/// true and raises IsSynchronizedChanged.
		/// </summary>
		private static readonly DependencyPropertyKey IsSynchronizedPropertyKey = DependencyProperty.RegisterReadOnly("IsSynchronized", typeof(bool), typeof(IFWDeferredCollectionViewControl<T>), new FrameworkPropertyMetadata(false, OnIsSynchronizedChanged));
		public static readonly DependencyProperty IsSynchronizedProperty = IsSynchronizedPropertyKey.DependencyProperty;

		/// <summary>
		/// Identifies the IsSynchronizedChanged routed event.
		/// </summary>
		public static readonly RoutedEvent IsSynchronizedChangedEvent = EventManager.RegisterRoutedEvent("IsSynchronizedChanged", RoutingStrategy.Bubble,
			typeof(IFWGenericRoutedEventHandler<bool, bool>), typeof(IFWDeferredCollectionViewControl<T>));

		public int DeferredActionsCount
		{
			get { return (int)GetValue(DeferredActionsCountProperty); }
		}

		protected void SetDeferredActionsCount(int value)
		{
			SetValue(DeferredActionsCountPropertyKey, value);
		}

		private static void OnDeferredActionsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refCollectionControl = (IFWDeferredCollectionViewControl<T>)d;
			int nOldValue = (int)e.OldValue;
			int nNewValue = refCollectionControl.DeferredActionsCount;
			refCollectionControl.OnDeferredActionsCountChanged(nOldValue, nNewValue);
		}

		protected virtual void OnDeferredActionsCountChanged(int oldDeferredActionsCount, int newDeferredActionsCount)
		{
			// Every count change recomputes the flag. For example, a change from 1 to 0 sets
			// IsSynchronized true and raises the event, and a change from 0 to 1 sets it false.
			// Changes between non-zero counts leave the value unchanged, so WPF fires no change
			// callback.
			UpdateIsSynchronizedFlag();
		}

		public bool IsSynchronized
		{
			get { return (bool)GetValue(IsSynchronizedProperty); }
		}

		protected void SetIsSynchronized(bool value)
		{
			SetValue(IsSynchronizedPropertyKey, value);
		}

		private static void OnIsSynchronizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refCollectionControl = (IFWDeferredCollectionViewControl<T>)d;
			bool bOldValue = (bool)e.OldValue;
			bool bNewValue = refCollectionControl.IsSynchronized;
			refCollectionControl.OnIsSynchronizedChanged(bOldValue, bNewValue);
		}

		protected virtual void OnIsSynchronizedChanged(bool oldIsSynchronized, bool newIsSynchronized)
		{
			RaiseIsSynchronizedChangedEvent(oldIsSynchronized, newIsSynchronized);
		}

		public event IFWGenericRoutedEventHandler<bool, bool> IsSynchronizedChanged
		{
			add { AddHandler(IsSynchronizedChangedEvent, value); }
			remove { RemoveHandler(IsSynchronizedChangedEvent, value); }
		}
		protected IFWGenericRoutedEventArgs<bool, bool> RaiseIsSynchronizedChangedEvent(bool arg, bool arg2)
		{
			return RaiseIsSynchronizedChangedEvent(this, arg, arg2);
		}

		/// <summary>
		/// Returns null for a null target; otherwise it returns the raised args, so callers can
		/// inspect them after routing.
		/// </summary>
		internal static IFWGenericRoutedEventArgs<bool, bool> RaiseIsSynchronizedChangedEvent(DependencyObject target, bool arg, bool arg2)
		{
			if (target == null)
			{
				return null;
			}

			IFWGenericRoutedEventArgs<bool, bool> args = new IFWGenericRoutedEventArgs<bool, bool>(arg, arg2) { RoutedEvent = IsSynchronizedChangedEvent };
			IFWRoutedEventHelper.RaiseEvent(target, args);
			return args;
		}

		protected virtual void OnSourceRealizedItemVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
		{
			var refSourceRealizedItemVM = sender as IFWCollectionRealizedItemVM;
			
			if (refSourceRealizedItemVM == null)
			{
				// Not sure if it can happen...
				return;
			}

			// One-shot handler: it unsubscribes and forgets every placeholder waiting on this item
			// before building, so a later VisualChanged does not rebuild again.
			refSourceRealizedItemVM.VisualChanged -= OnSourceRealizedItemVisualChanged;
			foreach (var refAwaitingControl in m_mapLoadingControlToAwaitedItem.Where(p => p.Value == refSourceRealizedItemVM).Select(p => p.Key).ToList())
			{
				m_mapLoadingControlToAwaitedItem.Remove(refAwaitingControl);
			}

			// Only a non-null new visual gets a prebuilt control; with a null visual the resync
			// below runs with no control waiting in the hand-off map.
			if (args.NewValue != null)
			{
				// Let's create now the control for this item
				var refNewControl = CreateControlForLoadedCollectionItem(refSourceRealizedItemVM) as Control;
				m_mapRealizedItemToDeferrelyCreatedControl[refSourceRealizedItemVM] = refNewControl;
			}

			BeforeUpdateItemSynchronisation();
			// Refresh the items of the internal collection which can now take care of creating the correct type of control for the concerned item
			m_refInternalControls.UpdateItemSynchronisation(sender as IFWCollectionRealizedItemVM);
			AfterUpdateItemSynchronisation();

			// Releases the count the placeholder has held since creation. For example, creating
			// the placeholder raises the count to 1, and the action finding the item still loading
			// leaves it at 1. This call then brings it back to 0 and sets IsSynchronized true.
			RemoveDeferredAction();
		}

		protected override void PrepareCollectionControls()
		{
			if (TypedInterface != null)
			{
				// Tracks the collection's RealizedItems property; the flag is then reset from the
				// current count.
				m_refInternalControls = new IFWSynchronizedCollection<IFWCollectionRealizedItemVM, Control>(Collection, "RealizedItems", ControlCreationEvaluationDelegate, CreateControlForCollectionItem, FinalizeRemoveControl);
				SetCollectionControls(m_refInternalControls);
				UpdateIsSynchronizedFlag();
			}

			// Runs even when TypedInterface is null and no controls were prepared.
			UpdateLoadingState();
		}

		protected override void OnUpdateControlForItemRequested(object sender, IFWGenericEventArgs<IFWCollectionRealizedItemVM> args)
		{
			if (m_refInternalControls == null)
			{
				return;
			}

			// Makes the synchronized collection rebuild the control for the given item.
			m_refInternalControls.UpdateItemSynchronisation(args.Param);
		}

		protected virtual bool ControlCreationEvaluationDelegate(IFWCollectionRealizedItemVM refSource)
		{
			// Returns false, so no control is created, only when the item's container interface
			// names a renderer without "WPF 2D"; an item with a null visual or a null container
			// interface still gets a control.
			if (refSource != null && refSource.Visual != null && refSource.Visual.ContainerInterface != null && !(refSource.Visual.ContainerInterface.Infos as IFWContainerInterfaceInfos).Renderer.Contains("WPF 2D"))
				return false;

			return true;
		}

		protected virtual Control CreateControlForCollectionItem(IFWCollectionRealizedItemVM refSource)
		{
			// A prebuilt control takes priority. It is removed from the map once taken, so the
			// next request for the same item builds anew.
			if (m_mapRealizedItemToDeferrelyCreatedControl.ContainsKey(refSource))
			{
				// This control has already been created in visual changed event handler method
				var refAlreadyAvailableControl = m_mapRealizedItemToDeferrelyCreatedControl[refSource];
				m_mapRealizedItemToDeferrelyCreatedControl.Remove(refSource);

				HandleCollectionControlCreated(refAlreadyAvailableControl);

				return refAlreadyAvailableControl;
			}

			if (refSource.Visual != null)
			{
				// Item visuals get one step less priority than their collection, through
				// DecreasePriority.
				refSource.Visual.Priority = IFWDispatcherPriority.DecreasePriority(Collection.Priority);
			}

			// Let's create a new control
			Control refNewControl = null;

			// Is the visual data of refSource is already available and available for display through a control ?
			if (refSource.Visual != null && refSource.Visual.EvaluateControlCreationPriority() == 0)
			{
				// Yes: No need to defer its creation...
				refNewControl = CreateControlForLoadedCollectionItem(refSource) as Control;
			}
			else
			{
				refNewControl = CreateControlForLoadingItem();
				// The closure captures the placeholder and the item; the pool runs it later on
				// this control's dispatcher.
				Action refActionToExecute = () =>
					{
						// no need to keel it anymore since it is about to execute...
						m_mapLoadingControlToPendingAction.Remove(refNewControl);

						// Let's be sure that the refSource hasn't been disposed before the deffered action is resolved...
						// If so, nothing more to do...
						if (refSource.HasBeenDisposed)
						{
							return;
						}

						// Check if the item is now loaded
						if (!refSource.IsLoading)
						{
							// Yes: Let's create the appropriate control now, but only if not errored too please...
							var refInitializedControl = CreateControlForLoadedCollectionItem(refSource) as Control;
							if (m_mapRealizedItemToDeferrelyCreatedControl.Count() != 0)
							{
								// Should never happen...
								throw new Exception("Bug !");
							}

							m_mapRealizedItemToDeferrelyCreatedControl[refSource] = refInitializedControl;

							BeforeUpdateItemSynchronisation();
							// Refresh the items of the internal collection which can now take care of creating the correct type of control for the concerned item
							m_refInternalControls.UpdateItemSynchronisation(refSource);
							AfterUpdateItemSynchronisation();

							RemoveDeferredAction();
						}
						else
						{
							// No: This item is asynchrounous, so we delay the control instanciation until the item is fully loaded
							m_mapLoadingControlToAwaitedItem[refNewControl] = refSource;
							refSource.VisualChanged += OnSourceRealizedItemVisualChanged;
						}
					};

				var refDeferredAction = new IFWDeferredActionDelegate(this, refActionToExecute);
				refDeferredAction.Priority = Collection.Priority; // The deferred action will take care of it self regarding the visual priority band change...

				m_mapLoadingControlToPendingAction[refNewControl] = refDeferredAction;

				// Counted when the action is queued, so IsSynchronized turns false while the
				// placeholder is outstanding.
				AddDeferredAction();

				IFWDeferredActionsPool.GetPoolForDispatcher(Dispatcher).Add(refDeferredAction);
			}

			// Placeholders and immediately built controls both pass through
			// HandleCollectionControlCreated; the prebuilt path above calls it on its own.
			HandleCollectionControlCreated(refNewControl);

			return refNewControl;
		}

		protected virtual void FinalizeRemoveControl(Control refElement)
		{
			// Withdrawing a still-queued action balances the AddDeferredAction made when the
			// placeholder was created.
			if (m_mapLoadingControlToPendingAction.ContainsKey(refElement))
			{
				// We need to remove the control from the deferred actions pool
				var refPendingAction = m_mapLoadingControlToPendingAction[refElement];
				IFWDeferredActionsPool.GetPoolForDispatcher(Dispatcher).Remove(refPendingAction);

				RemoveDeferredAction();

				m_mapLoadingControlToPendingAction.Remove(refElement);
			}

			// A placeholder whose action already ran and is waiting on VisualChanged also holds
			// one count: unsubscribe and release it.
			if (m_mapLoadingControlToAwaitedItem.ContainsKey(refElement))
			{
				m_mapLoadingControlToAwaitedItem[refElement].VisualChanged -= OnSourceRealizedItemVisualChanged;
				m_mapLoadingControlToAwaitedItem.Remove(refElement);

				RemoveDeferredAction();
			}

			CleanupCollectionControl(refElement);
		}

		protected virtual void BeforeUpdateItemSynchronisation()
		{
		}
		protected virtual void AfterUpdateItemSynchronisation()
		{
		}

		protected override void CleanUpCollectionControls()
		{
			// Withdraws this control's queued actions from the dispatcher's pool before the
			// synchronized collection is disposed.
			IFWDeferredActionsPool.GetPoolForDispatcher(Dispatcher).RemoveListItems(this);

			if (m_refInternalControls != null)
			{
				m_refInternalControls.Dispose();
				m_refInternalControls = null;
			}

			// Items still awaited after disposal are unsubscribed, and each one's count is
			// released.
			foreach (var refAwaitedItem in m_mapLoadingControlToAwaitedItem.Values)
			{
				refAwaitedItem.VisualChanged -= OnSourceRealizedItemVisualChanged;
				RemoveDeferredAction();
			}
			m_mapLoadingControlToAwaitedItem.Clear();

			// The pending-action map must be empty after the synchronized collection has been
			// disposed, or this throws.
			if (m_mapLoadingControlToPendingAction.Count() != 0)
			{
				throw new Exception("Shouldn't be any pending item after internal collection disposing !");
			}

			m_mapLoadingControlToPendingAction.Clear();
			m_mapRealizedItemToDeferrelyCreatedControl.Clear();

			if (CollectionControls != null)
				SetCollectionControls(null);
		}

		protected void AddDeferredAction()
		{
			// Each outstanding deferral adds one, and the change callback updates IsSynchronized.
			SetDeferredActionsCount(DeferredActionsCount + 1);
		}

		protected void RemoveDeferredAction()
		{
			SetDeferredActionsCount(DeferredActionsCount - 1);
		}

		protected void UpdateIsSynchronizedFlag()
		{
			SetIsSynchronized(DeferredActionsCount == 0);
		}

		protected override void OnCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
		{
			base.OnCollectionChanged(refOldValue, refNewValue);

			// Passes the current flag to the newly attached collection view model.
			if (refNewValue != null)
				refNewValue.IsCollectionViewControlSynchronized = IsSynchronized;
		}
	}
}
