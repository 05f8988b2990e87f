/*
 * Selects trigger thumbs in its own preview mouse handlers, working through the ScenePanelVM held
 * in its DataContext. Each handler resolves the clicked element, taking a content element's
 * Parent, and stops unless both that element and the view model exist. A left press takes focus,
 * swaps selection to the clicked thumb, or nulls SelectedTrigger when the element's data context
 * is the panel itself, and marks the event handled. A right press swaps selection likewise, then
 * calls TriggerElementShowPopUp, leaving the event unhandled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Scene.Plugin.Composer.View;
using Scene.Plugin.Composer;

namespace Scene.Plugin.Composer.View
{
    public class TriggerThumbsControl : ListBox
    {
        static TriggerThumbsControl()
        {
            // Overriding the default style key makes WPF look up a theme style keyed by this type
            // instead of the ListBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TriggerThumbsControl), 
                new FrameworkPropertyMetadata(typeof(TriggerThumbsControl)));
        }

        public TriggerThumbsControl()
            : base()
        {
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
        }
        
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement frameworkElement;
            // Text elements such as a Run are content elements, not FrameworkElements, so the
            // handler climbs to their Parent to reach a DataContext.
            if (e.OriginalSource is FrameworkContentElement)
            {
                frameworkElement = ((FrameworkContentElement)e.OriginalSource).Parent as FrameworkElement;                                                    
            }
            else
            {
                frameworkElement = e.OriginalSource as FrameworkElement;
            }

            var panelVM = this.DataContext as ScenePanelVM;

            if (frameworkElement == null || panelVM == null)
                return;

            if (frameworkElement.DataContext is TriggerThumb)
            {
                if (panelVM.SelectedTrigger != null)
                    panelVM.SelectedTrigger.IsSelected = false;

                var clickedThumb = frameworkElement.DataContext as TriggerThumb;
                clickedThumb.IsSelected = true;
                panelVM.TriggerElementShowPopUp();
            }
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken on every left press, before any early return, so keyboard input
            // reaches this list even when the click is ignored.
            Keyboard.Focus(this);
            FrameworkElement frameworkElement;
            if (e.OriginalSource is FrameworkContentElement)
            {
                frameworkElement = ((FrameworkContentElement)e.OriginalSource).Parent as FrameworkElement;
            }
            else
            {
                frameworkElement = e.OriginalSource as FrameworkElement;
            }

            var panelVM = this.DataContext as ScenePanelVM;

            if (frameworkElement == null || panelVM == null)
                return;

            if (frameworkElement.DataContext is TriggerThumb)
            {
                var clickedThumb = frameworkElement.DataContext as TriggerThumb;
                if (!clickedThumb.IsSelected)
                {
                    if (panelVM.SelectedTrigger != null)                  
                        panelVM.SelectedTrigger.IsSelected = false;

                    clickedThumb.IsSelected = true;
                }
                else
                {
                    clickedThumb.IsSelected = true;
                }
            }
            else if (frameworkElement.DataContext is ScenePanelVM)
                panelVM.SelectedTrigger = null;

            // Once past the null checks, every left press is marked handled, even on neither a
            // thumb nor the panel, so ListBox selection never acts on it.
            e.Handled = true;
        }
    }
}
