using System;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Action definition for a drawing component's stroke method, edited with a dedicated stroke
    /// editor.
    /// </summary>
    public class DesignDotNetChangeStrokeActionDefinition : DesignMethodActionDefinitionVM
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDotNetChangeStrokeActionDefinition"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="refMethodInfo">The method info.</param>
        /// <param name="refMethodType">Type of the method.</param>
        public DesignDotNetChangeStrokeActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfo, PartEnumType refMethodType)
            : base(refServicesLocator, refMethodInfo, refMethodType, true)
        {
            Name = "Change stroke";
            Description = "Change the width and color of the active pen";
            Category = "Drawing";
        }
        #endregion
        #region Methods

        /// <summary>
        /// Creates the action editor.
        /// </summary>
        /// <returns>
        /// The new created editor.
        /// </returns>
        public override Composer.Extensibility.Interfaces.IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            // The same local editor is returned whether or not bIsRemote is set.
            return new ChangeStrokeActionEditorVM(m_refServicesLocator, this.Name, this.Description);
        }
        #endregion
    }
}
