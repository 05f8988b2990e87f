/*
 * Turns mouse presses inside a trigger/action list into selection changes and context pop-ups.
 * Both handlers first resolve the pressed element, using the parent when the hit is a content
 * element. They stop unless the control's DataContext is a TriggersActionsPanel. Then they branch
 * on the element's DataContext: a TriggerActionThumb selects its Tag object or its DesignTrigger
 * through the ISelectionService resolved from the thumb's ServicesLocator, while the panel itself
 * clears trigger and action selection or shows the background pop-up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using InteractivityPanel.Plugin.Composer.ViewModels;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common;
using SellaNex.Helpers;

namespace InteractivityPanel.Plugin.Composer.Views
{
    public class TriggersActionsControl : ItemsControl
    {
        static TriggersActionsControl()
        {
            // Points the default style key at this type so a theme style keyed to
            // TriggersActionsControl is applied instead of the plain ItemsControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TriggersActionsControl), new FrameworkPropertyMetadata(typeof(TriggersActionsControl)));
        }

        public TriggersActionsControl()
        {
            // Preview events tunnel from the root, so these handlers run before any item content
            // sees the press.
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
        }

        void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement source;

            if (e.OriginalSource == null)
                return;

            // Content elements such as text runs are not FrameworkElements, so their parent is
            // used to reach a DataContext and Tag; a null or non-FrameworkElement parent leaves
            // source null and the handler returns.
            if (e.OriginalSource is FrameworkContentElement)
                source = ((FrameworkContentElement)e.OriginalSource).Parent as FrameworkElement;
            else
                source = e.OriginalSource as FrameworkElement;

            var triggerPanel = DataContext as TriggersActionsPanel;

            if (source == null || triggerPanel == null)
                return;

            if (source.DataContext is TriggerActionThumb)
            {
                var tat = (TriggerActionThumb) source.DataContext;

                // An unselected thumb is selected first, so the pop-up applies to the item that
                // was right-clicked rather than to the previous selection.
                if (!tat.IsSelected)
                {
                    var tatSource = source.DataContext as TriggerActionThumb;
                    // When the Tag holds an ISelectableObject that object is selected; otherwise
                    // the thumb's DesignTrigger is selected.
                    var source_associatedObject = source.Tag as ISelectableObject;
                    if (source_associatedObject != null)
                    {
                        tatSource.ServicesLocator.Resolve<ISelectionService>().Select(source_associatedObject, true);
                    }
                    else
                    {
                        tatSource.ServicesLocator.Resolve<ISelectionService>().Select(tatSource.DesignTrigger, true);
                    }

                    // Queued on the dispatcher so the pop-up opens after this handler returns,
                    // once the selection call has run; an already selected thumb opens it at once.
                    Dispatcher.BeginInvoke(new Action(() => triggerPanel.ElementShowPopUp()));
                }
                else
                {
                    triggerPanel.ElementShowPopUp();
                }
            }
            else if (source.DataContext is TriggersActionsPanel)
            {
                triggerPanel.BackgroundShowPopUp();
            }
        }

        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken on every left press, even when a later check returns early.
            Keyboard.Focus(this);

            FrameworkElement source;

            if (e.OriginalSource == null)
                return;

            if (e.OriginalSource is FrameworkContentElement)
                source = ((FrameworkContentElement)e.OriginalSource).Parent as FrameworkElement;
            else
                source = e.OriginalSource as FrameworkElement;

            var triggerPanel = DataContext as TriggersActionsPanel;

            if (source == null || triggerPanel == null)
                return;

            // Presses on a button or anywhere inside one are left to the button, with no selection
            // change.
            if (source is Button || IFWVisualHelper.FindAncestor<Button>(source) != null)
                return;

            if (source.DataContext is TriggerActionThumb)
            {
                var tatSource = source.DataContext as TriggerActionThumb;
                var source_associatedObject = source.Tag as ISelectableObject;
                // With no Shift or Ctrl held, the Tag object and the trigger swap the boolean
                // passed to Select depending on whether the trigger is already selected. With a
                // modifier held, the thumb toggles its trigger's selection.
                if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) &&
                    !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (!tatSource.DesignTrigger.IsSelected)
                    {
                        if (source_associatedObject != null)
                        {
                            tatSource.ServicesLocator.Resolve<ISelectionService>().Select(source_associatedObject, true);
                        }
                        else
                        {
                            tatSource.ServicesLocator.Resolve<ISelectionService>().Select(tatSource.DesignTrigger, false);
                        }
                    }
                    else
                    {
                        if (source_associatedObject != null)
                        {
                            tatSource.ServicesLocator.Resolve<ISelectionService>().Select(source_associatedObject, false);
                        }
                        else
                        {
                            tatSource.ServicesLocator.Resolve<ISelectionService>().Select(tatSource.DesignTrigger, true);
                        }
                    }
                }
                else
                    tatSource.ToggleAssociatedTriggerSelection();

                // Handling the preview also keeps ordinary MouseLeftButtonDown handlers on the
                // items from running.
                e.Handled = true;
            }
            else if (source.DataContext is TriggersActionsPanel)
            {
                var selectionService = triggerPanel.ServicesLocator.Resolve<ISelectionService>();
                // A click on the empty background clears only trigger and action view models, and
                // other selected items stay selected.
                selectionService.Unselect((item) => item is DesignTriggerVM || item is DesignActionVM);
            }
        }
    }
}
