/*
 * Templated control that holds a bindable Panel reference and takes its look from a default style
 * keyed by its own type. Its Panel change hook is empty, so the value serves bindings only.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using SellaNex.Commands;
using SellaNex.Composer.Common.Workspace.Panels;

namespace SellaNex.Composer.Controls
{
    public class PanelFooterControl : Control
    {
        #region Panel dependency property
        public static readonly DependencyProperty PanelProperty = DependencyProperty.Register("Panel", typeof(IPanel), typeof(PanelFooterControl), new FrameworkPropertyMetadata(null, OnPanelChanged));

        public IPanel Panel
        {
            get { return (IPanel)GetValue(PanelProperty); }
            set { SetValue(PanelProperty, value); }
        }

        private static void OnPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panelFooterControl = (PanelFooterControl)d;
            var oldPanel = (IPanel)e.OldValue;
            var newPanel = panelFooterControl.Panel;
            panelFooterControl.OnPanelChanged(oldPanel, newPanel);
        }

        protected virtual void OnPanelChanged(IPanel oldPanel, IPanel newPanel)
        {
        }
        #endregion Panel dependency property

        /// <summary>
        /// Overriding the default style key makes WPF look up a theme style keyed by
        /// PanelFooterControl instead of Control's; without a matching style the control shows no
        /// template.
        /// </summary>
        static PanelFooterControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelFooterControl), new FrameworkPropertyMetadata(typeof(PanelFooterControl)));
        }
    }
}
