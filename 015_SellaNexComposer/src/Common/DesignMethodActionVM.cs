/*
 * Previews a method-based action against the live player runtime. StartPreview highlights a visual
 * target and then checks several conditions: the method info must carry "Composer_Animated_Action"
 * metadata, the target must be a composite that is an external asset or sits under the selected
 * space, and no argument may fetch trigger properties. When all hold, it snapshots the runtime
 * value of each property the metadata lists as impacted and starts the runtime preview.
 * StopPreview writes that snapshot back through the runtime controller and discards it, returning
 * those properties to their pre-preview values. The snapshot field is the only state shared by the
 * two calls.
 */
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Collections.Generic;

namespace SellaNex.Composer.Common
{
    public class DesignMethodActionVM : DesignActionVM
    {
        /// <summary>
        /// Maps each impacted property name to the value read before the preview. It is null
        /// whenever no snapshot is pending.
        /// </summary>
        protected Dictionary<string, object> m_mapAnimatedPropertiesInitialValuesPool;

        #region Construction/Destruction

        public DesignMethodActionVM(IIFWServicesLocator refServicesLocator,
            object refActionTarget,
            ActionModel refModel,
            DesignMethodActionDefinitionVM refDefinition)
            : base(refServicesLocator, refActionTarget, refModel, refDefinition)
        {
        }

        #endregion

        #region Var...private

        /// <summary>
        /// Returns null unless the definition is a DesignMethodActionDefinitionVM with a
        /// MethodInfo. It also returns null when the metadata is missing or is not
        /// IFWComposerAnimatedActionInfo.
        /// </summary>
        protected IFWComposerAnimatedActionInfo GetComposerAnimatedActionInfos()
        {
            if (this.Definition != null && this.Definition is DesignMethodActionDefinitionVM
                && (this.Definition as DesignMethodActionDefinitionVM).MethodInfo != null)
            {
                var refDefinition = this.Definition as DesignMethodActionDefinitionVM;
                var refMethodInfo = refDefinition.MethodInfo;
                return refMethodInfo.GetMetadata("Composer_Animated_Action") as IFWComposerAnimatedActionInfo;
            }
                
            return null;
        }

        #endregion

        #region Override IFWPreviewable

        public override void StartPreview()
        {
            base.StartPreview();

            // The highlight depends only on the target's type, so it happens even when no animated
            // preview follows.
            if (this.Target is ContainableVisualModel)
                this.ServicesLocator.Resolve<IVisualConfigurationService>().HighlightItem(this.Target as ContainableVisualModel, new AnimationTargetVisualFeedbackVM());

            #region Start Preview
            {
                var refInfos = GetComposerAnimatedActionInfos();
                if (refInfos != null)
                {
                    if (Target is CompositeModel)
                    {
                        var refActiveSpace = this.ServicesLocator.Resolve<SellaNex.Composer.Contracts.Services.ISelectionService>().GetSelectedSpace();

                        // External assets skip the space check. Any other composite must lie in
                        // the tree under the currently selected space.
                        if (Target is SellaNex.Presentation.Model.Contracts.ExternalAssetModel
                            || refActiveSpace.IsTreeAncestorOf(Target as IFWTreeViewModel))
                        {
                            // Check if the preview should be apply in the case of a trigger arguments property fetching
                            var argTriggerPropertyFetch = false;
                            // A single argument whose value is
                            // DesignTriggerPropertyFetchingValueVM skips both the snapshot and the
                            // runtime preview.
                            foreach (var refArgument in this.Arguments)
                            {
                                if (refArgument.Value is DesignTriggerPropertyFetchingValueVM)
                                {
                                    argTriggerPropertyFetch = true;
                                    break;
                                }
                            }

                            if (!argTriggerPropertyFetch)
                            {
                                var refRuntimeController = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;

                                var runtimeActionId = refRuntimeController.GetRuntimeInstanceId(this.Model);
                                // A null id means the runtime has no instance of this action, so
                                // nothing is snapshotted or started.
                                if (runtimeActionId != null)
                                {
                                    #region Initialize tmp properties values for animation

                                    if (refInfos.ImpactedProperties != null)
                                    {
                                        // A fresh map replaces any earlier one, so calling
                                        // StartPreview twice before StopPreview keeps only the
                                        // second snapshot.
                                        m_mapAnimatedPropertiesInitialValuesPool = new Dictionary<string, object>();
                                        object runtimeTargetId = refRuntimeController.GetRuntimeInstanceId(Target as CompositeModel);

                                        foreach (var strPropertyName in refInfos.ImpactedProperties)
                                        {
                                            object refInitialValue = null;
                                            // Each value is read under the composite's runtime id
                                            // and the action model's service Type. A repeated
                                            // property name keeps the last value read.
                                            refRuntimeController.GetCompositeProperty(runtimeTargetId, (this.m_refModel as SellaNex.Presentation.Model.Actions.InvokeServiceModel).Type, strPropertyName, out refInitialValue);
                                            m_mapAnimatedPropertiesInitialValuesPool[strPropertyName] = refInitialValue;
                                        }
                                    }
                                    #endregion

                                    // The preview starts only after the snapshot is taken, so the
                                    // stored values are the ones from before the animation.
                                    refRuntimeController.StartActionPreview(runtimeActionId);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }

        public override void StopPreview()
        {
            base.StopPreview();

            #region Stop Preview

            // Null means nothing was snapshotted or it was already restored, so StopPreview then
            // does only the base work.
            if (m_mapAnimatedPropertiesInitialValuesPool != null)
            {
                var refRuntimeController = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
                // The target's runtime id is looked up again here rather than stored at start.
                object runtimeTargetId = refRuntimeController.GetRuntimeInstanceId(Target as CompositeModel);

                foreach (var item in m_mapAnimatedPropertiesInitialValuesPool)
                {
                    refRuntimeController.SetCompositeProperty(runtimeTargetId, (this.m_refModel as SellaNex.Presentation.Model.Actions.InvokeServiceModel).Type, item.Key, item.Value);
                }

                // Clearing the map ensures the values are restored once per snapshot, even if
                // StopPreview is called again.
                m_mapAnimatedPropertiesInitialValuesPool = null;
            }
            #endregion

        }

        #endregion
    }
}
