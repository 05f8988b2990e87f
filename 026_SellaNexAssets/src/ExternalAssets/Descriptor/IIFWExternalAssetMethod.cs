using Google.Apis.Discovery;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// Additional method information for external assets 
    /// </summary>
    public interface IIFWExternalAssetMethod : IMethod
    {
        /// <summary>
        /// <para>true : means that the current method is an external asset method</para>
        /// <para>false : means that the current method is not an external asset method</para>
        /// </summary>
        bool IsExternalAsset { get; }

        /// <summary>
        /// The title of the method (used for display purpose by the editor)
        /// If no title is found, the IMethod.Id will be used instead
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Design asset to use as a plugin design accelerator
        /// </summary>
        string TemplateDesignAcceleratorFileName { get; }
    }
}
