/*
 * Checks that a stroke description with a relative icon path keeps that path unchanged for both
 * the normal and the selected icon.
 */
using SellaNex.Common;
using Xunit;

namespace Program.Tests
{
    public class StrokeInfoTests
    {
        [Fact]
        public void RelativeIconPath_IsKept()
        {
            var stroke = new IFWStrokeInfo("2|2|1|Icons/Pen.png|True");

            Assert.Equal("Icons/Pen.png", stroke.StrokeIcon);
            Assert.Equal("Icons/Pen.png", stroke.SelectedStrokeIcon);
        }
    }
}
