/*
 * Represents a sequence item that keeps its space as a PropertyValueModel wrapping a SpaceModel,
 * and keeps referencer bookkeeping in step whenever that value changes. Assigning Space runs in
 * order: validation, handling (the old value is detached and the new one attached),
 * property-change notification, then the SpaceChanged event. The space is cleared and the item
 * reported obsolete when its value is flagged obsolete or unreferenced. Copying clones the
 * source's space, and mashup finalization lets the context substitute the value. SetSpace wraps a
 * SpaceModel and GetSpace unwraps it.
 */
namespace SellaNex.Presentation.Model.Sequences
{
    using SellaNex.Attributes;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.MashUp;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.ServicesLocator.Interfaces;

    #region TerminalTreeViewModel + Selectable Attributes
    [IFWTerminalTreeViewModelAttribute]
    #endregion
    /// <summary>
    /// Represents a generic sequence item that is about a space
    /// </summary>
    public class SpaceSequenceItemModel : SequenceItemModel
    {
        #region Space + SpaceChanged + NotifyPropertyChanged

        /// <summary>
        /// The space on which the action of the current sequence item takes place
        /// </summary>
        protected PropertyValueModel m_refSpace;

        #region TreeViewModel + Selectable Attributes
        [IFWRegisterChild]
        #endregion
        public PropertyValueModel Space
        {
            get { return m_refSpace; }
            set
            {
                // The old value is captured before the field is overwritten so that the handler,
                // the notification and the event all receive both values.
                PropertyValueModel refOldValue = m_refSpace;

                // With the default validation, assigning the reference already held does nothing,
                // so no referencer is registered twice and no events fire.
                if (ValidateSpaceChange(refOldValue, value))
                {
                    m_refSpace = value;
                    // Bookkeeping runs before notification, so listeners already see the old value
                    // detached and the new one attached.
                    HandleSpaceChanged(refOldValue, m_refSpace);
                    NotifyPropertyChanged(
                        "Space", refOldValue, value);
                    RaiseSpaceChanged(refOldValue, m_refSpace);
                }
            }
        }
        
        public event IFWPropertyChangedEventHandler<PropertyValueModel> SpaceChanged;

        protected void RaiseSpaceChanged(PropertyValueModel refOldValue,
            PropertyValueModel refNewValue)
        {
            if (SpaceChanged != null)
            {
                SpaceChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>
                    (refOldValue, refNewValue));
            }
        }

        public string SpaceNameReference
        {
            get
            {
                return m_refSpaceNameReference;
            }
            set
            {
                if (m_refSpaceNameReference != value)
                {
                    m_refSpaceNameReference = value;
                    NotifyPropertyChanged("SpaceNameReference");
                }
            }
        }
        protected string m_refSpaceNameReference = "";
        #endregion

        #region SpaceSequenceItemModel Ctors

        public SpaceSequenceItemModel()
            : base()
        {
            // Any obsolete-value tree event reaching this item clears its space.
            AddTreeEventHandler(PropertyValueModel.ObsoleteValueNotifiedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<PropertyValueModel>>(OnObsoletePropertyValueNotified));
        }

        public SpaceSequenceItemModel(IIFWServicesLocator refServicesLocator, SpaceModel refSpaceModel)
            : this()
        {
            // This must precede SetSpace, which copies ServicesLocator into the new wrapper;
            // reversing the lines would give the wrapper the previous locator.
            ServicesLocator = refServicesLocator;
            SetSpace(refSpaceModel);
        }

        #endregion

        #region OnObsoletePropertyValueNotified

        public void OnObsoletePropertyValueNotified(IFWTreeViewModel source, IFWTreeEventArgs<PropertyValueModel> e)
        {
            // Any PropertyValueModel source triggers the clearing, not only the one currently held
            // in Space.
            if (e.Source is PropertyValueModel)
            {
                UnreferenceSpaceModel();
            }

            // Propagation is stopped so the event is handled here and not again further along the
            // tree.
            e.IsPropagating = false;
        }

        #endregion

        #region ValidateSpaceChange + HandleSpaceChanged

        protected virtual bool ValidateSpaceChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // This is a reference comparison, so a different instance with equal content still
            // counts as a change.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleSpaceChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReferencer(this);
                // The old value is first told this item no longer references it, then asked to
                // unreference its own model.
                refOldValue.RequestUnreferenceModel(null);
            }

            if (refNewValue != null)
            {
                refNewValue.AddReferencer(this);
                refNewValue.ServicesLocator = ServicesLocator;
            }
        }

        protected virtual void UnreferenceSpaceModel()
        {
            // Going through the setter detaches the old value before the item announces itself
            // obsolete.
            Space = null;

            RaiseObsoleteSequenceItemNotified(this);
        }

        #endregion

        #region FillPropertiesFrom

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is SpaceSequenceItemModel)
            {
                SpaceSequenceItemModel refSSIM = refObj as SpaceSequenceItemModel;

                // Clearing first detaches any current value and leaves no space when the source
                // has none.
                Space = null;
                if (refSSIM.Space != null)
                {
                    // The source's value is cloned with the given locator so the two items do not
                    // share one PropertyValueModel.
                    Space = refSSIM.Space.Clone(refServicesLocator) as PropertyValueModel;
                }
                SpaceNameReference = refSSIM.SpaceNameReference;
            }
        }

        #endregion

        #region FinalizeMashupProcessing

        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);

            // The context may return a different instance; assigning it through the setter rebinds
            // the referencers.
            Space = refContext.ProcessPropertyValue(Space);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            Space = refContext.ProcessPropertyValue(Space);

            // The space is read after processing, so the registered SpaceModel is the one the
            // processed value wraps.
            SpaceModel refSpace = GetSpace();
            if (refSpace != null)
            {
                refContext.RegisterSpaceInInjectedSequence(refSpace);
            }
        }

        #endregion

        #region UnreferenceModel

        protected override void UnreferenceModel(AbstractModel refModel)
        {
            if (refModel == Space)
            {
                Space = null;
                // Space is already null here, so the second assignment inside
                // UnreferenceSpaceModel is rejected by validation and only the obsolete
                // notification follows.
                UnreferenceSpaceModel();
            }
            base.UnreferenceModel(refModel);
        }

        #endregion

        #region Get/SetSpace

        #region SequenceBuilder & MCP

        public SpaceModel GetSpace()
        {
            // Returns null when there is no space, when it is not a VisualPropertyValueModel, or
            // when its Composite is not a SpaceModel.
            if (Space != null && Space is VisualPropertyValueModel && (Space as VisualPropertyValueModel).Composite != null)
            {
                return (Space as VisualPropertyValueModel).Composite as SpaceModel;
            }
            return null;
        }

        #endregion

        public void SetSpace(SpaceModel refSpaceModel)
        {
            if (refSpaceModel != null)
            {
                // A new wrapper is created on each call, so passing the same SpaceModel again
                // still counts as a change and triggers the full bookkeeping.
                Space = new VisualPropertyValueModel()
                {
                    ServicesLocator = ServicesLocator,
                    Composite = refSpaceModel,
                    PropertyPath = ""
                };
            }
            else
            {
                Space = null;
            }
        }

        #endregion
    }
}
