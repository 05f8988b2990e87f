using System.Linq;

using SellaNex.Events;

using SellaNex.MVVM.ViewModel;

using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Controls;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Definition of one action argument; subclasses create the matching argument for a given
    /// action.
    /// </summary>
    public abstract class DesignActionArgumentDefinitionVM : DesignNamedValueDefinitionVM
    {
        #region Members

        /// <summary>
        /// Default value.
        /// </summary>
        protected object m_refDefaultValue;

        #endregion

        #region Properties

        /// <summary>
        /// Default value.
        /// </summary>
        /// <remarks>
        /// Notified: yes (per design)
        /// </remarks>
        public object DefaultValue
        {
            get
            {
                return m_refDefaultValue;
            }
            set
            {
                object refOldValue = m_refDefaultValue;

                // Compares references, so a boxed value equal to the current one still counts as a
                // change and notifies.
                if (m_refDefaultValue != value)
                {
                    m_refDefaultValue = value;
                    HandleDefaultValueChanged(refOldValue, m_refDefaultValue);
                    NotifyPropertyChanged("DefaultValue");
                }
            }
        }

        /// <summary>
        /// Argument role
        /// </summary>
        /// <remarks>
        ///  Notified: no (per design)
        /// </remarks>
        public DesignActionArgumentRoles ArgumentRole { get; protected set; }

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Is fetchable? By default, no.
        /// </summary>
        /// <remarks>
        /// Notified: no (per design)
        /// </remarks>
        public virtual bool CanBeFetched { get { return false; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        protected DesignActionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
            // Every definition starts with the eNone role; subclasses set the real role.
            ArgumentRole = DesignActionArgumentRoles.eNone;
        }
        #endregion

        #region Abstract method

        /// <summary>
        /// Create a design action argument from this definition.
        /// </summary>
        /// <param name="refAction">Design action to link.</param>
        /// <returns>The design action argument instance.</returns>
        public abstract DesignActionArgumentVM CreateDesignActionArgument(DesignActionVM refAction);
        #endregion

        #region Event handlers
        /// <summary>
        /// Handle a default value change.
        /// </summary>
        /// <param name="refOldValue">Old default value.</param>
        /// <param name="refNewValue">New default value.</param>
        protected virtual void HandleDefaultValueChanged(object refOldValue, object refNewValue)
        {

        }
        #endregion

        #region Methods

        /// <summary>
        /// Dispose data.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
