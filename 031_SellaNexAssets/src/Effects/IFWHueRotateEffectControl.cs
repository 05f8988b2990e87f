using SellaNex.Effects;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Effects
{
    /// <summary>
    /// Represents an adapter to use <see cref="Shaders.HueRotateEffect"/> in the effect factory.
    /// </summary>
    public class IFWHueRotateEffectControl : IFWEffectControl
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
            if (newEffectDefinition != null && newEffectDefinition is IFWHueRotateEffectDefinitionVM)
            {
                // A new shader instance is created on every definition change rather than updating
                // the existing one.
                Effect = new Shaders.HueRotateEffect()
                {
                    Angle = (newEffectDefinition as IFWHueRotateEffectDefinitionVM).Angle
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
