using SellaNex.Effects;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Effects
{
    /// <summary>
    /// Represents an adapter to use <see cref="Shaders.BrightnessEffect"/> in the effect factory.
    /// </summary>
    public class IFWBrightnessEffectControl : IFWEffectControl
    {
        #region Protected members

        /// <summary>
        /// Method called when <see cref="EffectDefinition"/> property is changed.
        /// </summary>
        /// <param name="oldEffectDefinition">The old effect definition value.</param>
        /// <param name="newEffectDefinition">The new effect definition value.</param>
        protected override void OnEffectDefinitionChanged(IFWAbstractEffectDefinitionVM oldEffectDefinition, IFWAbstractEffectDefinitionVM newEffectDefinition)
        {
            // A definition of another kind, or null, removes the effect instead of keeping the
            // previous one.
            if (newEffectDefinition != null && newEffectDefinition is IFWBrightnessEffectDefinitionVM)
            {
                // The factor is passed unscaled, unlike sepia and grayscale which divide by 100.
                Effect = new Shaders.BrightnessEffect()
                {
                    Amount = (newEffectDefinition as IFWBrightnessEffectDefinitionVM).Factor
                };
            }
            else
            {
                Effect = null;
            }
        }

        #endregion
    }
}
