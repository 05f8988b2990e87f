using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Services;
using System;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Informations nécessaires à un stencil pour pouvoir s'affiche
    /// </summary>
    public class StencilContext
    {
        /// <summary>
        /// Action à faire une fois que le stencil posté par le process aura été affiché.
        /// </summary>
        public Action PostProcessAction;
        /// <summary>
        /// Référence du objet qui va inspirer les valeurs par défaut des named values...
        /// </summary>
        public ExternalAssetModel ReferenceExternalAsset { get; set; }
    }
}
