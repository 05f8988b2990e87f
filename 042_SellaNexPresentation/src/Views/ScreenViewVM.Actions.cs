/*
 * Exposes scene-level actions of the screen view to the composer and view-model interface, and
 * handles the parent visual's snapshot event. The show, hide, reload, drawing and keyboard-move
 * actions each check the relevant target for null and then forward their arguments unchanged: the
 * named asset's container, the parent ScreenVM, AnnotationConfiguration or the current input
 * visual's container. Asset creation has two entry points, the snapshot handler and Create. Both
 * build an EventTriggerActionArguments and pass it with ServicesLocator to
 * CreateAssetActionVM.CreateAsset, targeting Screen.MiddleLayer. Create first turns a URI into a
 * domain component and asset view through the navigation and URI-resolver services.
 */
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Actions;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Triggers.EventTriggers;
using SellaNex.Presentation.Visuals.Screen;
using System;
using System.Collections.Generic;

namespace SellaNex.Presentation.Views
{
    public partial class ScreenViewVM : IFWAbstractViewVM,
                                        IIFWAnnotateConfigurableAssetView,
                                        IIFWToolAssetView,
                                        IIFWInputHost,
                                        IIFWServicesClient
    {
        #region Event handlers

        /// <summary>
        /// Occurs when an event has been dispatched by the parent visual
        /// </summary>
        /// <param name="source">the parent visual</param>
        /// <param name="args">the dispatched event arguments</param>
        protected virtual void OnParentVisualEventDispatched(IIFWComposite source, IFWDispatchedEventArgs args)
        {
            // SnapshotTaken event of the visual model sends the
            // event trees
            if (args.Name == IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN.Name
               && CreateAssetOnSnapshotTaken
               && Screen != null && Screen.MiddleLayer != null)
            {
                // Each of these three lookups uses an is-check then an as-cast, so it yields null
                // when the original source does not implement that interface. A source
                // implementing several of them fills more than one slot, and all three are passed
                // on together.
                IFWDomainComponentVM dc = args.OriginalSource is IIFWDomainComponentComposite ? (args.OriginalSource as IIFWDomainComponentComposite).DomainComponent : null;
                // Same pattern for the view: set only when the dispatching source is a view
                // composite, otherwise null.
                IFWAbstractViewVM viewVM = args.OriginalSource is IIFWViewComposite ? (args.OriginalSource as IIFWViewComposite).View : null;
                // Same pattern for the container interface; unlike Create, which always passes a
                // null container, this path can hand a container to the create action.
                IFWContainerVM container = args.OriginalSource is IIFWContainerComposite ? (args.OriginalSource as IIFWContainerComposite).ContainerInterface : null;

                // The dispatched event's parameters become the function-argument map read by the
                // create action, so position or size data carried by the snapshot event reaches
                // the new asset through this map.
                Dictionary<string, object> funcArgsMap = EventTriggerVM.BuildArgumentParametersMap(args.DispatchedEvent);

                //call an external action to create and render a visual based on the component.
                CreateAssetActionVM.CreateAsset(ServicesLocator, Screen.MiddleLayer, new EventTriggerActionArguments(dc, viewVM, container, funcArgsMap));

                // Clearing IsPropagating marks the snapshot event as consumed here once an asset
                // has been created. When the event name does not match, CreateAssetOnSnapshotTaken
                // is false, or Screen or its MiddleLayer is null, propagation is left untouched.
                args.IsPropagating = false;
            }
        }

        #endregion Event handlers

        #region Public Methods

        /// <summary>
        /// Gets the visual using its name
        /// </summary>
        /// <param name="strVisualName">the visual name</param>
        /// <returns>the visual with the specified name if it exists, null otherwise</returns>
        public IFWVisualVM GetVisualByName(string strVisualName)
        {
            // The null-conditional operator returns null when Screen is null, which keeps the
            // documented contract of null for an unknown name even before a screen exists.
            return Screen?.GetVisualByName(strVisualName);
        }


        /// <summary>
        /// Shows the specified Asset
        /// </summary>
        /// <param name="strAssetName">the name of the asset</param>
        /// <param name="animationType">Animation type</param>
        /// <param name="dDuration">the animation duration</param>
        /// <param name="eTweeningTypes">the tween's functions (a MODEQUAD is always applied)</param>
        /// <param name="nRunningCount">the repeat count for the animation (0 means infinity)</param>
        /// <param name="eRepeatBehavior">the repeat behavior for the animation</param>
        /// <param name="dDelayBeforeRepeat">the time to wait before repeat the animation</param>
        /// <param name="bResetAtEnd">whether to reset at the end of the animation</param>
        [IFWComposer(IsBrowsable = true, Category = "Scene", SubCategory = "Show / Hide", Family = " ", Description = "Show an asset identified using its Name property.", DisplayedName = "Show Asset")]
        [IFWViewModelInterfaceMethod(Description = "Show an asset identified using its Name property.")]
        public void Show([IFWComposer(DisplayedName = "Asset name")][IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string strAssetName,
                         [IFWComposer(DisplayedName = "Animation type")][IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.Fade)] IFWVisibilityAnimationType animationType,
                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                        [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)] double dDuration,
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                            [IFWComposer(DisplayedName = "Tweening type")]
                            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eEaseInOut)] IFWTweeningTypes eTweeningTypes,
                        [IFWComposer(DisplayedName = "Running count")][IFWViewModelInterfaceMethodArgument(Description = "Repeat count", DefaultValue = 0)]
                            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)] long nRunningCount,
                        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                            [IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)][IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                            [IFWComposer(DisplayedName = "Delay before repeat")] double dDelayBeforeRepeat,
                        [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)][IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
        {
            // An unknown name or a missing Screen gives null here, and the action then does
            // nothing and logs nothing.
            IFWVisualVM assetVisual = GetVisualByName(strAssetName);
            // Nothing is shown when no visual carries this name.
            if (assetVisual != null)
            {
                // Only the Container part is asked for; the as-cast gives null when that part is
                // missing or is not an IFWContainerVM, and such assets cannot be shown by this
                // action.
                IFWContainerVM container = assetVisual.GetPart(IFWCompositePartTypes.Container) as IFWContainerVM;
                // Assets without a usable container are skipped silently.
                if (container != null)
                {
                    // All animation arguments are forwarded unchanged with no validation here; for
                    // example, a running count of 0, documented as infinite repetition, reaches
                    // the container as 0.
                    container.Show(animationType, dDuration,
                                   eTweeningTypes,
                                   nRunningCount, eRepeatBehavior,
                                   dDelayBeforeRepeat,
                                   bResetAtEnd
                                   );
                }
            }
        }

        /// <summary>
        /// Hides the specified Asset
        /// </summary>
        /// <param name="strAssetName">the name of the asset</param>
        /// <param name="animationType">Animation type</param>
        /// <param name="dDuration">the animation duration</param>
        /// <param name="eTweeningTypes">the tween's functions (a MODEQUAD is always applied)</param>
        /// <param name="nRunningCount">the repeat count for the animation (0 means infinity)</param>
        /// <param name="eRepeatBehavior">the repeat behavior for the animation</param>
        /// <param name="dDelayBeforeRepeat">the time to wait before repeat the animation</param>
        /// <param name="bResetAtEnd">whether to reset at the end of the animation</param>
        [IFWComposer(IsBrowsable = true, Category = "Scene", SubCategory = "Show / Hide", Family = " ", Description = "Hide an asset identified using its Name property.", DisplayedName = "Hide Asset")]
        [IFWViewModelInterfaceMethod(Description = "Hide an asset identified using its Name property.")]
        public void Hide([IFWViewModelInterfaceMethodArgument(Description = "Asset name")][IFWComposer(DisplayedName = "Asset name")] string strAssetName,
                         [IFWComposer(DisplayedName = "Animation type")][IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.Fade)] IFWVisibilityAnimationType animationType,
                        [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)][IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)][IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration,
                        [IFWComposer(DisplayedName = "Tweening type")][IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)][IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eEaseInOut)] IFWTweeningTypes eTweeningTypes,
                        [IFWComposer(DisplayedName = "Running count")][IFWViewModelInterfaceMethodArgument(Description = "Repeat count", DefaultValue = 0)][IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)] long nRunningCount,
                        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)][IFWComposer(DisplayedName = "Repeat behavior")][IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)] IFWAnimationRepeatBehaviors eRepeatBehavior,
                        [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)][IFWComposer(DisplayedName = "Delay before repeat")][IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)] double dDelayBeforeRepeat,
                        [IFWComposer(DisplayedName = "Reset at end")][IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)][IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)] bool bResetAtEnd)
        {
            // Same lookup as Show: a null result for an unknown name or missing Screen makes Hide
            // a silent no-op.
            IFWVisualVM assetVisual = GetVisualByName(strAssetName);
            // Nothing is hidden when no visual carries this name.
            if (assetVisual != null)
            {
                // As in Show, hiding works only through the asset's Container part when it is an
                // IFWContainerVM.
                IFWContainerVM container = assetVisual.GetPart(IFWCompositePartTypes.Container) as IFWContainerVM;
                // Assets without a usable container are left as they are.
                if (container != null)
                {
                    // Arguments are forwarded as given, so Hide mirrors Show with the same repeat
                    // and reset semantics, applied by the container.
                    container.Hide(animationType, dDuration,
                                   eTweeningTypes,
                                   nRunningCount, eRepeatBehavior,
                                   dDelayBeforeRepeat,
                                   bResetAtEnd
                                   );
                }
            }
        }


        /// <summary>
        /// Reloads the current space
        /// </summary>
        [IFWComposer(IsBrowsable = true, Category = "Scene", SubCategory = " ", Family = " ", Description = "Reload the scene.", DisplayedName = "Reload")]
        [IFWViewModelInterfaceMethod(Description = "Reload the scene.")]
        public void Reload()
        {
            // Reload goes through ParentVisual rather than the Screen property; the as-cast gives
            // null when the parent is absent or is not a ScreenVM.
            ScreenVM screen = (this.ParentVisual as ScreenVM);
            // With no ScreenVM parent the reload request is dropped without logging.
            if (screen != null)
            {
                // The parent screen does the actual reload of its space.
                screen.ReloadSpace();
            }
        }


        /// <summary>
        /// Create an asset located at the specified URI.
        /// </summary>
        /// <param name="refUri">The uri of the asset</param>
        /// <param name="dX">The x position</param>
        /// <param name="dY">The Y position</param>
        /// <param name="dOrientation">The orientation</param>
        /// <param name="width">The width</param>
        /// <param name="height">The height</param>
        [IFWComposer(IsBrowsable = true, Category = "Scene", SubCategory = " ", Family = " ", Description = "Create an asset located at a specified URI and open it at a given position and orientation.", DisplayedName = "Create Asset")]
        [IFWViewModelInterfaceMethod(Description = "Create an asset located at a specified URI and open it at a given position and orientation.")]
        public void Create([IFWViewModelInterfaceMethodArgument(Description = "Uri of the asset")][IFWComposer(DisplayedName = "URI")] Uri refUri,
                            [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0.0)][IFWComposer(DisplayedName = "X")] double dX,
                            [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0.0)][IFWComposer(DisplayedName = "Y")] double dY,
                            [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)][IFWComposer(DisplayedName = "Orientation")]
                            [IFWComposerRangeConstraint(Min = 0.0, Max = 360.0, Precision = 1.0)] double dOrientation,
                            [IFWViewModelInterfaceMethodArgument(Description = "Width", DefaultValue = 0)][IFWComposer(DisplayedName = "Width")]
                            [IFWComposerRangeConstraint(Min = 0.0, Precision = 1.0)]
                            int width,
                            [IFWViewModelInterfaceMethodArgument(Description = "Height", DefaultValue = 0)][IFWComposer(DisplayedName = "Height")]
                            [IFWComposerRangeConstraint(Min = 0.0, Precision = 1.0)]
                            int height)
        {
            // ServicesLocator is needed for logging and service resolution, and Screen supplies
            // the MiddleLayer that receives the asset. If either is missing the method returns at
            // once, without a log entry, since logging itself goes through ServicesLocator.
            if (Screen == null || ServicesLocator == null)
                return;

            // A null URI is the first failure reported through the logger.
            if (refUri == null)
            {
                // Logged at high priority before returning, so no service is queried for a null
                // URI.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Create (action for Space): the uri shouldn't be empty !", IFWLogPriority.High);
                return;
            }

            //verify services
            if (!ServicesLocator.HasService<IIFWUriResolver>())
            {
                // The resolver service is checked up front, together with the navigation service
                // below, so a missing service produces its own message instead of a failure
                // partway through resolution.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Create (action for Space): the ServicesLocator must have an IIFWUriResolver service !", IFWLogPriority.High);
                return;
            }

            // The navigation service is required because it interprets the raw URI string before
            // resolution.
            if (!ServicesLocator.HasService<IPlayerNavigationService>())
            {
                // Same reporting pattern as the resolver check.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Create (action for Space): the ServicesLocator must have an IPlayerNavigationService service !", IFWLogPriority.High);
                return;
            }

            // Safe to resolve here because the HasService check above has passed.
            IPlayerNavigationService _navigationService = ServicesLocator.Resolve<IPlayerNavigationService>();

            // The current path stays null, so the URI is interpreted without any current
            // navigation location.
            string strNavigationCurrentPath = null;

            // Only the URI's OriginalString is passed, so interpretation works on the text exactly
            // as supplied. A null return means the string could not be interpreted.
            Uri resolvedUri = _navigationService.TryInterpreteUri(refUri.OriginalString, strNavigationCurrentPath);

            // An uninterpretable URI stops creation here.
            if (resolvedUri == null)
            {
                // The original string is included in the message so the failing value can be
                // identified from the log.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Create (action for Space): we can't interprete the uri '" + refUri.OriginalString + "'", IFWLogPriority.High);
                return;
            }

            // Resolution runs on the interpreted URI, not on the one passed in.
            IIFWUriResolver resolver = ServicesLocator.Resolve<IIFWUriResolver>();

            // The second argument is passed as null; every compliant resolution for the
            // interpreted URI comes back as a list.
            List<IFWUriResolutionInfos> resolutions = resolver.GetCompliantResolutions(resolvedUri, null);

            // An empty list ends the action silently; unlike the earlier checks, this case writes
            // no log entry.
            if (resolutions.Count == 0)
                return;

            // Only the first compliant resolution is used, so the order of the returned list
            // decides which one is resolved and the rest are ignored.
            IFWUriResolutionInfos resolution = resolutions[0];

            // Performs the resolution chosen above; its result holds the domain component and
            // asset view used below.
            IFWUriResolutionResult result = resolver.Resolve(resolution);

            // A null result also returns without logging, and there is then nothing to dispose.
            if (result == null)
                return;

            // The domain component comes from the resolution result and becomes the first member
            // of the action arguments.
            IFWDomainComponentVM dc = result.DomainComponent;

            // The asset view from the same result is passed alongside it; no container is
            // available on this path.
            IFWAbstractViewVM viewVM = result.AssetView;

            // Position and orientation always go into the map, and LocalPosition is always true.
            // For example, Create(uri, 10, 20, 90, 0, 0) starts with X=10, Y=20, Orientation=90,
            // LocalPosition=true. The 0 to 360 range on orientation is composer metadata and is
            // not checked again here.
            Dictionary<string, object> funcArgsMap = new Dictionary<string, object> { { "X", dX }, { "Y", dY }, { "Orientation", dOrientation }, { "LocalPosition", true } };
            // The Width key is added only when IsPositiveNumeric accepts the value; otherwise it
            // is absent from the map rather than set.
            if (IFWMathHelper.IsPositiveNumeric(width))
                funcArgsMap["Width"] = width;
            // Height follows the same rule as Width, independently of it.
            if (IFWMathHelper.IsPositiveNumeric(height))
                funcArgsMap["Height"] = height;
            // The container slot is null here, unlike the snapshot path, which may supply one from
            // the event source.
            EventTriggerActionArguments arguments = new EventTriggerActionArguments(dc, viewVM, null, funcArgsMap);

            // Creation goes through the same external action and the same MiddleLayer target as
            // the snapshot handler, so both paths produce assets the same way.
            CreateAssetActionVM.CreateAsset(ServicesLocator, Screen.MiddleLayer, arguments);

            // The resolution result is disposed only after CreateAsset has returned, once the
            // domain component and view read from it have been handed to the create action.
            result.Dispose();
        }

        #endregion // Public Methods

        #region Snapshot/Draw/Export xml

        /// <summary>
        /// Takes a snapshot
        /// </summary>
        [IFWComposer(IsBrowsable = true, Category = "Snapshot", SubCategory = " ", Family = " ", Description = "Save a snapshot of the screen for export.", DisplayedName = "Take Snapshot")]
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        public override void TakeSnapshot()
        {
            // The override adds no behavior beyond the base call; what it adds is the attribute
            // metadata that lists Take Snapshot under the Snapshot category.
            base.TakeSnapshot();
        }
        #endregion (Snapshot/Draw/Export xml) 

        #region Drawing

        /// <summary>
        /// Turns the drawing mode on.
        /// </summary>
        [IFWComposer(IsBrowsable = true, Category = "Drawing", SubCategory = "Drawing", Family = " ", Description = "Turn Drawing Mode on.", DisplayedName = "Turn Drawing Mode on")]
        [IFWViewModelInterfaceMethod(Description = "Turn Drawing mode on.")]
        public void TurnDrawingModeOn()
        {
            // Each drawing action forwards to AnnotationConfiguration only when it is set;
            // otherwise the call is a silent no-op.
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.TurnDrawingModeOn();
        }

        /// <summary>
        /// Turns the drawing mode off.
        /// </summary>
        [IFWComposer(IsBrowsable = true, Category = "Drawing", SubCategory = "Drawing", Family = " ", Description = "Turn Drawing Mode off.", DisplayedName = "Turn Drawing Mode off")]
        [IFWViewModelInterfaceMethod(Description = "Turn Drawing mode off.")]
        public void TurnDrawingModeOff()
        {
            // Same null guard; turning drawing off is delegated entirely to the annotation
            // configuration.
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.TurnDrawingModeOff();
        }

        /// <summary>
        /// Erases all drawings.
        /// </summary>
        [IFWComposer(IsBrowsable = true, Category = "Drawing", SubCategory = "Erase", Family = " ", Description = "Erase all drawings.", DisplayedName = "Erase all drawings")]
        [IFWViewModelInterfaceMethod(Description = "Erase all drawings.")]
        public void EraseAll()
        {
            // Erasing every drawing is done by the annotation configuration; with none configured
            // nothing is erased.
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.EraseAll();
        }

        /// <summary>
        /// Turns the erase mode on.
        /// </summary>
        [IFWComposer(IsBrowsable = true, Category = "Drawing", SubCategory = "Erase", Family = " ", Description = "Turn erase Mode on.", DisplayedName = "Turn Erase Mode on")]
        [IFWViewModelInterfaceMethod(Description = "Turn erase mode on.")]
        public void TurnEraseModeOn()
        {
            // Erase mode is switched on by the annotation configuration; this method only guards
            // against its absence.
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.TurnEraseModeOn();
        }

        /// <summary>
        /// Turns the erase mode off.
        /// </summary>
        [IFWComposer(IsBrowsable = true, Category = "Drawing", SubCategory = "Erase", Family = " ", Description = "Turn erase Mode off.", DisplayedName = "Turn Erase Mode off")]
        [IFWViewModelInterfaceMethod(Description = "Turn erase mode off.")]
        public void TurnEraseModeOff()
        {
            // Same null-guarded forwarding for leaving erase mode.
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.TurnEraseModeOff();
        }

        /// <summary>
        /// Changes the current stroke.
        /// </summary>
        /// <param name="nStrokeIndex">The index in the list of available stroke.</param>
        /// <param name="nStrokeColorIndex">Index in the palette of colors</param>
        [IFWComposer(IsBrowsable = true, Category = "Drawing", SubCategory = "Drawing", Family = " ", Description = "Change the width and color of the active pen", DisplayedName = "Change stroke")]
        [IFWViewModelInterfaceMethod(Description = "Change stroke.")]
        public void ChangeStroke([IFWViewModelInterfaceMethodArgument(Description = "Stroke index", DefaultValue = 0)][IFWComposer(DisplayedName = "Stroke index")] int nStrokeIndex, [IFWComposer(DisplayedName = "Stroke color index")][IFWViewModelInterfaceMethodArgument(Description = "Stroke color index", DefaultValue = 0)] int nStrokeColorIndex)
        {
            // Both indices are passed through with no range check here, so how out-of-range stroke
            // or colour indices behave is decided by AnnotationConfiguration.
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.ChangeStroke(nStrokeIndex, nStrokeColorIndex);
        }


        /// <summary>
        /// Changes pen color
        /// </summary>
        /// <param name="strPenColor">Pen color (hexa code ARGB, example: CC112233)</param>
        [IFWComposer(IsBrowsable = false, Category = "Drawing", SubCategory = "Drawing", Family = " ", Description = "Change pen color.", DisplayedName = "Change pen color")]
        [IFWViewModelInterfaceMethod(Description = "Change pen color.")]
        public void ChangePenColor([IFWComposer(DisplayedName = "Pen color (hexa code ARGB, example: CC112233)")][IFWViewModelInterfaceMethodArgument(Description = "Pen color (hexa code ARGB, example: CC112233)", DefaultValue = "FF000000")] string strPenColor)
        {
            // The colour string is forwarded unparsed. The ARGB hex format described in the
            // metadata, with default FF000000, is interpreted by the annotation configuration.
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.ChangePenColor(strPenColor);
        }

        /// <summary>
        /// Changes pen
        /// </summary>
        /// <param name="dPenThickness">Pen thickness</param>
        /// <param name="dPenOpacity">Pen opacity</param>
        /// <param name="bScalePenWhenResize">Current policy for scaling pen</param>
        [IFWComposer(IsBrowsable = false, Category = "Drawing", SubCategory = "Drawing", Family = " ", Description = "Change pen.", DisplayedName = "Change pen")]
        [IFWViewModelInterfaceMethod(Description = "Change pen.")]
        public void ChangePen([IFWComposer(DisplayedName = "Pen thickness")][IFWViewModelInterfaceMethodArgument(Description = "Pen thickness", DefaultValue = 1)] double dPenThickness,
                              [IFWViewModelInterfaceMethodArgument(Description = "Pen opacity", DefaultValue = 1)][IFWComposer(DisplayedName = "Pen opacity")] double dPenOpacity,
                              [IFWComposer(DisplayedName = "Current policy for scaling pen")][IFWViewModelInterfaceMethodArgument(Description = "Current policy for scaling pen", DefaultValue = false)] bool bScalePenWhenResize)
        {
            // Thickness, opacity and the scale-on-resize flag are forwarded together, so all three
            // pen settings change in one call.
            if (AnnotationConfiguration != null)
                AnnotationConfiguration.ChangePen(dPenThickness, dPenOpacity, bScalePenWhenResize);
        }

        #endregion // Drawing

        #region InputVisualVM

        /// <summary>
        /// Moves the input to the specified location.
        /// </summary>
        /// <param name="dX">The x position</param>
        /// <param name="dY">The y position</param>
        /// <param name="dDuration">The animation duration</param>
        /// <param name="eTweeningTypes">The tween's functions (a MODEQUAD is always applied)</param>
        /// <param name="nRunningCount">The repeat count for the animation (0 means infinity)</param>
        /// <param name="eRepeatBehavior">The repeat behavior for the animation</param>
        /// <param name="dDelayBeforeRepeat">The time to wait before repeat the animation</param>
        /// <param name="bResetAtEnd">Whether to reset at the end of the animation</param>
        [IFWComposer(IsBrowsable = true, Category = "Text input keyboard", SubCategory = "Position", Family = " ", Description = "Move the keyboard to a specified location.", DisplayedName = "Move to")]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "X", "Y" })]
        [IFWViewModelInterfaceMethod(Description = "Move the keyboard to a specified location.")]
        public void AnimatedMoveTo([IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0.0)][IFWComposer(DisplayedName = "X")] double dX,
                                     [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0.0)][IFWComposer(DisplayedName = "Y")] double dY,
                                     [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)][IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)][IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration,
                                     [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)][IFWComposer(DisplayedName = "Tweening type")][IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)] IFWTweeningTypes eTweeningTypes,
                                     [IFWComposer(DisplayedName = "Running count")][IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)][IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)] long nRunningCount,
                                     [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)][IFWComposer(DisplayedName = "Repeat behavior")][IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)] IFWAnimationRepeatBehaviors eRepeatBehavior,
                                        [IFWComposer(DisplayedName = "Delay before repeat")][IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)][IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)] double dDelayBeforeRepeat,
                                     [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)][IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)][IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
        {
            // The move applies only when a current input visual exists and its container supports
            // positions; otherwise the request is ignored. The metadata defaults here (linear
            // tweening, running count 1, set-start-value repeat) differ from Show and Hide, but
            // the method forwards whatever values it receives.
            if (CurrentInputVisual != null && CurrentInputVisual.ContainerInterface is IIFWContainerWithPosition)
            {
                (CurrentInputVisual.ContainerInterface as IIFWContainerWithPosition).AnimatedMoveTo(dX, dY, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
            }
        }
        #endregion // InputVisualVM
    }
}
