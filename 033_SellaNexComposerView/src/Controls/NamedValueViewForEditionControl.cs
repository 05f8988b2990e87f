/*
 * Provides a named-value view for editing. It copies the view model's ViewState into
 * NamedValueViewState and combines its own ShowCaption with the view model's into the read-only
 * ResultingShowCaption. Through the shared drag-and-drop manager it sets the view model's
 * IsDragged when that view model is dragged, and sets IsBindingDragged while a binding source is
 * dragged. When it is selected or shows binding values, it accepts drops of a
 * NamedValueViewForBindingSourceVM and then registers its view model as the drop target. Drag end,
 * completion and cancellation reset those flags, and completion, cancellation and leaving also
 * remove the feedback and per-drag handlers.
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
	public class NamedValueViewForEditionControl : NamedValueViewControl
	{
		#region NamedValueViewState

		/// <summary>
		/// Stays Editable until a view model supplies a state through UpdateState.
		/// </summary>
		public static readonly DependencyProperty NamedValueViewStateProperty =
			DependencyProperty.Register("NamedValueViewState", typeof(NamedValueViewStates), typeof(NamedValueViewForEditionControl),
				new FrameworkPropertyMetadata(
					NamedValueViewStates.Editable,
					OnNamedValueViewStateChanged
				)
			);

		public NamedValueViewStates NamedValueViewState
		{
			get { return (NamedValueViewStates)GetValue(NamedValueViewStateProperty); }
			set { SetValue(NamedValueViewStateProperty, value); }
		}

		private static void OnNamedValueViewStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var namedValueView = (NamedValueViewForEditionControl)d;

			var oldNamedValueViewState = (NamedValueViewStates)e.OldValue;
			var newNamedValueViewState = namedValueView.NamedValueViewState;

			namedValueView.OnNamedValueViewStateChanged(oldNamedValueViewState, newNamedValueViewState);
		}

		#endregion NamedValueViewState

		#region ShowCaption

		/// <summary>
		/// Lets the control's user suppress the caption independently of the view model.
		/// </summary>
		public static readonly DependencyProperty ShowCaptionProperty =
			DependencyProperty.Register("ShowCaption", typeof(bool), typeof(NamedValueViewForEditionControl),
				new FrameworkPropertyMetadata(
					true,
					OnShowCaptionChanged
				)
			);

		public bool ShowCaption
		{
			get { return (bool)GetValue(ShowCaptionProperty); }
			set { SetValue(ShowCaptionProperty, value); }
		}

		private static void OnShowCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var namedValueView = (NamedValueViewForEditionControl)d;

			var oldShowCaption = (bool)e.OldValue;
			var newShowCaption = namedValueView.ShowCaption;

			namedValueView.OnShowCaptionChanged(oldShowCaption, newShowCaption);
		}

		protected virtual void OnShowCaptionChanged(bool oldShowCaption, bool newShowCaption)
		{
			if (ViewModel != null)
			{
				// Both must be true; with ShowCaption false and the view model's true,
				// ResultingShowCaption becomes false. Without a view model the previous result is
				// kept.
				SetResultingShowCaption(newShowCaption && ViewModel.ShowCaption);
			}
		}

		#endregion ShowCaption

		#region ResultingShowCaption

		/// <summary>
		/// The key is private, so only this class and its subclasses can set the value, through
		/// SetResultingShowCaption.
		/// </summary>
		private static readonly DependencyPropertyKey ResultingShowCaptionPropertyKey = DependencyProperty.RegisterReadOnly(
			"ResultingShowCaption",
			typeof(bool),
			typeof(NamedValueViewForEditionControl),
			new FrameworkPropertyMetadata(
				true,
				OnResultingShowCaptionChanged
			)
		);

		public static readonly DependencyProperty ResultingShowCaptionProperty =
			ResultingShowCaptionPropertyKey.DependencyProperty;

		public bool ResultingShowCaption
		{
			get { return (bool)GetValue(ResultingShowCaptionProperty); }
		}

		protected void SetResultingShowCaption(bool value)
		{
			SetValue(ResultingShowCaptionPropertyKey, value);
		}

		private static void OnResultingShowCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var namedValueView = (NamedValueViewForEditionControl)d;

			var oldResultingShowCaption = (bool)e.OldValue;
			var newResultingShowCaption = namedValueView.ResultingShowCaption;

			namedValueView.OnResultingShowCaptionChanged(oldResultingShowCaption, newResultingShowCaption);
		}

		/// <summary>
		/// Extension point for subclasses; the base does nothing.
		/// </summary>
		protected virtual void OnResultingShowCaptionChanged(bool oldResultingShowCaption, bool newResultingShowCaption)
		{

		}

		#endregion ResultingShowCaption

		static NamedValueViewForEditionControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NamedValueViewForEditionControl), new FrameworkPropertyMetadata(typeof(NamedValueViewForEditionControl)));
		}

		public NamedValueViewForEditionControl()
		{

		}

		protected void OnViewModelStateChanged(object sender, IFWPropertyChangedEventArgs<NamedValueViewStates> args)
		{
			UpdateState();
		}

		/// <summary>
		/// Unhooks the old view model's events before the base detaches its own, then hooks the new
		/// view model's after the base attaches.
		/// </summary>
		protected override void OnViewModelChanged(NamedValueViewVM oldViewModel, NamedValueViewVM newViewModel)
		{
			if (oldViewModel != null)
			{
				oldViewModel.ViewStateChanged -= OnViewModelStateChanged;
				oldViewModel.ShowCaptionChanged -= OnViewModelShowCaptionChanged;
			}

			base.OnViewModelChanged(oldViewModel, newViewModel);

			if (newViewModel != null)
			{
				newViewModel.ViewStateChanged += OnViewModelStateChanged;
				newViewModel.ShowCaptionChanged += OnViewModelShowCaptionChanged;

				// Recomputed on every new view model because its ShowCaption can differ from the
				// last one; a null view model leaves the result unchanged.
				SetResultingShowCaption(ShowCaption && newViewModel.ShowCaption);
			}

			UpdateState();
		}

		/// <summary>
		/// Writes the view model's state back, so a value set from outside is replaced while a view
		/// model exists. Setting X when the view model holds Y triggers a second callback that sets
		/// Y again, and then the value stops changing.
		/// </summary>
		protected virtual void OnNamedValueViewStateChanged(NamedValueViewStates oldNamedValueViewState, NamedValueViewStates newNamedValueViewState)
		{
			UpdateState();
		}

		protected virtual void OnViewModelShowCaptionChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			// args.NewValue is the view model's new caption flag, combined with this control's
			// own.
			SetResultingShowCaption(ShowCaption && args.NewValue);
		}

		protected override void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
		{
			// Same order as the base rule: detach from the current manager, let the base replace
			// it, and then attach to the new manager.
			if (m_refDragAndDropManager != null)
			{
				m_refDragAndDropManager.DragStarted -= OnDragStarted;
				m_refDragAndDropManager.DragEntered -= OnDragEntered;
				m_refDragAndDropManager.DragCanceled -= OnDragCanceled;
				m_refDragAndDropManager.DragCompleted -= OnDragCompleted;
				m_refDragAndDropManager.DragEnded -= OnDragEnded;
			}

			base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);

			if (m_refDragAndDropManager != null)
			{
				m_refDragAndDropManager.DragStarted += OnDragStarted;
				m_refDragAndDropManager.DragEntered += OnDragEntered;
				m_refDragAndDropManager.DragCanceled += OnDragCanceled;
				m_refDragAndDropManager.DragCompleted += OnDragCompleted;
				m_refDragAndDropManager.DragEnded += OnDragEnded;
			}
		}

		protected void UpdateState()
		{
			if (ViewModel != null)
			{
				// The view model's ViewState is the source for NamedValueViewState.
				NamedValueViewState = ViewModel.ViewState;
			}
		}

		private void OnDragStarted(object sender, IFWGenericEventArgs<object> e)
		{
			if (m_refDragAndDropManager != null && ViewModel != null)
			{
				// A binding-source drag marks every edition view that has a view model. An
				// ordinary drag marks only the view whose view model is the dragged data.
				if (m_refDragAndDropManager.DraggedData is NamedValueViewForBindingSourceVM)
				{
					(ViewModel as NamedValueViewForEditionVM).IsBindingDragged = true;
				}
				else
				{
					if (m_refDragAndDropManager.DraggedData == ViewModel)
					{
						(ViewModel as NamedValueViewForEditionVM).IsDragged = true;
					}
				}
			}
		}

		private void OnDragEntered(object sender, IFWGenericEventArgs<object> e)
		{
			if (ViewModel != null)
			{
				// Only a selected view, or one showing binding values, considers becoming a drop
				// target.
				if (ViewModel.IsSelected ||
					(ViewModel as NamedValueViewForEditionVM).ViewType == NamedValueViewTypes.eBindingValues)
				{

					if (e.Param is FrameworkElement)
					{
						var namedValueViewWPF = e.Param as NamedValueViewForEditionControl ?? (e.Param as FrameworkElement).FindAncestor<NamedValueViewForEditionControl>();

						// Every instance hears the shared event; matching view models selects the
						// view the drag entered.
						if (namedValueViewWPF != null && namedValueViewWPF.ViewModel == ViewModel)
						{
							if (m_refDragAndDropManager != null &&
								m_refDragAndDropManager.IsAllowedDrop(DropTargetType.PropertyPanel) &&
								m_refDragAndDropManager.DraggedData is NamedValueViewForBindingSourceVM)
							{
								AllowDrop = true;

								// Only move, leave and drop are subscribed per drag. Cancel and
								// completion stay hooked from the locator setup and clean these
								// up.
								m_refDragAndDropManager.DragMovedOver += OnDragMovedOver;
								m_refDragAndDropManager.DragLeft += OnDragLeft;
								m_refDragAndDropManager.ItemDropped += OnDrop;

								if (ViewModel != null)
								{
									(ViewModel as NamedValueViewForEditionVM).ShowDragDropFeedback = true;
								}
							}
							else
							{
								AllowDrop = false;
							}
						}
					}
				}
			}
		}

		private void OnDragMovedOver(object sender, DragEventArgs args)
		{
		}

		private void OnDragLeft(object sender, IFWGenericEventArgs<object> e)
		{
			CleanUpDragFeedback();
		}

		protected void OnDrop(object sender, IFWGenericEventArgs<object> e)
		{
			if (ViewModel != null && m_refDragAndDropManager != null)
			{
				// Registers this view model as the drop target, passing null and -1 unchanged.
				m_refDragAndDropManager.SetDropTarget(ViewModel, null, -1);
			}
		}

		/// <summary>
		/// Resets both drag flags, then removes the feedback and per-drag handlers.
		/// </summary>
		private void OnDragCompleted(object sender, System.EventArgs e)
		{
			if (ViewModel != null)
			{
				(ViewModel as NamedValueViewForEditionVM).IsBindingDragged = false;
				(ViewModel as NamedValueViewForEditionVM).IsDragged = false;
			}
			CleanUpDragFeedback();
		}

		/// <summary>
		/// Resets both flags without touching feedback or the per-drag handlers.
		/// </summary>
		private void OnDragEnded(object sender, System.EventArgs e)
		{
			if (ViewModel != null)
			{
				(ViewModel as NamedValueViewForEditionVM).IsBindingDragged = false;
				(ViewModel as NamedValueViewForEditionVM).IsDragged = false;
			}
		}

		/// <summary>
		/// Same reset and cleanup as completion.
		/// </summary>
		private void OnDragCanceled(object sender, System.EventArgs e)
		{
			if (ViewModel != null)
			{
				(ViewModel as NamedValueViewForEditionVM).IsBindingDragged = false;
				(ViewModel as NamedValueViewForEditionVM).IsDragged = false;
			}
			CleanUpDragFeedback();
		}

		/// <summary>
		/// Removes only the handlers added in OnDragEntered; the five manager-wide handlers stay
		/// until the locator changes.
		/// </summary>
		private void CleanUpDragFeedback()
		{
			if (ViewModel != null)
			{
				(ViewModel as NamedValueViewForEditionVM).ShowDragDropFeedback = false;
			}
			if (m_refDragAndDropManager != null)
			{
				m_refDragAndDropManager.DragMovedOver -= OnDragMovedOver;
				m_refDragAndDropManager.DragLeft -= OnDragLeft;
				m_refDragAndDropManager.ItemDropped -= OnDrop;
			}
		}
	}
}
