using SellaNex.Composer.Common;
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    /// <summary>
    /// LES elements de la catégorie LES triggers.
    /// </summary>
    public class LocalTriggerTreeItemVM : LocalTreeItemVM
    {
        /// <summary>
        /// LE trigger associé.
        /// </summary>
        protected DesignTriggerVM m_refTrigger;

        /// <summary>
        /// L'évènement indiquant que <see cref="Trigger"/> a changé.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTriggerVM> TriggerChanged;
        /// <summary>
        /// Notifie de la modification de <see cref="Trigger"/>.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur</param>
        /// <param name="refNewValue">La nouvelle valeur</param>
        protected void RaiseTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (TriggerChanged != null)
            {
                TriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Le LE trigger associé.
        /// </summary>
        public DesignTriggerVM Trigger
        {
            get
            {
                return m_refTrigger;
            }

            set
            {
                DesignTriggerVM refOldValue;
                // Assigning the same trigger again does nothing, so the reference is never added
                // twice for one item.
                if (this.m_refTrigger != value)
                {
                    refOldValue = m_refTrigger;
                    this.m_refTrigger = value;
                    this.NotifyPropertyChanged("Trigger");

                    HandleTriggerChanged(refOldValue, this.m_refTrigger);
                    RaiseTriggerChanged(refOldValue, this.m_refTrigger);
                }
            }
        }

        /// <summary>
        /// Constructeur à partir du trigger associé, du modèle possèdant ce trigger, du <see cref="IIFWServicesLocator"/> 
        /// et du type d'arbre.
        /// </summary>
        /// <param name="refTrigger">Le trigger associé</param>
        /// <param name="refAttachedObject">Le modèle possèdant ce trigger</param>
        /// <param name="refServiceLocator">Le <see cref="IIFWServicesLocator"/></param>
        /// <param name="eTreeType">Le type de l'arbre</param>
        public LocalTriggerTreeItemVM(DesignTriggerVM refTrigger, CompositeModel refAttachedObject, IIFWServicesLocator refServiceLocator, SelectorTreeTypes eTreeType)
            : base(refTrigger.Model, refAttachedObject, refServiceLocator, eTreeType)
        {
            // Setting through the property rather than the field runs HandleTriggerChanged, so the
            // trigger gets its "LTTI_HTC" reference taken here and released when the property is
            // later set to null or replaced.
            Trigger = refTrigger;
            // The icon is read once from the trigger definition; assigning another Trigger later
            // does not refresh Icon or IconOver.
            Icon = refTrigger.Definition.Icon;
			// The same icon is used for the hover state, so the item looks the same whether or not
			// the pointer is over it.
			IconOver = refTrigger.Definition.Icon;
        }

        /// <summary>
        /// Méthode appelée lorsque la valeur de <see cref="Trigger"/> a changé.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur</param>
        /// <param name="refNewValue">La nouvelle valeur</param>
        protected virtual void HandleTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            // Null is skipped on both sides, so the first assignment only adds a reference and
            // clearing to null only removes one.
            if (refOldValue != null)
            {
                // Each AddReference with this key is matched by exactly one RemoveReference when
                // the trigger is replaced, keeping the counts balanced.
                refOldValue.RemoveReference("LTTI_HTC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("LTTI_HTC");
            }
        }

        /// <summary>
        /// Opérations à réaliser pour détruire cet objet.
        /// </summary>
        public override void Dispose()
        {
            // Trigger is cleared after base disposal; setting it to null releases the reference
            // this item holds on the trigger.
            base.Dispose();

            Trigger = null;
        }
    }
}
