/*
 * Holds a dependency file's URI, size and optional last-modification date, set only through the
 * constructor since the setters are protected.
 */
#region using
using System;

#endregion
namespace SellaNex.Composer.Services
{
    public class ResourceDependencyDefinition
    {
        public string URI { get; protected set; }
        public long Length { get; protected set; }
        public DateTime? LastModificationDate { get; protected set; }

        public ResourceDependencyDefinition(string strURI, long lLength, DateTime? refLastModificationDate)
        {
            URI = strURI;
            Length = lLength;
            LastModificationDate = refLastModificationDate;
        }
    }
}
