/*
 * Keeps templates in an observable list, ranks each one by how many inheritance steps away it came
 * from, and applies them to a visual in that order. InheritTemplates copies propagating templates
 * from another collection and records their priority before adding them, which is how the add
 * handler recognises them as inherited. Add and remove handlers keep reference counts, locator
 * assignment and ApplyRequested forwarding in step with the list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SellaNex.SystemCore;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Templates.Generic;
using SellaNex.Events;
using SellaNex.Assets.Contracts;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows;

namespace SellaNex.Assets.Templates
{
    /// <summary>
    /// Ordered, inheritable set of templates applied to a visual. Each template added gets the
    /// current services locator, unless it is inherited and so keeps its owner's, and forwards its
    /// apply requests through ApplyRequested.
    /// </summary>
    public class IFWTemplatesCollection
        : IFWTreeViewModel
    {
        protected IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                var refOldValue = m_refServicesLocator;
                // Reference comparison, so assigning the same locator again does nothing;
                // templates are updated before the notification, so listeners already see the new
                // locator on them.
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;

                    this.HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);

                    this.NotifyPropertyChanged("ServicesLocator");
                }
            }
        }

        protected IFWObservableCollection<IFWTemplate> m_refTemplates;
        protected IFWObservableCollection<IFWTemplate> Templates
        {
            get
            {
                return m_refTemplates;
            }
            set
            {
                var refOldValue = m_refTemplates;
                if (m_refTemplates != value)
                {
                    m_refTemplates = value;
                    HandleTemplatesChanged(refOldValue, m_refTemplates);
                }
            }
        }

        public event IFWGenericEventHandler<IFWTemplate> TemplateAdded;
        protected void RaiseTemplatedAdded(IFWTemplate template)
        {
            if (this.TemplateAdded != null)
            {
                this.TemplateAdded(this, new IFWGenericEventArgs<IFWTemplate>(template));
            }
        }

        public event IFWGenericEventHandler<IFWTemplate> TemplateRemoved;
        protected void RaiseTemplatedRemoved(IFWTemplate template)
        {
            if (this.TemplateRemoved != null)
            {
                this.TemplateRemoved(this, new IFWGenericEventArgs<IFWTemplate>(template));
            }
        }

        public event EventHandler ApplyRequested;
        /// <summary>
        /// Passes null rather than EventArgs.Empty, so handlers must not dereference the args.
        /// </summary>
        protected void RaiseApplyRequested()
        {
            if (this.ApplyRequested != null)
            {
                this.ApplyRequested(this, null);
            }
        }

        /// <summary>
        /// Holds only inherited templates, each mapped to its parent's priority plus one; templates
        /// added directly are absent and rank 0. Being in this map is also what lets a template
        /// keep its owner's locator.
        /// </summary>
        protected Dictionary<IFWTemplate, int> m_refInheritedTemplatesPriority = new Dictionary<IFWTemplate, int>();

        public IFWTemplatesCollection()
        {
            // Assigned through the property so that HandleTemplatesChanged subscribes to ItemAdded
            // and ItemRemoved; a direct field write would leave adds and removes untracked.
            Templates = new IFWObservableCollection<IFWTemplate>();
        }

        protected void OnTemplatesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            var refTemplate = e.Param as IFWTemplate;
            if (refTemplate != null)
            {
                // Balanced by RemoveReference in OnTemplatesItemRemoved.
                refTemplate.AddReference(null);

                if (!m_refInheritedTemplatesPriority.ContainsKey(refTemplate))
                    refTemplate.ServicesLocator = this.ServicesLocator;

                refTemplate.RequestApplyTemplate += OnChildTemplateApplyRequested;

                this.RaiseTemplatedAdded(refTemplate);
            }
        }
        protected void OnTemplatesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            var refTemplate = e.Param as IFWTemplate;
            if (refTemplate != null)
            {
                refTemplate.RequestApplyTemplate -= OnChildTemplateApplyRequested;
                // Only templates added directly lose their locator; an inherited one keeps its
                // owner's. The priority entry is dropped either way, otherwise Dictionary.Add in a
                // later InheritTemplates of the same template would throw.
                if (!m_refInheritedTemplatesPriority.ContainsKey(refTemplate))
                    refTemplate.ServicesLocator = null;
                m_refInheritedTemplatesPriority.Remove(refTemplate);

                refTemplate.RemoveReference(null);

                this.RaiseTemplatedRemoved(refTemplate);
            }
        }

        private void OnChildTemplateApplyRequested(object sender, EventArgs eventArgs)
        {
            // Any child's request becomes one ApplyRequested from this collection, with no record
            // of which template asked.
            this.RaiseApplyRequested();
        }

        private void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            // Pushes the current locator to templates added directly and leaves inherited
            // templates' locators as they are.
            if (this.Templates != null)
            {
                foreach (var refTemplate in this.Templates)
                {
                    if (!m_refInheritedTemplatesPriority.ContainsKey(refTemplate))
                        refTemplate.ServicesLocator = this.ServicesLocator;
                }
            }
        }

        /// <summary>
        /// Applies to every template in the list, inherited ones included: old templates all get a
        /// null locator and new ones all get this collection's. No AddReference or RemoveReference
        /// happens here.
        /// </summary>
        protected virtual void HandleTemplatesChanged(IFWObservableCollection<IFWTemplate> refOldValue, IFWObservableCollection<IFWTemplate> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnTemplatesItemAdded;
                refOldValue.ItemRemoved -= OnTemplatesItemRemoved;

                foreach (var _refTemplate in refOldValue)
                {
                    _refTemplate.RequestApplyTemplate -= OnChildTemplateApplyRequested;
                    _refTemplate.ServicesLocator = null;
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnTemplatesItemAdded;
                refNewValue.ItemRemoved += OnTemplatesItemRemoved;

                foreach (var _refTemplate in refNewValue)
                {
                    _refTemplate.RequestApplyTemplate += OnChildTemplateApplyRequested;
                    _refTemplate.ServicesLocator = this.ServicesLocator;
                }
            }
        }

        protected int GetTemplatePriority(IFWTemplate template)
        {
            // A miss in the map gives 0. Example: a template added to A ranks 0 there, 1 in B
            // after B.InheritTemplates(A), and 2 in C after C.InheritTemplates(B).
            int nResult = -1;
            if (!m_refInheritedTemplatesPriority.TryGetValue(template, out nResult))
            {
                nResult = 0;
            }

            return nResult;
        }

        public List<IFWTemplate> GetTemplates()
        {
            // Highest priority first, so templates inherited from farther up are applied before
            // nearer ones, and directly added ones come last; OrderByDescending is stable, so
            // equal ranks keep list order. Builds a new list on each call.
            return Templates.OrderByDescending(GetTemplatePriority).ToList();
        }


        public IFWTemplatesApplyResult ApplyTemplatesOnVisual(IFWVisualVM refVisual,IFWTemplateContext refContext)
        {
            var lstTemplates = GetTemplates();
            var refResult = new IFWTemplatesApplyResult();
            // Each template's result is merged into one; with no templates, the newly constructed
            // result is returned unchanged.
            foreach (var refTemplate in lstTemplates)
            {
                var refSubResult = refTemplate.Apply(refVisual,refContext);
                refResult.Combine(refSubResult);
            }

            return refResult;
        }

        public void AddTemplate(IFWTemplate template)
        {
            Templates.Add(template);
        }

        public void RemoveTemplate(IFWTemplate template)
        {
            Templates.Remove(template);
        }

        public void InheritTemplates(IFWTemplatesCollection collection)
        {
            foreach (var refTemplate in collection.Templates)
            {
                // Skips templates the parent does not propagate and ones already present here,
                // whether added directly or inherited.
                if (refTemplate.PropagateTemplate && !Templates.Contains(refTemplate))
                {
                    int nPriority = collection.GetTemplatePriority(refTemplate);
                    // Must be recorded before AddTemplate because OnTemplatesItemAdded checks this
                    // map to decide whether to overwrite the template's locator; in the other
                    // order the inherited template would take this collection's locator.
                    m_refInheritedTemplatesPriority.Add(refTemplate, nPriority + 1);
                    this.AddTemplate(refTemplate);
                }
            }
        }

        public void RemoveTemplates(IFWTemplatesCollection collection)
        {
            // Removes every template the other collection holds, whether or not it was inherited
            // from there.
            foreach (var refTemplate in collection.Templates)
            {
                RemoveTemplate(refTemplate);
            }
        }

        public override void Dispose()
        {
            // Done first so that templates added directly receive a null locator while they are
            // still listed.
            this.ServicesLocator = null;

            this.Templates.Clear();
            // Setting null detaches the list handlers and clears the locator of anything left.
            // Afterwards Templates and the priority map are null, so any later call that reads
            // them throws NullReferenceException.
            this.Templates = null;

            this.m_refInheritedTemplatesPriority.Clear();
            this.m_refInheritedTemplatesPriority = null;

            base.Dispose();
        }
    }
}
