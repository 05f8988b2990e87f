/*
 * Keeps a scene panel's view state in step with the design space it shows and with the
 * presentation model. When the space composite changes, the panel moves its "ScP_S" reference to
 * the new composite and rebuilds guide lines from the positions stored on the space. Once a usable
 * desired size is known, it restores zoom, pan and viewport from the saved values, or seeds those
 * values from the content size. After that, the zoom, size and translate handlers write each
 * change back to the space, guarded by m_bIgnoreZoomAndTranslatesChanges and bIsWorkspaceReady,
 * and the guide line handlers mirror additions, removals and moves into the space's position
 * lists. Grid visibility and spacing changes are recorded on the presentation model as named
 * composer extensions with string attributes.
 */
namespace Scene.Plugin.Composer
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.Composer.Common;
    using SellaNex.Presentation.View.WPF;
    using System.Windows;
    using SellaNex.Presentation.Common.Services.Dialogs;
    using SellaNex.Presentation.Common.Interfaces.Dialogs;
    using System.Windows.Input;
    using SellaNex.Presentation.Common.Services;
    using SellaNex.SystemCore;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.Common;
    using System.ComponentModel.Composition;
    using SellaNex.Composer.Common.Workspace.Panels;
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.ComposerExtensions;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Events;

    #endregion

    /// <summary>
    /// IFW view model implementation.
    /// </summary>
    public partial class ScenePanelVM : AbstractScenePanelVM
    {
        #region IFWViewModel Event Handlers
        /// <summary>
        /// Handles the "Space Composite Changed" event.
        /// </summary>
        /// <param name="refOldValue">
        /// The old value.
        /// </param>
        /// <param name="refNewValue">
        /// The new value.
        /// </param>
        protected virtual void HandleSpaceCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // The old composite gives up the "ScP_S" reference, matching the AddReference made at
            // the end of this method when that composite arrived.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("ScP_S");
            }

            if (refNewValue != null)
            {
                // The type test is on the SpaceComposite property, not on refNewValue. Only a
                // DesignLocalSpaceVM carries guide line and viewport values to restore, so other
                // composites just get the reference.
                if (SpaceComposite is DesignLocalSpaceVM)
                {
                    DesignLocalSpaceVM space = SpaceComposite as DesignLocalSpaceVM;

                    // Guide lines init
                    InitializeSpaceGuideLines();

                    // show guide lines even if no guide lines are added
                    AreGuideLinesVisible = space.AreGuideLinesVisible;
                    GuideLinesColor = space.GuideLinesColor;
                    // The setup window's view model exists only after the window was first
                    // requested, so it is updated only when present.
                    if (RulersAndGridsVM != null)
                    {
                        RulersAndGridsVM.AreGuideLinesVisible = this.AreGuideLinesVisible;
                        RulersAndGridsVM.GuideLinesColor = this.GuideLinesColor;
                    }

                    // Viewport
                    bHasViewportBeenInitialized = false;
                    // Zoom is computed as the desired size divided by a saved or content extent,
                    // so a zero, NaN or infinite desired size would give a useless zoom. If the
                    // size is not usable yet, bHasViewportBeenInitialized stays false.
                    if (DesiredWidth != 0d && DesiredHeight != 0d && !double.IsNaN(DesiredWidth) && !double.IsNaN(DesiredHeight) && !double.IsInfinity(DesiredWidth) && !double.IsInfinity(DesiredHeight))
                    {
                        // bIsWorkspaceReady is raised before the restore. The change handlers
                        // below still skip writing back while m_bIgnoreZoomAndTranslatesChanges is
                        // set, and the restore sets that flag for its duration.
                        bIsWorkspaceReady = true;
                        InitializeViewportValues(space);
                        bHasViewportBeenInitialized = true;
                    }
                }

                // Added after the setup, so the tag is placed even when the composite is not a
                // design space.
                refNewValue.AddReference("ScP_S");
            }
        }

        #region Viewport initialization
        /// <summary>
        /// Initializes the viewport with saved values.
        /// </summary>
        /// <param name="refDesignLocalSpace">The space holding the saved viewport values.</param>
        private void InitializeViewportValues(DesignLocalSpaceVM refDesignLocalSpace)
        {
            // bHasChanged records whether a saved zoom or pan was applied. If neither was, a
            // viewport reset is requested at the end.
            bool bHasChanged = false;
            // While set, HandleZoomChanged, HandleDesiredWidthChanged, HandleDesiredHeightChanged
            // and the translate handlers skip writing to the space, so setting Zoom and the
            // translates here cannot overwrite the saved values being read.
            m_bIgnoreZoomAndTranslatesChanges = true;

            #region Zoom/ViewPort Initialization
            // Zoom & ViewPort Initialization
            if (refDesignLocalSpace.ViewPortXOnScene != double.MinValue && refDesignLocalSpace.ViewPortYOnScene != double.MinValue && refDesignLocalSpace.ViewPortXOnScene != 0d && refDesignLocalSpace.ViewPortYOnScene != 0d)
            {
                // The saved extents are the scene area that was visible. The zoom that fits that
                // area into the current size is the smaller ratio: a saved 800 by 600 shown in 400
                // by 600 gives min(0.5, 1.0) = 0.5. double.MinValue marks an unset extent, and
                // zero is excluded so it is never a divisor.
                double refZoom = Math.Min((DesiredWidth / refDesignLocalSpace.ViewPortXOnScene), (DesiredHeight / refDesignLocalSpace.ViewPortYOnScene));

                // A ratio of exactly 1 or 0 counts as no saved zoom: Zoom is set to 1 and
                // bHasChanged stays false.
                if (refZoom != 1d && refZoom != 0d)
                {
                    Zoom = refZoom;
                    bHasChanged = true;
                }
                else
                {
                    Zoom = 1d;
                }
            }
            else
            {
                // With no saved extents, zoom is fitted to the content: 400 by 600 over content
                // 800 by 1000 gives min(0.5, 0.6) = 0.5. If the ratio is 1 or 0, Zoom is left as
                // it is and nothing is stored.
                double refZoom = Math.Min(DesiredWidth / ContentWidth, DesiredHeight / ContentHeight);

                if (refZoom != 1d && refZoom != 0d)
                {
                    Zoom = refZoom;
                    // The fitted extents are stored on the space, here 400 / 0.5 = 800 and 600 /
                    // 0.5 = 1200. bHasChanged is not set, so a reset is still requested unless a
                    // saved pan applies.
                    refDesignLocalSpace.ViewPortXOnScene = DesiredWidth / Zoom;
                    refDesignLocalSpace.ViewPortYOnScene = DesiredHeight / Zoom;
                }
            }
            #endregion

            #region Pan Initialization
            // Pan Initialization
            if (refDesignLocalSpace.TranslateXOnScene != double.MinValue)
            {
                // A saved pan is applied to the panel; double.MinValue means that none was saved.
                TranslateX = refDesignLocalSpace.TranslateXOnScene;
                bHasChanged = true;
            }
            else
            {
                // With no saved pan, the space gets a default of minus half the content width, for
                // example -500 for a width of 1000. TranslateX itself is not set here.
                refDesignLocalSpace.TranslateXOnScene = -ContentWidth / 2d;
            }

            if (refDesignLocalSpace.TranslateYOnScene != double.MinValue)
            {
                TranslateY = refDesignLocalSpace.TranslateYOnScene;
                bHasChanged = true;
            }
            else
            {
                // The same default applies vertically: minus half the content height.
                refDesignLocalSpace.TranslateYOnScene = -ContentHeight / 2d;
            }
            #endregion

            #region ViewPortX/ViewPortY Initialization
            // ViewPortX/ViewPortY Initialization
            if (refDesignLocalSpace.ViewPortXOnScene != double.MinValue)
            {
                // The extent is still double.MinValue only if it was never saved and the fit
                // branch above left it unset because its ratio was 1 or 0. In that case the else
                // branch computes it from the current size and zoom.
                ViewPortX = refDesignLocalSpace.ViewPortXOnScene;
            }
            else
            {
                // For example, a desired width of 1000 at zoom 1 stores 1000. ViewPortX itself is
                // not updated in this branch.
                refDesignLocalSpace.ViewPortXOnScene = DesiredWidth / Zoom;
            }

            if (refDesignLocalSpace.ViewPortYOnScene != double.MinValue)
            {
                ViewPortY = refDesignLocalSpace.ViewPortYOnScene;
            }
            else
            {
                refDesignLocalSpace.ViewPortYOnScene = DesiredHeight / Zoom;
            }
            #endregion

            // Ignore/Resume changes in Zoom and Translates properties
            m_bIgnoreZoomAndTranslatesChanges = false;

            // MouseWheel Zoom/Pan Reset
            if (bHasChanged == false)
            {
                // Requested only when neither a saved zoom nor a saved X or Y pan was applied.
                // When saved values exist, the restored view is kept.
                RaiseRequestViewportReset();
            }
        }
        #endregion

        #region Guidelines initialization
        /// <summary>
        /// Rebuilds the panel's guide line collections from the positions stored on the design
        /// space. Does nothing when the composite is not a DesignLocalSpaceVM.
        /// </summary>
        public void InitializeSpaceGuideLines()
        {
            if (SpaceComposite is DesignLocalSpaceVM)
            {
                DesignLocalSpaceVM space = SpaceComposite as DesignLocalSpaceVM;
                // While bIgnoreGuideLines is set, the add handlers still subscribe to each line
                // but do not append its position to the space. Replaying the stored positions
                // therefore neither duplicates them nor grows the lists being enumerated.
                bIgnoreGuideLines = true;

                VerticalLines.Clear();
                HorizontalLines.Clear();

                // New collections replace the cleared ones, so anything still holding the old
                // instances sees them empty.
                VerticalLines = new IFWObservableCollection<GuideLineVM>();
                HorizontalLines = new IFWObservableCollection<GuideLineVM>();

                foreach (double verticalLinePosition in space.VerticalLinePositions)
                {
                    double linePosition = verticalLinePosition;
                    // Each stored position is raised as a new line rather than inserted directly.
                    // Lines are raised in stored order, all vertical lines first.
                    RaiseLineAdded(GuideLineOrientation.Vertical, linePosition);
                }
                foreach (double horizontalLinePosition in space.HorizontalLinePositions)
                {
                    double linePosition = horizontalLinePosition;
                    RaiseLineAdded(GuideLineOrientation.Horizontal, linePosition);
                }
                // Cleared so that later user additions are written to the space again.
                bIgnoreGuideLines = false;
            }
        }

        #region Handlers OnVerticalLineAdded/OnVerticalLineRemoved/OnHorizontalLineAdded/OnHorizontalLineRemoved
        /// <summary>
        /// Hooks value changes on every added vertical line so that moves reach the space. The
        /// position is stored only outside a rebuild. Distances are recomputed even when the
        /// composite is not a design space.
        /// </summary>
        private void OnVerticalLineAdded(object sender, IFWGenericEventArgs<object> e)
        {
            if (SpaceComposite is DesignLocalSpaceVM && e.Param is GuideLineVM)
            {
                DesignLocalSpaceVM space = SpaceComposite as DesignLocalSpaceVM;
                GuideLineVM guideLine = e.Param as GuideLineVM;

                guideLine.ValueOnRulerChanged += OnVerticalGuidelineValueChanged;
                if (!bIgnoreGuideLines)
                    space.VerticalLinePositions.Add(guideLine.ValueOnRuler);
            }
            UpdateVerticalRelativeGuideLineDistances();
        }

        /// <summary>
        /// Mirror of the add handler: unhooks the line and, outside a rebuild, drops the matching
        /// stored position. Distances are recomputed in every case.
        /// </summary>
        private void OnVerticalLineRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            if (SpaceComposite is DesignLocalSpaceVM && e.Param is GuideLineVM)
            {
                DesignLocalSpaceVM space = SpaceComposite as DesignLocalSpaceVM;
                GuideLineVM guideLine = e.Param as GuideLineVM;

                guideLine.ValueOnRulerChanged -= OnVerticalGuidelineValueChanged;
                if (!bIgnoreGuideLines)
                {
                    // Matching uses exact double equality, so the stored value must be the same
                    // value the line reports on its ruler.
                    double valueToRemove = space.VerticalLinePositions.FirstOrDefault(item => item == guideLine.ValueOnRuler);
                    space.VerticalLinePositions.Remove(valueToRemove);
                }
            }
            UpdateVerticalRelativeGuideLineDistances();
        }

        /// <summary>
        /// Same as the vertical add handler, for horizontal lines and HorizontalLinePositions.
        /// </summary>
        private void OnHorizontalLineAdded(object sender, IFWGenericEventArgs<object> e)
        {
            if (SpaceComposite is DesignLocalSpaceVM && e.Param is GuideLineVM)
            {
                DesignLocalSpaceVM space = SpaceComposite as DesignLocalSpaceVM;
                GuideLineVM guideLine = e.Param as GuideLineVM;

                guideLine.ValueOnRulerChanged += OnHorizontalGuidelineValueChanged;
                if (!bIgnoreGuideLines)
                    space.HorizontalLinePositions.Add(guideLine.ValueOnRuler);
            }
            UpdateHorizontalRelativeGuideLineDistances();
        }

        /// <summary>
        /// Same as the vertical remove handler, for horizontal lines and HorizontalLinePositions.
        /// </summary>
        private void OnHorizontalLineRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            if (SpaceComposite is DesignLocalSpaceVM && e.Param is GuideLineVM)
            {
                DesignLocalSpaceVM space = SpaceComposite as DesignLocalSpaceVM;
                GuideLineVM guideLine = e.Param as GuideLineVM;

                guideLine.ValueOnRulerChanged -= OnHorizontalGuidelineValueChanged;
                if (!bIgnoreGuideLines)
                {
                    double valueToRemove = space.HorizontalLinePositions.FirstOrDefault(item => item == guideLine.ValueOnRuler);
                    space.HorizontalLinePositions.Remove(valueToRemove);
                }
            }
            UpdateHorizontalRelativeGuideLineDistances();
        }
        #endregion

        #region Handlers OnHorizontalGuidelineValueChanged/OnVerticalGuidelineValueChanged

        /// <summary>
        /// Runs for lines hooked by an add handler when they move, and swaps the old position for
        /// the new one. It does not check bIgnoreGuideLines.
        /// </summary>
        private void OnHorizontalGuidelineValueChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (SpaceComposite is DesignLocalSpaceVM)
            {
                DesignLocalSpaceVM space = SpaceComposite as DesignLocalSpaceVM;
                double valueToRemove = space.HorizontalLinePositions.FirstOrDefault(item => item == args.OldValue);

                space.HorizontalLinePositions.Remove(valueToRemove);
                // The new position is appended, so list order follows edit order rather than
                // position: [10, 50] with 10 moved to 70 becomes [50, 70].
                space.HorizontalLinePositions.Add(args.NewValue);
            }
            UpdateHorizontalRelativeGuideLineDistances();
        }

        /// <summary>
        /// Vertical counterpart of the handler above, updating VerticalLinePositions.
        /// </summary>
        private void OnVerticalGuidelineValueChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (SpaceComposite is DesignLocalSpaceVM)
            {
                DesignLocalSpaceVM space = SpaceComposite as DesignLocalSpaceVM;
                double valueToRemove = space.VerticalLinePositions.FirstOrDefault(item => item == args.OldValue);

                space.VerticalLinePositions.Remove(valueToRemove);
                space.VerticalLinePositions.Add(args.NewValue);
            }
            UpdateVerticalRelativeGuideLineDistances();
        }
        #endregion

        #endregion

        /// <summary>
        /// Update other vms property when the zoom changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleZoomChanged(double refOldValue, double refNewValue)
        {
            if (SpaceComposite != null)
            {
                // The visible scene extent is the desired size divided by zoom, so 1200 by 800 at
                // zoom 2 gives 600 by 400. The write is skipped during a restore, before the
                // workspace is ready, and for zero zoom, which would divide by zero.
                if (SpaceComposite is DesignLocalSpaceVM && !m_bIgnoreZoomAndTranslatesChanges && bIsWorkspaceReady && refNewValue != 0d)
                {
                    (SpaceComposite as DesignLocalSpaceVM).ViewPortXOnScene = DesiredWidth / refNewValue;
                    (SpaceComposite as DesignLocalSpaceVM).ViewPortYOnScene = DesiredHeight / refNewValue;
                    ViewPortX = (SpaceComposite as DesignLocalSpaceVM).ViewPortXOnScene;
                    ViewPortY = (SpaceComposite as DesignLocalSpaceVM).ViewPortYOnScene;
                }
            }

            // Update Guidelines Zoom Level
            foreach (GuideLineVM guideLine in HorizontalLines)
                guideLine.ZoomLevel = refNewValue;
            // Both orientations receive the new zoom level regardless of the guards above.
            foreach (GuideLineVM guideLine in VerticalLines)
                guideLine.ZoomLevel = refNewValue;
        }

        /// <summary>
        /// Keeps the stored horizontal extent equal to the new width over the current zoom, so a
        /// width of 900 at zoom 1.5 gives 600. Skipped during a restore, before the workspace is
        /// ready, or at zero zoom. Only the X extent changes.
        /// </summary>
        protected virtual void HandleDesiredWidthChanged(double refOldValue, double refNewValue)
        {
            if (SpaceComposite != null)
            {
                if (SpaceComposite is DesignLocalSpaceVM && !m_bIgnoreZoomAndTranslatesChanges && Zoom != 0d && bIsWorkspaceReady)
                {
                    (SpaceComposite as DesignLocalSpaceVM).ViewPortXOnScene = refNewValue / Zoom;
                    ViewPortX = (SpaceComposite as DesignLocalSpaceVM).ViewPortXOnScene;
                }
            }
        }

        /// <summary>
        /// Vertical counterpart: the new height over zoom becomes ViewPortYOnScene and ViewPortY,
        /// under the same guards.
        /// </summary>
        protected virtual void HandleDesiredHeightChanged(double refOldValue, double refNewValue)
        {
            if (SpaceComposite != null)
            {
                if (SpaceComposite is DesignLocalSpaceVM && !m_bIgnoreZoomAndTranslatesChanges && Zoom != 0d && bIsWorkspaceReady)
                {
                    (SpaceComposite as DesignLocalSpaceVM).ViewPortYOnScene = refNewValue / Zoom;
                    ViewPortY = (SpaceComposite as DesignLocalSpaceVM).ViewPortYOnScene;
                }
            }
        }

        /// <summary>
        /// Saves the new horizontal pan on the space so that a later restore can reapply it. Uses
        /// the same guards as zoom, without the zero check.
        /// </summary>
        protected virtual void HandleTranslateXChanged(double refOldValue, double refNewValue)
        {
            if (SpaceComposite != null)
            {
                if (SpaceComposite is DesignLocalSpaceVM && !m_bIgnoreZoomAndTranslatesChanges && bIsWorkspaceReady)
                {
                    (SpaceComposite as DesignLocalSpaceVM).TranslateXOnScene = refNewValue;
                }
            }
        }

        /// <summary>
        /// Vertical pan counterpart, saving TranslateYOnScene.
        /// </summary>
        protected virtual void HandleTranslateYChanged(double refOldValue, double refNewValue)
        {
            if (SpaceComposite != null)
            {
                if (SpaceComposite is DesignLocalSpaceVM && !m_bIgnoreZoomAndTranslatesChanges && bIsWorkspaceReady)
                {
                    (SpaceComposite as DesignLocalSpaceVM).TranslateYOnScene = refNewValue;
                }
            }
        }

        /// <summary>
        /// Shows or hides the rulers and grids setup window.
        /// </summary>
        /// <param name="oldShowRulersAndGridsWindow">Previous visibility request.</param>
        /// <param name="newShowRulersAndGridsWindow">New visibility request.</param>
        private void HandleShowRulersAndGridsWindowChanged(bool oldShowRulersAndGridsWindow, bool newShowRulersAndGridsWindow)
        {
            // The window is created and shown through the dialog service only on the first
            // request. After that, showing and hiding just toggle IsVisible on the existing view
            // model, which is kept.
            if (newShowRulersAndGridsWindow)
            {
                if (RulersAndGridsVM == null)
                {
                    CreateRulersAndGridsSetupWindow();
                    ServicesLocator.Resolve<IDialogService>().ShowDialog(RulersAndGridsVM, false, true);
                }
                else
                {
                    RulersAndGridsVM.IsVisible = true;
                }
            }
            else
            {
                // A hide request before the window was ever created has nothing to act on.
                if (RulersAndGridsVM != null)
                    RulersAndGridsVM.IsVisible = false;
            }
        }

        /// <summary>
        /// Records main grid visibility on the presentation model as a composer extension named
        /// "MainGrid" with string attributes IsVisible, Spacing and Color. bIgnoreGridChanges
        /// suppresses the write, and nothing happens without a presentation model.
        /// </summary>
        private void HandleIsMainGridVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (!bIgnoreGridChanges && refPresentationService != null && refPresentationService.PresentationModel != null)
            {
                PresentationModel refPresentationModel = refPresentationService.PresentationModel;

                // The entry is looked up by name; if several entries share the name, the first one
                // is used.
                ComposerExtensionModel refMainGridExtension = refPresentationModel.ComposerExtensions.Where(extension => extension.Name == "MainGrid").FirstOrDefault();
                // Without an existing entry, a new one is created with all three attributes,
                // taking spacing and color from the setup window's view model. If that view model
                // does not exist yet, the change is not recorded.
                if (refMainGridExtension == null)
                {
                    if (RulersAndGridsVM != null)
                    {
                        List<ComplexExtensionAttributeModel> refAttributesList = new List<ComplexExtensionAttributeModel>();
                        // bool.ToString gives "True" or "False".
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "IsVisible", Value = refNewValue.ToString() });
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "Spacing", Value = RulersAndGridsVM.MainGridSpacingStep.ToString() });
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "Color", Value = RulersAndGridsVM.MainGridColor.ToString() });

                        refPresentationModel.ComposerExtensions.Add(new ComposerExtensionModel
                        {
                            Name = "MainGrid",
                            ComplexAttributes = refAttributesList
                        });
                    }
                }
                else if (refMainGridExtension != null && refMainGridExtension.ComplexAttributes != null)
                {
                    // With an existing entry, only its IsVisible attribute is rewritten. An entry
                    // without that attribute, or without an attribute list, is left unchanged.
                    ComplexExtensionAttributeModel refIsVisibleAttribute = refMainGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "IsVisible").FirstOrDefault();
                    if (refIsVisibleAttribute != null)
                    {
                        refIsVisibleAttribute.Value = refNewValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as the main grid handler, for the "SecondaryGrid" extension with the
        /// secondary spacing and color.
        /// </summary>
        private void HandleIsSecondaryGridVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (!bIgnoreGridChanges && refPresentationService != null && refPresentationService.PresentationModel != null)
            {
                PresentationModel refPresentationModel = refPresentationService.PresentationModel;

                ComposerExtensionModel refSecondaryGridExtension = refPresentationModel.ComposerExtensions.Where(extension => extension.Name == "SecondaryGrid").FirstOrDefault();
                if (refSecondaryGridExtension == null)
                {
                    if (RulersAndGridsVM != null)
                    {
                        List<ComplexExtensionAttributeModel> refAttributesList = new List<ComplexExtensionAttributeModel>();
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "IsVisible", Value = refNewValue.ToString() });
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "Spacing", Value = RulersAndGridsVM.SecondaryGridSpacingStep.ToString() });
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "Color", Value = RulersAndGridsVM.SecondaryGridColor.ToString() });

                        refPresentationModel.ComposerExtensions.Add(new ComposerExtensionModel
                        {
                            Name = "SecondaryGrid",
                            ComplexAttributes = refAttributesList
                        });
                    }
                }
                else if (refSecondaryGridExtension != null && refSecondaryGridExtension.ComplexAttributes != null)
                {
                    ComplexExtensionAttributeModel refIsVisibleAttribute = refSecondaryGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "IsVisible").FirstOrDefault();
                    if (refIsVisibleAttribute != null)
                    {
                        refIsVisibleAttribute.Value = refNewValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Spacing counterpart of the main grid handler. A new entry takes its visibility and color
        /// from the setup view model; an existing entry gets only its Spacing attribute rewritten.
        /// </summary>
        private void HandleMainGridSpacingStepChanged(int refOldValue, int refNewValue)
        {
            if (!bIgnoreGridChanges && refPresentationService != null && refPresentationService.PresentationModel != null)
            {
                PresentationModel refPresentationModel = refPresentationService.PresentationModel;

                ComposerExtensionModel refMainGridExtension = refPresentationModel.ComposerExtensions.Where(extension => extension.Name == "MainGrid").FirstOrDefault();
                if (refMainGridExtension == null)
                {
                    if (RulersAndGridsVM != null)
                    {
                        List<ComplexExtensionAttributeModel> refAttributesList = new List<ComplexExtensionAttributeModel>();
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "IsVisible", Value = RulersAndGridsVM.IsMainGridVisible.ToString() });
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "Spacing", Value = refNewValue.ToString() });
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "Color", Value = RulersAndGridsVM.MainGridColor.ToString() });

                        refPresentationModel.ComposerExtensions.Add(new ComposerExtensionModel
                        {
                            Name = "MainGrid",
                            ComplexAttributes = refAttributesList
                        });
                    }
                }
                else if (refMainGridExtension != null && refMainGridExtension.ComplexAttributes != null)
                {
                    // Despite the variable name, this selects the Spacing attribute.
                    ComplexExtensionAttributeModel refIsVisibleAttribute = refMainGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "Spacing").FirstOrDefault();
                    if (refIsVisibleAttribute != null)
                    {
                        refIsVisibleAttribute.Value = refNewValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Secondary grid spacing, using the same scheme as the main grid spacing handler on the
        /// "SecondaryGrid" entry.
        /// </summary>
        private void HandleSecondaryGridSpacingStepChanged(int refOldValue, int refNewValue)
        {
            if (!bIgnoreGridChanges && refPresentationService != null && refPresentationService.PresentationModel != null)
            {
                PresentationModel refPresentationModel = refPresentationService.PresentationModel;

                ComposerExtensionModel refSecondaryGridExtension = refPresentationModel.ComposerExtensions.Where(extension => extension.Name == "SecondaryGrid").FirstOrDefault();
                if (refSecondaryGridExtension == null)
                {
                    if (RulersAndGridsVM != null)
                    {
                        List<ComplexExtensionAttributeModel> refAttributesList = new List<ComplexExtensionAttributeModel>();
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "IsVisible", Value = RulersAndGridsVM.IsSecondaryGridVisible.ToString() });
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "Spacing", Value = refNewValue.ToString() });
                        refAttributesList.Add(new ComplexExtensionAttributeModel { Key = "Color", Value = RulersAndGridsVM.SecondaryGridColor.ToString() });

                        refPresentationModel.ComposerExtensions.Add(new ComposerExtensionModel
                        {
                            Name = "SecondaryGrid",
                            ComplexAttributes = refAttributesList
                        });
                    }
                }
                else if (refSecondaryGridExtension != null && refSecondaryGridExtension.ComplexAttributes != null)
                {
                    // Here too the Spacing attribute is selected, not IsVisible.
                    ComplexExtensionAttributeModel refIsVisibleAttribute = refSecondaryGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "Spacing").FirstOrDefault();
                    if (refIsVisibleAttribute != null)
                    {
                        refIsVisibleAttribute.Value = refNewValue.ToString();
                    }
                }
            }
        }
        #endregion
    }
}
