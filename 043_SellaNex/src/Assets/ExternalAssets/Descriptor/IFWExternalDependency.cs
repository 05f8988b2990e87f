/*
 * A plain data record for one external dependency: its URI, version and an error message.
 */
using System;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    public class IFWExternalDependency
    {
        public Uri Path { get; set; }

        public System.Version Version { get; set; }

        public string ErrorMessage { get; set; }
    }
}
