using System;

namespace SellaNex.WebBrowser
{
    /**
     * <summary>
     * Interface des Metadatas nécessaires au chargement du Web Engine souhaité.
     * </summary>
     */
    public interface IWebEngineMetadata
    {
        /// <summary>
        /// Members are read-only, so MEF can fill them from WebEngineAttribute.
        /// </summary>
        Type WebEngineType { get; }
        string WebEngine { get; }
        int Priority { get; }
    }
}
