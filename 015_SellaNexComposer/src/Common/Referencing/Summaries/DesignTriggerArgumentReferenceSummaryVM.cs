using System;
using System.Linq;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Utilities;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    /// <summary>
    /// Résumé d'une référence à une source de liaison de binding (pour la conception d'applications)
    /// </summary>
    public class DesignTriggerArgumentReferenceSummaryVM : DesignReferenceSummaryWithBindingSourceVM
    {
        #region Properties

        /// <summary>
        /// Référence à la propriété de la source de liaison de binding
        /// </summary>
        protected IPropertyReferenceNode m_refBindingSourcePropertyReference;
        /// <summary>
        /// Evènement levé quand la valeur de BindingSourcePropertyReference change
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPropertyReferenceNode> BindingSourcePropertyReferenceChanged;
        /// <summary>
        /// Référence à la propriété de la source de liaison de binding
        /// </summary>
        public override IPropertyReferenceNode BindingSourcePropertyReference
        {
            get { return m_refBindingSourcePropertyReference; }
            set
            {
                var refOldValue = m_refBindingSourcePropertyReference;

                // Comparison goes through the getter before the field is written, so assigning the
                // same reference again raises neither PropertyChanged nor
                // BindingSourcePropertyReferenceChanged.
                if (BindingSourcePropertyReference != value)
                {
                    m_refBindingSourcePropertyReference = value;

                    NotifyPropertyChanged("BindingSourcePropertyReference");
                    // Listeners receive the value captured before the assignment as the old value,
                    // so the field write must stay between the capture and this call.
                    RaiseBindingSourcePropertyReferenceChanged(refOldValue, m_refBindingSourcePropertyReference);
                }
            }
        }
        /// <summary>
        /// Méthode appelée quand la valeur de BindingSourcePropertyReference change
        /// </summary>
        protected void RaiseBindingSourcePropertyReferenceChanged(IPropertyReferenceNode refOldValue, IPropertyReferenceNode refNewValue)
        {
            // With no subscribers the event is null, and invoking it would throw; the test skips
            // raising in that case.
            if (BindingSourcePropertyReferenceChanged != null)
                BindingSourcePropertyReferenceChanged(this, new IFWPropertyChangedEventArgs<IPropertyReferenceNode>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Référence éventuelle à un convertisseur de valeurs utilisé pour afficher la valeur de BindingSource
        /// </summary>
        protected DesignConverterReferenceNodeVM m_refConverterReference;
        /// <summary>
        /// Evènement levé quand la valeur de ConverterReference change
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignConverterReferenceNodeVM> ConverterReferenceChanged;
        /// <summary>
        /// Référence éventuelle à un convertisseur de valeurs utilisé pour afficher la valeur de BindingSource
        /// </summary>
        public DesignConverterReferenceNodeVM ConverterReference
        {
            get { return m_refConverterReference; }
            set
            {
                var refOldValue = m_refConverterReference;

                // Setting the current converter again, including null over null, is a no-op and
                // notifies nobody.
                if (ConverterReference != value)
                {
                    m_refConverterReference = value;

                    NotifyPropertyChanged("ConverterReference");
                    // HasConverter is derived from this property, yet only "ConverterReference" is
                    // announced here; a view bound to HasConverter is not told it may have
                    // changed.
                    RaiseConverterReferenceChanged(refOldValue, m_refConverterReference);

                } // fin du if (ConverterReference != value)

            } // fin du set

        } // fin de la propriété ConverterReference
        /// <summary>
        /// Méthode appelée quand la valeur de ConverterReference change
        /// </summary>
        protected void RaiseConverterReferenceChanged(DesignConverterReferenceNodeVM refOldValue, DesignConverterReferenceNodeVM refNewValue)
        {
            if (ConverterReferenceChanged != null)
                ConverterReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignConverterReferenceNodeVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Référence à l'argument du déclencheur utilisé
        /// </summary>
        protected DesignTriggerArgumentReferenceNodeVM m_refTriggerArgumentReference;
        /// <summary>
        /// Evènement levé quand la valeur de TriggerArgumentReference change
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTriggerArgumentReferenceNodeVM> TriggerArgumentReferenceChanged;
        /// <summary>
        /// Référence à l'argument du déclencheur utilisé
        /// </summary>
        public DesignTriggerArgumentReferenceNodeVM TriggerArgumentReference
        {
            get { return m_refTriggerArgumentReference; }
            set
            {
                var refOldValue = m_refTriggerArgumentReference;

                // Same guard as the other setters: only a different reference reaches the
                // notifications below.
                if (TriggerArgumentReference != value)
                {
                    m_refTriggerArgumentReference = value;

                    NotifyPropertyChanged("TriggerArgumentReference");
                    RaiseTriggerArgumentReferenceChanged(refOldValue, m_refTriggerArgumentReference);

                } // fin du if (TriggerArgumentReference != value)

            } // fin du set

        } // fin de la propriété TriggerArgumentReference
        /// <summary>
        /// Méthode appelée quand la valeur de TriggerArgumentReference change
        /// </summary>
        protected void RaiseTriggerArgumentReferenceChanged(DesignTriggerArgumentReferenceNodeVM refOldValue, DesignTriggerArgumentReferenceNodeVM refNewValue)
        {
            if (TriggerArgumentReferenceChanged != null)
                TriggerArgumentReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerArgumentReferenceNodeVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indique si la liaison contient un convertisseur
        /// </summary>
        public override bool HasConverter
        {
            // True exactly when the chain had three nodes and its middle node was a converter, or
            // when a converter was assigned later.
            get { return ConverterReference != null; }
        }

        #endregion // Properties



        // constructeurs
        public DesignTriggerArgumentReferenceSummaryVM(IIFWServicesLocator refServicesLocator, DesignReferencesChainVM refReferencesChain)
            : base(refServicesLocator, refReferencesChain)
        {
            // The chain is read with the trigger argument at index 0 and the bound property last;
            // a converter, if any, sits between them. Any other length leaves all three references
            // null, and UpdateSourceInfos then receives null.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                // The "as" casts yield null on a node of the wrong type rather than throwing, so a
                // chain that IsReferenceChainValid would reject still builds a summary with null
                // parts.
                this.BindingSourcePropertyReference = refReferencesChain.ContextNodes[1] as IPropertyReferenceNode;
                this.TriggerArgumentReference = refReferencesChain.ContextNodes[0] as DesignTriggerArgumentReferenceNodeVM;
            }
            else if (refReferencesChain.ContextNodes.Count() == 3)
            {
                this.BindingSourcePropertyReference = refReferencesChain.ContextNodes[2] as IPropertyReferenceNode;
                this.ConverterReference = refReferencesChain.ContextNodes[1] as DesignConverterReferenceNodeVM;
                this.TriggerArgumentReference = refReferencesChain.ContextNodes[0] as DesignTriggerArgumentReferenceNodeVM;
            }

            // This runs after the references are assigned, so the source information is derived
            // from the property node just read from the chain rather than from the earlier null
            // value.
            UpdateSourceInfos(this.BindingSourcePropertyReference);
        }

        /// <summary>
        /// Méthode statique permettant de vérifier la compatibilité de la chaine de références courante avec cet objet
        /// </summary>
        public static bool IsReferenceChainValid(DesignReferencesChainVM refReferencesChain)
        {
            // This mirrors the constructor's index layout; keep both in step, or a chain accepted
            // here will be read differently there.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                var refBindingSourcePropertyReference = refReferencesChain.ContextNodes[1] as IPropertyReferenceNode;
                var refTriggerArgumentReference = refReferencesChain.ContextNodes[0] as DesignTriggerArgumentReferenceNodeVM;

                // A property node whose DesignProperty is null is rejected, so a chain accepted
                // here always has a designed property to bind to.
                return ((refBindingSourcePropertyReference != null)
                    && (refBindingSourcePropertyReference.DesignProperty != null)
                    && (refTriggerArgumentReference != null));
            }
            else if (refReferencesChain.ContextNodes.Count() == 3)
            {
                var refBindingSourcePropertyReference = refReferencesChain.ContextNodes[2] as IPropertyReferenceNode;
                var refConverterReference = refReferencesChain.ContextNodes[1] as DesignConverterReferenceNodeVM;
                var refTriggerArgumentReference = refReferencesChain.ContextNodes[0] as DesignTriggerArgumentReferenceNodeVM;

                // With three nodes the middle one must be a converter; a chain of three without
                // one is refused rather than treated as the two-node form.
                return ((refBindingSourcePropertyReference != null)
                    && (refBindingSourcePropertyReference.DesignProperty != null)
                    && (refConverterReference != null)
                    && (refTriggerArgumentReference != null));
            }

            // Chains of zero, one or more than three nodes never match this summary.
            return false;
        }
    }
}
