using System;

namespace SellaNex.SystemCore.Reflection
{
    /// <summary>
    /// Represents the role composer of the resource.
    /// </summary>
    public enum IFWComposerResourceRole
    {
        /// <summary>
        /// Resource has no role.
        /// </summary>
        None,
        /// <summary>
        /// Resource is related to Image.
        /// </summary>
        Image,
        /// <summary>
        /// Resource is related to Video.
        /// </summary>
        Video,
        /// <summary>
        /// Resource is related to Document.
        /// </summary>
        Document,
        /// <summary>
        /// Resource is related to Sound.
        /// </summary>
        Sound,
        /// <summary>
        /// Resource is related to DeepZoom application.
        /// </summary>
        DeepZoom,
        /// <summary>
        /// Resource is related to 3D Object.
        /// </summary>
        Object3D,
        /// <summary>
        /// Resource is related to ExportInterface application.
        /// </summary>
        ExportInterface,
        /// <summary>
        /// Resource is related to Unity application.
        /// </summary>
        UnityApplication,
        /// <summary>
        /// Resource is related to Icon.
        /// </summary>
        Icon,
        /// <summary>
        /// Parameter whose value the composer edits through the export interface editor.
        /// </summary>
        Editable,
        /// <summary>
        /// Parameter or property declared by an external asset descriptor.
        /// </summary>
        Input,
        /// <summary>
        /// Property holding a name.
        /// </summary>
        Name,
    }
}
