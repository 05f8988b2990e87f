/*
 * Adds two interned string properties, Container and ContainerStyle, to an abstract visual model.
 * Each setter runs the same sequence: a virtual Validate hook decides whether to apply the value,
 * the field stores the interned string, a Handle hook forwards the change to the attached model
 * listener, then the generic property-change notification and a typed per-property event fire, in
 * that order. FillPropertiesFrom copies both values from another instance through these setters.
 */
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Visuals
{
    public abstract class ContainableVisualModel : VisualModel
    {

        /// <summary>
        /// Stored interned, so equal container names share one string instance; null is kept as
        /// null.
        /// </summary>
        protected string m_strContainer;
        public string Container
        {
            get
            {
                return m_strContainer;
            }
            set
            {
                string strOldContainer = m_strContainer;
                // With the default hook, assigning a value equal to the current one (by string
                // content, including null to null) does nothing and raises no notification.
                if (ValidateContainerChange(strOldContainer, value))
                {
                    m_strContainer = value != null ? string.Intern(value) : null;
                    HandleContainerChanged(strOldContainer, m_strContainer);
                    NotifyPropertyChanged(nameof(Container), strOldContainer, m_strContainer);
                    RaiseContainerChanged(strOldContainer, m_strContainer);
                }
            }
        }
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<string> ContainerChanged;
        protected void RaiseContainerChanged(string refOldValue, string refNewValue)
        {
            if (ContainerChanged != null)
            {
                ContainerChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected string m_strContainerStyle;
        public string ContainerStyle
        {
            get
            {
                return m_strContainerStyle;
            }
            set
            {
                string strOldContainerStyle = m_strContainerStyle;
                if (ValidateContainerStyleChange(strOldContainerStyle, value))
                {
                    m_strContainerStyle = value != null ? string.Intern(value) : null;
                    HandleContainerStyleChanged(strOldContainerStyle, m_strContainerStyle);
                    NotifyPropertyChanged(nameof(ContainerStyle), strOldContainerStyle, m_strContainerStyle);
                    RaiseContainerStyleChanged(strOldContainerStyle, m_strContainerStyle);
                }
            }
        }
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<string> ContainerStyleChanged;
        protected void RaiseContainerStyleChanged(string refOldValue, string refNewValue)
        {
            if (ContainerStyleChanged != null)
            {
                ContainerStyleChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Override to veto or filter changes; returning false leaves the field untouched and
        /// suppresses every notification for that assignment.
        /// </summary>
        protected virtual bool ValidateContainerChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateContainerStyleChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleContainerChanged(string refOldValue, string refNewValue)
        {
            // The listener is cast to IContainableVisualModelListener and notified before
            // property-change subscribers and ContainerChanged handlers see the change.
            if (ModelListener != null)
                (ModelListener as IContainableVisualModelListener).NotifyContainerChanged(refOldValue, refNewValue);
        }

        protected virtual void HandleContainerStyleChanged(string refOldValue, string refNewValue)
        {
            if (ModelListener != null)
                (ModelListener as IContainableVisualModelListener).NotifyContainerStyleChanged(refOldValue, refNewValue);
        }

        protected ContainableVisualModel() { }

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            // Base fields are copied first; values are then assigned through the public setters,
            // so a differing value triggers the listener and both events, while an equal one is
            // skipped. Sources of another type contribute only base-class properties.
            if (refObj is ContainableVisualModel)
            {
                ContainableVisualModel refContainableVisual = refObj as ContainableVisualModel;
                Container = refContainableVisual.Container;
                ContainerStyle = refContainableVisual.ContainerStyle;
            }
        }
    }
}
