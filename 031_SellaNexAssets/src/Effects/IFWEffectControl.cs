using SellaNex.Effects;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Effects
{
    /// <summary>
    /// Represents an abstract filter control container.
    /// </summary>
    public abstract class IFWEffectControl : ContentControl
    {
        #region Public members

        #region EffectDefinition property

        /// <summary>
        /// Identifies the <see cref="EffectDefinition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectDefinitionProperty =
            DependencyProperty.Register("EffectDefinition", typeof(IFWAbstractEffectDefinitionVM), typeof(IFWEffectControl),
            new FrameworkPropertyMetadata(default(IFWAbstractEffectDefinitionVM), new PropertyChangedCallback(OnEffectDefinitionChanged)));
        /// <summary>
        /// Gets or sets the <see cref="EffectDefinition"/> property. 
        /// This dependency property indicates the viewmodel of the effect wrapped by the control.
        /// </summary>
        public IFWAbstractEffectDefinitionVM EffectDefinition
        {
            // Each concrete control turns the definition into its own Effect when this value
            // changes.
            get { return (IFWAbstractEffectDefinitionVM)GetValue(EffectDefinitionProperty); }
            set { SetValue(EffectDefinitionProperty, value); }
        }
        /// <summary>
        /// <see cref="EffectDefinitionProperty"/> property changed handler.
        /// </summary>
        /// <param name="d">IFWEffectControl that changed its EffectDefinition.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnEffectDefinitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the callback is registered only for this type and its
            // subclasses.
            IFWEffectControl source = (IFWEffectControl)d;
            IFWAbstractEffectDefinitionVM oldValue = (IFWAbstractEffectDefinitionVM)e.OldValue;
            // The new value is read from the property, so subclasses receive the effective value.
            IFWAbstractEffectDefinitionVM newValue = source.EffectDefinition;
            source.OnEffectDefinitionChanged(oldValue, newValue);
        }

        #endregion

        /// <summary>
        /// Method called when <see cref="EffectDefinition"/> property is changed. Implement this method to do specialized tasks.
        /// </summary>
        /// <param name="oldEffectDefinition">The old effect definition value.</param>
        /// <param name="newEffectDefinition">The new effect definition value.</param>
        protected abstract void OnEffectDefinitionChanged(IFWAbstractEffectDefinitionVM oldEffectDefinition, IFWAbstractEffectDefinitionVM newEffectDefinition);

        #endregion

        #region Protected members

        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        protected IFWEffectControl()
        {
        }

        #endregion
    }
}
