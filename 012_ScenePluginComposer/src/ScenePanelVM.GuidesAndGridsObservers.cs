using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.States;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.States;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;

namespace Scene.Plugin.Composer
{
    /// <summary>
    /// AbstractScenePanelVM extension by adding the ability to update the Visual Editor.
    /// </summary>
    public partial class ScenePanelVM : AbstractScenePanelVM
    {
        private void HandleMainGridColorChanged(Color refOldValue, Color refNewValue)
        {
            // Set only while InitializeGrids applies values, so reading the document does not echo
            // back into it.
            if (bIgnoreGridChanges)
                return;

            if (refPresentationService != null && refPresentationService.PresentationModel != null)
            {
                var refModel = refPresentationService.PresentationModel;

                // When several "MainGrid" extensions exist, only the first one is read or updated.
                var refMainGridExtension = refModel.ComposerExtensions.Where(extension => extension.Name == "MainGrid").FirstOrDefault();
                // We are creating(not updating) the extension when MainGrid color changes before MainGrid visibility changes:
                if (refMainGridExtension == null)
                {
                    // The extension is created here, with visibility and spacing taken from
                    // RulersAndGridsVM, because a color change can come before any visibility
                    // change has created it. With no RulersAndGridsVM the change is not stored at
                    // all.
                    if (RulersAndGridsVM != null) // because we want to avoid when the Designer creates this Panel
                    {
                        var refNewExtAttributesList = new List<ComplexExtensionAttributeModel>();
                        refNewExtAttributesList.Add(new ComplexExtensionAttributeModel() { Key = "IsVisible",
                            Value = RulersAndGridsVM.IsMainGridVisible.ToString() });
                        refNewExtAttributesList.Add(new ComplexExtensionAttributeModel() { Key = "Spacing", Value = RulersAndGridsVM.MainGridSpacingStep.ToString() });
                        // Color.ToString gives the "#AARRGGBB" form that
                        // ColorConverter.ConvertFromString reads back in InitializeGrids.
                        refNewExtAttributesList.Add(new ComplexExtensionAttributeModel() { Key = "Color", Value = refNewValue.ToString() });
                        refModel.ComposerExtensions.Add(new ComposerExtensionModel() {
                            Name = "MainGrid",
                            ComplexAttributes = refNewExtAttributesList
                        });
                    }
                }
                else if (refMainGridExtension != null && refMainGridExtension.ComplexAttributes != null)
                {
                    // An existing extension with no "Color" attribute is left unchanged; no
                    // attribute is added, so the new color is not saved.
                    var refColorAttribute = refMainGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "Color").FirstOrDefault();
                    if (refColorAttribute != null)
                    {
                        refColorAttribute.Value = refNewValue.ToString();
                    }
                }
            }
        }

        private void HandleSecondaryGridColorChanged(Color refOldValue, Color refNewValue)
        {
            if (bIgnoreGridChanges)
                return;

            if (refPresentationService != null && refPresentationService.PresentationModel != null)
            {
                var refModel = refPresentationService.PresentationModel;

                // Mirrors HandleMainGridColorChanged for the "SecondaryGrid" extension; the same
                // first-match and create-on-first-change rules apply.
                var refSecondaryGridExtension = refModel.ComposerExtensions.Where(extension => extension.Name == "SecondaryGrid").FirstOrDefault();
                if (refSecondaryGridExtension == null)
                {
                    if (RulersAndGridsVM != null) // because we want to avoid when the Designer creates this Panel
                    {
                        var refNewExtAttributesList = new List<ComplexExtensionAttributeModel>();
                        refNewExtAttributesList.Add(new ComplexExtensionAttributeModel() { Key = "IsVisible", Value = RulersAndGridsVM.IsSecondaryGridVisible.ToString() });
                        refNewExtAttributesList.Add(new ComplexExtensionAttributeModel() { Key = "Spacing", Value = RulersAndGridsVM.SecondaryGridSpacingStep.ToString() });
                        refNewExtAttributesList.Add(new ComplexExtensionAttributeModel() { Key = "Color", Value = refNewValue.ToString() });
                        refModel.ComposerExtensions.Add(new ComposerExtensionModel()
                        {
                            Name = "SecondaryGrid",
                            ComplexAttributes = refNewExtAttributesList
                        });
                    }
                }
                else if (refSecondaryGridExtension != null && refSecondaryGridExtension.ComplexAttributes != null)
                {
                    var refColorAttribute = refSecondaryGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "Color").FirstOrDefault();
                    if (refColorAttribute != null)
                    {
                        refColorAttribute.Value = refNewValue.ToString();
                    }
                }
            }
        }

        private void HandleHorizontalLinesChanged(IFWObservableCollection<GuideLineVM> refOldValue, IFWObservableCollection<GuideLineVM> refNewValue)
        {
            // Unsubscribes from the old collection before subscribing to the new one, so a
            // replaced collection no longer raises add or remove handlers on this panel, and the
            // panel does not keep a reference to it.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnHorizontalLineAdded;
                refOldValue.ItemRemoved -= OnHorizontalLineRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnHorizontalLineAdded;
                refNewValue.ItemRemoved += OnHorizontalLineRemoved;
            }
        }

        private void HandleVerticalLinesChanged(IFWObservableCollection<GuideLineVM> refOldValue, IFWObservableCollection<GuideLineVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnVerticalLineAdded;
                refOldValue.ItemRemoved -= OnVerticalLineRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnVerticalLineAdded;
                refNewValue.ItemRemoved += OnVerticalLineRemoved;
            }
        }

        #region Methods

        /// <summary>
        /// Starts a one-shot timer each time the workspace becomes normal. Any other state marks
        /// the workspace as not ready until the next tick.
        /// </summary>
        protected override void HandleWorkspaceStateChanged(ComposerState refOldValue, ComposerState refNewValue)
        {
            // MUST have
            base.HandleWorkspaceStateChanged(refOldValue, refNewValue);

            if (refNewValue is WorkspaceNormalState)
            {
                // Any timer that has not ticked yet is stopped and unhooked before it is replaced.
                if (refWorkspaceTimer != null)
                {
                    refWorkspaceTimer.Stop();
                    refWorkspaceTimer.Tick -= OnWorkspaceTimerTick;
                }
                refWorkspaceTimer = new System.Windows.Threading.DispatcherTimer();
                refWorkspaceTimer.Interval = TimeSpan.FromMilliseconds(250); // 0.25 sec
                refWorkspaceTimer.Tick += OnWorkspaceTimerTick;
                refWorkspaceTimer.Start();
            }
            else
            {
                this.bIsWorkspaceReady = false;
            }
        }

        /// <summary>
        /// Timer which initializes the VisualEditor's Viewport.
        /// </summary>
        private void OnWorkspaceTimerTick(object sender, EventArgs e)
        {
            // When this timer elapses, that means the Workspace instance was instantiated,
            // that means SpaceComposite was instantiated as well.
            bIsWorkspaceReady = true;

            // The viewport is set up from the model only once for the panel's lifetime. Later
            // ticks only set bIsWorkspaceReady.
            if (SpaceComposite is DesignLocalSpaceVM && !bHasViewportBeenInitialized)
            {
                // Initialize the viewport using the Model's data
                InitializeViewportValues(SpaceComposite as DesignLocalSpaceVM);
                this.bHasViewportBeenInitialized = true;
            }

            // Cleanings
            if (refWorkspaceTimer != null)
            {
                // Stops and unhooks the timer so the tick runs once per state change, not every
                // 250 ms.
                refWorkspaceTimer.Stop();
                refWorkspaceTimer.Tick -= OnWorkspaceTimerTick;
                refWorkspaceTimer = null;
            }
        }

        #region Observables for RulersAndGridsWindow

        private void OnRulersAndGridsWindowIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ShowRulersAndGridsWindow = args.NewValue;
        }

        /// <summary>
        /// Updates the <c>bool</c> flag from <see cref="ScenePanelVM"/> every time <see cref="RulersAndGridsWindow.AreGuideLinesVisible"/> <c>IFWDependencyProperty</c> changes.
        /// </summary>
        /// <param name="sender">The object owning the <c>IFWDepencencyProperty</c>.</param>
        /// <param name="args">The values of the <c>IFWDependencyProperty</c> after it changed.</param>
        private void OnAreGuideLinesVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            AreGuideLinesVisible = args.NewValue;
            // It could happen that SpaceComposite is null because this event is subscribed in Constructor
            // and the Framework first instantiates RulersAndGridsVM, which, in its constructor, instantiates RulersAndGridsWindow
            // which instantiates (for the first time all this magic are made) RulersAndGridsWindowVM, which modifies this flag.
            // Later, the ScenePanelVM is instantiated, BUT SpaceComposite is NOT instantiated, YET.
            if (SpaceComposite is DesignLocalSpaceVM)
            {
                (SpaceComposite as DesignLocalSpaceVM).AreGuideLinesVisible = AreGuideLinesVisible;
            }
        }

        /// <summary>
        /// Updates the <c>Color</c> from <see cref="ScenePanelVM"/> every time <see cref="RulersAndGridsWindow.GuideLinesColor"/> <c>IFWDependencyProperty</c> changes.
        /// </summary>
        /// <param name="sender">The object owning the <c>IFWDepencencyProperty</c>.</param>
        /// <param name="args">The values of the <c>IFWDependencyProperty</c> after it changed.</param>
        private void OnGuideLinesColorChanged(object sender, IFWPropertyChangedEventArgs<Color> args)
        {
            GuideLinesColor = args.NewValue;
            // It could happen that SpaceComposite is null because this event is subscribed in Constructor
            // and the Framework first instantiates RulersAndGridsVM, which, in its constructor, instantiates RulersAndGridsWindow
            // which instantiates (for the first time all this magic are made) RulersAndGridsWindowVM, which modifies this flag.
            // Later, the ScenePanelVM is instantiated, BUT SpaceComposite is NOT instantiated, YET.
            if (SpaceComposite is DesignLocalSpaceVM)
            {
                (SpaceComposite as DesignLocalSpaceVM).GuideLinesColor = GuideLinesColor;
            }
        }

        /// <summary>
        /// Updates <see cref="IsMainGridVisible"/> and <see cref="IsSecondaryGridVisible"/> <c>bool</c>
        /// flags when <see cref="RulersAndGridsWindow.AreGridsVisible"/> <c>IFWDependencyProperty</c> changes.
        /// </summary>
        /// <param name="sender">The object which owns the <c>IFWDependencyProperty</c>.</param>
        /// <param name="args">The value of the <c>IFWDependencyProperty</c>.</param>
        private void OnAreGridsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Hiding all grids only clears this panel's flags. Showing them again restores each
            // grid's own visibility from RulersAndGridsVM, so per-grid choices survive a hide and
            // show.
            if (args.NewValue)
            {
                if (RulersAndGridsVM != null)
                {
                    IsMainGridVisible = RulersAndGridsVM.IsMainGridVisible;
                    IsSecondaryGridVisible = RulersAndGridsVM.IsSecondaryGridVisible;
                }
            }
            else
            {
                IsMainGridVisible = false;
                IsSecondaryGridVisible = false;
            }
        }

        /// <summary>
        /// Updates <see cref="IsMainGridVisible"/> flag from <see cref="ScenePanelVM"/> every time <see cref="RulersAndGridsWindow.IsMainGridVisible"/>
        /// property changes.
        /// </summary>
        /// <param name="sender">The object owning the <c>IFWDepencencyProperty</c>.</param>
        /// <param name="args">The values of the <c>IFWDependencyProperty</c> after it changed.</param>
        private void OnIsMainGridVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            IsMainGridVisible = args.NewValue;
        }

        /// <summary>
        /// Updates <see cref="IsSecondaryGridVisible"/> flag from <see cref="ScenePanelVM"/> every time <see cref="RulersAndGridsWindow.IsSecondaryGridVisible"/>
        /// property changes.
        /// </summary>
        /// <param name="sender">The object owning the <c>IFWDepencencyProperty</c>.</param>
        /// <param name="args">The values of the <c>IFWDependencyProperty</c> after it changed.</param>
        private void OnIsSecondaryGridVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            IsSecondaryGridVisible = args.NewValue;
        }

        /// <summary>
        /// Updates <see cref="MainGridSpacingStep"/> flag from <see cref="ScenePanelVM"/> every time <see cref="RulersAndGridsWindow.MainGridSpacingStep"/>
        /// property changes.
        /// </summary>
        /// <param name="sender">The object owning the <c>IFWDepencencyProperty</c>.</param>
        /// <param name="args">The values of the <c>IFWDependencyProperty</c> after it changed.</param>
        private void OnMainGridSpacingStepChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            MainGridSpacingStep = args.NewValue;
        }

        /// <summary>
        /// Updates <see cref="MainGridColor"/> flag from <see cref="ScenePanelVM"/> every time <see cref="RulersAndGridsWindow.MainGridColor"/>
        /// property changes.
        /// </summary>
        /// <param name="sender">The object owning the <c>IFWDepencencyProperty</c>.</param>
        /// <param name="args">The values of the <c>IFWDependencyProperty</c> after it changed.</param>
        private void OnMainGridColorChanged(object sender, IFWPropertyChangedEventArgs<Color> args)
        {
            MainGridColor = args.NewValue;
        }

        /// <summary>
        /// Updates <see cref="SecondaryGridSpacingStep"/> flag from <see cref="ScenePanelVM"/> every time <see cref="RulersAndGridsWindow.SecondaryGridSpacingStep"/>
        /// property changes.
        /// </summary>
        /// <param name="sender">The object owning the <c>IFWDepencencyProperty</c>.</param>
        /// <param name="args">The values of the <c>IFWDependencyProperty</c> after it changed.</param>
        private void OnSecondaryGridSpacingStepChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            SecondaryGridSpacingStep = args.NewValue;
        }

        /// <summary>
        /// Updates <see cref="SecondaryGridColor"/> flag from <see cref="ScenePanelVM"/> every time <see cref="RulersAndGridsWindow.SecondaryGridColor"/>
        /// property changes.
        /// </summary>
        /// <param name="sender">The object owning the <c>IFWDepencencyProperty</c>.</param>
        /// <param name="args">The values of the <c>IFWDependencyProperty</c> after it changed.</param>
        private void OnSecondaryGridColorChanged(object sender, IFWPropertyChangedEventArgs<Color> args)
        {
            SecondaryGridColor = args.NewValue;
        }

        #endregion

        #region Observables/observers for VisualGuidesManagementService

        /// <summary>
        /// Updates <see cref="RulersAndGridsVM.AreDynamicGuidesVisible"/> if it will be
        /// visible by other triggers besides <see cref="RulersAndGridsWindow"/>
        /// </summary>
        private void OnAreDynamicGuidesVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // A change that came back from the service is ignored. Any other change runs the
            // toggle command, so the service and the window stay in step.
            if (!bIgnoreDynamicGuides)
                ExecuteToggleDynamicGuidesVisibility(null);
        }

        /// <summary>
        /// Updates <see cref="RulersAndGridsVM.IsMagnetismEnabled"/> if it will be
        /// visible by other triggers besides <see cref="RulersAndGridsWindow"/>
        /// </summary>
        private void OnIsMagnetismEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (!bIgnoreMagnetism)// to test command independently too
                ExecuteToggleMagnetism(null);
        }

        private void OnVisualGuidesManagementServiceAreDynamicGuidesVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            // Raises the ignore flag around the write into RulersAndGridsVM. Without it,
            // OnAreDynamicGuidesVisibleChanged would run the toggle command again and flip the
            // service value back, causing a loop.
            bIgnoreDynamicGuides = true;
            if (this.RulersAndGridsVM != null)
                this.RulersAndGridsVM.AreDynamicGuidesVisible = e.NewValue;
            bIgnoreDynamicGuides = false;
        }

        private void OnVisualGuidesManagementServiceIsMagnetismEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            // Same guard as for dynamic guides: it stops OnIsMagnetismEnabledChanged from calling
            // ExecuteToggleMagnetism when the change came from the service itself.
            bIgnoreMagnetism = true;
            if (this.RulersAndGridsVM != null)
                this.RulersAndGridsVM.IsMagnetismEnabled = e.NewValue;
            bIgnoreMagnetism = false;
        }

        #endregion

        internal bool IsChildrenOf(INamedModel refParent, INamedModel refChild)
        {
            // The result is false whenever refParent is not a ContainableVisualModel or refChild
            // is not an IFWTreeViewModel; membership is checked only among direct children.
            return (refParent is ContainableVisualModel) && (refChild is IFWTreeViewModel)
                   && (refParent as ContainableVisualModel).Children.Contains(refChild as IFWTreeViewModel);
        }

        private void UpdatePreviewMode(Platform platform)
        {
            // When the HTML player cannot be used, the Windows player is forced and the menu
            // checks are left untouched.
            if (m_bCanUsePlayerHTML)
            {
                // A stored "PreviewMode" on the document takes precedence over the platform. Any
                // value other than "windows", including null, selects the tablet player.
                ComposerExtensionModel refPreviewModeExtension = refPresentationService.Presentation.Model.ComposerExtensions
                                    .Where(delegate(ComposerExtensionModel item) { return item.Name == "PreviewMode"; }).FirstOrDefault();
                if (refPreviewModeExtension != null)
                {
                    string strPlatform = refPreviewModeExtension.Value;
                    UsePlayerWindows = strPlatform == "windows";
                }
                else
                {
                    // With no stored choice, WINDOWS and TABLET platforms map to the Windows
                    // player and every other platform maps to the tablet player.
                    UsePlayerWindows = platform == Platform.windows || platform == Platform.TABLET;
                }

                IMainMenuService refMainMenuService = ServicesLocator.Resolve<IMainMenuService>();
                // The two menu items are always set to opposite check states, so exactly one
                // player is shown as selected.
                refMainMenuService.ChangeMenuItemCheck(m_sPlayerWindowsHeader, UsePlayerWindows);
                refMainMenuService.ChangeMenuItemCheck(m_sPlayerTabletsHeader, !UsePlayerWindows);
            }
            else
            {
                UsePlayerWindows = true;
            }
        }

        /// <summary>
        /// Initializes <see cref="ScenePanelVM"/> bools, string, int and <c>IFWColor</c>
        /// flags which update the <see cref="RulersAndGridsWindow"/>, which updates this flags,
        /// which updates <see cref="RulersAndGridsVM.Constraints"/> to make the active graphic
        /// snap to the specified grids.
        /// </summary>
        private void InitializeGrids()
        {
            // Suppresses HandleMainGridColorChanged and HandleSecondaryGridColorChanged while
            // defaults and document values are applied, so loading a document never writes grid
            // extensions back into it. It must be cleared at the end, or later color edits from
            // the settings window would never reach the document.
            bIgnoreGridChanges = true;
            // Set defaults:
            this.IsMainGridVisible = false;
            this.IsSecondaryGridVisible = false;
            // MainGrid:
            this.MainGridSpacingStep = 320;
            this.SecondaryGridSpacingStep = 20;
            // Builds a new Color from the channels of refMainGridColor so the property gets its
            // own value rather than the field itself.
            this.MainGridColor = Color.FromArgb(refMainGridColor.A, refMainGridColor.R, refMainGridColor.G, refMainGridColor.B);
            // SecondaryGrid:
            this.SecondaryGridColor = Color.FromArgb(refSecondaryGridColor.A, refSecondaryGridColor.R, refSecondaryGridColor.G, refSecondaryGridColor.B);

            // The service may not resolve; when it is null, dynamic guides and magnetism changes
            // made elsewhere are not mirrored into RulersAndGridsVM.
            IVisualGuidesManagementService refVisualGuidesManagementService = ServicesLocator.Resolve<IVisualGuidesManagementService>();
            
            if(refVisualGuidesManagementService != null)
            {
                refVisualGuidesManagementService.AreDynamicGuidesVisibleChanged += OnVisualGuidesManagementServiceAreDynamicGuidesVisibleChanged;
                refVisualGuidesManagementService.IsMagnetismEnabledChanged += OnVisualGuidesManagementServiceIsMagnetismEnabledChanged;
            }

            // Get grids info from Model, if exists:
            if (refPresentationService != null && refPresentationService.PresentationModel != null)
            {
                var refModel = refPresentationService.PresentationModel;
                ComposerExtensionModel refMainGridExtension = refModel.ComposerExtensions.Where(extension => extension.Name == "MainGrid").FirstOrDefault();
                if (refMainGridExtension != null)
                {
                    // Attributes that are missing or unparsable are skipped, so the default set
                    // above stays in force; for example, "Spacing" = "abc" leaves the main spacing
                    // at 320. ComplexAttributes is dereferenced without a null check here.
                    ComplexExtensionAttributeModel refVisibilityAtrribute = refMainGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "IsVisible").FirstOrDefault();
                    bool bIsVisible;
                    if (refVisibilityAtrribute != null && Boolean.TryParse(refVisibilityAtrribute.Value, out bIsVisible))
                    {
                        IsMainGridVisible = bIsVisible;
                    }
                    ComplexExtensionAttributeModel refSpacingAttribute = refMainGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "Spacing").FirstOrDefault();
                    int iSpacing;
                    if (refSpacingAttribute != null && Int32.TryParse(refSpacingAttribute.Value, out iSpacing))
                    {
                        MainGridSpacingStep = iSpacing;
                    }
                    ComplexExtensionAttributeModel refColorAttribute = refMainGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "Color").FirstOrDefault();
                    if (refColorAttribute != null)
                    {
                        try
                        {
                            // ConvertFromString throws on text it cannot read; the error is logged
                            // and the color keeps its default, so a single bad attribute does not
                            // stop the rest of the grid from loading.
                            var refColor = ColorConverter.ConvertFromString(refColorAttribute.Value);
                            if (refColor != null && refColor is Color)
                            {
                                MainGridColor = (Color)refColor;
                            }
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not convert string to Color: " + refColorAttribute.Value + ". " + ex.StackTrace, IFWLogPriority.Medium);
                        }
                    }
                }
                ComposerExtensionModel refSecondaryGridExtension = refModel.ComposerExtensions.Where(extension => extension.Name == "SecondaryGrid").FirstOrDefault();
                if (refSecondaryGridExtension != null)
                {
                    ComplexExtensionAttributeModel refVisibilityAttribute = refSecondaryGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "IsVisible").FirstOrDefault();
                    bool bVisibility;
                    if (refVisibilityAttribute != null && Boolean.TryParse(refVisibilityAttribute.Value, out bVisibility))
                    {
                        IsSecondaryGridVisible = bVisibility;
                    }
                    ComplexExtensionAttributeModel refSpacingAttribute = refSecondaryGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "Spacing").FirstOrDefault();
                    int iSpacing;
                    if (refSpacingAttribute != null && Int32.TryParse(refSpacingAttribute.Value, out iSpacing))
                    {
                        SecondaryGridSpacingStep = iSpacing;
                    }
                    ComplexExtensionAttributeModel refColorAttribute = refSecondaryGridExtension.ComplexAttributes.Where(attribute => attribute.Key == "Color").FirstOrDefault();
                    if (refColorAttribute != null)
                    {
                        try
                        {
                            var refColor = ColorConverter.ConvertFromString(refColorAttribute.Value);
                            if (refColor != null && refColor is Color)
                            {
                            SecondaryGridColor = (Color)refColor;
                        }
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not convert string to Color: " + refColorAttribute.Value + ". " + ex.StackTrace, IFWLogPriority.Medium);
                        }
                    }
                }
            }
            // Cleared only on the normal path. If an exception escaped between here and the start,
            // grid color changes would stay ignored.
            bIgnoreGridChanges = false;
        }

        #endregion
    }
}
