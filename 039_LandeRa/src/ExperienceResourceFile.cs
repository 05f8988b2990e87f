using System;
using System.Xml.Serialization;

namespace LandeRa
{
    /// <summary>
    /// One file of an experience, as read from its manifest: where it sits (Path, FileName), its
    /// size and date, and its transfer status against another copy of the experience.
    /// </summary>
    [Serializable]
    public class ExperienceResourceFile : IComparable<ExperienceResourceFile>
    {
        /// <summary>
        /// Transfer status: unChanged files stay, added ones are sent, exist ones were already sent
        /// by an earlier attempt, removed ones are deleted.
        /// </summary>
        public enum _status
        {
            unChanged = 0,
            added = 1,
            exist = 2,
            removed = 3
        }

        public string FileName { get; set; }
        public string Path { get; set; }
        public long Length { get; set; }
        public DateTime? LastModificationDate { get; set; }
        public string Type { get; set; }
        public int Status { get; set; }
        public string Key { get; set; }
        public string Hash { get; set; }
        public bool Alternate { get; set; }
        public bool IsDefaultSnapshot { get; set; }

        /// <summary>
        /// Name of the archive that carries this file, or null when it travels alone.
        /// </summary>
        public string SourceFileName { get; set; }

        [XmlIgnore]
        public Uri Uri { get; set; }

        public int CompareTo(ExperienceResourceFile other)
        {
            int result = String.CompareOrdinal(Path, other.Path);
            if (result == 0)
            {
                result = String.CompareOrdinal(FileName, other.FileName);
            }
            return result;
        }
    }
}
