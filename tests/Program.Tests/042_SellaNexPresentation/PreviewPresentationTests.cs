using SellaNex.Events;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Librairies;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using Xunit;

namespace Program.Tests
{
    // The player as the composer's preview sets it up: a runtime status service (not in design mode), the
    // navigation service and the player views, then the PresentationVM over the previewed model (S1 is the
    // model's start space). Only GotoSpace(name) navigates under Mono: the other moves take a screen transition,
    // whose Duration is a PresentationCore type.
    [Collection("PresentationModel")]
    public class PreviewPresentationTests
    {
        readonly IFWServicesLocator locator = new IFWServicesLocator();
        readonly PresentationVM presentation;

        public PreviewPresentationTests()
        {
            locator.Add<IIFWRuntimeService>(new PlayerRuntimeStatusService(false, false));
            locator.Add<IPlayerNavigationService>(new PlayerNavigationService(locator));
            locator.Add<IPlayerViewsLibrary>(new PlayerViewsLibrary(locator));
            var model = new PresentationModel { ServicesLocator = locator, Name = "P1" };
            model.Spaces.Add(new SpaceModel { Name = "S1" });
            model.Spaces.Add(new SpaceModel { Name = "S2" });
            model.Spaces.Add(new SpaceModel { Name = "S3" });
            presentation = new PresentationVM(locator, model);
        }

        [Fact]
        public void TheNavigationServiceTakesThePresentationToAnotherSpace()
        {
            Assert.Equal("S1", presentation.CurrentScreen.Name);

            locator.Resolve<IPlayerNavigationService>().GotoSpace("S2");

            Assert.Equal("S2", presentation.CurrentScreen.Name);
        }

        // Escape and the presentation's Exit action go through the navigation service; the preview window ends
        // the preview on the presentation's close request.
        [Fact]
        public void TheNavigationServicesExitAsksThePresentationToClose()
        {
            bool bCloseRequested = false;
            presentation.AddTreeEventHandler(IFWCommonEvents.CloseApplicationRequestedTreeEvent, new IFWTreeEventHandler((source, args) => bCloseRequested = true));

            locator.Resolve<IPlayerNavigationService>().Exit();

            Assert.True(bCloseRequested);
        }

        [Fact]
        public void TheSelectedStartSpaceBecomesTheCurrentScreen()
        {
            ((IPlayerRuntimeStatusService)locator.Resolve<IIFWRuntimeService>()).CurrentSpaceNameInDesignMode = "S3";

            Assert.Equal("S3", presentation.CurrentScreen.Name);
        }

        // The preview shows no space while the selected space name is unknown; going to a space then shows it.
        [Fact]
        public void GoingToASpaceWhileNoneIsShownShowsIt()
        {
            ((IPlayerRuntimeStatusService)locator.Resolve<IIFWRuntimeService>()).CurrentSpaceNameInDesignMode = "Unknown";

            locator.Resolve<IPlayerNavigationService>().GotoSpace("S2");

            Assert.Equal("S2", presentation.CurrentScreen.Name);
        }

        // A presentation saved without a language previews with no language.
        [Fact]
        public void AModelWithoutALanguageGivesAPresentationWithNoLanguage()
        {
            var model = new PresentationModel { ServicesLocator = locator, Name = "P2", Language = null };
            model.Spaces.Add(new SpaceModel { Name = "S1" });

            Assert.Equal("", new PresentationVM(locator, model).Language);
        }
    }
}
