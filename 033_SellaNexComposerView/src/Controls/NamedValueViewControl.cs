/*
 * Serves as the base view for a named value. It follows a view model and a services locator
 * through dependency properties, acts on the view model's scroll-target flag, and resolves a
 * drag-and-drop manager from the locator for subclasses to use. On Unloaded it replays both change
 * handlers with null so they detach, and on the next Loaded it replays them with the current
 * values. While the control is unloaded, m_bIsUnloaded blocks property changes from reaching the
 * handlers. A scroll request brings the control into view inside its nearest ScrollViewer, and
 * waits until the control is visible if it is not yet shown.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SellaNex.Composer.View.Controls
{
	public class NamedValueViewControl : Control
	{
		#region ViewModel

		public NamedValueViewVM ViewModel
		{
			get { return (NamedValueViewVM)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof(NamedValueViewVM), typeof(NamedValueViewControl),
				new FrameworkPropertyMetadata(
					null,
					OnViewModelChanged
				)
			);

		private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var namedValueView = (NamedValueViewControl)d;

			// Changes made while unloaded are dropped here; OnReloaded attaches whatever value is
			// current at that point.
			if (namedValueView.m_bIsUnloaded)
			{
				return;
			}

			var oldViewModel = (NamedValueViewVM)e.OldValue;
			var newViewModel = namedValueView.ViewModel;

			namedValueView.OnViewModelChanged(oldViewModel, newViewModel);
		}

		#endregion ViewModel

		#region ServicesLocator

		public IIFWServicesLocator ServicesLocator
		{
			get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
			set { SetValue(ServicesLocatorProperty, value); }
		}

		public static readonly DependencyProperty ServicesLocatorProperty =
			DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(NamedValueViewControl),
				new FrameworkPropertyMetadata(
					null,
					OnServicesLocatorChanged
				)
			);

		private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var namedValueView = (NamedValueViewControl)d;

			if (namedValueView.m_bIsUnloaded)
			{
				return;
			}

			var oldServicesLocator = (IIFWServicesLocator)e.OldValue;
			var newServicesLocator = namedValueView.ServicesLocator;

			namedValueView.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
		}

		#endregion ServicesLocator

		/// <summary>
		/// Set or cleared only in OnServicesLocatorChanged. Subclasses hook its drag events.
		/// </summary>
		protected IDragAndDropManager m_refDragAndDropManager;

		protected void OnViewModelIsScrollTargetChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			if (args.NewValue)
			{
				// Clearing the flag makes each request one-shot, so the view model can raise it
				// again later.
				ViewModel.IsScrollTarget = false;

				ForceScrollToControl();
			}
		}

		/// <summary>
		/// Holds the pending scroll while the control is hidden. A non-null value means a deferred
		/// scroll is already waiting.
		/// </summary>
		protected Action m_refIsVisibleChangedAction;

		protected void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// Unhooks on the first change to visible, so one deferral produces at most one
				// run.
				IsVisibleChanged -= OnIsVisibleChanged;
				if (m_refIsVisibleChangedAction != null)
				{
					// Background priority runs after pending layout and render work, so sizes and
					// positions are current when the scroll is measured.
					Dispatcher.BeginInvoke(new Action(() =>
						{
							if (m_refIsVisibleChangedAction != null)
							{
								m_refIsVisibleChangedAction();
								m_refIsVisibleChangedAction = null;
							}
						}),
						DispatcherPriority.Background);
				}
			}
		}

		private bool m_bIsUnloaded;

		public NamedValueViewControl()
		{
			Unloaded += OnUnloaded;
			Loaded += OnReloaded;
		}

		/// <summary>
		/// Detaches from the view model and locator so their change handlers unhook events from long-lived
		/// view models and the shared drag manager; they are attached again when the control is reloaded.
		/// </summary>
		protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Guards against a second Unloaded so handlers are not detached twice.
			if (m_bIsUnloaded)
			{
				return;
			}
			OnViewModelChanged(ViewModel, null);
			OnServicesLocatorChanged(ServicesLocator, null);
			m_bIsUnloaded = true;
		}

		private void OnReloaded(object sender, RoutedEventArgs e)
		{
			// The first Loaded after construction finds the flag false and does nothing, because
			// the initial attach came from the property callbacks.
			if (!m_bIsUnloaded)
			{
				return;
			}
			m_bIsUnloaded = false;
			OnViewModelChanged(null, ViewModel);
			OnServicesLocatorChanged(null, ServicesLocator);
		}

		protected virtual void OnViewModelChanged(NamedValueViewVM oldViewModel, NamedValueViewVM newViewModel)
		{
			if (oldViewModel != null)
			{
				oldViewModel.IsScrollTargetChanged -= OnViewModelIsScrollTargetChanged;
			}
			if (newViewModel != null)
			{
				newViewModel.IsScrollTargetChanged += OnViewModelIsScrollTargetChanged;

				// The view model may already be flagged before this control attaches, so the
				// request is honoured immediately.
				if (newViewModel.IsScrollTarget)
				{
					newViewModel.IsScrollTarget = false;

					ForceScrollToControl();
				}
			}
		}

		protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
		{
			if (oldServicesLocator != null)
			{
				// Dropping the old manager first means the field stays null if the new locator has
				// no IDragAndDropManager.
				m_refDragAndDropManager = null;
			}
			if (newServicesLocator != null)
			{
				if (newServicesLocator.HasService<IDragAndDropManager>())
				{
					m_refDragAndDropManager = newServicesLocator.Resolve<IDragAndDropManager>();
				}
			}
		}

		protected void ForceScrollToControl()
		{
			var scrollToControl = new Action(() =>
				{
#pragma warning disable CC0004 // Catch block cannot be empty
					// Any exception, for example from a failed ancestor lookup or transform, is
					// swallowed and the scroll is skipped.
					try
					{
						ScrollViewer scrollViewer = this.FindAncestor<ScrollViewer>();
						if (scrollViewer != null)
						{
							// The viewer's first logical child is taken as its content, so the
							// transform expresses this control's position in content coordinates.
							var enumerator = LogicalTreeHelper.GetChildren(scrollViewer).GetEnumerator();
							enumerator.MoveNext();
							var child = enumerator.Current as FrameworkElement;
							if (child != null)
							{
								var transform = TransformToAncestor(child);
								if (transform != null)
								{
									Rect controlRect = transform.TransformBounds(new Rect(new Point(0, 0), RenderSize));
									Rect scrollViewerRect = new Rect(new Point(0, 0), scrollViewer.RenderSize);
									// Scrolls only when the control's content-relative bounds miss
									// a rectangle of the viewer's size placed at the origin.
									if (!scrollViewerRect.IntersectsWith(controlRect))
									{
										// The offset goes to the control's vertical midpoint. For
										// example, a 40-high control whose top is at 500 in
										// content coordinates scrolls to 520.
										Point point = transform.Transform(new Point(0, ActualHeight / 2));
										scrollViewer.ScrollToVerticalOffset(point.Y);
									}
								}
							}
						}
					}
					catch (Exception) { }
#pragma warning restore CC0004 // Catch block cannot be empty
				});

			// When hidden, only the latest action is kept, and the visibility handler runs it
			// later.
			if (IsVisible)
			{
				scrollToControl();
			}
			else
			{
				m_refIsVisibleChangedAction = scrollToControl;
				IsVisibleChanged += OnIsVisibleChanged;
			}
		}
	}
}
