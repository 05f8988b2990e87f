/*
 * Keeps a rulers-and-grids setup view model in sync with the scene panel and works out the spacing
 * between guide lines. CreateRulersAndGridsSetupWindow builds a new RulersAndGridsVM and copies
 * settings into it: the panel's grid settings, the guide service's dynamic-guide and magnetism
 * flags and, for a design local space, the guide-line settings. It then subscribes panel handlers
 * to its change events. DisposeRulersAndGridsSetupWindow detaches the same handlers and drops the
 * instance. The two distance methods sort horizontal or vertical guides by ruler position and
 * store each guide's gap to its neighbours on the guide itself.
 */
#region Using Statements
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Scene.Plugin.Composer;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.ViewModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Common;
using SellaNex.Composer.Contracts;
using SellaNex.Presentation.Common.Services;
using PresentationVM = SellaNex.Presentation.Visuals.Presentation.PresentationVM;
using System.Windows.Interop;
using System.Drawing.Imaging;
using SellaNex.Presentation.Visuals;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.SystemCore;
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.Visuals.Common;
#endregion

namespace Scene.Plugin.Composer
{
    public partial class ScenePanelVM : AbstractScenePanelVM
    {
        #region Fields

        private static IFWColor refMainGridColor = new IFWColor("#FFABABAB");
        private static IFWColor refSecondaryGridColor = new IFWColor("#33ABABAB");

        #endregion

        #region Private Methods

        private void CreateRulersAndGridsSetupWindow()
        {
            // The setup view model shares the panel's service locator object.
            RulersAndGridsVM = new RulersAndGridsVM(ServicesLocator);

            // Initial values are copied before any handler is attached, so seeding the setup
            // window cannot run the panel's change handlers back into the panel.
            RulersAndGridsVM.IsMainGridVisible = IsMainGridVisible;
            RulersAndGridsVM.IsSecondaryGridVisible = IsSecondaryGridVisible;
            RulersAndGridsVM.MainGridSpacingStep = MainGridSpacingStep;
            RulersAndGridsVM.SecondaryGridSpacingStep = SecondaryGridSpacingStep;
            RulersAndGridsVM.MainGridColor = MainGridColor;
            RulersAndGridsVM.SecondaryGridColor = SecondaryGridColor;

            IVisualGuidesManagementService visualGuidesManagementService = ServicesLocator.Resolve<IVisualGuidesManagementService>();
            // Without the guide service, the dynamic-guide and magnetism flags keep whatever
            // defaults RulersAndGridsVM gives them.
            if (visualGuidesManagementService != null)
            {
                RulersAndGridsVM.AreDynamicGuidesVisible = visualGuidesManagementService.AreDynamicGuidesVisible;
                RulersAndGridsVM.IsMagnetismEnabled = visualGuidesManagementService.IsMagnetismEnabled;
            }

            // Guide-line visibility and color are seeded only when the space is a
            // DesignLocalSpaceVM; any other space leaves those two settings at the setup model's
            // defaults.
            if (SpaceComposite is DesignLocalSpaceVM)
            {
                RulersAndGridsVM.AreGuideLinesVisible = (SpaceComposite as DesignLocalSpaceVM).AreGuideLinesVisible;
                RulersAndGridsVM.GuideLinesColor = (SpaceComposite as DesignLocalSpaceVM).GuideLinesColor;
            }

            // Each subscription here has a matching removal in DisposeRulersAndGridsSetupWindow;
            // an event added here but not removed there keeps the panel handlers attached to the
            // discarded instance.
            RulersAndGridsVM.IsVisibleChanged += OnRulersAndGridsWindowIsVisibleChanged;

            RulersAndGridsVM.AreGuideLinesVisibleChanged += OnAreGuideLinesVisibleChanged;
            RulersAndGridsVM.GuideLinesColorChanged += OnGuideLinesColorChanged;

            RulersAndGridsVM.IsMainGridVisibleChanged += OnIsMainGridVisibleChanged;
            RulersAndGridsVM.IsSecondaryGridVisibleChanged += OnIsSecondaryGridVisibleChanged;
            RulersAndGridsVM.AreGridsVisibleChanged += OnAreGridsVisibleChanged;

            RulersAndGridsVM.AreDynamicGuidesVisibleChanged += OnAreDynamicGuidesVisibleChanged;
            RulersAndGridsVM.IsMagnetismEnabledChanged += OnIsMagnetismEnabledChanged;

            RulersAndGridsVM.MainGridSpacingStepChanged += OnMainGridSpacingStepChanged;
            RulersAndGridsVM.MainGridColorChanged += OnMainGridColorChanged;

            RulersAndGridsVM.SecondaryGridSpacingStepChanged += OnSecondaryGridSpacingStepChanged;
            RulersAndGridsVM.SecondaryGridColorChanged += OnSecondaryGridColorChanged;
        }

        /// <summary>
        /// Precondition: CreateRulersAndGridsSetupWindow must have run since the last dispose,
        /// because RulersAndGridsVM is dereferenced without a null check and is set to null at the
        /// end.
        /// </summary>
        private void DisposeRulersAndGridsSetupWindow()
        {
            RulersAndGridsVM.IsVisibleChanged -= OnRulersAndGridsWindowIsVisibleChanged;

            RulersAndGridsVM.AreGuideLinesVisibleChanged -= OnAreGuideLinesVisibleChanged;
            RulersAndGridsVM.GuideLinesColorChanged -= OnGuideLinesColorChanged;

            RulersAndGridsVM.IsMainGridVisibleChanged -= OnIsMainGridVisibleChanged;
            RulersAndGridsVM.IsSecondaryGridVisibleChanged -= OnIsSecondaryGridVisibleChanged;
            RulersAndGridsVM.AreGridsVisibleChanged -= OnAreGridsVisibleChanged;

            RulersAndGridsVM.AreDynamicGuidesVisibleChanged -= OnAreDynamicGuidesVisibleChanged;
            RulersAndGridsVM.IsMagnetismEnabledChanged -= OnIsMagnetismEnabledChanged;

            RulersAndGridsVM.MainGridSpacingStepChanged -= OnMainGridSpacingStepChanged;
            RulersAndGridsVM.MainGridColorChanged -= OnMainGridColorChanged;

            RulersAndGridsVM.SecondaryGridSpacingStepChanged -= OnSecondaryGridSpacingStepChanged;
            RulersAndGridsVM.SecondaryGridColorChanged -= OnSecondaryGridColorChanged;

            // Clearing the reference after unsubscribing means the next
            // CreateRulersAndGridsSetupWindow starts from a fresh instance rather than reusing
            // this one.
            RulersAndGridsVM = null;
        }

        private void UpdateHorizontalRelativeGuideLineDistances()
        {
            // Sorting into a new collection leaves HorizontalLines in its own order, while the
            // distances are written onto the same GuideLineVM objects and so show up on the lines
            // in HorizontalLines.
            IFWObservableCollection<GuideLineVM> horizontalOrderedLines
                = new IFWObservableCollection<GuideLineVM>(HorizontalLines.OrderBy(line => line.ValueOnRuler));

            if (horizontalOrderedLines != null && horizontalOrderedLines.Any())
            {
                // Guides at 10, 25 and 40 give: first previous int.MinValue and next 15, second 15
                // and 15, third 15 and int.MinValue; int.MinValue marks a side with no
                // neighbouring guide.
                for (int i = 0; i < horizontalOrderedLines.Count; i++)
                {
                    // Each position is converted to int before subtracting: for fractional
                    // positions such as 10.4 and 10.6, Convert.ToInt32 rounds them to 10 and 11,
                    // giving a gap of 1 instead of 0.
                    horizontalOrderedLines[i].DistanceToPreviousGuide =
                        i > 0 ?
                            Convert.ToInt32(horizontalOrderedLines[i].ValueOnRuler) - Convert.ToInt32(horizontalOrderedLines[i - 1].ValueOnRuler) : int.MinValue;
                    horizontalOrderedLines[i].DistanceToNextGuide =
                        i < (horizontalOrderedLines.Count - 1) ?
                            Convert.ToInt32(horizontalOrderedLines[i + 1].ValueOnRuler) - Convert.ToInt32(horizontalOrderedLines[i].ValueOnRuler) : int.MinValue;
                }
            }
        }

        /// <summary>
        /// Same computation as UpdateHorizontalRelativeGuideLineDistances, applied to
        /// VerticalLines; a change to one method's rules needs the same change in the other to keep
        /// both rulers consistent.
        /// </summary>
        private void UpdateVerticalRelativeGuideLineDistances()
        {
            IFWObservableCollection<GuideLineVM> verticalOrderedLines
                = new IFWObservableCollection<GuideLineVM>(VerticalLines.OrderBy(line => line.ValueOnRuler));

            if (verticalOrderedLines != null && verticalOrderedLines.Any())
            {
                for (int i = 0; i < verticalOrderedLines.Count; i++)
                {
                    verticalOrderedLines[i].DistanceToPreviousGuide =
                        i > 0 ?
                            Convert.ToInt32(verticalOrderedLines[i].ValueOnRuler) - Convert.ToInt32(verticalOrderedLines[i - 1].ValueOnRuler) : int.MinValue;
                    verticalOrderedLines[i].DistanceToNextGuide =
                        i < (verticalOrderedLines.Count - 1) ?
                            Convert.ToInt32(verticalOrderedLines[i + 1].ValueOnRuler) - Convert.ToInt32(verticalOrderedLines[i].ValueOnRuler) : int.MinValue;
                }
            }
        }
        #endregion
    }
}
