/*
 * Template model for containable visuals that adds two string properties, Container and
 * ContainerStyle. Both setters run the same pipeline: validate the change, assign the field, call
 * a handle hook, send the general property notification and raise a typed event. By default,
 * validation rejects assigning the current value, so an unchanged assignment does nothing.
 * Subclasses can override the virtual validate and handle hooks. FillPropertiesFrom copies both
 * values from another template of the same closed type through these setters, after the base copy.
 */
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Templates.Generic.Conditions;
using SellaNex.Presentation.Model.Visuals;

using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Model.Templates.Generic
{
    public class ContainableVisualTemplateModel<T> : VisualTemplateModel<T> where T: ContainableVisualModel
    {
        /// <summary>
        /// Backing field for Container; it stays null until a value is assigned.
        /// </summary>
        protected string m_refContainer;
        public string Container
        {
            get { return m_refContainer; }
            set
            {
                // The old value is captured before assignment so that the hook, notification and
                // event all receive the previous value.
                string refOldValue = m_refContainer;

                // If validation returns false, the field stays as it is and nothing is notified or
                // raised.
                if (ValidateContainerChange(refOldValue, value))
                {
                    m_refContainer = value;                                        // Affectation  => Permet d’affecter la nouvelle valeur
                    HandleContainerChanged(refOldValue, m_refContainer);          // HandleChange => Permet d’effectuer des traitements supplémentaires

                    NotifyPropertyChanged("Container", refOldValue, value); // Notification => Permet de notifier que la propriété a changé
                    RaiseContainerChanged(refOldValue, m_refContainer);        // Raise        => Permet de déclencher l'évènement ContainerChanged
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ContainerChanged;      // L'évènement ContainerChanged
        /// <summary>
        /// Sends the event arguments with the old and new values, and does nothing when there are
        /// no subscribers.
        /// </summary>
        protected void RaiseContainerChanged(string refOldValue, string refNewValue)
        {
            if (ContainerChanged != null)                                  // On vérifie s'il y a des souscripteurs à l'évènement
                ContainerChanged(this,                                     // On déclenche l'évènement en précisant :
                    new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue)); // -L'ancienne valeur
            //    et la nouvelle
            //     - Args : (This, ancienne valeur, nouvelle valeur)
        }

        /// <summary>
        /// Backing field for ContainerStyle; it follows the same pattern as Container.
        /// </summary>
        protected string m_refContainerStyle;
        public string ContainerStyle
        {
            get { return m_refContainerStyle; }
            set
            {
                string refOldValue = m_refContainerStyle;

                // Setting "Dark" while the value is already "Dark" fails the default check, so no
                // events fire.
                if (ValidateContainerStyleChange(refOldValue, value))
                {
                    m_refContainerStyle = value;
                    HandleContainerStyleChanged(refOldValue, m_refContainerStyle);

                    NotifyPropertyChanged("ContainerStyle", refOldValue, value);
                    RaiseContainerStyleChanged(refOldValue, m_refContainerStyle);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ContainerStyleChanged;
        protected void RaiseContainerStyleChanged(string refOldValue, string refNewValue)
        {
            if (ContainerStyleChanged != null)
                ContainerStyleChanged(this,
                    new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        //**********************************************************************************************
        #region Validation

        protected virtual bool ValidateContainerChange(string refOldValue, string refRequestedValue)
        {
            // Compares strings by value, and null equals null, so assigning null to an unset
            // Container is ignored.
            return refOldValue != refRequestedValue;
        }
        protected virtual bool ValidateContainerStyleChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        //**********************************************************************************************
        #region HandleChange

        protected virtual void HandleContainerChanged(string refOldValue, string refNewValue)
        {

        }
        /// <summary>
        /// Both handle hooks run after the field is assigned and before notification, so overrides
        /// see the new value in the field.
        /// </summary>
        protected virtual void HandleContainerStyleChanged(string refOldValue, string refNewValue)
        {

        }

        #endregion
        protected override void FillPropertiesFrom(object refObj, ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // A template whose generic argument is different fails this type test and copies
            // neither property.
            if (refObj is ContainableVisualTemplateModel<T>)
            {
                ContainableVisualTemplateModel<T> _visualContainableTemplate = refObj as ContainableVisualTemplateModel<T>;
                // Assigning through the setters, not the fields, means validation, hooks and
                // events run for each copied value that differs.
                Container = _visualContainableTemplate.Container;
                ContainerStyle = _visualContainableTemplate.ContainerStyle;
            }
        }
    }
}
