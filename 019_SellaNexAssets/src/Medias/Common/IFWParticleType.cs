/*
 * Five browsable particle types, Sphere first and so the zero default value, with Image the only
 * one not named for a shape.
 */
using SellaNex.Attributes;

namespace SellaNex.Assets.Medias.Common
{
    public enum IFWParticleType
    {
        [IFWComposer(DisplayedName = "Sphere", IsBrowsable = true)]
        Sphere,

        [IFWComposer(DisplayedName = "Simple", IsBrowsable = true)]
        Simple,

        [IFWComposer(DisplayedName = "Vortex", IsBrowsable = true)]
        Vortex,

        [IFWComposer(DisplayedName = "Donut", IsBrowsable = true)]
        Donut,

        [IFWComposer(DisplayedName = "Image", IsBrowsable = true)]
        Image,
    }
    
}
