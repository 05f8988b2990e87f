using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Style;
using System.Collections.Generic;

using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// This class manages the common features of the style editors.
    /// It provides the list of 'styles' already created for an entire application.
    /// </summary>
    public class ExperienceStylePropertyEditor : DefaultPropertyEditor
    {
        /// <summary>
        /// The list of already defines styles
        /// </summary>
        protected List<ExperienceStyleModel> m_refAvailableStyles;
        /// <summary>
        /// Replacing the list goes through validation, the change hook, the property notification
        /// and then the event, in that order; changes to the list's contents raise none of these.
        /// </summary>
        public List<ExperienceStyleModel> AvailableStyles
        {
            get { return m_refAvailableStyles; }
            set
            {
                List<ExperienceStyleModel> refOldValue = m_refAvailableStyles;
                if (ValidateAvailableStylesChange(refOldValue, value))
                {
                    m_refAvailableStyles = value;
                    HandleAvailableStylesChanged(refOldValue, m_refAvailableStyles);
                    NotifyPropertyChanged("AvailableStyles");
                    RaiseAvailableStylesChanged(refOldValue, m_refAvailableStyles);
                }
            }
        }

        /// <summary>
        /// Occurs when [available styles changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<List<ExperienceStyleModel>> AvailableStylesChanged;

        /// <summary>
        /// Raises the available styles changed event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseAvailableStylesChanged(List<ExperienceStyleModel> refOldValue, List<ExperienceStyleModel> refNewValue)
        {
            if (AvailableStylesChanged != null)
                AvailableStylesChanged(this, new IFWPropertyChangedEventArgs<List<ExperienceStyleModel>>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Validates the available styles change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateAvailableStylesChange(List<ExperienceStyleModel> refOldValue, List<ExperienceStyleModel> refRequestedValue)
        {
            // By default only a different list reference counts as a change; passing the same
            // instance again is ignored.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the available styles changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAvailableStylesChanged(List<ExperienceStyleModel> refOldValue, List<ExperienceStyleModel> refNewValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExperienceStylePropertyEditor" /> class.
        /// </summary>
        public ExperienceStylePropertyEditor()
            : base()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExperienceStylePropertyEditor"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The ref services locator.</param>
        /// <param name="refProperty">The ref property.</param>
        public ExperienceStylePropertyEditor(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty) :
            base(refServicesLocator, refProperty)
        {
            m_refExperienceStylesService = refServicesLocator.Resolve<IExperienceStylesService>();
            // The list is assigned first, so the change notification fires before the custom entry
            // is added; inserting it afterwards raises no further notification.
            AvailableStyles = m_refExperienceStylesService.GetStyles();
            // Puts the custom option at index 0 so it is listed first. This changes the list
            // returned by the service, so whether other users of the service see the extra entry
            // depends on whether GetStyles returns a shared list.
            AvailableStyles.Insert(0, DesignExperienceStylePropertyVM.CustomExperienceStyle);
        }

        /// <summary>
        /// Set only by the constructor that takes a services locator; with the parameterless
        /// constructor it stays null and AvailableStyles is never filled.
        /// </summary>
        protected IExperienceStylesService m_refExperienceStylesService;
    }
}
