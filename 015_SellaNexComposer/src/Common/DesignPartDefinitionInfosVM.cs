/*
 * Holds three lists of extra property, trigger and action definitions, each created empty when an
 * instance is built.
 */
namespace SellaNex.Composer.Common
{
    using System.Collections.Generic;

    public class DesignPartDefinitionInfosVM
    {
        #region Properties

        public List<DesignPropertyDefinitionVM> VirtualProperties { get; set; }

        public List<DesignTriggerDefinitionVM> VirtualTriggers { get; set; }

        public List<DesignActionDefinitionVM> VirtualActions { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Starting every list empty lets callers add entries to a new instance without null
        /// checks.
        /// </summary>
        public DesignPartDefinitionInfosVM()
        {
            VirtualProperties = new List<DesignPropertyDefinitionVM>();
            VirtualTriggers = new List<DesignTriggerDefinitionVM>();
            VirtualActions = new List<DesignActionDefinitionVM>();
        }

        #endregion
    }
}
