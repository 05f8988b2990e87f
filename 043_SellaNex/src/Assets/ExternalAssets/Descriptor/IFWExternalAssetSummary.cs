/*
 * A plain data bag describing one external asset: its name and display text, icon URI, path,
 * whether it can be dropped on a design scene, and its export and converter details. All
 * properties are freely settable and nothing checks them against each other.
 */
using System.Collections.Generic;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    public class IFWExternalAssetSummary
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public System.Uri Icon { get; set; }

        public string Path { get; set; }

        public bool CanBeDroppedOnDesignScene { get; set; }

        public string TemplateDesignAcceleratorFileName { get; set; }
        
        public bool IsExportInterface { get; set; }

        public string ExportMethodName { get; set; }

        public bool IsConverter { get; set; }

        public List<IFWMethodInfo> ConverterMethods { get; set; }
    }
}
