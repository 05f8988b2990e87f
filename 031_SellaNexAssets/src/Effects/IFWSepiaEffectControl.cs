using SellaNex.Effects;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Effects
{
    /// <summary>
    /// Represents an adapter to use <see cref="Shaders.SepiaEffect"/> in the effect factory.
    /// </summary>
    public class IFWSepiaEffectControl : IFWEffectControl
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
            if (newEffectDefinition != null && newEffectDefinition is IFWSepiaEffectDefinitionVM)
            {
                // The factor is a percentage scaled to 0..1 for the shader, e.g. 50 becomes 0.5.
                Effect = new Shaders.SepiaEffect()
                {
                    Amount = (newEffectDefinition as IFWSepiaEffectDefinitionVM).Factor / 100d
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
