/*
 * A user control that holds a grayscale factor as a dependency property. Each change of Factor
 * raises the bubbling EditorValueChanged event from this control, and the enclosing effects
 * collection editor handles that event by rebuilding its rows from the editors.
 */
using System.Windows;
using System.Windows.Controls;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    public partial class IFWGrayscaleEffectDefinitionTypeEditor : UserControl
    {
        #region Properties

        public double Factor
        {
            get { return (double)GetValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// Defaults to 0, which the effects collection editor treats as an inactive grayscale row,
        /// because only a factor above 0 counts as active.
        /// </summary>
        public static readonly DependencyProperty FactorProperty =
            DependencyProperty.Register("Factor", typeof(double), typeof(IFWGrayscaleEffectDefinitionTypeEditor), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(OnFactorChanged)));

        #endregion

        #region CLR callbacks

        private static void OnFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGrayscaleEffectDefinitionTypeEditor that = (IFWGrayscaleEffectDefinitionTypeEditor)d;
            double oldFactor = (double)e.OldValue;
            double newFactor = that.Factor;
            that.OnFactorChanged(oldFactor, newFactor);
        }

        #endregion

        #region Constructors

        public IFWGrayscaleEffectDefinitionTypeEditor()
        {
            InitializeComponent();
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Virtual, so a subclass can change the reaction. This version passes on only the fact of
        /// the change, without the old or new factor.
        /// </summary>
        protected virtual void OnFactorChanged(double oldFactor, double newFactor)
        {
            IFWEffectsCollectionTypeEditor.RaiseEditorValueChangedEvent(this);
        }

        #endregion
    }
}
