using SellaNex.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace SellaNex.Assets.Effects
{
    /// <summary>
    /// Represents an adapter to use <see cref="BlurEffect"/> in the effect factory.
    /// </summary>
    public class IFWBlurEffectControl : IFWEffectControl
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
            if (newEffectDefinition != null && newEffectDefinition is IFWBlurEffectDefinitionVM)
            {
                // The blur radius is three times the definition value, e.g. 4 gives a radius of
                // 12.
                Effect = new BlurEffect()
                {
                    Radius = ((newEffectDefinition as IFWBlurEffectDefinitionVM).Radius * 3d)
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
