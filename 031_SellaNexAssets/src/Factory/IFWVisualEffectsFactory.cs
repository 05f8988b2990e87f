/*
 * Pairs effect definition view models with the controls that present them, for five kinds: blur,
 * grayscale, sepia, hue rotation and brightness. CreateVisualEffect builds the matching control
 * and hands it the definition. MatchesVisualEffect tells whether an existing control is of the
 * kind that CreateVisualEffect would build for a given definition.
 */
using SellaNex.Assets.Effects;
using SellaNex.Effects;

namespace SellaNex.Assets.Factory
{
	public class IFWVisualEffectsFactory
	{
		public static bool MatchesVisualEffect(IFWEffectControl refEffectControl, IFWAbstractEffectDefinitionVM refEffect)
		{
			// A null control, a null definition, or a pair of different kinds yields false. The
			// checks use is, so subclasses on either side also match.
			if( refEffectControl != null && refEffect != null )
			{
				if (refEffectControl is IFWBlurEffectControl && refEffect is IFWBlurEffectDefinitionVM)
					return true;

				if (refEffectControl is IFWGrayscaleEffectControl && refEffect is IFWGrayscaleEffectDefinitionVM)
					return true;

				if (refEffectControl is IFWSepiaEffectControl && refEffect is IFWSepiaEffectDefinitionVM)
					return true;

				if (refEffectControl is IFWHueRotateEffectControl && refEffect is IFWHueRotateEffectDefinitionVM)
					return true;

				if (refEffectControl is IFWBrightnessEffectControl && refEffect is IFWBrightnessEffectDefinitionVM)
					return true;
			}
	
			return false;
		}

		public static IFWEffectControl CreateVisualEffect(IFWAbstractEffectDefinitionVM refEffect)
		{
			// The type tests run in order and the first one that passes wins. A null or
			// unrecognised definition falls through to return null.
			if (refEffect != null)
			{
				if (refEffect is IFWBlurEffectDefinitionVM)
				{
					return new IFWBlurEffectControl { EffectDefinition = refEffect as IFWBlurEffectDefinitionVM };
				}

				if (refEffect is IFWGrayscaleEffectDefinitionVM)
				{
					return new IFWGrayscaleEffectControl { EffectDefinition = refEffect as IFWGrayscaleEffectDefinitionVM };
				}

				if (refEffect is IFWSepiaEffectDefinitionVM)
				{
					return new IFWSepiaEffectControl { EffectDefinition = refEffect as IFWSepiaEffectDefinitionVM };
				}

				if (refEffect is IFWHueRotateEffectDefinitionVM)
				{
					return new IFWHueRotateEffectControl { EffectDefinition = refEffect as IFWHueRotateEffectDefinitionVM };
				}

				if (refEffect is IFWBrightnessEffectDefinitionVM)
				{
					return new IFWBrightnessEffectControl { EffectDefinition = refEffect as IFWBrightnessEffectDefinitionVM };
				}
			}

			return null;
		}
	}
}
