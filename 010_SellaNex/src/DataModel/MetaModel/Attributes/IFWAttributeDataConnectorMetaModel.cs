/*
 * Holds the settings of an attribute data connector as a bindable view model: a connector string,
 * an auto-update switch, an interval number and a string-to-string configuration map. Each of the
 * four property setters runs the same sequence. A virtual Validate hook decides whether to accept
 * the value, the field is stored, and a virtual Handle hook runs. Then the base class's
 * NotifyPropertyChanged is called with the property name, and a typed event carries the old and
 * new values. Subclasses change behaviour by overriding the Validate and Handle hooks, not the
 * setters.
 */
namespace SellaNex.DataModel.MetaModel.Attributes
{
    public class IFWAttributeDataConnectorMetaModel : SellaNex.MVVM.ViewModel.IFWViewModel
    {
        /// <summary>
        /// Starts as null, so the first assignment of a non-null string passes validation and
        /// reports null as the old value.
        /// </summary>
        protected string m_refConnector;
        protected bool m_refIsAutoUpdateEnabled;
        /// <summary>
        /// Starts at 0, and no range is checked, so any int that differs from the current value is
        /// stored.
        /// </summary>
        protected int m_refAutoUpdateInterval;
        /// <summary>
        /// Starts as null. Edits made inside the dictionary bypass the setter and raise no
        /// notification.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, string> m_refConfigurations;

        public string Connector
        {
            get
            {
                return m_refConnector;
            }

            set
            {
                // The old value is captured before the field is overwritten, so both the hook and
                // the event can report both sides of the change.
                string refOldValue = m_refConnector;
                if (ValidateConnectorChange(refOldValue, value))
                {
                    m_refConnector = value;
                    // Handle runs after the field is updated but before listeners are told, so an
                    // override sees the new value in place and can finish dependent work first.
                    HandleConnectorChanged(refOldValue, m_refConnector);
                    NotifyPropertyChanged("Connector");
                    // The typed event follows the name-based notification. For example, changing
                    // "A" to "B" raises it with old "A" and new "B".
                    RaiseConnectorChanged(refOldValue, m_refConnector);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> ConnectorChanged;
        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it calls each subscriber
        /// synchronously with this instance as sender.
        /// </summary>
        protected void RaiseConnectorChanged(string refOldValue, string refNewValue)
        {
            if (ConnectorChanged != null)
            {
                ConnectorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateConnectorChange(string refOldValue, string refRequestedValue)
        {
            // String != compares contents, so assigning an equal string built elsewhere counts as
            // no change.
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleConnectorChanged(string refOldValue, string refNewValue) { }

        public bool IsAutoUpdateEnabled
        {
            get
            {
                return m_refIsAutoUpdateEnabled;
            }

            set
            {
                bool refOldValue = m_refIsAutoUpdateEnabled;
                if (ValidateIsAutoUpdateEnabledChange(refOldValue, value))
                {
                    m_refIsAutoUpdateEnabled = value;
                    HandleIsAutoUpdateEnabledChanged(refOldValue, m_refIsAutoUpdateEnabled);
                    NotifyPropertyChanged("IsAutoUpdateEnabled");
                    RaiseIsAutoUpdateEnabledChanged(refOldValue, m_refIsAutoUpdateEnabled);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsAutoUpdateEnabledChanged;
        protected void RaiseIsAutoUpdateEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAutoUpdateEnabledChanged != null)
            {
                IsAutoUpdateEnabledChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// With this default, setting false on a fresh instance, whose field is already false, is
        /// rejected and raises nothing. Setting true passes.
        /// </summary>
        protected virtual bool ValidateIsAutoUpdateEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        protected virtual void HandleIsAutoUpdateEnabledChanged(bool refOldValue, bool refNewValue) { }

        public int AutoUpdateInterval
        {
            get
            {
                return m_refAutoUpdateInterval;
            }

            set
            {
                int refOldValue = m_refAutoUpdateInterval;
                if (ValidateAutoUpdateIntervalChange(refOldValue, value))
                {
                    m_refAutoUpdateInterval = value;
                    HandleAutoUpdateIntervalChanged(refOldValue, m_refAutoUpdateInterval);
                    NotifyPropertyChanged("AutoUpdateInterval");
                    RaiseAutoUpdateIntervalChanged(refOldValue, m_refAutoUpdateInterval);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<int> AutoUpdateIntervalChanged;
        protected void RaiseAutoUpdateIntervalChanged(int refOldValue, int refNewValue)
        {
            if (AutoUpdateIntervalChanged != null)
            {
                AutoUpdateIntervalChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// For example, going from 0 to 30 returns true and the event carries 0 and 30. Assigning
        /// 30 again returns false.
        /// </summary>
        protected virtual bool ValidateAutoUpdateIntervalChange(int refOldValue, int refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        protected virtual void HandleAutoUpdateIntervalChanged(int refOldValue, int refNewValue) { }

        public System.Collections.Generic.Dictionary<string, string> Configurations
        {
            get
            {
                return m_refConfigurations;
            }

            set
            {
                System.Collections.Generic.Dictionary<string, string> refOldValue = m_refConfigurations;
                if (ValidateConfigurationsChange(refOldValue, value))
                {
                    m_refConfigurations = value;
                    HandleConfigurationsChanged(refOldValue, m_refConfigurations);
                    NotifyPropertyChanged("Configurations");
                    RaiseConfigurationsChanged(refOldValue, m_refConfigurations);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<System.Collections.Generic.Dictionary<string, string>> ConfigurationsChanged;
        protected void RaiseConfigurationsChanged(System.Collections.Generic.Dictionary<string, string> refOldValue, System.Collections.Generic.Dictionary<string, string> refNewValue)
        {
            if (ConfigurationsChanged != null)
            {
                ConfigurationsChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<System.Collections.Generic.Dictionary<string, string>>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateConfigurationsChange(System.Collections.Generic.Dictionary<string, string> refOldValue, System.Collections.Generic.Dictionary<string, string> refRequestedValue)
        {
            // Dictionary == compares references, so assigning the same instance is ignored even
            // after its contents changed. A new dictionary with identical entries counts as a
            // change.
            return !(refOldValue == refRequestedValue);
        }
        protected virtual void HandleConfigurationsChanged(System.Collections.Generic.Dictionary<string, string> refOldValue, System.Collections.Generic.Dictionary<string, string> refNewValue) { }
    }
}
