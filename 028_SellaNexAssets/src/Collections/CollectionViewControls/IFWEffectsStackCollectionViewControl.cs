/*
 * Shows a collection of container controls as one stacked composite: each control's effect
 * definition picks a processor, and processors are chained bottom to top so each wraps the
 * combined result of those before it. Item creation, removal and definition changes all go through
 * StartUpdatingEffects, which merges a burst of requests into one rebuild run on the main thread.
 * The final combination becomes the content of the PART_EffectsStackHost control. A 20 ms
 * dispatcher timer, started when template parts are bound and stopped when they are unbound, lets
 * each current processor refresh time-based visuals.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SellaNex.Assets.ViewControls;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.CollectionViews.EffectsStack;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Assets.CollectionViewControls.EffectsStack.EffectProcessors;
using System;
using SellaNex.Assets.Controls;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWEffectsStackCollectionViewVM))]
    public class IFWEffectsStackCollectionViewControl : IFWCollectionViewControl<IFWEffectsStackCollectionViewVM>
    {
        protected ContentControl m_refPARTEffectsStackHost = null;

        /// <summary>
        /// True from the moment a rebuild is queued until it has run; while it is set, further
        /// requests queue nothing.
        /// </summary>
        protected bool m_bIsEffectsUpdatePending = false;

        DispatcherTimer refDispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);

        /// <summary>
        /// Processors of the last rebuild in stack order; replaced as a whole on each rebuild, so
        /// ticks only reach current ones.
        /// </summary>
        List<EffectProcessor> m_lstEffects = new List<EffectProcessor>();

        protected override void UnbindFromTemplateParts()
        {
            if (refDispatcherTimer != null)
            {
                // Removing the handler here keeps a later BindToTemplateParts from leaving two
                // Tick handlers attached.
                refDispatcherTimer.Tick -= refDispatcherTimer_Tick;
                refDispatcherTimer.Stop();
            }
        }

        protected override void ClearTemplateParts()
        {
        }

        protected override void GetTemplateParts()
        {
            // Null when the template has no ContentControl by that name, in which case
            // UpdateEffects does nothing.
            m_refPARTEffectsStackHost = GetTemplateChild("PART_EffectsStackHost") as ContentControl;
        }

        protected override void BindToTemplateParts()
        {
            if (refDispatcherTimer != null)
            {
                refDispatcherTimer.Interval = TimeSpan.FromMilliseconds(20);
                refDispatcherTimer.Tick += refDispatcherTimer_Tick;
                refDispatcherTimer.Start();
            }
        }

        void refDispatcherTimer_Tick(object sender, EventArgs e)
        {
            foreach (EffectProcessor item in m_lstEffects)
            {
                item.TimerUpdate();
            }
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWEffectsStackCollectionViewVM refAssetViewVM)
        {
            StartUpdatingEffects();
        }

        /// <summary>
        /// Realization starts at index 0 so the stack is built from the bottom item, and the
        /// collection is then flagged as set up by this view.
        /// </summary>
        protected override void InitializeCollectionVirtualizationProperties()
        {
            if (Collection != null)
            {
                Collection.FirstRealizedItemIndex = 0;
                Collection.MaxRealizedItemsCount = -1;

                Collection.HasBeenInitializedByView = true;
            }
        }

        public override Control CreateControlForLoadingItem()
        {
            return base.CreateControlForLoadingItem();
        }

        protected override void OnTypedInterfaceChanged(IFWEffectsStackCollectionViewVM refOldValue, IFWEffectsStackCollectionViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);
        }

        protected override void HandleCollectionControlCreated(Control refControl)
        {
            base.HandleCollectionControlCreated(refControl);

            // Subscribes to the item's effect definition so that changing it rebuilds the whole
            // stack; adding the item queues a rebuild as well.
            if (refControl is IIFWViewControl)
            {
                ((refControl as IIFWViewControl).Interface as IIFWEffectsStackContainerFamily).EffectsDefinitionChanged += OnEffectsDefinitionChanged;
                StartUpdatingEffects();
            }
        }

        protected override void HandleCollectionControlRemoved(Control refControl)
        {
            base.HandleCollectionControlRemoved(refControl);

            // Unsubscribes so a removed item no longer triggers rebuilds, then rebuilds the stack
            // without it.
            if (refControl is IIFWViewControl)
            {
                ((refControl as IIFWViewControl).Interface as IIFWEffectsStackContainerFamily).EffectsDefinitionChanged -= OnEffectsDefinitionChanged;
                StartUpdatingEffects();
            }
        }


        protected void OnEffectsDefinitionChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            StartUpdatingEffects();
        }

        
        /// <summary>
        /// The queued action checks the flag again and clears it only after UpdateEffects returns,
        /// so requests raised during the rebuild queue nothing new.
        /// </summary>
        protected void StartUpdatingEffects()
        {
            if (!m_bIsEffectsUpdatePending)
            {
                m_bIsEffectsUpdatePending = true;

                ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
                {
                    if (m_bIsEffectsUpdatePending)
                    {
                        UpdateEffects();
                        m_bIsEffectsUpdatePending = false;
                    }
                });
            }
        }

        protected void UpdateEffects()
        {
            if (m_refPARTEffectsStackHost != null && CollectionControls != null)
            {
                m_refPARTEffectsStackHost.Content = null;
                m_lstEffects = new List<EffectProcessor>();
                // Null for the bottom layer, so the first processor combines its control with
                // nothing below.
                FrameworkElement refUnderItemsAgregate = null;
                EffectProcessor refEffectProcessor;

                // Collection order is stack order: the first control is the bottom layer and the
                // last one ends up on top.
                foreach (Control ctlItem in CollectionControls)
                {
                    // Controls without a view model are skipped and leave the chain as it was.
                    if (ctlItem is IIFWViewControl && (ctlItem as IIFWViewControl).Interface != null)
                    {
                        refEffectProcessor = null;

                        IFWEffectsStackContainerVM refContainerVM = (ctlItem as IIFWViewControl).Interface as IFWEffectsStackContainerVM;

                        // Prefixes are tested in this order and case-sensitively: "b&w
                        // transparent" picks the black-and-white processor with hit testing off,
                        // "disolve" picks the dissolve one, and an unmatched value such as "blur"
                        // falls to plain layering.
                        if (refContainerVM.EffectsDefinition != null)
                        {
                            if (refContainerVM.EffectsDefinition.StartsWith("mask"))
                            {
                                refEffectProcessor = new MaskEffectProcessor(refContainerVM.EffectsDefinition, ctlItem as IFWEffectsStackContainerControl, refUnderItemsAgregate);
                            }
                            else if (refContainerVM.EffectsDefinition.StartsWith("b&w"))
                            {
                                refEffectProcessor = new BlackAndWhiteEffectProcessor(refContainerVM.EffectsDefinition, ctlItem as IFWEffectsStackContainerControl, refUnderItemsAgregate);
                            }
                            else if (refContainerVM.EffectsDefinition.StartsWith("envmap"))
                            {
                                refEffectProcessor = new EnvMapEffectProcessor(refContainerVM.EffectsDefinition, ctlItem as IFWEffectsStackContainerControl, refUnderItemsAgregate);
                            }
                            else if (refContainerVM.EffectsDefinition.StartsWith("aero"))
                            {
                                refEffectProcessor = new AeroEffectProcessor(refContainerVM.EffectsDefinition, ctlItem as IFWEffectsStackContainerControl, refUnderItemsAgregate);
                            }
                            else if (refContainerVM.EffectsDefinition.StartsWith("disolve"))
                            {
                                refEffectProcessor = new DisolveEffectProcessor(refContainerVM.EffectsDefinition, ctlItem as IFWEffectsStackContainerControl, refUnderItemsAgregate);
                            }
                            else
                            {
                                refEffectProcessor = new IdleEffectProcessor(refContainerVM.EffectsDefinition, ctlItem as IFWEffectsStackContainerControl, refUnderItemsAgregate);
                            }
                        }
                        else
                        {
                            // A missing definition also gets plain layering.
                            refEffectProcessor = new IdleEffectProcessor(refContainerVM.EffectsDefinition, ctlItem as IFWEffectsStackContainerControl, refUnderItemsAgregate);
                        }

                        m_lstEffects.Add(refEffectProcessor);
                        // This layer's result becomes the layer below for the next control.
                        refUnderItemsAgregate = refEffectProcessor.EffectsCombinaison;
                    }
                }

                // If no control qualified, the host content stays null.
                m_refPARTEffectsStackHost.Content = refUnderItemsAgregate;
            }
        }
    }
}
