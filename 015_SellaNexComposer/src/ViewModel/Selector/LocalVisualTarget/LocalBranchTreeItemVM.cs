/*
 * Represents a branch node in the selector trees, tracks whether it is expanded, and stores that
 * state as named composer extensions on its CompositeModel. Expansion is set from three places.
 * The constructor expands the node when its model is an ancestor of the attached object.
 * OnItemSelected expands it when another item's ItemSelected tree event arrives. UpdateIsExpanded,
 * run on a model change or from RefreshBranchContentIsExpanded, restores the stored state. Every
 * real change passes through HandleIsExpandedChanged, which may ask the presentation to validate
 * action-target-tree manipulation and rewrites the per-view extensions. Two flags, set around
 * internal writes, switch those side effects off.
 */
namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    #region Using Directives

    using SellaNex.Composer.Common;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Presentation.Model.ComposerExtensions;
    #endregion

    /// <summary>
    /// LocalBranchTreeItemVM
    /// </summary>
    public class LocalBranchTreeItemVM : LocalTreeItemVM
    {
        #region Attributes

        protected bool m_refIsExpanded = false;
        #endregion

        #region Properties

        public bool IsExpanded
        {
            get { return m_refIsExpanded; }
            set
            {
                bool refOldValue = m_refIsExpanded;
                // Assigning the current value is a no-op: the handler, notification and event are
                // all skipped.
                if (m_refIsExpanded != value)
                {
                    m_refIsExpanded = value;
                    // The handler runs first, so extensions are rewritten before listeners are
                    // told about the change.
                    HandleIsExpandedChanged(refOldValue, m_refIsExpanded);
                    this.NotifyPropertyChanged("IsExpanded");
                    RaiseIsExpandedChanged(refOldValue, m_refIsExpanded);
                }
            }
        }

        #endregion

        #region Delegates and Events

        protected void RaiseIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsExpandedChanged != null)
            {
                IsExpandedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsExpandedChanged;

        #endregion

        #region Variables

        /// <summary>
        /// Set in HandleServicesLocatorChanged and read by both HandleIsExpandedChanged and
        /// UpdateIsExpanded.
        /// </summary>
        protected IPresentationService m_refPresentationService = null;

        /// <summary>
        /// While true, HandleIsExpandedChanged does nothing, so a value just read from an extension
        /// is not written back to it.
        /// </summary>
        protected bool m_IgnoreIsExpandedChanges = false;

        /// <summary>
        /// While true, expansion changes still update extensions but skip
        /// ValidateHasActionTargetTreeBeenManipulated. It is set around programmatic expansions.
        /// </summary>
        protected bool m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = false;
        #endregion

        #region Constructors
        protected LocalBranchTreeItemVM(AbstractModel refModel ,
                                        CompositeModel refAttachedObject,
                                        IIFWServicesLocator refServicesLocator,
                                        SelectorTreeTypes eTreeType)
            : base(refModel , refAttachedObject , refServicesLocator , eTreeType)
        {
            // Expands only for a strict ancestor, for example a container holding the attached
            // object. The inequality check keeps the attached object's own item collapsed.
            if(Model != null && refAttachedObject != null && 
                Model != refAttachedObject && Model.IsTreeAncestorOf(refAttachedObject))
            {
                m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = true;
                IsExpanded = true;
                m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = false;
            }
            // The matching removal is in Dispose.
            AddTreeEventHandler(ItemSelectedEventArgs.Event, new IFWTreeEventHandler<ItemSelectedEventArgs>(OnItemSelected));
        }
        #endregion

        #region Methods
        protected void OnItemSelected(IFWTreeViewModel refSource, ItemSelectedEventArgs refArgs)
        {
            // Selecting this item itself does not expand it. Selecting another item expands this
            // branch without triggering validation.
            if(refArgs.Item != this)
            {
                m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = true;
                IsExpanded = true;
                m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = false;
            }
        }
        /// <summary>
        /// Keeps the presentation service in step with the locator and clears it when the locator
        /// is removed.
        /// </summary>
        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if(refNewValue != null)
            {
                m_refPresentationService = refNewValue.Resolve<IPresentationService>();
            }
            else
            {
                m_refPresentationService = null;
            }
        }
        protected override void HandleModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            // The base handler runs first, then the expansion is restored from the new model's
            // extensions.
            base.HandleModelChanged(refOldValue, refNewValue);
            UpdateIsExpanded();
        }
        protected virtual void HandleIsExpandedChanged(bool refOldValue, bool refNewValue)
        {                      
            // Only a CompositeModel carries extensions, so any other model makes this a no-op.
            if (Model != null && Model is CompositeModel && !m_IgnoreIsExpandedChanges)
            {
                // Validation is requested only for a user-driven change while the presentation
                // still reports the tree as unmanipulated.
                if(!m_bDontValidateActionTreeManipulationWhenIsExpandedChanges && !m_refPresentationService.Presentation.HasActionTargetTreeBeenManipulated)
                {             
                    m_refPresentationService.Presentation.ValidateHasActionTargetTreeBeenManipulated();
                }
                // The first matching entry is removed and a new one added, so repeated toggles
                // don't pile up entries. Value is bool.ToString(), either "True" or "False".
                if (m_eTreeType == SelectorTreeTypes.eActionsTargetSelectorTree)
                {
                    ComposerExtensionModel item = (Model as CompositeModel).ComposerExtensions.Where(composerExtension => composerExtension.Name == "IsExpandedInTriggerActionsView").FirstOrDefault();
                    if (item != null)
                        (Model as CompositeModel).ComposerExtensions.Remove(item);

                    ComposerExtensionModel compositeExtension = new ComposerExtensionModel() { Name = "IsExpandedInTriggerActionsView", Value = IsExpanded.ToString() };
                    (Model as CompositeModel).ComposerExtensions.Add(compositeExtension);
                }
                // The action-target tree writes both keys, while the binding tree writes only
                // "IsExpandedInBindingViews". For example, expanding in the action-target tree
                // stores "True" under both names.
                if ((m_eTreeType == SelectorTreeTypes.eBindingSelectorTree) || (m_eTreeType == SelectorTreeTypes.eActionsTargetSelectorTree))
                {
                    ComposerExtensionModel item2 = (Model as CompositeModel).ComposerExtensions.Where(composerExtension => composerExtension.Name == "IsExpandedInBindingViews").FirstOrDefault();
                    if (item2 != null)
                        (Model as CompositeModel).ComposerExtensions.Remove(item2);

                    ComposerExtensionModel compositeExtension2 = new ComposerExtensionModel() { Name = "IsExpandedInBindingViews", Value = IsExpanded.ToString() };
                    (Model as CompositeModel).ComposerExtensions.Add(compositeExtension2);
                }

            }
        }

        /// <summary>
        /// Validation stays suppressed throughout. After manipulation, the key matching this tree
        /// type is read; before it, the generic "IsExpanded" key is read. A missing key collapses
        /// the node. Other tree types leave IsExpanded untouched once the tree has been
        /// manipulated.
        /// </summary>
        protected void UpdateIsExpanded()
        {
            if (Model is CompositeModel)
            {
                m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = true;
                if (m_refPresentationService.Presentation.HasActionTargetTreeBeenManipulated)
                {
                    if (m_eTreeType == SelectorTreeTypes.eBindingSelectorTree)
                    {
                        ComposerExtensionModel composerExtension = (Model as CompositeModel).ComposerExtensions.Where(item => item.Name == "IsExpandedInBindingViews").FirstOrDefault();
                        if (composerExtension != null)
                        {
                            // The ignore flag stops the restored value from being written back to
                            // the extension it came from.
                            m_IgnoreIsExpandedChanges = true; 
                            IsExpanded = Convert.ToBoolean(composerExtension.Value);
                            m_IgnoreIsExpandedChanges = false;
                        }
                        else
                        {
                            // The ignore flag is off here, so collapsing an expanded node also
                            // stores "False" under "IsExpandedInBindingViews".
                            IsExpanded = false;
                        }
                    }
                    else if (m_eTreeType == SelectorTreeTypes.eActionsTargetSelectorTree)
                    {
                        ComposerExtensionModel composerExtension = (Model as CompositeModel).ComposerExtensions.Where(item => item.Name == "IsExpandedInTriggerActionsView").FirstOrDefault();
                        if (composerExtension != null)
                        {
                            m_IgnoreIsExpandedChanges = true; 
                            IsExpanded = Convert.ToBoolean(composerExtension.Value);
                            m_IgnoreIsExpandedChanges = false;
                        }
                        else
                        {
                            IsExpanded = false;
                        }
                    }
                }
                else
                {
                    // The ignore flag is not set here, so a changed value is passed on to the
                    // per-view keys through HandleIsExpandedChanged.
                    ComposerExtensionModel composerExtension = (Model as CompositeModel).ComposerExtensions.Where(item => item.Name == "IsExpanded").FirstOrDefault();
                    if (composerExtension != null)
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any case and throws
                        // FormatException for other text.
                        IsExpanded = Convert.ToBoolean(composerExtension.Value);
                    }
                    else
                    {
                        IsExpanded = false;
                    }
                }
                // Cleared only after every branch has finished.
                m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = false;
            }         
        }

        public virtual void RefreshBranchContentIsExpanded()
        {
            UpdateIsExpanded();
        }

        public override void Dispose()
        {
            // The tree handler is unregistered before base disposal.
            RemoveTreeEventHandler(ItemSelectedEventArgs.Event, new IFWTreeEventHandler<ItemSelectedEventArgs>(OnItemSelected));
            base.Dispose();
        }
        #endregion
    }
}
