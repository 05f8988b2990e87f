using System;
using System.IO;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Common;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Export
{
    /// <summary>
    /// An entry of an export selection whose data is the Uri of a media file.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "IFWExportedUri", DefaultContractType = typeof(IIFWContract))]
    public class IFWExportedUri : IFWAbstractExportedData
    {
        public Uri Uri
        {
            get { return Data as Uri; }
        }

        /// <summary>
        /// The kind of media the Uri resolves to ("Image", "Video", "Document"), set when the
        /// entry is sorted.
        /// </summary>
        public string MediaType { get; set; }

        /// <summary>
        /// The size of the file behind a local Uri; unknown for other Uris.
        /// </summary>
        public IFWFileSize FileSize
        {
            get
            {
                if (Uri != null && Uri.IsFile && File.Exists(Uri.LocalPath))
                {
                    return new FileInfo(Uri.LocalPath).Length;
                }
                return IFWFileSize.UNKNOWN_SIZE;
            }
        }

        public static IFWTypeDescriptor GetTypeDescriptor()
        {
            return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWExportedUri));
        }
    }
}
