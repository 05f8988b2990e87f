using SellaNex.Controls.ItemsCollections;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Controls;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SellaNex.Composer.View.Controls
{
	/// <summary>
	/// Item for panel presenting a IDraggable view model.
	/// </summary>
	public class DraggablePanelItem : IFWListBoxItem
	{

		#region Properties
		/// <summary>
		/// Identifies the <see cref="CanBeSelected"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CanBeSelectedProperty = DependencyProperty.Register("CanBeSelected",
			typeof(bool), typeof(DraggablePanelItem),
			new FrameworkPropertyMetadata(true,
				new PropertyChangedCallback(OnCanBeSelectedChanged)));

		/// <summary>
		/// Gets / sets <see cref="CanBeSelected"/> dependency property.
		/// </summary>
		public bool CanBeSelected {
			get { return (bool) GetValue(CanBeSelectedProperty); } 
			set { SetValue(CanBeSelectedProperty, value); }
		}
		/// <summary>
		/// CanBeSelected property change handler.
		/// </summary>
		private static void OnCanBeSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DraggablePanelItem c = (DraggablePanelItem)d;
			bool oldCanBeSelected = (bool)e.OldValue;
			bool newCanBeSelected = c.CanBeSelected;
			c.OnCanBeSelectedChanged(oldCanBeSelected, newCanBeSelected);
		}
		/// <summary>
		/// CanBeSelected property change OnChanged method handler.
		/// </summary>
		protected virtual void OnCanBeSelectedChanged(bool oldCanBeSelected, bool newCanBeSelected)
		{
		}

		private bool bShouldSelect = false;
		#endregion			

		#region Methods

		/// <summary>
		/// Select the current item if the item can be selected.		
		/// </summary>
		protected override void TryToSelect()
		{
			// Selection only happens after an input-device press set bShouldSelect; a call without
			// a preceding press still runs the click command below but never selects.
			if (CanBeSelected && bShouldSelect)
			{
				PanelItemsCollection itemsCollection = IFWVisualHelper.FindAncestor<PanelItemsCollection>(this);
				if (itemsCollection != null && itemsCollection.Panel != null)
				{
					// Shift alone gives MultipleAdd, Ctrl alone gives Switch, Shift with Ctrl
					// gives AddToSelection; without multiple selection on the panel the keys are
					// ignored and Single is used.
					PanelItemSelectionMode selectionMode = PanelItemSelectionMode.Single;
					if (itemsCollection.Panel.AllowMultipleSelection)
					{
						if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
						{
							if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
							{
								selectionMode = PanelItemSelectionMode.ToggleRange;
							}
							else
							{
								selectionMode = PanelItemSelectionMode.Range;
							}
						}
						else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
						{
							selectionMode = PanelItemSelectionMode.Toggle;
						}

					}

					ISelectablePanelItemVM selectableVM = Content as ISelectablePanelItemVM;
					if (selectableVM != null)
					{
						itemsCollection.Panel.Select(selectableVM, selectionMode);
					}
				}
			}

			// The click command runs even when the item cannot be selected or no panel ancestor is
			// found.
			IMouseListenerPanelItemVM mouseVM = Content as IMouseListenerPanelItemVM;
			if (mouseVM != null && mouseVM.ClickedCommand != null)
			{
				mouseVM.ClickedCommand.Execute(mouseVM);
			}

			// Cleared so the next call selects only after a fresh press.
			bShouldSelect = false;
		}

		/// <summary>
		/// Process item selected.
		/// </summary>
		protected override void OnSelected(RoutedEventArgs e)
		{			
			base.OnSelected(e);
			ISelectablePanelItemVM refVM = Content as ISelectablePanelItemVM;
			if (refVM != null)
			{
				refVM.IsSelected = true;
			}
		}

		/// <summary>
		/// Process item unselected.
		/// </summary>
		protected override void OnUnselected(RoutedEventArgs e)
		{
			base.OnUnselected(e);
			ISelectablePanelItemVM refVM = Content as ISelectablePanelItemVM;
			if (refVM != null)
			{
				refVM.IsSelected = false;
			}
		}

		/// <summary>
		/// On mouse double-click.
		/// </summary>
		/// <param name="e">Mouse button event args.</param>
		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			IMouseListenerPanelItemVM refVM = Content as IMouseListenerPanelItemVM;
			if (refVM != null && refVM.DoubleClickedCommand != null)
			{
				refVM.DoubleClickedCommand.Execute(refVM);
				// Marked handled only when a command ran, so double-clicks on items without a
				// command keep routing.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handler for an input device pressed on the item.
		/// </summary>
		protected override void OnInputDeviceDown(InputEventArgs e)
		{
			base.OnInputDeviceDown(e);
			// Must be set before TryToSelect, which reads and then clears it.
			bShouldSelect = true;

			ISelectablePanelItemVM refVM = Content as ISelectablePanelItemVM;
			// An item that is already selected is not reselected on press, so pressing inside an
			// existing multi-selection leaves it intact for dragging.
			if (refVM != null && !refVM.IsSelected)
			{
				TryToSelect();
			}
		}
		/// <summary>
		/// Handler for the <see cref="UIElement.PreviewMouseRightButtonDown"/> event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
		{
			IMouseListenerPanelItemVM refVM = Content as IMouseListenerPanelItemVM;
			if (refVM != null && refVM.RightClickedCommand != null)
			{
				refVM.RightClickedCommand.Execute(refVM);
				// Handling the preview event stops the right button from reaching the item's own
				// press handling, so a right-click with a command does not change the selection.
				e.Handled = true;
			} 
		}
		/// <summary>
		/// Content changed callback. This method is invoked whenever the
		/// <see cref="ContentControl.Content"/> property changes.
		/// </summary>
		/// <param name="oldContent">The previous value of the
		/// <see cref="ContentControl.Content"/> property.</param>
		/// <param name="newContent">The new value of the
		/// <see cref="ContentControl.Content"/> property.</param>
		protected override void OnContentChanged(
			object oldContent,
			object newContent)
		{
			// The drag behavior and event subscriptions belong to the old content and are removed
			// before the new content is wired, so at most one DragBehavior is attached.
			if (oldContent != null)
			{
				BehaviorCollection behaviors = Interaction.GetBehaviors(this);
				if (behaviors != null)
				{
					DragBehavior behavior = behaviors.OfType<DragBehavior>().FirstOrDefault();
					if (behavior != null)
					{
						Interaction.GetBehaviors(this).Remove(behavior);
					}
				}

				if (oldContent is IDraggablePanelItemVM)
				{
					IDraggablePanelItemVM draggablePanelVM = oldContent as IDraggablePanelItemVM;
					draggablePanelVM.DraggedDataChanged -= OnDraggedDataChanged;
					draggablePanelVM.CanBeDraggedChanged -= OnCanBeDraggedChanged;
				}
			}
			if (newContent is IDraggablePanelItemVM)
			{
				IDraggablePanelItemVM draggablePanelVM = newContent as IDraggablePanelItemVM;
				DragBehavior behavior = new DragBehavior() { ServicesLocator = draggablePanelVM.ServicesLocator };
				behavior.DraggedData = draggablePanelVM.DraggedData;
				behavior.CanBeDragged = draggablePanelVM.CanBeDragged;
				if (!String.IsNullOrEmpty(draggablePanelVM.DragGhostKey))
				{
					// FindResource throws if the key is not found in scope, so an unknown ghost
					// key fails when content is set.
					behavior.DragGhostStyle = (Style)FindResource(draggablePanelVM.DragGhostKey);
				}

				// These handlers assume a DragBehavior is attached; it is added below in the same
				// branch.
				draggablePanelVM.DraggedDataChanged += OnDraggedDataChanged;
				draggablePanelVM.CanBeDraggedChanged += OnCanBeDraggedChanged;

				Interaction.GetBehaviors(this).Add(behavior);
			}
			base.OnContentChanged(oldContent, newContent);
		}

		/// <summary>
		/// Updates the DraggedData behavior property.
		/// </summary>
		private void OnDraggedDataChanged(object sender, IFWPropertyChangedEventArgs<object> args)
		{
			// A null new value is ignored, so the behavior keeps the last non-null dragged data.
			if (args.NewValue != null)
			{
				BehaviorCollection behaviors = Interaction.GetBehaviors(this);
				if (behaviors != null)
				{
					DragBehavior behavior = behaviors.OfType<DragBehavior>().FirstOrDefault();
					behavior.DraggedData = args.NewValue;
				}
			}
		}
		/// <summary>
		/// Updates the DragBehavior CanBeDragged behavior property.
		/// </summary>
		private void OnCanBeDraggedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			BehaviorCollection behaviors = Interaction.GetBehaviors(this);
			if (behaviors != null)
			{
				DragBehavior behavior = behaviors.OfType<DragBehavior>().FirstOrDefault();
				behavior.CanBeDragged = args.NewValue;
			}
		}
		#endregion

	}
}
