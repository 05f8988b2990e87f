/*
 * Checks that the image cache reports a miss and gives null bytes when the data stored for a URI
 * cannot be read as an image. A new GUID in each URI keeps earlier entries out.
 */
using System;
using SellaNex.Helpers;
using Xunit;

namespace Program.Tests
{
    public class ImageCacheHelperTests
    {
        [Fact]
        public void GetImage_IsAMiss_WhenStoredBytesAreNotAnImage()
        {
            var uri = new Uri("http://example.org/" + Guid.NewGuid() + ".png");
            IFWImageCacheHelper.StoreImage(uri, ImageCacheType.Image, new byte[] { 1, 2, 3 });

            byte[] bytes;
            Assert.False(IFWImageCacheHelper.GetImage(uri, ImageCacheType.Image, out bytes));
            Assert.Null(bytes);
        }
    }
}
