using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    /// <summary>
    /// Design view model for a designer context property reference node.
    /// </summary>
    public class DesignContextPropertyReferenceNodeVM : DesignReferenceNodeVM<ContextPropertyReferenceContext>, IPropertyReferenceNode
    {
        #region DesignComposite Property

        /// <summary>
        /// Backing field for the DesignComposite property.
        /// <summary>
        protected DesignLocalCompositeVM m_refDesignComposite;

        /// <summary>
        /// The design composite containing the design property associated with this reference node.
        /// </summary>
        public DesignLocalCompositeVM DesignComposite
        {
            get
            {
                return m_refDesignComposite;
            }

            set
            {
                DesignLocalCompositeVM l_refOldValue = m_refDesignComposite;

                if (DesignComposite != value)
                {
                    m_refDesignComposite = value;
                    HandleDesignCompositeChanged(l_refOldValue, m_refDesignComposite);
                    NotifyPropertyChanged("DesignComposite");
                    RaiseDesignCompositeChanged(l_refOldValue, m_refDesignComposite);
                }
            }
        }

        /// <summary>
        /// Event raised when the value of the DesignComposite property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;

        /// <summary>
        /// Raises the DesignCompositeChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignComposite property.</param>
        /// <param name="refNewValue">Thew new value of the DesignComposite property.</param>
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
            {
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DesignProperty Property

        /// <summary>
        /// Backing fields for the DesignProperty property.
        /// <summary>
        protected DesignPropertyVM m_refDesignProperty;

        /// <summary>
        /// The design property associated with the reference context.
        /// </summary>
        public DesignPropertyVM DesignProperty
        {
            get
            {
                return m_refDesignProperty;
            }

            set
            {
                DesignPropertyVM l_refOldValue = m_refDesignProperty;

                if (DesignProperty != value)
                {
                    m_refDesignProperty = value;
                    HandleDesignPropertyChanged(l_refOldValue, m_refDesignProperty);
                    NotifyPropertyChanged("DesignProperty");
                    RaiseDesignPropertyChanged(l_refOldValue, m_refDesignProperty);
                }
            }
        }

        /// <summary>
        /// Event raised when the value of the DesignProperty property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPropertyVM> DesignPropertyChanged;

        /// <summary>
        /// Raises the DesignPropertyChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignProperty property.</param>
        /// <param name="refNewValue">Thew new value of the DesignProperty property.</param>
        protected void RaiseDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (DesignPropertyChanged != null)
            {
                DesignPropertyChanged(this, new IFWPropertyChangedEventArgs<DesignPropertyVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignContextPropertyReferenceNodeVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator for service resolution.</param>
        /// <param name="refReferenceContext">The reference context.</param>
        public DesignContextPropertyReferenceNodeVM(IIFWServicesLocator refServicesLocator, ContextPropertyReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        {
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handles the IsInitializedChanged event of the design composite. Determines whether the
        /// design property can be built.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event arguments.</param>
        protected void OnDesignCompositeIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // The property can only be resolved once the composite is initialized, and is dropped
            // when the composite stops being initialized.
            if (args.NewValue)
            {
                UpdateProperty();
            }
            else
            {
                DesignProperty = null;
            }
        }

        /// <summary>
        /// Handles the ReferenceContext.TemplateContextChanged event. Updates the design property.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event arguments.</param>
        protected void OnReferenceContextTemplateContextChanged(object sender, IFWPropertyChangedEventArgs<TemplateContext> args)
        {
            UpdateProperty();
        }

        /// <summary>
        /// Handles the ReferenceContext.PropertyPathChanged event. Updates the design property.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event arguments.</param>
        protected void OnReferenceContextPropertyPathChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateProperty();
        }

        /// <summary>
        /// Handler when the DesignComposite changes, resets reference management.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignComposite property.</param>
        /// <param name="refNewValue">The new value f the DesignComposite property.</param> 
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // Old and new composites are released and held under one owner tag, so each composite
            // carries at most one hold from this node.
            if (refOldValue != null)
            {
                refOldValue.IsInitializedChanged -= OnDesignCompositeIsInitializedChanged;
                refOldValue.RemoveReference("DCPRN_HDCC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DCPRN_HDCC");
                refNewValue.IsInitializedChanged += OnDesignCompositeIsInitializedChanged;
            }
        }

        /// <summary>
        /// Handler when the DesignProperty changes, resets reference management.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignProperty property.</param>
        /// <param name="refNewValue">The new value f the DesignProperty property.</param> 
        protected virtual void HandleDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DCPRN_HDPC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DCPRN_HDPC");
            }
        }

        /// <summary>
        /// Handles the reference context change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleReferenceContextChanged(ContextPropertyReferenceContext refOldValue, ContextPropertyReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Handlers are detached from the old context so its later changes no longer update
                // this node.
                refOldValue.TemplateContextChanged -= OnReferenceContextTemplateContextChanged;
                refOldValue.PropertyPathChanged -= OnReferenceContextPropertyPathChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.TemplateContextChanged += OnReferenceContextTemplateContextChanged;
                refNewValue.PropertyPathChanged += OnReferenceContextPropertyPathChanged;
            }

            // Runs for every context change, including a change to null, which clears both
            // composite and property.
            UpdateProperty();
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Updates the property.
        /// </summary>
        protected void UpdateProperty()
        {
            ExternalAssetModel l_refOwningAsset = null;

            // Resolution needs a context, a template context and a non-blank property path; if any
            // is missing, both composite and property are cleared.
            if (ReferenceContext != null && ReferenceContext.TemplateContext != null && !string.IsNullOrWhiteSpace(ReferenceContext.PropertyPath))
            {
                // The manager returns the definition under the hold "DCPRN_UP_1" and reports the
                // owning asset through the out parameter; the hold is released once the composite
                // and property have been taken.
                DesignPropertyDefinitionVM l_refDesignPropertyDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetExternalAssetProperty(strReferenceTag: "DCPRN_UP_1",
                                                                                                                                                        refTemplateContext: ReferenceContext.TemplateContext,
                                                                                                                                                        refOwningExternalAsset: out l_refOwningAsset,
                                                                                                                                                        strBindingPath: ReferenceContext.PropertyPath);

                if (l_refDesignPropertyDefinition != null)
                {
                    // The composite comes back held under "DCPRN_UP_2"; setting DesignComposite
                    // adds this node's lasting hold, so the temporary one is released below.
                    DesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refComposite: l_refOwningAsset, strDesignCompositeReferenceTag: "DCPRN_UP_2");

                    // The same pattern applies here: the call's hold "DCPRN_UP_3" is released once
                    // the setter has taken the node's own hold, so the property never drops to
                    // zero holds in between.
                    DesignProperty = DesignComposite.GetPropertyForBindingPath(l_refDesignPropertyDefinition.BindingName, "DCPRN_UP_3");
                    DesignProperty.RemoveReference("DCPRN_UP_3");

                    // This temporary hold is released only after DesignProperty has been set from
                    // the composite, so the composite stays held while it is used.
                    DesignComposite.RemoveReference("DCPRN_UP_2");

                    l_refDesignPropertyDefinition.RemoveReference("DCPRN_UP_1");
                }
                else
                {
                    DesignComposite = null;
                    DesignProperty = null;
                }
            }
            else
            {
                DesignComposite = null;
                DesignProperty = null;
            }
        }

        #endregion
    }
}
