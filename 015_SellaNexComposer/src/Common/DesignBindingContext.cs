using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Provides a way to encapsulate contextual data when fetching a value
    /// </summary>
    public class DesignBindingContext
    {
        #region Properties
        //--------------Properties--------------

        /// <summary>
        /// Value Trigger Specific Context
        /// </summary>
        public DesignTriggerVM TriggerContext { get; set; }

        #endregion //Properties
        #region Constructors
        //--------------Constructors--------------

        public DesignBindingContext()
        {
            // A null trigger context means the value is being fetched outside any trigger.
            TriggerContext = null;
        }

        #endregion //Constructors
    }
}
