/*
 * Shows and edits which container style an element uses, keeping it matched with the element's
 * Container and ContainerStyle strings. For a ContainableVisualModel owner, it follows
 * ContainerChanged and ContainerStyleChanged and re-reads Value through UpdateValue unless
 * SetValue is writing at that moment. UpdateValue gets the current style definition from the
 * element's design composite. If the composite reports that definition as deleted, a SetValue call
 * is queued on the main thread to write it back. Every container change also runs a ModelCleaner
 * over the whole presentation model.
 */
using System;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Common
{
    public class DesignContainerStylePropertyVM : DesignCompositePropertyVM
    {
        // Constructors and Destructors

        public DesignContainerStylePropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignContainerStylePropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {

        }

        // Protected Methods

        /// <summary>
        /// Called when the "container" or "containerstyle" property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        protected void OnContainerChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string> args)
        {
            if(!m_bIgnoreModelContainerChanges)
                UpdateValue();

            // The cleaner runs on every container change, including those made by SetValue,
            // because the ignore flag only gates UpdateValue.
            var refHelper = new SellaNex.Composer.Helpers.ModelCleaner(ServicesLocator, ServicesLocator.Resolve<IPresentationService>().PresentationModel);
            refHelper.Process(true);
        }
        protected void OnContainerStyleChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string> args)
        {
            if (!m_bIgnoreModelContainerChanges)
                UpdateValue();
        }

        /// <summary>
        /// Set by SetValue around its writes to ContainerStyle and Container.
        /// </summary>
        protected bool m_bIgnoreModelContainerChanges = false;
        protected bool m_bIgnoreValueChanges = false;

        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // The base handler runs before the event subscriptions move, and an owner that isn't a
            // ContainableVisualModel gets no subscription.
            base.HandleOwnerModelChanged(refOldValue, refNewValue);

            if (refOldValue != null && refOldValue is ContainableVisualModel)
            {
                (refOldValue as ContainableVisualModel).ContainerStyleChanged -= this.OnContainerStyleChanged;
                (refOldValue as ContainableVisualModel).ContainerChanged -= this.OnContainerChanged;
            }

            if (refNewValue != null && refNewValue is ContainableVisualModel)
            {
                (refNewValue as ContainableVisualModel).ContainerStyleChanged += this.OnContainerStyleChanged;
                (refNewValue as ContainableVisualModel).ContainerChanged += this.OnContainerChanged;
            }


            UpdateValue();
        }
        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);

            UpdateValue();
        }

        protected void UpdateValue()
        {
            if (OwnerModel != null && OwnerModel is ContainableVisualModel)
            {
                var refElementModel = OwnerModel as ContainableVisualModel;

                var refComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refElementModel, "DCSP_UV");

                if (refComposite != null)
                {
                    bool bIsDeleted = false;
                    // The composite is cast to DesignLocalContainableVisualVM to get both the
                    // definition and whether its resource was deleted.
                    var refNewDesignContainerStyle = (refComposite as DesignLocalContainableVisualVM).GetDesignContainerStyleDefinition(out bIsDeleted);

                    if (bIsDeleted)//resource has been removed
                    {
                        var refInvokationService = ServicesLocator.Resolve<IIFWInvokationService>();

                        // The write-back is queued on the main thread and skipped if this view
                        // model has been disposed before the queued call runs.
                        refInvokationService.InvokeOnMainThread(() =>
                        {
                            if (!m_bHasBeenDisposed)
                            {
                                DesignExplicityValueVM refNewValue = new DesignExplicityValueVM(refNewDesignContainerStyle);
                                SetValue(refNewValue);
                            }
                        });
                    }
                    else
                    {
                        m_bIgnoreValueChanges = true;
                        // Having no style definition maps to a default value, not null. Null is
                        // kept for an owner that isn't a ContainableVisualModel.
                        if (refNewDesignContainerStyle == null)
                            Value = new DesignDefaultValueVM();
                        else
                            Value = new DesignExplicityValueVM(refNewDesignContainerStyle);
                        m_bIgnoreValueChanges = false;
                    }

                    // The composite is released with the same tag it was requested with.
                    refComposite.RemoveReference("DCSP_UV");
                }
                else
                {
                    m_bIgnoreValueChanges = true;
                    Value = new DesignDefaultValueVM();
                    m_bIgnoreValueChanges = false;
                }
            }
            else
                Value = null;
        }

        // Overridden behaviors

        public override void SetValue(DesignValueVM refProperty)
        {
            // SetValue needs a valid value and a ContainableVisualModel owner. An explicit value
            // must hold an AbstractDesignContainerStyleDefinition or an exception is thrown. The
            // flag stays set for both model writes, so any change events they raise skip
            // UpdateValue.
            if (CheckValueValid(refProperty) && OwnerModel != null && OwnerModel is ContainableVisualModel)
            {
                ContainableVisualModel refElementModel = (OwnerModel as ContainableVisualModel);

                m_bIgnoreModelContainerChanges = true;
                if (refProperty is DesignExplicityValueVM)
                {
                    if ((refProperty as DesignExplicityValueVM).ExplicitValue is AbstractDesignContainerStyleDefinition)
                    {
                        var refContainerStyle = (refProperty as DesignExplicityValueVM).ExplicitValue as AbstractDesignContainerStyleDefinition;

                        this.Value = new DesignExplicityValueVM(refContainerStyle);
                        // The style name is written before the container name, both taken from the
                        // chosen definition.
                        refElementModel.ContainerStyle = refContainerStyle.StyleName;
                        refElementModel.Container = refContainerStyle.ContainerName;
                    }
                    else
                    {
                        throw new Exception("Invalid container value !");
                    }
                }
                else if (refProperty is DesignDefaultValueVM)
                {
                    // Choosing the default clears Value to null and empties both names on the
                    // element.
                    this.Value = null;
                    refElementModel.ContainerStyle = null;
                    refElementModel.Container = null;
                }

                m_bIgnoreModelContainerChanges = false;
            }
        }

        public override void PerformPropertyRemoving()
        {
            throw new Exception("Cannot remove this property.");
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
