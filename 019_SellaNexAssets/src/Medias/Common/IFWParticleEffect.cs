/*
 * Two browsable particle effects; Diffuse is first, so it is the zero default.
 */
using SellaNex.Attributes;

namespace SellaNex.Assets.Medias.Common
{
    public enum IFWParticleEffect
    {
        [IFWComposer(DisplayedName="Diffuse", IsBrowsable=true)]
        Diffuse,

        [IFWComposer(DisplayedName = "Emissive", IsBrowsable = true)]
        Emissive
    }
}
