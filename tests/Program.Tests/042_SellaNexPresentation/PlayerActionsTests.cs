using System.Collections.Generic;
using System.Linq;
using SellaNex.Presentation.Actions;
using SellaNex.Presentation.Actions.Navigation;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Librairies;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Triggers;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Loggers;
using Xunit;

namespace Program.Tests
{
    // The preview's player over a model built as the deserializer builds it: the auto-reset start space S1 holds a
    // trigger whose Navigate action goes to S2 (its target set once all spaces are in) and a trigger whose actions
    // group holds an Exit action. No transitions: they hold a PresentationCore Duration, so under Mono a NavigateActionVM
    // must not load the screen transition classes when its model has none.
    [Collection("PresentationModel")]
    public class PlayerActionsTests
    {
        readonly IFWServicesLocator locator = new IFWServicesLocator();
        readonly List<string> warnings = new List<string>();
        readonly NavigateModel navigate;
        readonly PresentationVM presentation;

        public PlayerActionsTests()
        {
            locator.Add<IIFWLoggerService>(new DelegateLogger((kind, message, priority) =>
            {
                if (kind == DelegateLogger.MessageKind.WarningMessage)
                    warnings.Add(message);
            }));
            locator.Add<IIFWRuntimeService>(new PlayerRuntimeStatusService(false, false));
            locator.Add<IPlayerNavigationService>(new PlayerNavigationService(locator));
            locator.Add<IPlayerViewsLibrary>(new PlayerViewsLibrary(locator));
            var model = new PresentationModel { ServicesLocator = locator, Name = "P1" };
            var s1 = new SpaceModel { ServicesLocator = locator, Name = "S1", IsAutoResetEnabled = true };
            navigate = new NavigateModel { ServicesLocator = locator };
            var navigateTrigger = new TimerTriggerModel { ServicesLocator = locator, Name = "T1" };
            navigateTrigger.Actions.Add(navigate);
            var group = new ActionsGroupModel { ServicesLocator = locator };
            group.Actions.Add(new ExitModel { ServicesLocator = locator });
            var groupTrigger = new TimerTriggerModel { ServicesLocator = locator, Name = "T2" };
            groupTrigger.Actions.Add(group);
            s1.Attachments.Add(navigateTrigger);
            s1.Attachments.Add(groupTrigger);
            model.Spaces.Add(s1);
            model.Spaces.Add(new SpaceModel { ServicesLocator = locator, Name = "S2" });
            model.Spaces.Add(new SpaceModel { ServicesLocator = locator, Name = "S3" });
            navigate.SetTargetSpace(model.GetSpaceByName("S2"));
            presentation = new PresentationVM(locator, model);
        }

        IEnumerable<AbstractActionVM> StartSpaceActions()
        {
            return presentation.GetScreenByName("S1").Attachments.Cast<AbstractTriggerVM>().SelectMany(trigger => trigger.Actions);
        }

        NavigateActionVM StartSpaceNavigateAction()
        {
            return StartSpaceActions().OfType<NavigateActionVM>().Single();
        }

        // As the preview lets it go: DotNetPreview.CreatePresentation and the preview window each hold a reference.
        [Fact]
        public void ThePreviewsReleaseDisposesThePresentationWithItsTriggersActions()
        {
            var actions = StartSpaceActions().ToList();
            var grouped = ((ActionsGroupVM)actions.Single(action => action is ActionsGroupVM)).Actions.Single();
            presentation.AddReference();
            presentation.AddReference();

            presentation.RemoveReference();
            presentation.RemoveReference();

            Assert.True(presentation.HasBeenDisposed);
            Assert.All(actions.Concat(new[] { grouped }), action => Assert.True(action.HasBeenDisposed));
        }

        [Fact]
        public void GoingBackToTheAutoResetStartSpaceMakesAFreshScreenOfItCurrent()
        {
            var oldStart = presentation.CurrentScreen;
            var navigation = locator.Resolve<IPlayerNavigationService>();

            navigation.GotoSpace("S2");
            navigation.GotoSpace("S1");

            Assert.Equal("S1", presentation.CurrentScreen.Name);
            Assert.NotSame(oldStart, presentation.CurrentScreen);
            Assert.True(oldStart.HasBeenDisposed);
        }

        // A timer, inactivity or user activity trigger invokes its actions with no arguments.
        [Fact]
        public void TheStartSpacesNavigateActionTakesThePresentationToItsTargetSpace()
        {
            StartSpaceNavigateAction().Invoke(null);

            Assert.Equal("S2", presentation.CurrentScreen.Name);
        }

        // The action's model turned into a Go back reaches its view model through the model's change notification.
        [Fact]
        public void ANavigateBackActionWithNoHistoryLeavesTheCurrentScreen()
        {
            navigate.Type = NavigationType.Backward;

            StartSpaceNavigateAction().Invoke(null);

            Assert.Equal("S1", presentation.CurrentScreen.Name);
            Assert.Contains("The navigation history is empty. Backward navigation isn't available.", warnings);
        }
    }
}
