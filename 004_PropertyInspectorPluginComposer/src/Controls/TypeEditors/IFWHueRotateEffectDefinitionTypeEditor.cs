/*
 * An editor control that exposes one double, Angle, as a dependency property loaded with its XAML.
 * Every change of Angle passes this editor to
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
    /// Interaction logic for IFWHueRotateEffectDefinitionTypeEditor.xaml
    /// </summary>
    public partial class IFWHueRotateEffectDefinitionTypeEditor : UserControl
    {
        #region Angle Property

        /// <summary>
        /// Angle defaults to 0.0. OnAngleChanged runs only when the value actually differs, so
        /// neither the initial default nor a repeated equal value sends a notification.
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register(
                "Angle",
                typeof(double),
                typeof(IFWHueRotateEffectDefinitionTypeEditor),
                new FrameworkPropertyMetadata(0.0, OnAngleChanged));

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWHueRotateEffectDefinitionTypeEditor editor = (IFWHueRotateEffectDefinitionTypeEditor)d;
            double oldFactor = (double)e.OldValue;
            double newFactor = editor.Angle;
            editor.OnAngleChanged(oldFactor, newFactor);
        }

        #endregion

        public IFWHueRotateEffectDefinitionTypeEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Neither angle is used; only the fact that a change happened is reported.
        /// </summary>
        protected virtual void OnAngleChanged(double oldAngle, double newAngle)
        {
            IFWEffectsCollectionTypeEditor.RaiseEditorValueChangedEvent(this);
        }
    }
}
