/*
 * Base for template actions applied to a visual of type T. It holds a services locator with change
 * notification and a parameterless ActionChanged event that subclasses raise. Subclasses implement
 * Apply, which takes the visual and a template context and reports what it affected through an
 * IFWTemplatesApplyResult.
 */
using System;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Templates.Generic.Actions
{
    public abstract class IFWTemplateAction<T> : IFWTreeViewModel where T : IFWVisualVM
    {
        #region Properties

        protected IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            // Only a real change calls the hook and then PropertyChanged; no typed event is raised
            // for the locator.
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;

                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }
        #endregion

        #region Data members
        #endregion

        #region Events

        public event EventHandler ActionChanged;
        protected void RaiseActionChanged()
        {
            // The delegate is copied to a local first, so the handler list cannot turn null
            // between the check and the call.
            var eventHandler = ActionChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Constructors

        protected IFWTemplateAction()
        {
        }
        #endregion

        #region Methods

        #region Event handlers

        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {

        }
        #endregion

        #region API
        public abstract IFWTemplatesApplyResult Apply(T refVisual, IFWTemplateContext refContext);

        /// <summary>
        /// Clearing through the property runs the hook and notification with null as the new value
        /// before the base disposes.
        /// </summary>
        public override void Dispose()
        {
            ServicesLocator = null;
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
