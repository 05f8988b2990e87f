/*
 * Templated control with a bindable Panel, an UnderlineTitleBrush and an attached ShowPanelButtons
 * flag. The flag is registered with the Inherits option, so a value set on an ancestor reaches
 * descendants unless they set their own. Styling comes from a default style keyed by this type,
 * which the static constructor registers. The change hooks for Panel and the brush are empty
 * virtual methods.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Controls;
using SellaNex.Commands;
using SellaNex.Composer.Common.Workspace.Panels;

namespace SellaNex.Composer.Controls
{
    public class PanelTitleControl : Control
    {
        #region ShowPanelButtons attached dependency property

        // Using a DependencyProperty as the backing store for ShowPanelButtons.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowPanelButtonsProperty = DependencyProperty.RegisterAttached("ShowPanelButtons", typeof(bool), typeof(PanelTitleControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnShowPanelButtonsChanged));

        /// <summary>
        /// Reads the effective value, which may come from an ancestor through inheritance; the
        /// default is false.
        /// </summary>
        public static bool GetShowPanelButtons(DependencyObject d)
        {
            return (bool)d.GetValue(ShowPanelButtonsProperty);
        }

        /// <summary>
        /// Setting the value on an element turns the flag on or off for that element's subtree
        /// through inheritance.
        /// </summary>
        public static void SetShowPanelButtons(DependencyObject d, bool value)
        {
            d.SetValue(ShowPanelButtonsProperty, value);
        }

        private static void OnShowPanelButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldShowPanelButtons = (bool)e.OldValue;
            var newShowPanelButtons = (bool)d.GetValue(ShowPanelButtonsProperty);
        }

        #endregion ShowPanelButtons attached dependency property


        #region Panel dependency property
        public static readonly DependencyProperty PanelProperty = DependencyProperty.Register("Panel", typeof(IPanel), typeof(PanelTitleControl), new FrameworkPropertyMetadata(null, OnPanelChanged));

        public IPanel Panel
        {
            get { return (IPanel)GetValue(PanelProperty); }
            set { SetValue(PanelProperty, value); }
        }

        private static void OnPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panelTitleControl = (PanelTitleControl)d;
            var oldPanel = (IPanel)e.OldValue;
            var newPanel = panelTitleControl.Panel;
            panelTitleControl.OnPanelChanged(oldPanel, newPanel);
        }

        /// <summary>
        /// This empty hook is reached on each Panel change with the old and new values, and
        /// subclasses can override it to react.
        /// </summary>
        protected virtual void OnPanelChanged(IPanel oldPanel, IPanel newPanel)
        {
        }
        #endregion Panel dependency property

        #region UnderlineTitleBrush dependency property
        /// <summary>
        /// The brush is null until a style or binding supplies one, and its change hook is empty.
        /// </summary>
        public static readonly DependencyProperty UnderlineTitleBrushProperty = DependencyProperty.Register("UnderlineTitleBrush", typeof(Brush), typeof(PanelTitleControl), new FrameworkPropertyMetadata(null, OnUnderlineTitleBrushChanged));

        public Brush UnderlineTitleBrush
        {
            get { return (Brush)GetValue(UnderlineTitleBrushProperty); }
            set { SetValue(UnderlineTitleBrushProperty, value); }
        }

        private static void OnUnderlineTitleBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panelTitleControl = (PanelTitleControl)d;
            var oldUnderlineTitleBrush = (Brush)e.OldValue;
            var newUnderlineTitleBrush = panelTitleControl.UnderlineTitleBrush;
            panelTitleControl.OnUnderlineTitleBrushChanged(oldUnderlineTitleBrush, newUnderlineTitleBrush);
        }

        protected virtual void OnUnderlineTitleBrushChanged(Brush oldUnderlineTitleBrush, Brush newUnderlineTitleBrush)
        {
        }
        #endregion UnderlineTitleBrush dependency property

        /// <summary>
        /// Points DefaultStyleKey at this type, so the theme style for PanelTitleControl is used
        /// rather than Control's.
        /// </summary>
        static PanelTitleControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelTitleControl), new FrameworkPropertyMetadata(typeof(PanelTitleControl)));
        }
    }
}
