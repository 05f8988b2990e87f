/*
 * Drives the designer's "VlcWebcam" asset view so that a composite's webcam preview plays only
 * while that composite's model is the one and only selected model. The constructor subscribes to
 * the selection service. Composites join m_lstRegisteredComposites once their runtime instance is
 * a webcam view: at attach time if the instance already exists, otherwise on the first
 * RuntimeInstanceIdChanged. On each selection change the handler walks that list, starting or
 * stopping each webcam. Detaching removes the composite and stops a playing webcam.
 */
using System;
using System.Collections.Generic;
using SellaNex.Assets.AssetViews.Medias;
using SellaNex.Assets.Visuals;
using SellaNex.Common;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "VlcWebcam")]
    public class DesignVlcWebcamViewVM : DesignPartAssetViewDefinitionVM
    {
        #region attributes

        #region static

        #region static attributes

        /// <summary>
        /// One Appearance category with a Webcam subcategory holding Mirrored and Delay, keyed by
        /// FWVlcWebcamView property ids and shared by every instance.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(new[] {
            new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE, PropertyPanelRational.TITLE_APPEARANCE, PropertyPanelRational.ICON_APPEARANCE, new SubCategoryStructureDefinition[]{
                new SubCategoryStructureDefinition(null, PropertyPanelRational.TITLE_WEBCAM, new []{
                    new PropertyStructureDefinition((int)FWVlcWebcamView.Properties.IS_MIRROR, "Mirrored"),
                    new PropertyStructureDefinition((int)FWVlcWebcamView.Properties.DELAY, "Delay"),
                    }),
                }),
        });

        #endregion
        #endregion
        #region instance

        #region instance attributes

        /// <summary>
        /// Resolved once in the constructor. Registration and selection handling do nothing when it
        /// is null.
        /// </summary>
        protected ISelectionService m_refSelectionService;
        /// <summary>
        /// Only composites whose runtime view is a webcam are tracked, so OnSelectionChanged never
        /// has to check other view types.
        /// </summary>
        protected List<DesignLocalCompositeDefinitionVM> m_lstRegisteredComposites = new List<DesignLocalCompositeDefinitionVM>();

        #endregion
        #endregion
        #endregion

        #region constructors

        public DesignVlcWebcamViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            m_refSelectionService = refServicesLocator.Resolve<ISelectionService>();
            // Subscribes in the constructor, so selection changes reach this instance from
            // creation onwards.
            m_refSelectionService.SelectionChanged += OnSelectionChanged;
        }

        #endregion

        #region methods

        #region overridden methods

        /// <summary>
        /// Declares only the touch gesture trigger, built on the part's "GestureDetected" event, in
        /// a fresh list that leaves out the base result.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Declare customs triggers
            List<DesignTriggerDefinitionVM> customProperties = new List<DesignTriggerDefinitionVM>();

            IFWEventInfo refGestureDetected = refCompositeDefinition.GetWrapperEventInfos(Part, "GestureDetected");

            customProperties.Add(new DesignTouchGestureTriggerDefinitionVM(ServicesLocator, refGestureDetected));

            return customProperties;
        }

        public override void AttachedToDefinition(DesignLocalCompositeDefinitionVM refCompositeDefinition)
        {
            base.AttachedToDefinition(refCompositeDefinition);

            // If the runtime instance is not there yet, registration waits for the
            // RuntimeInstanceIdChanged handler subscribed in the else branch.
            if (refCompositeDefinition.RuntimeInstanceId != null)
            {
                var objVlcWebcam = (refCompositeDefinition.RuntimeInstanceId as IFWVisualVM).View as IFWVlcWebcamViewVM;
                if (objVlcWebcam != null && m_refSelectionService != null)
                {
                    m_lstRegisteredComposites.Add(refCompositeDefinition);

                    var lstSelectedModels = m_refSelectionService.GetSelectedModels();
                    // Starts only when this model is the sole selection. For example, two selected
                    // models that include this one leave the webcam off.
                    if (lstSelectedModels.Contains(refCompositeDefinition.Model) && lstSelectedModels.Count == 1)
                    {
                        StartWebcam(objVlcWebcam);
                    }
                }
            }
            else
            {
                refCompositeDefinition.RuntimeInstanceIdChanged += OnDefinitionRuntimeInstanceIdChanged;
            }
        }

        protected void OnDefinitionRuntimeInstanceIdChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            var refCompositeDefinition = sender as DesignLocalCompositeDefinitionVM;
            // Unsubscribes first, so each definition is registered by this handler at most once.
            refCompositeDefinition.RuntimeInstanceIdChanged -= OnDefinitionRuntimeInstanceIdChanged;

            var objVlcWebcam = (refCompositeDefinition.RuntimeInstanceId as IFWVisualVM).View as IFWVlcWebcamViewVM;
            if (objVlcWebcam != null && m_refSelectionService != null)
            {
                m_lstRegisteredComposites.Add(refCompositeDefinition);

                var lstSelectedModels = m_refSelectionService.GetSelectedModels();
                if (lstSelectedModels.Contains(refCompositeDefinition.Model) && lstSelectedModels.Count == 1)
                {
                    StartWebcam(objVlcWebcam);
                }
            }
        }


        public override void DetachedFromDefinition(DesignLocalCompositeDefinitionVM refCompositeDefinition)
        {
            base.DetachedFromDefinition(refCompositeDefinition);
            // Only a definition with a runtime instance is removed from the list and stopped.
            if (refCompositeDefinition.RuntimeInstanceId != null)
            {
                m_lstRegisteredComposites.Remove(refCompositeDefinition);

                var objVlcWebcam = (refCompositeDefinition.RuntimeInstanceId as IFWVisualVM).View as IFWVlcWebcamViewVM;
                // Stops only a webcam that is Playing, so an idle webcam gets no Stop call.
                if (objVlcWebcam != null && objVlcWebcam.CurrentState == IFWMediaState.Playing)
                {
                    StopWebcam(objVlcWebcam);
                }
            }
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            var oService = sender as ISelectionService;
            if (oService != null)
            {
                foreach (var refCompositeDefinition in m_lstRegisteredComposites)
                {
                    // The selection is re-read for every tracked composite, and the same
                    // single-selection rule as at attach time decides isSelected.
                    var lstSelectedModels = oService.GetSelectedModels();
                    var isSelected = lstSelectedModels.Contains(refCompositeDefinition.Model) && lstSelectedModels.Count == 1;
                    if (refCompositeDefinition.RuntimeInstanceId != null)
                    {
                        var objVlcWebcam = (refCompositeDefinition.RuntimeInstanceId as IFWVisualVM).View as IFWVlcWebcamViewVM;
                        if (objVlcWebcam != null)
                        {
                            if (isSelected)
                            {

                                // Start is called only when the webcam is not already Playing, and
                                // Stop only when it is, so repeated selection events do not
                                // restart a running preview.
                                if (objVlcWebcam.CurrentState != IFWMediaState.Playing)
                                {
                                    StartWebcam(objVlcWebcam);
                                }
                            }
                            else
                            {
                                if (objVlcWebcam.CurrentState == IFWMediaState.Playing)
                                {
                                    StopWebcam(objVlcWebcam);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected void StartWebcam(IFWVlcWebcamViewVM webcam)
        {
            // Null-tolerant, so callers may pass the result of an as-cast directly.
            if (webcam != null)
            {
                webcam.Start();
            }
        }

        protected void StopWebcam(IFWVlcWebcamViewVM webcam)
        {
            if (webcam != null)
            {
                webcam.Stop();
            }
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        #endregion
        #endregion
    }
}
