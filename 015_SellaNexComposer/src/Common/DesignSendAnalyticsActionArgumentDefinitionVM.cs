/*
 * Defines a named string argument for an analytics-sending action. The constructor sets the name
 * and a string value type, and CanBeFetched is always true. CreateDesignActionArgument produces a
 * DesignSendAnalyticsActionArgumentVM linked to both the action and this definition.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignSendAnalyticsActionArgumentDefinitionVM : DesignActionArgumentDefinitionVM
    {
        #region Constructors

        /// <summary>
        /// Gets this instance can be fetched.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be fetched; otherwise, <c>false</c>.
        /// </value>
        public override bool CanBeFetched
        {
            get
            {
                return true;
            }
        }

        #endregion
        #region Constructors
        public DesignSendAnalyticsActionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, string strParameterName)
            : base(refServicesLocator)
        {
            this.Name = strParameterName;
            // The type is always System.String whatever the name is; method arguments instead take
            // their type from reflection.
            this.ValueType = new DesignExplicitTypeVM(typeof(string));
        }
        #endregion

        #region Methods

        public override DesignActionArgumentVM CreateDesignActionArgument(DesignActionVM refAction)
        {
            return new DesignSendAnalyticsActionArgumentVM(refAction.ServicesLocator, refAction, this);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
