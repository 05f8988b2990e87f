using System;
using SellaNex.Controls.Helpers.Image;
using Xunit;

namespace Program.Tests
{
    // The images manager steps down through resolutions when a bitmap cannot be had at the one
    // asked for, and the image source asks again when the area shown outgrows the resolution.
    public class ImageResolutionTests
    {
        [Fact]
        public void Resolutions_step_down_to_VeryLow_and_no_further()
        {
            Assert.Equal(IFWImageResolution.High, IFWImageResolution.VeryHigh.GetLowerResolution());
            Assert.Equal(IFWImageResolution.VeryLow, IFWImageResolution.Low.GetLowerResolution());
            Assert.Throws<InvalidOperationException>(() => IFWImageResolution.VeryLow.GetLowerResolution());
        }

        [Fact]
        public void A_resolution_is_lower_than_an_area_larger_than_its_square_and_Original_never_is()
        {
            Assert.True(IFWImageResolution.Low.IsLowerThanSize(600, 500));
            Assert.False(IFWImageResolution.Low.IsLowerThanSize(500, 500));
            Assert.False(IFWImageResolution.Original.IsLowerThanSize(100000, 100000));
        }
    }
}
