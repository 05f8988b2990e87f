/*
 * Edits a design property whose value is a visual style. SelectedVisualStyle is kept in step with
 * the base EditionValue in both directions. A change of selection writes EditionValue, and a
 * change of EditionValue recomputes the selection. Two guard flags stop each direction from
 * echoing back into the other. The constructor loads the styles available to the owning visual
 * once, sorts them by name and then derives the initial selection. Dispose empties the list and
 * clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
    public class VisualStylePropertyEditor : DefaultPropertyEditor
    {
        private IFWObservableCollection<AbstractDesignVisualStyleDefinition> m_refAvailableVisualStyles;
        /// <summary>
        /// Gets or sets the available values of the design property.
        /// </summary>
        public IFWObservableCollection<AbstractDesignVisualStyleDefinition> AvailableVisualStyles
        {
            get { return m_refAvailableVisualStyles; }
            set
            {
                m_refAvailableVisualStyles = value;
                NotifyPropertyChanged("AvailableVisualStyles");
            }
        }

        /// <summary>
        /// Holds null whenever EditionValue is not an AbstractDesignVisualStyleDefinition.
        /// </summary>
        protected AbstractDesignVisualStyleDefinition m_refSelectedVisualStyle;
        public AbstractDesignVisualStyleDefinition SelectedVisualStyle
        {
            get { return m_refSelectedVisualStyle; }
            set
            {
                AbstractDesignVisualStyleDefinition refOldValue = m_refSelectedVisualStyle;
                // Reference comparison: assigning the current value does nothing and raises no
                // notification or event.
                if (m_refSelectedVisualStyle != value)
                {
                    m_refSelectedVisualStyle = value;

                    // EditionValue is pushed first, so handlers of PropertyChanged and
                    // SelectedVisualStyleChanged already see the updated edition value.
                    HandleSelectedVisualStyleChanged(refOldValue, m_refSelectedVisualStyle);

                    NotifyPropertyChanged("SelectedVisualStyle");

                    RaiseSelectedVisualStyleChanged(refOldValue, m_refSelectedVisualStyle);
                }
            }
        }

        /// <summary>
        /// Backing delegate for the event; the custom accessors combine and remove handlers on it
        /// with Delegate.Combine and Delegate.Remove.
        /// </summary>
        private IFWPropertyChangedEventHandler<AbstractDesignVisualStyleDefinition> m_refSelectedVisualStyleChanged;
        public event IFWPropertyChangedEventHandler<AbstractDesignVisualStyleDefinition> SelectedVisualStyleChanged
        {
            add { m_refSelectedVisualStyleChanged = (IFWPropertyChangedEventHandler<AbstractDesignVisualStyleDefinition>)Delegate.Combine(m_refSelectedVisualStyleChanged, value); }
            remove { m_refSelectedVisualStyleChanged = (IFWPropertyChangedEventHandler<AbstractDesignVisualStyleDefinition>)Delegate.Remove(m_refSelectedVisualStyleChanged, value); }
        }

        protected void RaiseSelectedVisualStyleChanged(AbstractDesignVisualStyleDefinition refOldValue, AbstractDesignVisualStyleDefinition refNewValue)
        {
            // The delegate is null when no handler is subscribed.
            if (m_refSelectedVisualStyleChanged != null)
            {
                m_refSelectedVisualStyleChanged(this, new IFWPropertyChangedEventArgs<AbstractDesignVisualStyleDefinition>(refOldValue, refNewValue));
            }
        }

        public VisualStylePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
            RetrieveAvailableVisualStyles();
        }

        protected virtual void HandleSelectedVisualStyleChanged(AbstractDesignVisualStyleDefinition refOldValue, AbstractDesignVisualStyleDefinition refNewValue)
        {
            // Skipped when UpdateSelectedVisualStyle caused the change, so a selection derived
            // from EditionValue is not written back into it.
            if (!m_bIgnoreSelectedVisualChanged)
            {
                // Raising this flag makes the HandleEditionValueChanged triggered by the next
                // assignment skip UpdateSelectedVisualStyle.
                m_bIgnoreEditionValueChangedForSelectedVisual = true;
                EditionValue = SelectedVisualStyle;
                m_bIgnoreEditionValueChangedForSelectedVisual = false;
            }
        }

        private bool m_bIgnoreEditionValueChangedForSelectedVisual;
        private bool m_bIgnoreSelectedVisualChanged;
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            // Skipped when the edition value came from the selection itself; otherwise the
            // selection is recomputed.
            if (!m_bIgnoreEditionValueChangedForSelectedVisual)
            {
                UpdateSelectedVisualStyle();
            }
        }

        protected void UpdateSelectedVisualStyle()
        {
            m_bIgnoreSelectedVisualChanged = true;
            // The `as` cast yields null for any value that is not a visual style, which clears the
            // selection.
            SelectedVisualStyle = EditionValue as AbstractDesignVisualStyleDefinition;
            m_bIgnoreSelectedVisualChanged = false;
        }

        protected void RetrieveAvailableVisualStyles()
        {
            IFWObservableCollection<AbstractDesignVisualStyleDefinition> refVisualStyleDefinitions = new IFWObservableCollection<AbstractDesignVisualStyleDefinition>();
            // Resolves to a VisualModel only when DesignNamedValue is a DesignCompositePropertyVM
            // whose OwnerModel is a VisualModel; in every other case no styles are loaded.
            VisualModel refVisualModel = (DesignNamedValue as DesignCompositePropertyVM) != null ? (DesignNamedValue as DesignCompositePropertyVM).OwnerModel as VisualModel : null;

            if (refVisualModel != null)
            {
                
                // The composite is requested under the key "VSPE_RAVS", and the same key is passed
                // to RemoveReference below.
                DesignLocalCompositeVM refDesignVisual = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refVisualModel, "VSPE_RAVS");
                if (refDesignVisual != null)
                { 
                    // retrieve the visual style library, add, to the list of available visual styles, all the visual styles that belong to the visual style library.
                    List<AbstractDesignVisualStyleDefinition> refAvailableVisualStyleDefinitions = (refDesignVisual as DesignLocalVisualVM).GetAvailableVisualStyleDefinitions(false);
                    foreach (AbstractDesignVisualStyleDefinition refVS in refAvailableVisualStyleDefinitions)
                    {
                        refVisualStyleDefinitions.Add(refVS);
                    }

                    // Releases the reference taken above with the same key, once the styles have
                    // been copied out.
                    refDesignVisual.RemoveReference("VSPE_RAVS");
                }
            }

            // Always assigns a non-null collection, which is empty when no visual model or
            // composite was found.
            AvailableVisualStyles = new IFWObservableCollection<AbstractDesignVisualStyleDefinition>(refVisualStyleDefinitions.OrderBy(item => item.Name));

            // Derives the initial selection from the current EditionValue once the list is in
            // place.
            UpdateSelectedVisualStyle();
        }

        public override void Dispose()
        {
            base.Dispose();

            if (AvailableVisualStyles != null)
            {
                AvailableVisualStyles.Clear();
            }
            // If a style was selected, setting null also writes null into EditionValue and raises
            // SelectedVisualStyleChanged.
            SelectedVisualStyle = null; 
        }

    }
}
