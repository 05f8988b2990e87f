/*
 * Provides a named-value view that acts as a binding source. It casts its view model to
 * NamedValueViewForBindingSourceVM and scrolls itself into view when that view model's undimmed
 * named value equals its own named value. The shared drag-and-drop manager tells every instance
 * about drags. This control accepts a drag only when the entered element belongs to it, the
 * property panel allows drops, and the dragged data is a NamedValueViewForEditionVM. It then
 * subscribes to the per-drag events, shows feedback while the pointer moves over it, and registers
 * its view model as the drop target; leave, cancel or completion removes that feedback and those
 * subscriptions.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.View.Controls
{
	public class NamedValueViewForBindingSourceControl : NamedValueViewControl
	{
		static NamedValueViewForBindingSourceControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NamedValueViewForBindingSourceControl), new FrameworkPropertyMetadata(typeof(NamedValueViewForBindingSourceControl)));
		}

		public NamedValueViewForBindingSourceControl()
		{

		}

		protected void OnViewModelStateChanged(object sender, IFWPropertyChangedEventArgs<NamedValueViewStates> args)
		{
			UpdateState();
		}

		protected void OnViewModelUndimmedNamedValueChanged(object sender, IFWPropertyChangedEventArgs<DesignNamedValueVM> args)
		{
			ScrollToControlIfUndimmed();
		}

		protected override void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
		{
			// Unhooks from the current manager before the base replaces it, then hooks the new
			// one, so an old manager is left with no handlers from this control.
			if (m_refDragAndDropManager != null)
			{
				m_refDragAndDropManager.DragEntered -= OnDragEntered;
				m_refDragAndDropManager.DragStarted -= OnDragStarted;
			}

			base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);

			if (m_refDragAndDropManager != null)
			{
				m_refDragAndDropManager.DragEntered += OnDragEntered;
				m_refDragAndDropManager.DragStarted += OnDragStarted;
			}
		}

		protected override void OnViewModelChanged(NamedValueViewVM oldViewModel, NamedValueViewVM newViewModel)
		{
			if (oldViewModel != null)
			{
				(oldViewModel as NamedValueViewForBindingSourceVM).UndimmedNamedValueChanged -= OnViewModelUndimmedNamedValueChanged;
			}

			base.OnViewModelChanged(oldViewModel, newViewModel);

			UpdateState();

			if (newViewModel != null)
			{
				(newViewModel as NamedValueViewForBindingSourceVM).UndimmedNamedValueChanged += OnViewModelUndimmedNamedValueChanged;
			}

			// Also runs when the new view model is null; the helper then does nothing.
			ScrollToControlIfUndimmed();
		}

		protected void UpdateState()
		{
		}

		protected void ScrollToControlIfUndimmed()
		{
			if (ViewModel != null)
			{
				if ((ViewModel as NamedValueViewForBindingSourceVM).UndimmedNamedValue != null)
				{
					// The pending-action check keeps a second scroll from being queued while a
					// deferred one waits.
					if ((ViewModel as NamedValueViewForBindingSourceVM).UndimmedNamedValue == ViewModel.NamedValue &&
						m_refIsVisibleChangedAction == null)
					{
						ForceScrollToControl();
					}
				}
			}
		}

		private void OnDragEntered(object sender, IFWGenericEventArgs<object> e)
		{
			if (e.Param is FrameworkElement)
			{
				// e.Param may be this control or one of its descendants, so FindAncestor walks up
				// to the owning view.
				var namedValueViewWPF = e.Param as NamedValueViewForBindingSourceControl ?? (e.Param as FrameworkElement).FindAncestor<NamedValueViewForBindingSourceControl>();
				// Every instance hears the shared event. Comparing view models picks out the one
				// the drag entered.
				if (namedValueViewWPF != null && namedValueViewWPF.ViewModel == ViewModel)
				{
					if (m_refDragAndDropManager != null &&
						m_refDragAndDropManager.IsAllowedDrop(DropTargetType.PropertyPanel) &&
						m_refDragAndDropManager.DraggedData is NamedValueViewForEditionVM)
					{
						AllowDrop = true;

						// These per-drag subscriptions last until CleanUpDragFeedback removes them
						// on leave, cancel or completion.
						m_refDragAndDropManager.DragMovedOver += OnDragMovedOver;
						m_refDragAndDropManager.DragLeft += OnDragLeft;
						m_refDragAndDropManager.ItemDropped += OnDrop;
						m_refDragAndDropManager.DragCanceled += OnDragCanceled;
						m_refDragAndDropManager.DragCompleted += OnDragCompleted;
					}
					else
					{
						AllowDrop = false;
					}
				}
			}
		}

		private void OnDragMovedOver(object sender, DragEventArgs args)
		{
			if (ViewModel != null)
			{
				(ViewModel as NamedValueViewForBindingSourceVM).ShowDragDropFeedback = true;
			}
		}

		private void OnDragLeft(object sender, IFWGenericEventArgs<object> e)
		{
			CleanUpDragFeedback();
		}

		protected void OnDrop(object sender, IFWGenericEventArgs<object> e)
		{
			if (ViewModel != null && m_refDragAndDropManager != null)
			{
				m_refDragAndDropManager.SetDropTarget(ViewModel, null, -1);
			}
		}

		private void OnDragCompleted(object sender, System.EventArgs e)
		{
			CleanUpDragFeedback();
		}

		private void OnDragCanceled(object sender, System.EventArgs e)
		{
			CleanUpDragFeedback();
		}

		protected void OnDragStarted(object sender, IFWGenericEventArgs<object> e)
		{
			if (ViewModel != null && m_refDragAndDropManager != null)
			{
				// Only the control whose view model is being dragged reacts.
				if (m_refDragAndDropManager.DraggedData == ViewModel)
				{
					if (ViewModel.BindingServiceClient != null)
					{
						// Clears the client's binding source unless it already points at this
						// named value.
						if (ViewModel.BindingServiceClient.CurrentBindingSource != ViewModel.NamedValue)
						{
							ViewModel.BindingServiceClient.SetBindingSource(null);
						}
					}
				}
			}
		}

		/// <summary>
		/// Hides the feedback and removes only the per-drag handlers. DragEntered and DragStarted
		/// stay hooked until the locator changes.
		/// </summary>
		private void CleanUpDragFeedback()
		{
			if (ViewModel != null)
			{
				(ViewModel as NamedValueViewForBindingSourceVM).ShowDragDropFeedback = false;
			}

			if (m_refDragAndDropManager != null)
			{
				m_refDragAndDropManager.DragMovedOver -= OnDragMovedOver;
				m_refDragAndDropManager.DragLeft -= OnDragLeft;
				m_refDragAndDropManager.ItemDropped -= OnDrop;
				m_refDragAndDropManager.DragCanceled -= OnDragCanceled;
				m_refDragAndDropManager.DragCompleted -= OnDragCompleted;
			}
		}
	}
}
