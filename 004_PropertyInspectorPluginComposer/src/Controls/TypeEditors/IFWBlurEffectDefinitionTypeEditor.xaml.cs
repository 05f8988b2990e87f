/*
 * A user control that holds a blur radius as a dependency property. Each change of Radius raises
 * the bubbling EditorValueChanged event from this control, and the enclosing effects collection
 * editor handles that event by rebuilding its rows from the editors.
 */
using System.Windows;
using System.Windows.Controls;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    public partial class IFWBlurEffectDefinitionTypeEditor : UserControl
    {
        #region Properties

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// Defaults to 0, which the effects collection editor reads as an inactive blur row,
        /// because only a radius above 0 counts as active.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(double), typeof(IFWBlurEffectDefinitionTypeEditor), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(OnRadiusChanged)));

        #endregion

        #region CLR callbacks

        private static void OnRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWBlurEffectDefinitionTypeEditor that = (IFWBlurEffectDefinitionTypeEditor)d;
            double oldRadius = (double)e.OldValue;
            double newRadius = that.Radius;
            that.OnRadiusChanged(oldRadius, newRadius);
        }

        #endregion

        #region Constructors

        public IFWBlurEffectDefinitionTypeEditor()
        {
            InitializeComponent();
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Virtual, so a subclass can change the reaction. This version passes on only the fact of
        /// the change, not the old or new radius.
        /// </summary>
        protected virtual void OnRadiusChanged(double oldRadius, double newRadius)
        {
            IFWEffectsCollectionTypeEditor.RaiseEditorValueChangedEvent(this);
        }

        #endregion
    }
}
