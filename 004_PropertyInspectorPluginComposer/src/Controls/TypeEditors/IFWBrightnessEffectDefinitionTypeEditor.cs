/*
 * An editor control that exposes one double, Factor, as a dependency property loaded with its
 * XAML. Every change of Factor passes this editor to
 * IFWEffectsCollectionTypeEditor.RaiseEditorValueChangedEvent.
 */
using SellaNex.Composer.Controls;
using SellaNex.Controls;
using SellaNex.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    /// <summary>
    /// Interaction logic for IFWBrightnessEffectDefinitionTypeEditor.xaml
    /// </summary>
    public partial class IFWBrightnessEffectDefinitionTypeEditor : UserControl
    {
        #region Factor Property

        /// <summary>
        /// Factor defaults to 0.0. OnFactorChanged runs only when the value actually differs, so
        /// neither the initial default nor a repeated equal value sends a notification.
        /// </summary>
        public static readonly DependencyProperty FactorProperty =
            DependencyProperty.Register(
                "Factor",
                typeof(double),
                typeof(IFWBrightnessEffectDefinitionTypeEditor),
                new FrameworkPropertyMetadata(0.0, OnFactorChanged));

        public double Factor
        {
            get { return (double)GetValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }

        private static void OnFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWBrightnessEffectDefinitionTypeEditor editor = (IFWBrightnessEffectDefinitionTypeEditor)d;
            double oldFactor = (double)e.OldValue;
            double newFactor = editor.Factor;
            editor.OnFactorChanged(oldFactor, newFactor);
        }

        #endregion

        public IFWBrightnessEffectDefinitionTypeEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Neither value is used; only the fact that a change happened is reported.
        /// </summary>
        protected virtual void OnFactorChanged(double oldFactor, double newFactor)
        {
            IFWEffectsCollectionTypeEditor.RaiseEditorValueChangedEvent(this);
        }
    }
}
