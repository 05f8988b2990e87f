using System;
using System.ComponentModel;
using SellaNex.Input.Tag;
using Xunit;

namespace Program.Tests
{
    public class TagValueTests
    {
        [Fact]
        public void MarkupText_ConvertsToTagValues()
        {
            // Tag visualization definitions take Schema, Series, ExtendedValue and Value as text in
            // markup, through the TagValue type converter.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(TagValue));

            Assert.Equal(new TagValue(255), converter.ConvertFrom("0xFF"));
            Assert.Equal(new TagValue(-12), converter.ConvertFrom(" -12 "));
            Assert.True(((TagValue)converter.ConvertFrom("*")).IsAny);
            Assert.Equal("0xff", converter.ConvertTo(new TagValue(255), typeof(string)));
            // Negative values print as 16 hex digits and read back to the same number.
            Assert.Equal(new TagValue(-12), TagValue.FromString(new TagValue(-12).ToString()));
        }

        [Fact]
        public void UnparsableText_FailsInConverter_AndIsInvalidThroughImplicitCast()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(TagValue));

            Assert.Throws<FormatException>(() => converter.ConvertFrom("0x"));
            Assert.Throws<ArgumentNullException>(() => TagValue.FromString(""));

            TagValue invalid = "tag";
            Assert.Equal(TagValue.Invalid, invalid);
            Assert.False(invalid.IsSpecific || invalid.IsAny);
            Assert.Null((long?)invalid);
        }
    }
}
