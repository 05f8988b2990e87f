/*
 * Presents a space entry of a sequence as a tree node and keeps its Space view model in step with
 * the node's visual object. The constructor subscribes to the sequence item's property-change and
 * tree events, so a change of the item's space or composite reassigns VisualObject.
 * HandleVisualObjectChanged then resolves the matching DesignLocalSpaceVM and assigns Space, whose
 * setter takes and releases named references through HandleSpaceChanged. Dispose unsubscribes
 * these handlers and clears Space, so the node's reference is released.
 */
namespace PresentationTree.Plugin.Composer.ViewModel
{
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Common.Interfaces.Services;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Licensing;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.ServicesLocator.Interfaces;
    using System.ComponentModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.ComposerExtensions;
    using SellaNex.Presentation.Model.Sequences;
    using System.Linq;

    [IFWViewModelInterface(Description = "SpaceNodeVM", IsGenerated = true)]
    public class SpaceNodeVM : AbstractSpaceNodeVM
    {
        #region Attributes

        /// <summary>
        /// Backing field for Space; it is written only through the property, so every reference
        /// taken in HandleSpaceChanged has a matching release.
        /// </summary>
        protected DesignLocalSpaceVM m_refSpace;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value of the associated attribute.
        /// </summary>
        public DesignLocalSpaceVM Space
        {
            get
            {
                return m_refSpace;
            }
            set
            {
                DesignLocalSpaceVM refOldValue = m_refSpace;
                // The field is updated before HandleSpaceChanged runs, and only then are
                // PropertyChanged and SpaceChanged raised, so listeners always see the new value.
                if (this.ValidateSpaceChange(refOldValue, value))
                {
                    m_refSpace = value;
                    this.HandleSpaceChanged(refOldValue, m_refSpace);
                    this.NotifyPropertyChanged("Space");
                    this.RaiseSpaceChanged(refOldValue, m_refSpace);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the value of the associated attribute has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalSpaceVM> SpaceChanged;

        #endregion

        #region Event Raisers

        /// <summary>
        /// Raisor of the Space property change event.
        /// </summary>
        protected void RaiseSpaceChanged(DesignLocalSpaceVM refOldValue, DesignLocalSpaceVM refNewValue)
        {
            // With no subscribers nothing is raised.
            if (this.SpaceChanged != null)
            {
                this.SpaceChanged(this, new IFWPropertyChangedEventArgs<DesignLocalSpaceVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        /// <summary>
        /// Validates a change of the Space property.
        /// </summary>
        protected virtual bool ValidateSpaceChange(DesignLocalSpaceVM refOldValue, DesignLocalSpaceVM refRequestedValue)
        {
            // This is a reference comparison, so assigning the current instance, or null when
            // Space is already null, returns false and the setter does nothing.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Constructor of the SpaceNodeVM class.
        /// </summary>
        public SpaceNodeVM(SequenceItemModel refSequenceItemModel, SpaceModel refModel, SequenceModel refParentModel, 
            int level, IIFWServicesLocator servicesLocator)
            : base(servicesLocator)
        {
            this.Level = level;
            this.VisualObject = refModel;
            this.VisualObjectParent = refParentModel;

            this.SequenceItemModelRef = refSequenceItemModel;
            // refSequenceItemModel is dereferenced here, so it must not be null; both
            // subscriptions are removed again in Dispose.
            this.SequenceItemModelRef.PropertyChanged += SequenceItemModelRef_PropertyChanged;
            this.SequenceItemModelRef.AddTreeEventHandler(AbstractModel.ModelPropertyModifiedTreeEvent, new ModelPropertyModifiedEventHandler(this.OnSpaceSequenceItemModelPropertyModified));

            // The node starts selected when the data currently being dragged wraps this same space
            // model; without a locator or drag manager, IsSelected is left unchanged.
            if (servicesLocator != null && servicesLocator.HasService<IDragAndDropManager>())
            {
                IDesignLocalSequenceItem refDesignItem = servicesLocator.Resolve<IDragAndDropManager>().DraggedData as IDesignLocalSequenceItem;
                this.IsSelected = refDesignItem != null && refDesignItem.GetModel() == refModel;
            }

            this.Icon = "SpaceIcon";
            this.IconOver = "SpaceIconPressed";

            this.AddTreeEventHandler(PresentationTreeVM.ClearNotificationRequestedTreeEvent, new IFWTreeEventHandler(this.OnClearNotificationRequested));
        }

        /// <summary>
        /// Launched when the Space object, which holds the Space reference, has changed.
        /// </summary>
        protected void OnSpaceSequenceItemModelPropertyModified(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // Only a "Composite" modification re-reads the space from the sequence item; other
            // property names are ignored.
            if (refArgs is ModelPropertyModifiedEventArgs &&
                (refArgs as ModelPropertyModifiedEventArgs).PropertyName == "Composite" &&
                this.SequenceItemModelRef != null)
            {
                //Update the Space
                this.VisualObject = (this.SequenceItemModelRef as SpaceSequenceItemModel).GetSpace();
            }
        }

        private void OnClearNotificationRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // Without a Space or a model, nothing changes. Otherwise the "Notifications" extension
            // is found or created, and the entry for the current license is set to "False".
            if (this.Space != null && this.Space.Model != null)
            {
                ComposerExtensionModel composerModel = this.Space.Model.ComposerExtensions.FirstOrDefault(ex => ex.Name == "Notifications");
                if (composerModel == null)
                {
                    composerModel = new ComposerExtensionModel() { Name = "Notifications" };
                    this.Space.Model.ComposerExtensions.Add(composerModel);
                }
                // Entries are keyed by the license id text, so each license has its own entry, and
                // repeated requests overwrite it rather than add duplicates.
                string lid = IFWLicenseService.Instance.LicenseId.ToString();
                var attribute = composerModel.ComplexAttributes.FirstOrDefault(model => model.Key == lid);
                if (attribute == null)
                {
                    composerModel.ComplexAttributes.Add(new ComplexExtensionAttributeModel() { Key = lid, Value = bool.FalseString });
                }
                else
                {
                    attribute.Value = bool.FalseString;
                }
            }
        }

        private void SequenceItemModelRef_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to "Space" changes, and the direct cast expects sender to be a
            // SpaceSequenceItemModel.
            if (e.PropertyName == "Space")
            {
                this.VisualObject = ((SpaceSequenceItemModel)sender).GetSpace();
            }
        }

        protected override void HandleVisualObjectChanged(SellaNex.Presentation.XmlModel.Interfaces.INamedModel refOldValue, SellaNex.Presentation.XmlModel.Interfaces.INamedModel refNewValue)
        {
            base.HandleVisualObjectChanged(refOldValue, refNewValue);

            // The old Space is cleared through the setter before the new one is resolved, which
            // releases its "SpNoVM_Space" reference.
            if (refOldValue != null)
            {
                if (this.Space != null)
                {
                    this.Space = null;
                }
            }

            if (refNewValue != null)
            {
                // By the time the lookup tag "SpNoVM_HVOChgd" is removed on the next line, the
                // setter has already added the node's own "SpNoVM_Space" reference, so that one
                // keeps the view model held.
                this.Space = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue as SpaceModel, "SpNoVM_HVOChgd") as DesignLocalSpaceVM;
                this.Space.RemoveReference("SpNoVM_HVOChgd");
            }
        }

        protected virtual void HandleSpaceChanged(DesignLocalSpaceVM refOldValue, DesignLocalSpaceVM refNewValue)
        {
            // Each transition releases one "SpNoVM_Space" reference on the old instance and adds
            // one on the new instance, so the count stays balanced across reassignments.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("SpNoVM_Space");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("SpNoVM_Space");
            }
        }

        public override void Dispose()
        {
            this.RemoveTreeEventHandler(PresentationTreeVM.ClearNotificationRequestedTreeEvent, new IFWTreeEventHandler(this.OnClearNotificationRequested));

            // Going through the setter, rather than the field, releases the node's reference.
            this.Space = null;

            if (this.SequenceItemModelRef != null)
            {
                this.SequenceItemModelRef.RemoveTreeEventHandler(AbstractModel.ModelPropertyModifiedTreeEvent, new ModelPropertyModifiedEventHandler(this.OnSpaceSequenceItemModelPropertyModified));
                this.SequenceItemModelRef.PropertyChanged -= SequenceItemModelRef_PropertyChanged;
                // Cleared after unsubscribing, so a second Dispose skips this block.
                this.SequenceItemModelRef = null;
            }

            base.Dispose();
        }
    }
}
