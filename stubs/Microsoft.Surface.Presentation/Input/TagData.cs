// Stands in for Microsoft.Surface.Presentation.Input.TagData of the Microsoft Surface SDK: the
// identity of a tag (byte tag or identity tag) placed on a Surface device.
using System;

namespace Microsoft.Surface.Presentation.Input
{
    public struct TagData : IEquatable<TagData>
    {
        /// <summary>
        /// The data of a contact that is not a tag.
        /// </summary>
        public static readonly TagData None = new TagData();

        public TagData(long lSchema, long lSeries, long lExtendedValue, long lValue)
            : this()
        {
            Schema = lSchema;
            Series = lSeries;
            ExtendedValue = lExtendedValue;
            Value = lValue;
        }

        public long Schema { get; private set; }
        public long Series { get; private set; }
        public long ExtendedValue { get; private set; }
        public long Value { get; private set; }

        public static bool operator ==(TagData left, TagData right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TagData left, TagData right)
        {
            return !left.Equals(right);
        }

        public bool Equals(TagData other)
        {
            return Schema == other.Schema && Series == other.Series && ExtendedValue == other.ExtendedValue && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return (obj is TagData) && Equals((TagData)obj);
        }

        public override int GetHashCode()
        {
            return Schema.GetHashCode() ^ Series.GetHashCode() ^ ExtendedValue.GetHashCode() ^ Value.GetHashCode();
        }
    }
}
